/*
 * Renders an admin page for one guide topic, picked by the route id, that lists the topic's guides
 * and each guide's card entries and lets the user create, edit and delete both. GetData fills the
 * shared state (currentItem, currentGuideList, currentGuideCard, AllCard) from the guide service.
 * BuildRenderTree then turns that state into markup through BuildTopic, BuildGuideList,
 * BuildGuideCard and BuildWorkSection. Editing goes through two buffers, newGuide and newCard. The
 * Add and Edit handlers fill them and set IsNewGuide or IsNewCard so the work-section forms
 * appear. Submit and delete handlers send a buffer to the service, reset it and call GetData to
 * reload everything. Card lookups switch between rush-duel and regular services based on the
 * topic's gameplay slug.
 */
using InterfaceService.Services;
using Majorsoft.Blazor.Components.Loading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using ShareComponent.Shared;
using ShareLoading;
using ShareManage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using YGOVN2.Shared;
using YGOVN2.Shared.Extension;

namespace ManageGuideDetails
{
	/// <summary>
	/// Routable component for one guide topic. The int route constraint keeps non-numeric ids from
	/// reaching this page. All markup is built in C# through RenderTreeBuilder.
	/// </summary>
	[Route("/manage/guide/details/{id:int}")]
	public class ManageGuideDetails : ComponentBase
	{
        #region Field
        /// <summary>
        /// Bound from the route segment. GetData uses it to load the topic and its details, and
        /// BuildTopic uses it for the preview link.
        /// </summary>
        [Parameter]
        public int id { get; set; }
        [Inject] IGuideService _guideService { get; set; }
        [Inject] IUserService _userService { get; set; }
        [Inject] ICardSuggestionService _cardSuggestionService { get; set; }
        [Inject] ICardService _cardService { get; set; }
        [Inject] IGameplayService _gameplayService { get; set; }
        [Inject] IUploadService _uploadService { get; set; }
        /// <summary>
        /// Its GetAuthenticationStateAsync result is deconstructed in GetData into an authenticated
        /// flag and an email.
        /// </summary>
        [Inject] IAuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] IImageService _imageService { get; set; }

        [Inject] ISlugService _slugService { get; set; }

        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The topic being managed, replaced on every GetData. It becomes null when the service
        /// finds no topic, which makes BuildRenderTree show the no-item message. Its GameplayType
        /// slug decides between rush-duel and regular card lookups throughout.
        /// </summary>
        public GuideTopic currentItem = new ();
        /// <summary>
        /// Edit buffer for the guide form. AddNewGuide gives it a fresh instance, while
        /// EditCurrentGuide points it at the very object held in currentGuideList, so typing in the
        /// form changes the listed guide before any save.
        /// </summary>
        public Guide newGuide = new();
        /// <summary>
        /// Edit buffer for a card entry, with the same sharing rule as newGuide: EditCurrentCard
        /// assigns the rendered GuideCard itself rather than a copy.
        /// </summary>
        public GuideCard newCard = new();

        /// <summary>
        /// Guides of the topic, sorted by SortOrder in GetData.
        /// </summary>
        public List<Guide> currentGuideList = new();

        /// <summary>
        /// All card entries of the topic. BuildGuideList picks each guide's entries from here by
        /// GuideId.
        /// </summary>
        public List<GuideCard> currentGuideCard = new();

        /// <summary>
        /// Card objects that the entries refer to. BuildGuideCard resolves CardIDList values
        /// against CardId in this list.
        /// </summary>
        public List<Card> AllCard = new();

        /// <summary>
        /// Results of the last card search that returned hits, shown as clickable images in the
        /// entry editor.
        /// </summary>
        public List<Card> ExampleCard = new();

        /// <summary>
        /// Cards chosen for the entry being edited, which AddCard turns into CardIDList. Reset
        /// whenever an editor opens, closes or saves.
        /// </summary>
        public List<Card> SelectedCardList = new();

        /// <summary>
        /// Autocomplete suggestions filled by OnLoadData and passed to the autocomplete as its
        /// Data.
        /// </summary>
        public List<CardSuggestion> cardSuggestions = new();

        public CustomUser User = new();

        /// <summary>
        /// Byte limit passed to OpenReadStream for guide images (3,456,000 bytes, about 3.3 MB). A
        /// larger file makes the read throw.
        /// </summary>
        private int maxFileSize = 3456000;

        /// <summary>
        /// Holds the autocomplete text. A fresh instance is assigned whenever an editor opens or
        /// closes, so the box starts empty.
        /// </summary>
        public Search searchModel = new Search();

        /// <summary>
        /// Starts true so the first render shows the preloader until OnAfterRenderAsync has loaded
        /// data.
        /// </summary>
        public bool IsLoading = true;
        /// <summary>
        /// Shows the guide editor in the work section and hides the Add New Guide button.
        /// </summary>
        bool IsNewGuide = false;
        /// <summary>
        /// Shows the card entry editor. It can be open at the same time as the guide editor because
        /// the two sit in separate columns.
        /// </summary>
        bool IsNewCard = false;
        bool _elementIsLoading = false;

