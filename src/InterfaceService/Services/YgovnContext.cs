/*
 * Exposes the site's entity sets to EF Core, and the services create instances of it through a
 * context factory. CreateAndSeed builds the schema and inserts sample gameplay types, archetypes,
 * cards, a skill, decks, one user and guide topics. The seed rows carry explicit ids, so the
 * foreign-key values in decks and topics match the rows they refer to. Everything is written by
 * one SaveChanges at the end.
 */
using Microsoft.EntityFrameworkCore;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    public class YgovnContext : DbContext
    {
        public YgovnContext(DbContextOptions<YgovnContext> options) : base(options) { }

        public DbSet<GuideTopic> GuideTopics { get; set; }
        public DbSet<Guide> Guides { get; set; }
        public DbSet<GuideCard> GuideCards { get; set; }
        public DbSet<Card> Cards { get; set; }
        public DbSet<CustomUser> Users { get; set; }
        public DbSet<GameplayType> GameplayTypes { get; set; }
        public DbSet<DeckArchetype> DeckArchetypes { get; set; }
        public DbSet<Deck> Decks { get; set; }
        public DbSet<CharacterSkill> CharacterSkills { get; set; }

        // Creates the database and fills it with a few rows when it is new.
        public void CreateAndSeed(string userEmail)
        {
            // EnsureCreated returns false when the database already exists. In that case nothing
            // is seeded, and an existing schema is left as it is, even if it differs from the
            // model.
            if (!Database.EnsureCreated())
            {
                return;
            }
            GameplayTypes.AddRange(
                new GameplayType { Id = 1, Name = "Duel Links", Slug = "duel-links" },
                new GameplayType { Id = 2, Name = "Rush Duel", Slug = "rush-duel" });
            DeckArchetypes.AddRange(
                new DeckArchetype { Id = 1, Name = "Blue-Eyes", Description = "Rồng Trắng Mắt Xanh. " },
                new DeckArchetype { Id = 2, Name = "Sevens Road", Description = "Archetype đặc biệt. ", IsSpecial = true });
            // CardId is not generated by the database, so every card needs an explicit, unique id.
            // Rush cards start at 101, which lets "Blue-Eyes White Dragon" exist as both card 1
            // and rush card 102.
            Cards.AddRange(
                new Card { CardId = 1, Name = "Blue-Eyes White Dragon", Description = "Dragon / Normal. ATK 3000 DEF 2500." },
                new Card { CardId = 2, Name = "Blue-Eyes Alternative White Dragon", Description = "Dragon / Effect. ATK 3000 DEF 2500." },
                new Card { CardId = 3, Name = "The White Stone of Ancients", Description = "Dragon / Tuner. ATK 600 DEF 500." },
                new Card { CardId = 4, Name = "Sage with Eyes of Blue", Description = "Spellcaster / Tuner. ATK 0 DEF 1500." },
                new Card { CardId = 5, Name = "Dark Magician", Description = "Spellcaster / Normal. ATK 2500 DEF 2100." },
                new Card { CardId = 6, Name = "Dark Magician Girl", Description = "Spellcaster / Effect. ATK 2000 DEF 1700." },
                new Card { CardId = 101, Name = "Sevens Road Magician", Description = "Spellcaster / Effect. ATK 2100 DEF 0.", IsRush = true },
                new Card { CardId = 102, Name = "Blue-Eyes White Dragon", Description = "Dragon / Normal. ATK 3000 DEF 2500.", IsRush = true },
                new Card { CardId = 103, Name = "Royal Rebel's Heavy Metal", Description = "Fiend / Effect. ATK 2500 DEF 1000.", IsRush = true });
            // Local holds the entities added above but not yet saved, so this sets Image on all
            // nine seeded cards before they are written.
            foreach (var card in Cards.Local)
            {
                card.Image = "placeholder.png";
            }
            CharacterSkills.Add(new CharacterSkill { Id = 1, Name = "Destiny Draw", Description = "Khi LP còn 2000 trở xuống, rút lá bài bạn chọn.", CardIDList = new() { 3 } });
            // A deck lists one id per copy. Deck 1 holds three of card 1, one of card 2, two of
            // card 3 and one of card 6, which is seven entries. Both decks point at gameplay type
            // 1, archetype 1 and skill 1, all seeded above.
            Decks.AddRange(
                new Deck { Id = 1, Name = "Blue-Eyes Stone", GameplayTypeId = 1, DeckArchetypeId = 1, CharacterSkillId = 1, CardIDList = new() { 1, 1, 1, 2, 3, 3, 6 } },
                new Deck { Id = 2, Name = "Blue-Eyes Sage", GameplayTypeId = 1, DeckArchetypeId = 1, CharacterSkillId = 1, CardIDList = new() { 1, 1, 2, 4, 4, 5 } });
            // This user takes id 1, which both guide topics reference through CustomUserId.
            Users.Add(new CustomUser { Id = 1, Email = userEmail });
            GuideTopics.AddRange(
                new GuideTopic { Id = 1, Name = "Hướng dẫn Blue-Eyes", Description = "<p>Cách chơi <b>Blue-Eyes</b> trong Duel Links.</p>", Image = ImageService.Placeholder, GameplayTypeId = 1, DeckArchetypeId = 1, CustomUserId = 1 },
                new GuideTopic { Id = 2, Name = "Hướng dẫn Sevens Road", Description = "<p>Cách chơi Sevens Road trong Rush Duel.</p>", Image = ImageService.Placeholder, GameplayTypeId = 2, DeckArchetypeId = 2, CustomUserId = 1 });
            // If this save throws, the database already exists but is empty. A later call then
            // returns early and does not seed it.
            SaveChanges();
        }
    }
}
