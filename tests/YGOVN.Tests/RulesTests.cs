/*
 * Calls the card and guide services directly on the seeded data, with no page rendered. The tests
 * cover name normalisation and the split between ordinary and rush cards, the deck, skill and card
 * filling of a guide details page, and example decks chosen by the topic's archetype and a game
 * name.
 */
using InterfaceService.Services;
using Microsoft.Extensions.DependencyInjection;

namespace YGOVN.Tests
{
    public class RulesTests : SiteTest
    {
        [Fact]
        public async Task CardSearch_ServesOrdinaryOrRushCards_ByNormalisedName()
        {
            var cards = Services.GetRequiredService<ICardService>();
            // Padding and case are ignored; the expected order is 2, 1, 4.
            Assert.Equal(new[] { 2, 1, 4 }, (await cards.GetSearchCard("  BLUE ")).Select(c => c.CardId));
            Assert.Equal(new[] { 102 }, (await cards.GetSearchRushCard("blue")).Select(c => c.CardId));
            // A typographic apostrophe matches the plain one after FixName.
            Assert.Equal(new[] { 103 }, (await cards.GetSearchRushCard("royal rebel’s")).Select(c => c.CardId));
            // A mixed id list gives only the cards of the kind asked for.
            Assert.Equal(new[] { 5 }, (await cards.GetCardByCardIdList(new() { 5, 102 })).Select(c => c.CardId));
            Assert.Equal(new[] { 102 }, (await cards.GetRushCardByCardIdList(new() { 5, 102 })).Select(c => c.CardId));
        }

        [Fact]
        public void NameUltilities_FixesNamesAndStripsHtml()
        {
            Assert.Equal("royal rebel's heavy metal", NameUltilities.FixName("  royal  rebel’s heavy\tmetal "));
            Assert.Equal("Blue & White", NameUltilities.RemoveHtml("<p>Blue <b>&amp;</b> White</p>"));
        }

        [Fact]
        public async Task GuideDetailsPage_LoadsDeckWithSkillAndCards_NoDeckForZero()
        {
            var guide = new YGOVN2.Shared.Guide { Name = "G", GuideTopicId = 1 };
            await Guides.AddGuide(guide);
            await Guides.AddGuideCard(new() { GuideId = guide.Id, GuideTopicId = 1, DeckId = 2, CardIDList = new() { 6 } });
            await Guides.AddGuideCard(new() { GuideId = guide.Id, GuideTopicId = 1, CardIDList = new() { 5 } });
            var page = await Guides.GetGuideDetailsPageByGuideTopicId(1);
            var deck = page.GuideCardList[0].Deck;
            // Follows the deck's own id list, repeats included.
            Assert.Equal(new[] { 1, 1, 2, 4, 4, 5 }, deck.CardList.Select(c => c.CardId));
            Assert.Equal(new[] { 3 }, deck.CharacterSkill.CardList.Select(c => c.CardId));
            // The second guide card kept DeckId 0, so it has no deck.
            Assert.Null(page.GuideCardList[1].Deck);
            // Page cards come in first-appearance order: 6 from the first guide card, then 5.
            Assert.Equal(new[] { 6, 5 }, page.CardList.Select(c => c.CardId));
        }

        [Fact]
        public async Task ExampleDecks_AreOfTheTopicsArchetype_InTheNamedGame()
        {
            var decks = Services.GetRequiredService<IDeckService>();
            var found = await decks.GetExampleDeckList(1, "Duel Links");
            Assert.Equal(new[] { 1, 2 }, found.Select(c => c.Id));
            Assert.Equal(new[] { 3 }, found[0].CharacterSkill.CardList.Select(c => c.CardId));
            Assert.Empty(await decks.GetExampleDeckList(1, "Rush Duel"));
            // Topic 2's archetype has no decks, so it has no example decks in that game either.
            Assert.Empty(await decks.GetExampleDeckList(2, "Duel Links"));
        }
    }
}
