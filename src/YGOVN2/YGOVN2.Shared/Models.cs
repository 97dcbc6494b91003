/*
 * Holds the entity and page models shared by the services. Guide topics group guides, and
 * guide-card entries tie a guide and its topic to lists of card ids. Decks and character skills
 * also keep card ids as integer lists. Their [NotMapped] properties hold resolved Card objects
 * that code fills in, not the database. GuideDetailsPage bundles the lists shown on one page.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace YGOVN2.Shared
{
    public class GuideTopic
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// ImageData and ContentType together are the inputs ImageService.DecodeFileBlogPost turns
        /// into a data URI.
        /// </summary>
        public byte[] ImageData { get; set; }
        public string ContentType { get; set; }
        public bool IsPublic { get; set; }
        public bool IsAttached { get; set; }
        public int GameplayTypeId { get; set; }
        public GameplayType GameplayType { get; set; }
        public int DeckArchetypeId { get; set; }
        public DeckArchetype DeckArchetype { get; set; }
        /// <summary>
        /// This is nullable, so a topic can exist without a user.
        /// </summary>
        public int? CustomUserId { get; set; }
        public CustomUser CustomUser { get; set; }
    }

    public class Guide
    {
        public int Id { get; set; }
        /// <summary>
        /// Required makes EF Core map the column as non-nullable and makes validation reject a
        /// missing name.
        /// </summary>
        [Required]
        public string Name { get; set; }
        public int SortOrder { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public byte[] ImageData { get; set; }
        public string ContentType { get; set; }
        public int GuideTopicId { get; set; }
        public GuideTopic GuideTopic { get; set; }
        public List<GuideCard> GuideCard { get; set; }
    }

    public class GuideCard
    {
        public int Id { get; set; }
        public int GuideId { get; set; }
        public Guide Guide { get; set; }
        /// <summary>
        /// A guide card references its topic directly as well as through its guide.
        /// </summary>
        public int GuideTopicId { get; set; }
        public GuideTopic GuideTopic { get; set; }
        public List<int> CardIDList { get; set; } = new();
        public string NumberOfCard { get; set; }
        public string Description { get; set; }
        public bool IsDeckLast { get; set; }
        // 0 = no deck; the service loads the deck for display.
        public int DeckId { get; set; }
        /// <summary>
        /// Deck has no initialiser, so it stays null until code assigns it.
        /// </summary>
        [NotMapped]
        public Deck Deck { get; set; }
        [NotMapped]
        public List<Card> DeckCardList { get; set; }
    }

    public class Card
    {
        /// <summary>
        /// CardId is the primary key and is supplied by the caller. Inserting a duplicate id makes
        /// the save fail.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int CardId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// This defaults to false, so a card added without it counts as ordinary.
        /// </summary>
        public bool IsRush { get; set; }
    }

    /// <summary>
    /// This type has only Name, so the suggestion queries project each card to this type and read
    /// only the name column.
    /// </summary>
    public class CardSuggestion
    {
        public string Name { get; set; }
    }

    public class CustomUser
    {
        public int Id { get; set; }
        public string Email { get; set; }
    }

    public class Search
    {
        public string SearchString { get; set; }
    }

    public class GameplayType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }

    public class DeckArchetype
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSpecial { get; set; }
    }

    public class Deck
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int GameplayTypeId { get; set; }
        public int DeckArchetypeId { get; set; }
        public int CharacterSkillId { get; set; }
        public CharacterSkill CharacterSkill { get; set; }
        /// <summary>
        /// An id may repeat, as it does in the seeded decks, with one entry per copy.
        /// </summary>
        public List<int> CardIDList { get; set; } = new();
        /// <summary>
        /// CardList starts empty rather than null and is never loaded from the database.
        /// </summary>
        [NotMapped]
        public List<Card> CardList { get; set; } = new();
    }

    public class CharacterSkill
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<int> CardIDList { get; set; } = new();
        [NotMapped]
        public List<Card> CardList { get; set; } = new();
    }

    /// <summary>
    /// This type is not registered in YgovnContext, so it is a plain container for one page's data.
    /// </summary>
    public class GuideDetailsPage
    {
        public List<Guide> GuideList { get; set; } = new();
        public List<GuideCard> GuideCardList { get; set; } = new();
        public List<Card> CardList { get; set; } = new();
    }
}
