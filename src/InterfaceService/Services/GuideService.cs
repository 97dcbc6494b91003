/*
 * Reads and writes guide topics, guides and guide cards through EF Core, opening a short-lived
 * context from the factory for each call. Reads are untracked. GetGuideDetailsPageByGuideTopicId
 * and GetExampleDeckList load decks with their character skills and then pass them to FillDecks,
 * which fetches every needed card in one query and puts card objects in place of the stored id
 * lists. Writes go through Save, which applies one Add, Update or Remove to a fresh context and
 * saves it. A guide that carries uploaded bytes passes through StoreImage first, which writes the
 * file and leaves only its /uploads/ path on the guide.
 */
using Microsoft.EntityFrameworkCore;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    public class GuideService : IGuideService, IDeckService
    {
        private readonly IDbContextFactory<YgovnContext> _dbFactory;
        /// <summary>
        /// Folder that StoreImage writes into and RemoveImage deletes from; Program.cs creates it
        /// and serves it at /uploads.
        /// </summary>
        private readonly string _uploadPath;

        public GuideService(IDbContextFactory<YgovnContext> dbFactory, string uploadPath)
        {
            _dbFactory = dbFactory;
            _uploadPath = uploadPath;
        }

        /// <summary>
        /// Returns null when no topic has the id. The related game type, archetype and user are
        /// loaded only when includeDetails is true.
        /// </summary>
        public async Task<GuideTopic> GetSingleGuideTopicServerById(int id, bool includeDetails)
        {
            using var db = _dbFactory.CreateDbContext();
            IQueryable<GuideTopic> query = db.GuideTopics.AsNoTracking();
            if (includeDetails)
            {
                query = query.Include(c => c.GameplayType).Include(c => c.DeckArchetype).Include(c => c.CustomUser);
            }
            return await query.FirstOrDefaultAsync(c => c.Id == id);
        }

        public async Task<List<GuideTopic>> GetGuideTopicList()
        {
            using var db = _dbFactory.CreateDbContext();
            // Sorted by Id. Only the game type is loaded with each topic.
            return await db.GuideTopics.AsNoTracking().Include(c => c.GameplayType).OrderBy(c => c.Id).ToListAsync();
        }

        public async Task<GuideDetailsPage> GetGuideDetailsPageByGuideTopicId(int guideTopicId)
        {
            using var db = _dbFactory.CreateDbContext();
            var page = new GuideDetailsPage
            {
                GuideList = await db.Guides.AsNoTracking().Where(c => c.GuideTopicId == guideTopicId).ToListAsync(),
                GuideCardList = await db.GuideCards.AsNoTracking().Where(c => c.GuideTopicId == guideTopicId).ToListAsync()
            };
            // DeckId 0 means the guide card has no deck, so such cards are left out of the lookup,
            // and their Deck stays null because GetValueOrDefault finds nothing.
            var deckIds = page.GuideCardList.Select(c => c.DeckId).Where(c => c != 0).ToList();
            var decks = await db.Decks.AsNoTracking().Include(c => c.CharacterSkill).Where(c => deckIds.Contains(c.Id)).ToDictionaryAsync(c => c.Id);
            // The ids of every guide card go into the same card query as the decks' ids, so the
            // returned filler can build the page's card list without a second query.
            var fill = await FillDecks(db, decks.Values, page.GuideCardList.SelectMany(c => c.CardIDList));
            foreach (var guideCard in page.GuideCardList)
            {
                guideCard.Deck = decks.GetValueOrDefault(guideCard.DeckId);
            }
            // Distinct keeps the first appearance, so guide cards holding [6] and then [5] give
            // cards 6, 5.
            page.CardList = fill(page.GuideCardList.SelectMany(c => c.CardIDList).Distinct().ToList());
            return page;
        }

        public async Task<List<Deck>> GetExampleDeckList(int guideTopicId, string gameplay)
        {
            using var db = _dbFactory.CreateDbContext();
            // Both conditions are subqueries: the deck's archetype must equal the topic's, and its
            // game type's name must equal gameplay. An unknown topic id or game name gives an
            // empty list.
            var decks = await db.Decks.AsNoTracking().Include(c => c.CharacterSkill)
                .Where(c => db.GuideTopics.Any(t => t.Id == guideTopicId && t.DeckArchetypeId == c.DeckArchetypeId)
                    && db.GameplayTypes.Any(g => g.Id == c.GameplayTypeId && g.Name == gameplay))
                .OrderBy(c => c.Id).ToListAsync();
            await FillDecks(db, decks, Enumerable.Empty<int>());
            return decks;
        }

        // Loads the cards of the decks, of their skills and the other ids; fills the decks' card lists
        // and returns what fills a list of ids.
        private static async Task<Func<List<int>, List<Card>>> FillDecks(YgovnContext db, IEnumerable<Deck> decks, IEnumerable<int> cardIds)
        {
            // One id list for a single query: the extra ids, then each deck's ids, then its
            // skill's ids when it has a skill, with duplicates removed.
            var ids = cardIds.Concat(decks.SelectMany(c => c.CardIDList.Concat(c.CharacterSkill?.CardIDList ?? new())))
                .Distinct().ToList();
            var cards = await db.Cards.AsNoTracking().Where(c => ids.Contains(c.CardId)).ToDictionaryAsync(c => c.CardId);
            // Keeps the order and repeats of the given list and drops ids with no card row. For
            // example, [1, 1, 9] with no card 9 gives cards 1, 1.
            List<Card> Fill(List<int> list) => list.Where(cards.ContainsKey).Select(id => cards[id]).ToList();
            foreach (var deck in decks)
            {
                deck.CardList = Fill(deck.CardIDList);
                if (deck.CharacterSkill != null)
                {
                    deck.CharacterSkill.CardList = Fill(deck.CharacterSkill.CardIDList);
                }
            }
            return Fill;
        }

        public Task EditGuideTopic(GuideTopic guideTopic) => Save(db => db.Update(guideTopic));

        public Task AddGuide(Guide guide)
        {
            // Runs before saving so that the stored record holds the file path and not the bytes;
            // a rejected type throws before anything is saved.
            StoreImage(guide);
            return Save(db => db.Add(guide));
        }

        public Task EditGuide(Guide guide)
        {
            StoreImage(guide);
            return Save(db => db.Update(guide));
        }

        // Its guide cards go with it (cascade delete).
        public Task DeleteGuide(Guide guide) => Save(db => db.Remove(guide));

        public Task RemoveImage(Guide guide)
        {
            // Only paths this service wrote, those starting with /uploads/, point to a file.
            // GetFileName drops any folders, so the delete stays inside the upload folder. The
            // guide record itself is not changed.
            if (guide.Image != null && guide.Image.StartsWith("/uploads/"))
            {
                File.Delete(Path.Combine(_uploadPath, Path.GetFileName(guide.Image)));
            }
            return Task.CompletedTask;
        }

        public Task AddGuideCard(GuideCard guideCard) => Save(db => db.Add(guideCard));

        public Task EditGuideCard(GuideCard guideCard) => Save(db => db.Update(guideCard));

        public Task DeleteGuideCard(GuideCard guideCard) => Save(db => db.Remove(guideCard));

        private static readonly string[] ImageTypes = { "image/png", "image/jpeg", "image/gif", "image/webp" };

        // Stores uploaded bytes as a file that the site serves under /uploads/; only image types are stored.
        private void StoreImage(Guide guide)
        {
            if (guide.ImageData == null)
            {
                return;
            }
            // A missing content type counts as PNG.
            var contentType = guide.ContentType ?? "image/png";
            if (!ImageTypes.Contains(contentType))
            {
                throw new NotSupportedException("Not an image type: " + contentType);
            }
            // The extension is the subtype: image/jpeg becomes a .jpeg file with a random GUID
            // name.
            var fileName = Guid.NewGuid().ToString("N") + "." + contentType.Split('/').Last();
            File.WriteAllBytes(Path.Combine(_uploadPath, fileName), guide.ImageData);
            guide.Image = "/uploads/" + fileName;
            // Clearing the bytes and type means that a second Add or Edit of the same object
            // writes no new file.
            guide.ImageData = null;
            guide.ContentType = null;
        }

        /// <summary>
        /// Each write gets its own context, so Update attaches the given object, and the objects it
        /// references, as modified without any earlier tracking. After an Add, EF sets the
        /// generated key on the passed object, which callers then read as guide.Id.
        /// </summary>
        private async Task Save(Action<YgovnContext> change)
        {
            using var db = _dbFactory.CreateDbContext();
            change(db);
            await db.SaveChangesAsync();
        }
    }
}
