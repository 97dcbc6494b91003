/*
 * Loads one guide topic for preview with its ordered guide entries, guide cards and cards, and
 * builds the page title, description, keywords and image from it. When parameters are set, the six
 * collections are first restored from persisted component state; only if that fails does GetData
 * check the user's login and role and fetch them from the guide service. Persist writes the same
 * six keys back, so a later render can reuse the data without fetching again. A card modal opens
 * only on narrow screens.
 */
using InterfaceService.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace ManageGuideDetails
{
    public partial class ManageGuideDetailsPreview: IDisposable
    {
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] IAuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] PersistentComponentState ApplicationState { get; set; }
        [Inject] IDeckService _deckService { get; set; }
        [Inject] IGuideService _guideService { get; set; }
        [Inject] IImageService _imageService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        [Parameter]
        public int id { get; set; }

        /// <summary>
        /// Page metadata strings, rebuilt from currentItem each time data is restored or fetched.
        /// </summary>
        public string Title = "";
        public string Description = "";
        public string Keywords = "";
        public string Image = "";

        private bool IsLoading = false;
        public GuideTopic currentItem = new GuideTopic();
        public List<Guide> currentGuideList = new List<Guide>();

        public List<GuideCard> currentGuideCard = new List<GuideCard>();

        public List<Card> AllCard = new List<Card>();
        public List<Deck> DeckList = new List<Deck>();
        public GameplayType GameplayType = new GameplayType();

        /// <summary>
        /// Handle for the Persist callback; it is released in Dispose so the state service stops
        /// calling into a disposed component.
        /// </summary>
        private PersistingComponentStateSubscription persistingSubscription;

        protected override async Task OnParametersSetAsync()
        {
            // Registers Persist so the values loaded below are saved when component state is
            // persisted, letting the next render take them instead of calling the services again.
            persistingSubscription = ApplicationState
            .RegisterOnPersisting(Persist);

            // The non-short-circuit & runs every TryTakeFromJson, so all six keys are taken even
            // after one fails; restoring counts only when all six are found.
            if (ApplicationState.TryTakeFromJson<GuideTopic>(
                "currentItem", out var restored)
                & ApplicationState.TryTakeFromJson<List<Guide>>(
                "currentGuideList", out var restoredguide)
                            & ApplicationState.TryTakeFromJson<List<GuideCard>>(
                "currentGuideCard", out var restoredguidecard)
                    & ApplicationState.TryTakeFromJson<List<Card>>(
                "AllCard", out var restorecardlist)
                        & ApplicationState.TryTakeFromJson<List<Deck>>(
                "DeckList", out var restoredecklist)
                      & ApplicationState.TryTakeFromJson<GameplayType>(
                "GameplayType", out var restoregameplaytype)
                )
            {
                IsLoading = false;
                currentItem = restored;
                currentGuideList = restoredguide;
                currentGuideCard = restoredguidecard;
                AllCard = restorecardlist;
                DeckList = restoredecklist;
                GameplayType = restoregameplaytype;
                Title = currentItem.Name + " | Hướng dẫn chơi Archetype " + currentItem.Name;
                // The parts are joined and HTML tags are then stripped. For example, name "X",
                // archetype "A" with description "d" and topic description "t" give "X. A. dt |
                // Yu-Gi-Oh! Việt Nam | YGO Việt Nam".
                Description = currentItem.Name + ". " + currentItem.DeckArchetype.Name + ". " + currentItem.DeckArchetype.Description + currentItem.Description + " | Yu-Gi-Oh! Việt Nam | YGO Việt Nam";
                Description = InterfaceService.Services.NameUltilities.RemoveHtml(Description);
                // The name and the upper-cased gameplay type name are joined with no separator, so
                // "Dragon" and "tcg" end as "...build deck,DragonTCG". A null GameplayType or Name
                // adds nothing, because the null-conditional chain yields null and concatenation
                // treats null as empty.
                Keywords = "ygovietnam, yugioh vietnam, yugioh viet nam, yugi viet nam ygo vietnam, ygo viet nam,guide, cách build deck, Duel Links, instruction, hướng dẫn, chơi, how to, build deck," + currentItem.Name+ GameplayType?.Name?.ToUpper();
                Image = currentItem.Image;
            }
            else
            {
                await GetData();
            }
            StateHasChanged();
        }

        /// <summary>
        /// Keys must match the ones read in OnParametersSetAsync exactly, or restoring fails and
        /// GetData runs again.
        /// </summary>
        private Task Persist()
        {
            ApplicationState.PersistAsJson("currentItem", currentItem);
            ApplicationState.PersistAsJson("currentGuideList", currentGuideList);
            ApplicationState.PersistAsJson("currentGuideCard", currentGuideCard);
            ApplicationState.PersistAsJson("AllCard", AllCard);
            ApplicationState.PersistAsJson("DeckList", DeckList);
            ApplicationState.PersistAsJson("GameplayType", GameplayType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only on the first render, re-renders and calls the page's activateScrollNav JavaScript
        /// function, which can run only after the markup exists.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                StateHasChanged();
                await JSRuntime.InvokeVoidAsync("activateScrollNav");
            }
        }

        void IDisposable.Dispose()
        {
            // Unsubscribe when the component is disposed
            // to avoid a memory leak.
            persistingSubscription.Dispose();
        }

        public async Task GetData()
        {
            // Awaiting a one-millisecond delay yields before the loading flag is set and the auth
            // checks start.
            await Task.Delay(1);
            IsLoading = true;


            var result = await AuthenticationStateProvider.GetAuthenticationStateAsync();
            var isAuthenticated = result.IsAuthenticated;
            if (isAuthenticated == false)
            {
                NavigationManager.NavigateTo("/404", forceLoad: false, replace: false);
                return;
            }
            // Kiểm tra quyền tại đây.
            var role = await AuthenticationStateProvider.GetRoleAsync();
            // Access is allowed for Administrator, Moderator or any role containing "CTV". Others
            // are sent to /404 before anything is fetched.
            if (role != "Administrator" && role != "Moderator" && !role.Contains("CTV"))
            {
                NavigationManager.NavigateTo("/404", forceLoad: false, replace: false);
                return;
            }
            // Clears previous data and re-renders, so the page shows empty content while the fetch
            // runs.
            currentGuideCard = new List<GuideCard>();
            currentGuideList = new List<Guide>();
            currentItem = new GuideTopic();
            AllCard = new List<Card>();
            GameplayType = new GameplayType();
            StateHasChanged();

            try
            {
                currentItem = await _guideService.GetSingleGuideTopicServerById(id, true);
                // A null topic leaves the cleared lists empty and the metadata strings unchanged.
                if (currentItem != null)
                {
                    StateHasChanged();
                    var list = await _guideService.GetGuideDetailsPageByGuideTopicId(id);
                    // Guide entries are shown in ascending SortOrder.
                    currentGuideList = list.GuideList
                        .OrderBy(c=>c.SortOrder)
                        .ToList();
                    currentGuideCard = list.GuideCardList;
                    AllCard = list.CardList;
                    GameplayType = currentItem.GameplayType;
                    Title = string.Empty;
                    Description = string.Empty;
                    Title = currentItem.Name + " | Hướng dẫn chơi Archetype " + currentItem.Name;
                    Description = currentItem.Name + ". " + currentItem.DeckArchetype.Name + ". " + currentItem.DeckArchetype.Description + currentItem.Description + " | Yu-Gi-Oh! Việt Nam | YGO Việt Nam";
                    Description = InterfaceService.Services.NameUltilities.RemoveHtml(Description);
                    // Unlike the restore path, this keyword list also ends with the two site
                    // names.
                    Keywords = "ygovietnam, yugioh vietnam, yugioh viet nam, yugi viet nam ygo vietnam, ygo viet nam,guide, cách build deck, Duel Links, instruction, hướng dẫn, chơi, how to, build deck,"+currentItem.Name+ GameplayType?.Name?.ToUpper() + ",YGO Việt Nam, Yu-Gi-Oh! Việt Nam";
                    Image = currentItem.Image;
                }
            }catch
            {

            }
            IsLoading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Modal instance used by OpenModal and CloseModal, plus its display options.
        /// </summary>
        Majorsoft.Blazor.Components.Modal.ModalDialog _dialog;
        double _overlayOpacity = 0.3;
        double _modalWitdth = 800;
        bool _modalCloseOnClick = true;
        bool _modalCloseOnEsc = true;
        bool _modalFocus = true;
        bool _modalAnimate = false;
        bool _modalCentered = true;
        bool _modalShowClose = true;
        public async Task OpenModal(Card card)
        {
            // Asks the JavaScript function GetScreenWidth for the width. Only below 768 the card
            // is stored and the dialog opened, so a width of 1024 does nothing.
            var width = await JSRuntime.InvokeAsync<double>("GetScreenWidth");
            if (width < 768)
            {
                currentCard = card;
                await _dialog.Open();
            }
        }
        /// <summary>
        /// Card shown in the modal. It starts as an empty Card so it is never null before the first
        /// open.
        /// </summary>
        public Card currentCard = new Card();
        public async Task CloseModal()
        {
            await _dialog.Close();
        }
    }
}