        /// <summary>
        /// Toolbar buttons for both HTML editors, rendered by BuildEditorTools in this order. The
        /// separator type repeats to split the buttons into groups.
        /// </summary>
        private static readonly Type[] EditorTools =
        {
            typeof(RadzenHtmlEditorUndo),
            typeof(RadzenHtmlEditorRedo),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorBold),
            typeof(RadzenHtmlEditorItalic),
            typeof(RadzenHtmlEditorUnderline),
            typeof(RadzenHtmlEditorStrikeThrough),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorAlignLeft),
            typeof(RadzenHtmlEditorAlignCenter),
            typeof(RadzenHtmlEditorAlignRight),
            typeof(RadzenHtmlEditorJustify),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorIndent),
            typeof(RadzenHtmlEditorOutdent),
            typeof(RadzenHtmlEditorUnorderedList),
            typeof(RadzenHtmlEditorOrderedList),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorColor),
            typeof(RadzenHtmlEditorBackground),
            typeof(RadzenHtmlEditorRemoveFormat),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorSubscript),
            typeof(RadzenHtmlEditorSuperscript),
            typeof(RadzenHtmlEditorSeparator),
            typeof(RadzenHtmlEditorLink),
            typeof(RadzenHtmlEditorUnlink),
            typeof(RadzenHtmlEditorFontName),
            typeof(RadzenHtmlEditorFontSize),
            typeof(RadzenHtmlEditorFormatBlock)
        };


        #endregion
        #region Render
        /// <summary>
        /// Sequence numbers are fixed per source position so the diff can match frames between
        /// renders. Each helper wraps its output in OpenRegion, so it can number from 0 without
        /// clashing with this method. The loading page receives IsLoading and uses GetData as its
        /// OnLoading callback. The body shows a preloader while loading, the topic sections when a
        /// topic is loaded, and a no-item message otherwise.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<LoadingPage>(0);
            builder.AddComponentParameter(1, "IsLoading", IsLoading);
            builder.AddComponentParameter(2, "OnLoading", EventCallback.Factory.Create(this, GetData));
            builder.AddAttribute(3, "LoadingContent", (RenderFragment)BuildPreloader);
            builder.CloseComponent();

            builder.OpenComponent<ManageHeader>(4);
            builder.CloseComponent();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "container-fluid mb-5 pb-3");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "bg-light shadow-lg rounded-3 overflow-hidden");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            builder.OpenComponent<SideNav>(11);
            builder.CloseComponent();
            builder.OpenElement(12, "section");
            builder.AddAttribute(13, "class", "col-lg-10 pt-lg-4 pb-4 mb-3");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "pt-2 px-4 ps-lg-0 pe-xl-5");
            builder.AddMarkupContent(16, "<h2 class=\"h3 py-2 text-center text-sm-start\">Guide Setting</h2>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tab-content");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tab-pane fade show active");
            builder.AddAttribute(21, "id", "profile");
            builder.AddAttribute(22, "role", "tabpanel");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "row");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col");
            if (IsLoading)
            {
                builder.OpenComponent<Preloader>(27);
                builder.CloseComponent();
            }
            else if (currentItem != null && currentItem.Id != 0)
            {
                // Reached only when currentItem is non-null with a non-zero Id. The initial new()
                // value has Id 0, so it is never shown as a topic.
                builder.OpenRegion(28);
                BuildTopic(builder);
                builder.CloseRegion();
                builder.OpenRegion(29);
                BuildGuideList(builder);
                builder.CloseRegion();
                builder.OpenRegion(30);
                BuildWorkSection(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.AddMarkupContent(31, "<div class=\"row\"><div class=\"col\"><p>There is no item.</p></div></div>");
            }
            // Nine closes match the nine elements opened above, from the outer container down to
            // the inner column.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The two select bars change currentItem only in memory. Nothing is stored until the Save
        /// button runs OnChangeSelectPublic, which sends the whole topic. The image prefers
        /// uploaded bytes in ImageData and falls back to the stored Image path.
        /// </summary>
        private void BuildTopic(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddMarkupContent(2, "<div class=\"col\"><a href=\"/manage/guides\" class=\"btn btn-primary\">Back To List</a></div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col");
            builder.AddAttribute(5, "style", "text-align:right");
            builder.AddMarkupContent(6, "<h4>Is Ready To Public?</h4>");
            builder.OpenComponent<RadzenSelectBar<bool>>(7);
            builder.AddComponentParameter(8, "Value", currentItem.IsPublic);
            // ValueChanged writes straight into currentItem, and ValueExpression lets the select
            // bar identify the bound property.
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => currentItem.IsPublic = value));
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<bool>>)(() => currentItem.IsPublic));
            builder.AddAttribute(11, "Items", BuildSelectItems("Yes", true, "No", false));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "<h4>Ghim bài viết?</h4>");
            builder.OpenComponent<RadzenSelectBar<bool>>(13);
            builder.AddComponentParameter(14, "Value", currentItem.IsAttached);
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => currentItem.IsAttached = value));
            builder.AddComponentParameter(16, "ValueExpression", (Expression<Func<bool>>)(() => currentItem.IsAttached));
            builder.AddAttribute(17, "Items", BuildSelectItems("Yes", true, "No", false));
            builder.CloseComponent();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "row");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-success btn-sm");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnChangeSelectPublic));
            builder.AddContent(25, "Save");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col-md-4");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col text-center");
            if (currentItem.ImageData != null)
            {
                builder.OpenElement(34, "img");
                builder.AddAttribute(35, "class", "img-fluid");
                builder.AddAttribute(36, "src", _imageService.DecodeFileBlogPost(currentItem.ImageData, currentItem.ContentType) + " ");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(37, "img");
                builder.AddAttribute(38, "src", _imageService.DecodeFileBlogUrl(currentItem.Image));
                builder.AddAttribute(39, "class", "img-fluid");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row mt-2");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "col-md");
            builder.AddMarkupContent(44, "<p>Game</p>");
            // The Game and Archetype boxes appear only when the topic arrives with these related
            // objects loaded. OnChangeSelectPublic sets them to null before saving and relies on
            // GetData to bring them back.
            if (currentItem.GameplayType != null)
            {
                builder.OpenElement(45, "input");
                builder.AddAttribute(46, "readonly");
                builder.AddAttribute(47, "class", "form-control");
                builder.AddAttribute(48, "value", currentItem.GameplayType.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "row");
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "col-md");
            builder.AddMarkupContent(53, "<p>Archetype</p>");
            if (currentItem.DeckArchetype != null)
            {
                builder.OpenElement(54, "input");
                builder.AddAttribute(55, "readonly");
                builder.AddAttribute(56, "class", "form-control");
                builder.AddAttribute(57, "value", currentItem.DeckArchetype.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "col-md-8");
            builder.AddMarkupContent(60, "<h4>Name</h4>");
            builder.OpenElement(61, "p");
            builder.AddContent(62, currentItem.Name);
            builder.CloseElement();
            builder.AddMarkupContent(63, "<h4>Description</h4>");
            builder.OpenElement(64, "p");
            // The description goes in as raw HTML through MarkupString, not as escaped text. Guide
            // and entry descriptions below are inserted the same way.
            builder.AddContent(65, (MarkupString)currentItem.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(66, "<hr>");
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "row mt-5 mb-5");
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "col");
            builder.OpenElement(71, "a");
            builder.AddAttribute(72, "class", "btn btn-primary");
            // The link is built from the route id, which is the id the topic was loaded by.
            builder.AddAttribute(73, "href", "/manage/guide/preview/details/" + id);
            builder.AddMarkupContent(74, "<i class=\"fas fa-print\"></i> Xem trước phiên bản cuối cùng dành cho người dùng");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(75, "<hr>");
        }

        /// <summary>
        /// Renders each guide with its own Add New Card and Edit buttons, followed by its card
        /// entries. Guides are sorted by SortOrder, and OrderBy is stable, so equal values keep
        /// list order. Every iteration reuses the same sequence numbers, so rows are matched by
        /// position between renders.
        /// </summary>
        private void BuildGuideList(RenderTreeBuilder builder)
        {
            foreach (var guide in currentGuideList.OrderBy(c => c.SortOrder).ToList())
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "row mt-4");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "col");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "row");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "col-md-12");
                builder.OpenElement(8, "h5");
                builder.AddContent(9, guide.Name);
                builder.AddMarkupContent(10, " - (Số Thứ Tự ");
                builder.AddContent(11, guide.SortOrder);
                builder.AddContent(12, ")");
                builder.CloseElement();
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "row");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "col-md-2");
                // The lambda captures the foreach variable. C# gives each iteration its own
                // variable, so each button acts on its own guide.
                BuildLoadingButton(builder, 17, "btn btn-warning", () => AddNewCard(guide), content => content.AddContent(0, "Add New Card"));
                builder.CloseElement();
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col-md-4");
                BuildLoadingButton(builder, 20, "btn btn-info", () => EditCurrentGuide(guide), content => content.AddContent(0, "Edit Guide " + guide.Name));
                builder.CloseElement();
                builder.CloseElement();
                // Unlike the topic header, nothing is drawn when both ImageData and Image are
                // null.
                if (guide.ImageData != null)
                {
                    builder.OpenElement(21, "img");
                    builder.AddAttribute(22, "src", _imageService.DecodeFileBlogPost(guide.ImageData, guide.ContentType));
                    builder.AddAttribute(23, "class", "img-fluid");
                    builder.CloseElement();
                }
                else if (guide.Image != null)
                {
                    builder.OpenElement(24, "img");
                    builder.AddAttribute(25, "src", _imageService.DecodeFileBlogUrl(guide.Image));
                    builder.AddAttribute(26, "class", "img-fluid");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "row");
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "col");
                builder.OpenElement(31, "p");
                builder.AddContent(32, (MarkupString)guide.Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "row");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "col");
                // Entries are picked by GuideId and shown in Id order. The filter scans all
                // entries once per guide, so cost grows with guides times entries.
                foreach (var guideCard in currentGuideCard.Where(c => c.GuideId == guide.Id).OrderBy(c => c.Id).ToList())
                {
                    builder.OpenRegion(37);
                    BuildGuideCard(builder, guideCard);
                    builder.CloseRegion();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Also changes the entry itself: a null CardIDList is replaced with an empty list during
        /// rendering. EditCurrentCard relies on this when it passes the list to the card services
        /// without a null check.
        /// </summary>
        private void BuildGuideCard(RenderTreeBuilder builder, GuideCard guideCard)
        {
            if (guideCard.CardIDList == null)
            {
                guideCard.CardIDList = new List<int>();
            }
            // Result order follows AllCard, not CardIDList, and repeated ids do not repeat cards.
            // Example: CardIDList [5, 5, 3] against AllCard with CardIds [3, 5, 7] yields the
            // cards with ids 3 and 5, in that order. Ids missing from AllCard are dropped.
            var cardList = AllCard.Where(c => guideCard.CardIDList.Exists(d => d == c.CardId)).ToList();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mt-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md");
            builder.OpenComponent<GuideTitle>(8);
            builder.AddComponentParameter(9, "cardList", cardList);
            // NumberOfCard is a free-text string and is handed to the title as typed.
            builder.AddComponentParameter(10, "NumberOfCard", guideCard.NumberOfCard);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-md-4");
            BuildLoadingButton(builder, 13, "btn btn-dark", () => EditCurrentCard(guideCard), content => content.AddContent(0, "Edit Card"));
            builder.CloseElement();
            builder.CloseElement();
            // IsDeckLast false places the deck above the card strip, and true places it after the
            // description. In both places the deck is drawn only when it is present with a
            // non-zero Id.
            if (!guideCard.IsDeckLast && guideCard.Deck != null && guideCard.Deck.Id != 0)
            {
                builder.OpenRegion(14);
                BuildDeck(builder, guideCard);
                builder.CloseRegion();
            }
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "row");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "col");
            // The strip is drawn only when at least one referenced card was found in AllCard.
            if (cardList != null && cardList.Any())
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "row mb-3");
                builder.AddAttribute(21, "style", "border: 1px solid #1c3662; background-color: #020e1a; padding: 8px 5px;");
                foreach (var card in cardList)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "col-sm-1 col-3");
                    builder.AddAttribute(24, "style", "padding: 2px;");
                    builder.OpenComponent<CardViewNoLink>(25);
                    builder.AddComponentParameter(26, "Card", card);
                    // Passes the topic's gameplay slug for the card view. It is null when the
                    // topic has no GameplayType.
                    builder.AddComponentParameter(27, "GameplayRarity", currentItem.GameplayType?.Slug);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(28, "p");
            builder.AddContent(29, (MarkupString)guideCard.Description);
            builder.CloseElement();
            if (guideCard.IsDeckLast && guideCard.Deck != null && guideCard.Deck.Id != 0)
            {
                builder.OpenRegion(30);
                BuildDeck(builder, guideCard);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Callers check only Deck and Deck.Id, so Deck.CharacterSkill must also be loaded or the
        /// Name access throws. The method is static because it reads nothing but the passed entry.
        /// </summary>
        private static void BuildDeck(RenderTreeBuilder builder, GuideCard guideCard)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md-6");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row justify-content-center");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-md text-center");
            builder.OpenComponent<SkillView>(8);
            builder.AddComponentParameter(9, "Name", guideCard.Deck.CharacterSkill.Name);
            builder.AddComponentParameter(10, "Description", guideCard.Deck.CharacterSkill.Description);
            builder.AddComponentParameter(11, "CardList", guideCard.Deck.CharacterSkill.CardList);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<ExampleDeckView>(12);
            builder.AddComponentParameter(13, "DeckId", guideCard.Id);
            builder.AddComponentParameter(14, "Deck", guideCard.Deck);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Two columns hold the guide editor and the card editor, each shown by its own flag. Below
        /// them, Add New Guide shows only while the guide editor is closed. Each Delete button
        /// shows only when its editor holds a saved item (Id not 0), so a new, unsaved item cannot
        /// be deleted.
        /// </summary>
        private void BuildWorkSection(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<br>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.AddAttribute(3, "id", "workSection");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md-4");
            if (IsNewGuide)
            {
                builder.OpenRegion(6);
                BuildNewGuideArea(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md");
            if (IsNewCard)
            {
                builder.OpenRegion(9);
                BuildNewCardArea(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "<br><br>");
            if (!IsNewGuide)
            {
                BuildLoadingButton(builder, 11, "btn btn-success", () => AddNewGuide(), content => content.AddContent(0, "Add New Guide"));
            }
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");
            if (IsNewGuide && newGuide.Id != 0)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "col");
                builder.AddAttribute(16, "style", "text-align: left;");
                BuildLoadingButton(builder, 17, "btn btn-danger", () => DeleteCurrentGuide(), content => content.AddContent(0, "Delete Guide"));
                builder.CloseElement();
            }
            if (IsNewCard && newCard.Id != 0)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "col");
                builder.AddAttribute(20, "style", "text-align:right;");
                BuildLoadingButton(builder, 21, "btn btn-danger", () => DeleteCurrentCard(), content => content.AddContent(0, "Delete Card"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// The image picker sits outside the EditForm, so choosing or clearing an image writes to
        /// newGuide directly, without validation. The form body ignores its EditContext and renders
        /// BuildGuideForm. The Cancel button is outside the form, so it never submits.
        /// </summary>
        private void BuildNewGuideArea(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"row mt-4\" style=\"border-top:1px solid black\"><div class=\"col text-center\"><br>\n<h4>Create new Guide Area</h4></div></div>");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "row");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-md");
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "custom-file-upload");
            builder.OpenComponent<InputFile>(11);
            // OnChange fires when a file is chosen. EditLoadFilesEditor reads the file into
            // newGuide, and the form preview then shows those bytes.
            builder.AddComponentParameter(12, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, EditLoadFilesEditor));
            builder.AddComponentParameter(13, "accept", "image/*");
            builder.CloseComponent();
            builder.AddMarkupContent(14, "<i class=\"ci-cloud-upload\"></i>  Add image");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-md");
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-info");
            // Clear Image calls the service before it clears the local fields.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePicture));
            builder.AddMarkupContent(20, "<i class=\"ci-trash\"></i> Clear Image");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<EditForm>(21);
            builder.AddComponentParameter(22, "Model", newGuide);
            builder.AddComponentParameter(23, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddGuide));
            // The fragment ignores the EditContext argument and always renders BuildGuideForm
            // against the current newGuide.
            builder.AddAttribute(24, "ChildContent", (RenderFragment<EditContext>)(context => BuildGuideForm));
            builder.CloseComponent();
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "btn btn-secondary btn-block");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCreateNewGuide));
            builder.AddContent(28, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// DataAnnotationsValidator checks newGuide against its annotation attributes on submit,
        /// and ValidationSummary lists any failures. AddGuide runs only when validation passes.
        /// </summary>
        private void BuildGuideForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md");
            if (newGuide.ImageData != null)
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "src", _imageService.DecodeFileBlogPost(newGuide.ImageData, newGuide.ContentType));
                builder.AddAttribute(8, "class", "img-fluid");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "src", _imageService.DecodeFileBlogUrl(newGuide.Image));
                builder.AddAttribute(11, "class", "img-fluid");
                builder.CloseElement();
            }
            builder.AddMarkupContent(12, "<p>Name</p>");
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "class", "form-control");
            // Manual two-way binding: value renders the current Name, onchange writes it back, and
            // SetUpdatesAttributeName tells the renderer the browser may change value itself.
            builder.AddAttribute(15, "value", BindConverter.FormatValue(newGuide.Name));
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => newGuide.Name = value, newGuide.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(17, "<p>Số Thứ Tự</p>");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "class", "form-control");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(newGuide.SortOrder));
            // The binder converts the text to int. Text that does not parse leaves SortOrder
            // unchanged, and the box reverts to the last valid value. SortOrder decides the
            // guide's position in BuildGuideList.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => newGuide.SortOrder = value, newGuide.SortOrder));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(22, "<p>Description</p>");
            builder.OpenComponent<RadzenHtmlEditor>(23);
            builder.AddComponentParameter(24, "style", "height: 700px; margin-bottom: 1rem;");
            builder.AddComponentParameter(25, "Value", newGuide.Description);
            builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newGuide.Description = value));
            builder.AddComponentParameter(27, "ValueExpression", (Expression<Func<string>>)(() => newGuide.Description));
            builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildEditorTools);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "<br>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "row");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "col text-center");
            // Id 0 means the buffer came from AddNewGuide, so submitting creates a guide;
            // otherwise it saves the edited one. AddGuide uses the same test.
            if (newGuide.Id == 0)
            {
                builder.AddMarkupContent(34, "<button type=\"submit\" class=\"btn btn-primary btn-block\"><i class=\"ci-add-circle\"></i> Tạo Guide</button>");
            }
            else
            {
                builder.AddMarkupContent(35, "<button type=\"submit\" class=\"btn btn-primary btn-block\"><i class=\"ci-add-circle\"></i> Save</button>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(36, "<br>");
        }

        /// <summary>
        /// Card entry editor. The autocomplete proposes names through OnLoadData, and its Change
        /// event runs OnChangeSelectNewCard to fill ExampleCard. Clicking a result adds it to
        /// SelectedCardList. The form below shows the selection and submits it through AddCard.
        /// </summary>
        private void BuildNewCardArea(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mt-4");
            builder.AddAttribute(2, "style", "border-top:1px solid black");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col text-center");
            builder.AddMarkupContent(5, "<br>");
            builder.OpenElement(6, "h4");
            builder.AddContent(7, "Create new Instruction for ");
            // The heading names the guide that owns the entry. Find returns null when GuideId
            // matches no loaded guide, and null content renders nothing.
            builder.AddContent(8, currentGuideList.Find(c => c.Id == newCard.GuideId)?.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col");
            builder.OpenComponent<RadzenAutoComplete>(17);
            builder.AddComponentParameter(18, "Placeholder", "Nhập tên lá bài..");
            builder.AddComponentParameter(19, "Data", cardSuggestions);
            builder.AddComponentParameter(20, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(21, "TextProperty", "Name");
            builder.AddComponentParameter(22, "LoadData", EventCallback.Factory.Create<LoadDataArgs>(this, OnLoadData));
            builder.AddComponentParameter(23, "FilterOperator", StringFilterOperator.Contains);
            // Waits 1000 ms after typing stops before filtering, which limits suggestion requests
            // while the user is still typing.
            builder.AddComponentParameter(24, "FilterDelay", 1000);
            builder.AddComponentParameter(25, "class", "form-control");
            builder.AddComponentParameter(26, "Style", "margin-bottom:14px;width:100%;line-height: 0.5;padding: 0.3rem 0rem;border-radius: 5px;margin-left:0px;margin-right:0px;font-size:14px");
            // Change delivers the chosen value as an object, and OnChangeSelectNewCard uses its
            // string form as the search text.
            builder.AddComponentParameter(27, "Change", EventCallback.Factory.Create<object>(this, value => OnChangeSelectNewCard(value)));
            builder.AddComponentParameter(28, "Value", searchModel.SearchString);
            builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create<string>(this, value => searchModel.SearchString = value));
            builder.AddComponentParameter(30, "ValueExpression", (Expression<Func<string>>)(() => searchModel.SearchString));
            builder.CloseComponent();
            builder.AddMarkupContent(31, "<p>Chọn lá bài bạn muốn thêm vào deck</p>");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row mt-2");
            builder.AddAttribute(34, "style", " overflow: scroll; max-height: 75vh;");
            foreach (var card in ExampleCard)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "col-sm-3 col-3 text-center");
                // Each click appends the card again with no duplicate check, so clicking a result
                // twice selects it twice.
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectCardToNewGuide(card)));
                builder.AddAttribute(38, "style", "margin-top: 10px; padding-left: 5px; padding-right: 5px;");
                builder.OpenComponent<CardImage>(39);
                builder.AddComponentParameter(40, "src", ImageExtension.GetCDNLink(card.Image));
                builder.AddComponentParameter(41, "alt", currentItem.Name);
                builder.AddComponentParameter(42, "NoLazyLoad", true);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "row");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "col-md");
            builder.OpenComponent<EditForm>(47);
            builder.AddComponentParameter(48, "Model", newCard);
            builder.AddComponentParameter(49, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AddCard));
            builder.AddAttribute(50, "ChildContent", (RenderFragment<EditContext>)(context => BuildCardForm));
            builder.CloseComponent();
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "btn btn-secondary btn-block");
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelCreateNewCard));
            builder.AddContent(54, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses the same validator setup as the guide form. The select bar maps its first item to
        /// false and its second to true for IsDeckLast, matching the placement rule in
        /// BuildGuideCard.
        /// </summary>
        private void BuildCardForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-md");
            builder.AddMarkupContent(6, "<p>Sắp xếp hướng dẫn</p>");
            builder.OpenComponent<RadzenSelectBar<bool>>(7);
            builder.AddComponentParameter(8, "Value", newCard.IsDeckLast);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => newCard.IsDeckLast = value));
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<bool>>)(() => newCard.IsDeckLast));
            builder.AddAttribute(11, "Items", BuildSelectItems("Deck Trước", false, "Deck Sau", true));
            builder.CloseComponent();
            builder.AddMarkupContent(12, "<p>Deck #ID (optional)</p>");
            builder.OpenElement(13, "input");
            builder.AddAttribute(14, "class", "form-control");
            builder.AddAttribute(15, "value", BindConverter.FormatValue(newCard.DeckId));
            // Entered as text and parsed to int. Text that does not parse keeps the previous
            // DeckId.
            builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => newCard.DeckId = value, newCard.DeckId));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(17, "<p>Number Of Card</p>");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "class", "form-control");
            builder.AddAttribute(20, "value", BindConverter.FormatValue(newCard.NumberOfCard));
            // NumberOfCard is a string, so any text is accepted and GuideTitle shows it as typed.
            builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => newCard.NumberOfCard = value, newCard.NumberOfCard));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row mt-2");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            // Clicking a selected card calls RemoveSelectedCard with the same instance that is
            // drawn here.
            foreach (var card in SelectedCardList)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "col-sm-2 p-1");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSelectedCard(card)));
                builder.OpenComponent<CardViewNoLink>(31);
                builder.AddComponentParameter(32, "Card", card);
                builder.AddComponentParameter(33, "TextAligh", "left: unset; right: 106%; bottom: -23%;width: 26vw;");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "<p>Description</p>");
            builder.OpenComponent<RadzenHtmlEditor>(35);
            builder.AddComponentParameter(36, "style", "height: 800px; margin-bottom: 1rem;");
            builder.AddComponentParameter(37, "Value", newCard.Description);
            builder.AddComponentParameter(38, "ValueChanged", EventCallback.Factory.Create<string>(this, value => newCard.Description = value));
            builder.AddComponentParameter(39, "ValueExpression", (Expression<Func<string>>)(() => newCard.Description));
            builder.AddAttribute(40, "ChildContent", (RenderFragment)BuildEditorTools);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(41, "<br>");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "row");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "col text-center");
            // The label switches on newCard.Id, the same test AddCard uses to choose between add
            // and edit.
            if (newCard.Id == 0)
            {
                builder.AddMarkupContent(46, "<button type=\"submit\" class=\"btn btn-primary btn-block\"><i class=\"ci-add-circle\"></i> Tạo Card</button>");
            }
            else
            {
                builder.AddMarkupContent(47, "<button type=\"submit\" class=\"btn btn-primary btn-block\"><i class=\"ci-add-circle\"></i> Save</button>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "<br>");
        }

        /// <summary>
        /// The region gives the caller one sequence slot for the whole button. Creating the
        /// EventCallback with this as receiver makes the component re-render after the clicked task
        /// finishes. BuildWaiting is passed as the content to show while loading.
        /// </summary>
        private void BuildLoadingButton(RenderTreeBuilder builder, int sequence, string cssClass, Func<Task> onClicked, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<LoadingButton>(0);
            builder.AddComponentParameter(1, "class", cssClass);
            builder.AddComponentParameter(2, "Type", ButtonTypes.Button);
            builder.AddComponentParameter(3, "OnClicked", EventCallback.Factory.Create(this, onClicked));
            builder.AddAttribute(4, "Content", content);
            builder.AddAttribute(5, "LoadingContent", (RenderFragment)BuildWaiting);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the two items for a bool select bar. The texts and values are captured by the
        /// returned fragment, so the method can be static.
        /// </summary>
        private static RenderFragment BuildSelectItems(string firstText, bool firstValue, string secondText, bool secondValue) => builder =>
        {
            builder.OpenComponent<RadzenSelectBarItem>(0);
            builder.AddComponentParameter(1, "Text", firstText);
            builder.AddComponentParameter(2, "Value", firstValue);
            builder.CloseComponent();
            builder.OpenComponent<RadzenSelectBarItem>(3);
            builder.AddComponentParameter(4, "Text", secondText);
            builder.AddComponentParameter(5, "Value", secondValue);
            builder.CloseComponent();
        };

        /// <summary>
        /// Every tool uses sequence 0. The loop renders them in array order, and the renderer
        /// matches them by position.
        /// </summary>
        private static void BuildEditorTools(RenderTreeBuilder builder)
        {
            foreach (var tool in EditorTools)
            {
                builder.OpenComponent(0, tool);
                builder.CloseComponent();
            }
        }

        private static void BuildPreloader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Preloader>(0);
            builder.CloseComponent();
        }

        private static void BuildWaiting(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<i class=\"fa fa-spinner fa-spin\"></i> Đợi tí xíu...");
        }
        #endregion
        #region Config
        /// <summary>
        /// Reads the selected file fully into memory. OpenReadStream throws if the file exceeds
        /// maxFileSize, and that exception is not caught here. The bytes and MIME type replace any
        /// earlier upload on newGuide, and the form preview switches to them.
        /// </summary>
        private async Task EditLoadFilesEditor(InputFileChangeEventArgs e)
        {
            using MemoryStream stream = new MemoryStream();

            await e.File
                .OpenReadStream(maxFileSize)
                .CopyToAsync(stream);

            byte[] imageByte = stream.ToArray();
            string contentType = e.File.ContentType;
            newGuide.ImageData = imageByte;
            newGuide.ContentType = contentType;
            stream.Dispose();
        }

        /// <summary>
        /// The service runs first, so if it throws the local image fields stay as they were. On
        /// success all three fields are cleared, and the preview falls back to DecodeFileBlogUrl
        /// with a null Image.
        /// </summary>
        public async Task RemovePicture()
        {
            await _guideService.RemoveImage(newGuide);
            newGuide.ImageData = null;
            newGuide.ContentType = null;
            newGuide.Image = null;
        }

        /// <summary>
        /// Checks presence by CardId but removes with List.Remove, which deletes only the first
        /// matching element. A card selected twice needs two clicks. Example: [A, B, A] becomes [B,
        /// A] after one click on A. Nothing is awaited, so the method finishes synchronously.
        /// </summary>
        public async Task RemoveSelectedCard(Card card)
        {
            if (SelectedCardList.Exists(c => c.CardId == card.CardId))
            {
                SelectedCardList.Remove(card);
            }
        }
        #endregion
        #region Suport

        /// <summary>
        /// Saves the public and pinned flags set in BuildTopic. Setting IsLoading and calling
        /// StateHasChanged shows the preloader at once. The related objects are set to null before
        /// the edit call so only the topic itself is sent, and GetData restores them. If the call
        /// throws, they stay null until the next reload, which hides the Game and Archetype boxes
        /// and sends card searches down the regular path.
        /// </summary>
        public async Task OnChangeSelectPublic()
        {
            try
            {
                IsLoading = true;
                StateHasChanged();
                currentItem.CustomUser = null;
                currentItem.DeckArchetype = null;
                currentItem.GameplayType = null;
                await _guideService.EditGuideTopic(currentItem);
                await GetData();
                StateHasChanged();
                // The success message runs only after the save and the reload both finish. Any
                // exception before it goes to the failure message, and the finally block clears
                // IsLoading in both outcomes.
                await JSRuntime.InvokeVoidAsync("AddingSuccess");
            }
            catch (Exception)
            {
                await JSRuntime.InvokeVoidAsync("SomethingWentWrong");
            }
            finally
            {
                IsLoading = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Closes the guide editor and clears the search and the card selection. When the buffer
        /// held an existing guide, unsaved form edits stay on that listed object until the next
        /// GetData.
        /// </summary>
        private void CancelCreateNewGuide()
        {
            newGuide = new Guide();
            IsNewGuide = false;
            searchModel = new Search();
            SelectedCardList = new List<Card>();
        }

        /// <summary>
        /// Closes the entry editor the same way. Edits to an existing entry stay on the rendered
        /// object until GetData replaces currentGuideCard.
        /// </summary>
        private void CancelCreateNewCard()
        {
            newCard = new GuideCard();
            IsNewCard = false;
            searchModel = new Search();
            SelectedCardList = new List<Card>();
        }

        /// <summary>
        /// Appends without checking for duplicates. AddCard keeps this order, repeats included, in
        /// CardIDList.
        /// </summary>
        private void SelectCardToNewGuide(Card card)
        {
			SelectedCardList.Add(card);
        }

		/// <summary>
		/// Runs when the autocomplete value changes, and value must be non-null because ToString is
		/// called on it directly. Blank text does nothing. Otherwise the text is lowercased, passed
		/// through NameUltilities.FixName and sent to the rush or regular search. ExampleCard is
		/// replaced only when results come back, so a search with no hits keeps the previous
		/// results on screen.
		/// </summary>
		private  async Task OnChangeSelectNewCard(object value)
		{
			string searchString = value.ToString();
			if (!string.IsNullOrEmpty(searchString) && !string.IsNullOrWhiteSpace(searchString))
			{
				_elementIsLoading = true;
				// Awaiting the delay yields before StateHasChanged and the search call run.
				await Task.Delay(1);
				StateHasChanged();
				searchModel.SearchString = searchString;
				// A null GameplayType makes the condition false, so topics without a gameplay use
				// the regular card search. Only slugs containing "rush-duel" take the rush path.
				if ((currentItem.GameplayType?.Slug.Contains("rush-duel") ?? false))
				{
					var Cards = await _cardService.GetSearchRushCard(InterfaceService.Services.NameUltilities.FixName(searchString.ToLower()));
					if (Cards.Any())
					{
						ExampleCard = Cards.ToList();
					}
				}
				else
				{
					var Cards = await _cardService.GetSearchCard(InterfaceService.Services.NameUltilities.FixName(searchString.ToLower()));
					if (Cards.Any())
					{
						ExampleCard = Cards.ToList();
					}
				}
				_elementIsLoading = false;
			}
		}

        /// <summary>
        /// Deletes the guide in the buffer, which BuildWorkSection offers only for a saved guide.
        /// Related objects are cleared first so only the guide itself goes to the service. On
        /// success the editor closes and the page reloads. On failure the editor stays open with
        /// its data and a message is shown.
        /// </summary>
        public async Task DeleteCurrentGuide()
        {
            try
            {
                await Task.Delay(1);
                StateHasChanged();
                newGuide.GuideTopic = null;
                newGuide.GuideCard = null;
                await _guideService.DeleteGuide(newGuide);
                newGuide = new Guide();
                IsNewGuide = false;
                searchModel = new Search();
                SelectedCardList = new List<Card>();
                await GetData();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await JSRuntime.InvokeVoidAsync("SomethingWentWrong");
                ex.ToString();
            }
        }

        /// <summary>
        /// Same flow for the entry buffer: its guide, topic and deck objects and the deck card list
        /// are cleared before the delete, then the editor closes and the page reloads.
        /// </summary>
        public async Task DeleteCurrentCard()
        {
            try
            {
                await Task.Delay(1);
                StateHasChanged();
                newCard.Guide = null;
                newCard.GuideTopic = null;
                newCard.Deck = null;
                newCard.DeckCardList = null;
                await _guideService.DeleteGuideCard(newCard);
                newCard = new GuideCard();
                IsNewCard = false;
                searchModel = new Search();
                SelectedCardList = new List<Card>();
                await GetData();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                await JSRuntime.InvokeVoidAsync("SomethingWentWrong");
                ex.ToString();
            }
        }

        /// <summary>
        /// Runs after the form has validated. Id 0 creates the guide, with the GuideTopicId set by
        /// AddNewGuide. A non-zero Id edits the guide after clearing GuideTopic and GuideCard.
        /// Because the buffer may be the listed object, that clearing also affects the displayed
        /// guide until GetData replaces the list. Editor and selections are reset only after a
        /// successful call, so a failure keeps them for a retry.
        /// </summary>
        public async Task AddGuide()
        {
            try
            {
                if (newGuide.Id == 0)
                {
                    await _guideService.AddGuide(newGuide);
                }
                else
                {
                    newGuide.GuideTopic = null;
                    newGuide.GuideCard = null;
                    await _guideService.EditGuide(newGuide);
                }
                newGuide = new Guide();
                IsNewGuide = false;
                searchModel = new Search();
                SelectedCardList = new List<Card>();
                await GetData();
            }
            catch (Exception ex)
            {
                ex.ToString();
                await JSRuntime.InvokeVoidAsync("SomethingWentWrong");
            }
        }

        /// <summary>
        /// Selected cards replace CardIDList only when at least one is selected. With none
        /// selected, CardIDList keeps its current value; for an edited entry that is its stored
        /// list, so removing every selected card does not clear it. Example: selecting cards with
        /// CardIds 7, 2, 7 sends [7, 2, 7].
        /// </summary>
        public async Task AddCard()
        {
            try
            {
                if (SelectedCardList.Any())
                {
                    newCard.CardIDList = SelectedCardList.Select(c => c.CardId).ToList();
                }
                if (newCard.Id == 0)
                {
                    await _guideService.AddGuideCard(newCard);
                }
                else
                {
                    newCard.Deck = null;
                    newCard.DeckCardList = null;
                    newCard.Guide = null;
                    newCard.GuideTopic = null;
                    newCard.Deck = null;
                    newCard.DeckCardList = null;

                    await _guideService.EditGuideCard(newCard);
                }
                newCard = new GuideCard();
                IsNewCard = false;
                searchModel = new Search();
                SelectedCardList = new List<Card>();

                await GetData();
            }
            catch (Exception ex)
            {
                ex.ToString();
                await JSRuntime.InvokeVoidAsync("SomethingWentWrong");
            }
        }

        /// <summary>
        /// Sets up a blank guide tied to the current topic. The first StateHasChanged runs after
        /// the yield, and the second renders the opened editor. Then the ScrollToWorkSection
        /// JavaScript function is called.
        /// </summary>
        private async Task AddNewGuide()
        {
            await Task.Delay(1);
            StateHasChanged();
            newGuide = new Guide();
            newGuide.GuideTopicId = currentItem.Id;
            IsNewGuide = true;
            searchModel = new Search();
            SelectedCardList = new List<Card>();
            StateHasChanged();
            await JSRuntime.InvokeVoidAsync("ScrollToWorkSection");
        }

        /// <summary>
        /// Works like AddNewGuide for an entry, linking it to the clicked guide and the topic
        /// through GuideId and GuideTopicId.
        /// </summary>
        private async Task AddNewCard(Guide guide)
        {
            await Task.Delay(1);
            StateHasChanged();
            newCard = new GuideCard();
            newCard.GuideId = guide.Id;
            newCard.GuideTopicId = currentItem.Id;
            IsNewCard = true;
            searchModel = new Search();
            SelectedCardList = new List<Card>();
            StateHasChanged();
            await JSRuntime.InvokeVoidAsync("ScrollToWorkSection");
        }

        /// <summary>
        /// Loads the entry's selected cards as full Card objects so the editor can show them.
        /// CardIDList is non-null here because BuildGuideCard replaced any null list when it
        /// rendered this entry's button. The card service is picked with the same rush-duel slug
        /// test as the search.
        /// </summary>
        private async Task EditCurrentCard(GuideCard card)
        {
            await Task.Delay(1);
            StateHasChanged();
            newCard = card;
            var cardIDList = newCard.CardIDList;
            var cardList = new List<Card>();
            if (currentItem.GameplayType?.Slug.Contains("rush-duel") ?? false)
            {
                cardList = await _cardService.GetRushCardByCardIdList(cardIDList);

            }
            else
            {
                cardList = await _cardService.GetCardByCardIdList(cardIDList);
            }
            // ToList gives the editor its own list, so removing selections does not change the
            // list the service returned.
            SelectedCardList = cardList.ToList();
            IsNewCard = true;
            searchModel = new Search();
            StateHasChanged();
            await JSRuntime.InvokeVoidAsync("ScrollToWorkSection");
        }

        /// <summary>
        /// Edits the listed guide object directly and needs no lookups. The guide's image stays as
        /// loaded until an upload or Clear Image changes it.
        /// </summary>
        private async Task EditCurrentGuide(Guide guide)
        {
            await Task.Delay(1);
            StateHasChanged();
            newGuide = guide;
            IsNewGuide = true;
            searchModel = new Search();
            StateHasChanged();
            await JSRuntime.InvokeVoidAsync("ScrollToWorkSection");
        }

		/// <summary>
		/// Data loads after the first render, so the first frame shows the preloader.
		/// activateScrollNav runs once, after that first load, and the explicit StateHasChanged is
		/// what replaces the preloader with the content.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (firstRender)
			{
				await GetData();
				IsLoading = false;
				StateHasChanged();
                await JSRuntime.InvokeVoidAsync("activateScrollNav");
            }
		}

		private void NewGameSelect(object value)
		{

		}

		/// <summary>
		/// Supplies autocomplete suggestions for the typed filter, from the rush or regular
		/// suggestion service by the same slug test. A blank filter leaves the previous
		/// suggestions. InvokeAsync(StateHasChanged) re-renders so the autocomplete receives the
		/// new Data list.
		/// </summary>
		private async Task OnLoadData(LoadDataArgs args)
		{
			if (!string.IsNullOrWhiteSpace(args.Filter))
			{
				if (currentItem.GameplayType?.Slug.Contains("rush-duel") ?? false)
				{
					cardSuggestions = await _cardSuggestionService.SearchRushCardSuggestion(args.Filter);
				}
				else
				{
					cardSuggestions = await _cardSuggestionService.SearchCardSuggestion(args.Filter);
				}

				await InvokeAsync(StateHasChanged);
			}
		}

		/// <summary>
		/// Reloads all page state. The topic is fetched first, and if it is null the rest is
		/// skipped, so the no-item message appears once IsLoading is false. Otherwise the details
		/// call provides the guides (sorted here), all entries and their referenced cards. The
		/// signed-in user is then looked up by email. IsLoading is cleared at the end without a
		/// re-render, which is left to the caller or to the event that triggered the call.
		/// </summary>
		public async Task GetData()
        {
            await Task.Delay(1);
            IsLoading = true;
            currentItem = await _guideService.GetSingleGuideTopicServerById(id, true);
            if (currentItem != null)
            {
                // IsLoading is true at this point, so this mid-load render shows the preloader
                // while the details are fetched.
                StateHasChanged();
                var maindata = await _guideService.GetGuideDetailsPageByGuideTopicId(id);
                currentGuideList = maindata.GuideList.OrderBy(c => c.SortOrder).ToList();

                currentGuideCard = maindata.GuideCardList;

                AllCard = maindata.CardList;

                // The provider's result deconstructs into an authenticated flag and an email. When
                // the user is not authenticated, User keeps its previous value.
                var (isAuthenticated, email) = await AuthenticationStateProvider.GetAuthenticationStateAsync();
                if (isAuthenticated)
                {
                    User = await _userService.GetSingleUserByEmail(email);
                }
            }
            IsLoading = false;
        }
        #endregion

    }
}
