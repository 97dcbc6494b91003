/*
 * Contracts that the pages inject, with records for the signed-in state. Program.cs binds
 * IGuideService and IDeckService to one scoped GuideService, and ICardService and
 * ICardSuggestionService to one scoped CardService. The interfaces with no members are each
 * registered with the class of the same name beside them.
 */
using YGOVN2.Shared;

namespace InterfaceService.Services
{
    public interface IGuideService
    {
        Task<GuideTopic> GetSingleGuideTopicServerById(int id, bool includeDetails);
        Task<List<GuideTopic>> GetGuideTopicList();
        Task<GuideDetailsPage> GetGuideDetailsPageByGuideTopicId(int guideTopicId);
        Task EditGuideTopic(GuideTopic guideTopic);
        Task AddGuide(Guide guide);
        Task EditGuide(Guide guide);
        Task DeleteGuide(Guide guide);
        /// <summary>
        /// Deletes only the uploaded file behind the guide's Image; saving the guide record is a
        /// separate call.
        /// </summary>
        Task RemoveImage(Guide guide);
        Task AddGuideCard(GuideCard guideCard);
        Task EditGuideCard(GuideCard guideCard);
        Task DeleteGuideCard(GuideCard guideCard);
    }

    public interface ICardService
    {
        Task<List<Card>> GetSearchCard(string name);
        Task<List<Card>> GetSearchRushCard(string name);
        /// <summary>
        /// The tests show that this returns only ordinary cards from a mixed list, while
        /// GetRushCardByCardIdList returns only rush cards.
        /// </summary>
        Task<List<Card>> GetCardByCardIdList(List<int> cardIdList);
        Task<List<Card>> GetRushCardByCardIdList(List<int> cardIdList);
    }

    public interface ICardSuggestionService
    {
        Task<List<CardSuggestion>> SearchCardSuggestion(string name);
        Task<List<CardSuggestion>> SearchRushCardSuggestion(string name);
    }

    public interface IUserService
    {
        Task<CustomUser> GetSingleUserByEmail(string email);
    }

    public interface IImageService
    {
        string DecodeFileBlogPost(byte[] imageData, string contentType);
        string DecodeFileBlogUrl(string image);
    }

    /// <summary>
    /// Email is the configured sign-in address. IsAuthenticated is false when that address is
    /// empty.
    /// </summary>
    public record UserAuthenticationState(bool IsAuthenticated, string Email);

    public interface IAuthenticationStateProvider
    {
        Task<UserAuthenticationState> GetAuthenticationStateAsync();
        /// <summary>
        /// Returns an empty string when signed out or when no role is set; the preview page sends
        /// either case to /404.
        /// </summary>
        Task<string> GetRoleAsync();
    }

    /// <summary>
    /// Implemented by GuideService, so it shares one scoped instance with IGuideService.
    /// </summary>
    public interface IDeckService
    {
        // The example decks of the topic's archetype in the named game, with their skills and cards.
        Task<List<Deck>> GetExampleDeckList(int guideTopicId, string gameplay);
    }

    public interface IGameplayService { }

    public interface IUploadService { }

    public interface ISlugService { }

    public class GameplayService : IGameplayService { }

    public class UploadService : IUploadService { }

    public class SlugService : ISlugService { }
}
