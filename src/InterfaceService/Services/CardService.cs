/*
 * Looks up cards and users through short-lived EF Core contexts made by the shared factory. Each
 * public card method passes a rush flag and a projection to Search or ById. Each call opens its
 * own context, reads without change tracking and disposes the context before returning, so calls
 * share only the factory.
 */
using Microsoft.EntityFrameworkCore;
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    // The Rush methods serve rush cards (Card.IsRush), the others ordinary cards.
    public class CardService : ICardService, ICardSuggestionService
    {
        private readonly IDbContextFactory<YgovnContext> _dbFactory;

        public CardService(IDbContextFactory<YgovnContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public Task<List<Card>> GetSearchCard(string name) => Search(false, name, c => c);

        public Task<List<Card>> GetSearchRushCard(string name) => Search(true, name, c => c);

        public Task<List<CardSuggestion>> SearchCardSuggestion(string name) => Search(false, name, c => new CardSuggestion { Name = c.Name });

        public Task<List<CardSuggestion>> SearchRushCardSuggestion(string name) => Search(true, name, c => new CardSuggestion { Name = c.Name });

        public Task<List<Card>> GetCardByCardIdList(List<int> cardIdList) => ById(false, cardIdList);

        public Task<List<Card>> GetRushCardByCardIdList(List<int> cardIdList) => ById(true, cardIdList);

        /// <summary>
        /// The name must not be null, since ToLower is called on it. It is lowercased, normalised
        /// by FixName and matched as a substring of the lowercased card name. The results are
        /// sorted by name. For example, "  Dark   Magician " becomes "dark magician", which returns
        /// "Dark Magician" and then "Dark Magician Girl". The projection runs inside the query, so
        /// suggestions fetch only names.
        /// </summary>
        private async Task<List<T>> Search<T>(bool isRush, string name, System.Linq.Expressions.Expression<Func<Card, T>> select)
        {
            name = NameUltilities.FixName(name.ToLower());
            using var db = _dbFactory.CreateDbContext();
            return await db.Cards.AsNoTracking().Where(c => c.IsRush == isRush && c.Name.ToLower().Contains(name))
                .OrderBy(c => c.Name).Select(select).ToListAsync();
        }

        /// <summary>
        /// Contains becomes an IN-style filter, so repeated ids match each card once. Ids of the
        /// other rush kind are dropped, and an empty list returns an empty list. For example, [1,
        /// 1, 102] with isRush false returns only card 1.
        /// </summary>
        private async Task<List<Card>> ById(bool isRush, List<int> cardIdList)
        {
            using var db = _dbFactory.CreateDbContext();
            return await db.Cards.AsNoTracking().Where(c => c.IsRush == isRush && cardIdList.Contains(c.CardId)).ToListAsync();
        }
    }

    public class UserService : IUserService
    {
        private readonly IDbContextFactory<YgovnContext> _dbFactory;

        public UserService(IDbContextFactory<YgovnContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        /// <summary>
        /// Returns null when no user has that email, and one arbitrary row if several do.
        /// </summary>
        public async Task<CustomUser> GetSingleUserByEmail(string email)
        {
            using var db = _dbFactory.CreateDbContext();
            return await db.Users.AsNoTracking().FirstOrDefaultAsync(c => c.Email == email);
        }
    }
}
