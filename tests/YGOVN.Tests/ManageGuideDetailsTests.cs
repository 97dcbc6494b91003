/*
 * Drives the guide management page through bUnit against the app's real services and a seeded
 * database. Each test opens a topic with Open, clicks buttons by their text with Click, and checks
 * both the markup and what the service reads back. Together they cover publishing a topic, adding,
 * editing and deleting guides with their images, and searching, selecting, saving and deleting
 * guide cards for ordinary and rush topics.
 */
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Radzen.Blazor;
using YGOVN2.Shared;

namespace YGOVN.Tests
{
    public class ManageGuideDetailsTests : SiteTest
    {
        [Fact]
        public void OpenTopic_ShowsTopicAndGuides_OrNoItem()
        {
            var cut = Open(1);
            Assert.Contains("Hướng dẫn Blue-Eyes", cut.Markup);
            // The read-only inputs show the topic's game and archetype; the test expects them
            // fixed.
            Assert.Equal(new[] { "Duel Links", "Blue-Eyes" }, cut.FindAll("input[readonly]").Select(e => e.GetAttribute("value")));
            // An id with no topic renders the empty message instead of failing.
            Assert.Contains("There is no item.", Open(999).Markup);
        }

        [Fact]
        public async Task Publish_StoresFlags_KeepsGameAndArchetype()
        {
            var cut = Open(1);
            // The first button of each of the two select bars; after saving, the test expects both
            // IsPublic and IsAttached to be true.
            cut.FindAll(".rz-selectbar")[0].QuerySelectorAll("button")[0].Click();
            cut.FindAll(".rz-selectbar")[1].QuerySelectorAll("button")[0].Click();
            Click(cut, "Save");
            cut.WaitForAssertion(() => JSInterop.VerifyInvoke("AddingSuccess"));
            // Reads back with details so that the game and archetype names can be compared.
            var topic = await Guides.GetSingleGuideTopicServerById(1, true);
            Assert.True(topic.IsPublic && topic.IsAttached);
            Assert.Equal("Duel Links", topic.GameplayType.Name);
            Assert.Equal("Blue-Eyes", topic.DeckArchetype.Name);
        }

        [Fact]
        public void AddGuide_StoresImage_ListsInSortOrder_RefusesEmptyName()
        {
            var cut = Open(1);
            Click(cut, "Add New Guide");
            cut.WaitForElement("form");
            // An HTML upload is refused by StoreImage, the page reports it through
            // SomethingWentWrong, and no file is written.
            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("<script></script>", "a.html", contentType: "text/html"));
            cut.FindAll("form input.form-control")[0].Change("Combo");
            cut.Find("form").Submit();
            cut.WaitForAssertion(() => JSInterop.VerifyInvoke("SomethingWentWrong"));
            Assert.Empty(Directory.GetFiles(UploadPath));
            cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(new byte[] { 1, 2, 3 }, "a.png", contentType: "image/png"));
            // Before saving, the chosen image is shown as a base64 data URL.
            cut.WaitForAssertion(() => Assert.StartsWith("data:image/png;base64,", cut.Find("#workSection img").GetAttribute("src")));
            cut.FindAll("form input.form-control")[0].Change("Combo");
            // The second input is the sort order.
            cut.FindAll("form input.form-control")[1].Change("2");
            cut.Find("form").Submit();
            cut.WaitForAssertion(() => Assert.Single(Directory.GetFiles(UploadPath)));

            Click(cut, "Add New Guide");
            cut.WaitForElement("form").Submit();
            cut.WaitForAssertion(() => Assert.Contains("The Name field is required.", cut.Markup));
            cut.FindAll("form input.form-control")[0].Change("Intro");
            cut.FindAll("form input.form-control")[1].Change("1");
            cut.Find("form").Submit();

            // Intro was added after Combo but lists first, because its sort order 1 comes before
            // 2.
            cut.WaitForAssertion(() => Assert.Equal(new[] { "Intro - (Số Thứ Tự 1)", "Combo - (Số Thứ Tự 2)" },
                cut.FindAll("h5:not(.guide-title)").Select(e => e.TextContent)));
            Assert.Contains("src=\"/uploads/", cut.Markup);
        }

        [Fact]
        public async Task EditAndDeleteGuide_ClearsImageFile_DeletesItsGuideCards()
        {
            // Added through the service with bytes, so StoreImage writes one file before the page
            // opens.
            var guide = new Guide { Name = "Combo", GuideTopicId = 1, ImageData = new byte[] { 1 }, ContentType = "image/png" };
            await Guides.AddGuide(guide);
            await Guides.AddGuideCard(new GuideCard { GuideId = guide.Id, GuideTopicId = 1, CardIDList = new() { 5 } });
            var cut = Open(1);

            Click(cut, "Edit Guide Combo");
            cut.WaitForElement("form");
            // Done on the renderer's dispatcher and waited on, so the new name is bound before
            // Clear Image is clicked.
            cut.InvokeAsync(() => cut.FindAll("form input.form-control")[0].Change("Combo 2")).Wait();
            Click(cut, "Clear Image");
            cut.Find("form").Submit();
            // SortOrder was never set, so it shows as 0.
            cut.WaitForAssertion(() => Assert.Contains("Combo 2 - (Số Thứ Tự 0)", cut.Markup));
            // Clearing the image and saving deletes the uploaded file and nulls Image.
            Assert.Empty(Directory.GetFiles(UploadPath));
            Assert.Null((await Guides.GetGuideDetailsPageByGuideTopicId(1)).GuideList.Single().Image);

            Click(cut, "Edit Guide Combo 2");
            Click(cut, "Delete Guide");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Combo 2", cut.Markup));
            var page = await Guides.GetGuideDetailsPageByGuideTopicId(1);
            Assert.Empty(page.GuideList);
            // The guide card added with the guide goes too.
            Assert.Empty(page.GuideCardList);
        }

        [Fact]
        public async Task AddGuideCard_SearchesSelectsAndSavesWithDeck()
        {
            await AddGuide("Combo");
            var cut = Open(1);
            Click(cut, "Add New Card");
            cut.WaitForElement("form");
            var search = cut.FindComponent<RadzenAutoComplete>();
            // Called directly, as the autocomplete would call it for the typed filter.
            await cut.InvokeAsync(() => search.Instance.LoadData.InvokeAsync(new LoadDataArgs { Filter = "magic" }));
            Assert.Equal(new[] { "Dark Magician", "Dark Magician Girl" }, ((IEnumerable<CardSuggestion>)search.Instance.Data).Select(c => c.Name));
            // Choosing a name fills the work section with the matching cards.
            await cut.InvokeAsync(() => search.Instance.Change.InvokeAsync("Dark Magician"));
            cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("#workSection .col-sm-3").Count));
            cut.FindAll("#workSection .col-sm-3")[0].Click();
            cut.FindAll("#workSection .col-sm-3")[1].Click();
            // Clicking the second selected card removes it from the selection, leaving Dark
            // Magician.
            cut.FindAll("form .col-sm-2")[1].Click();
            Assert.Single(cut.FindAll("form .col-sm-2"));

            // With Deck Sau chosen, the skill text renders after the description, as the later
            // asserts check.
            cut.Find("form").QuerySelectorAll("button").First(b => b.TextContent == "Deck Sau").Click();
            cut.FindAll("form input.form-control")[0].Change("1");
            // The first input is the deck id and the second the number shown in the title as (3).
            cut.FindAll("form input.form-control")[1].Change("3");
            await cut.InvokeAsync(() => cut.FindComponent<RadzenHtmlEditor>().Instance.ValueChanged.InvokeAsync("<p>Mở đầu</p>"));
            cut.Find("form").Submit();

            cut.WaitForAssertion(() => Assert.Contains("Dark Magician", cut.Find(".guide-title").TextContent));
            Assert.Contains("(3)", cut.Find(".guide-title").TextContent);
            Assert.Contains("Skill: Destiny Draw", cut.Markup);
            Assert.True(cut.Markup.IndexOf("Skill: Destiny Draw") > cut.Markup.IndexOf("Mở đầu"));
            var saved = (await Guides.GetGuideDetailsPageByGuideTopicId(1)).GuideCardList.Single();
            // The card id and deck id are stored on the guide card.
            Assert.Equal(new List<int> { 5 }, saved.CardIDList);
            Assert.Equal(1, saved.DeckId);
        }

        [Fact]
        public async Task RushTopic_SuggestsAndSearchesRushCardsOnly()
        {
            // Topic 2 takes rush cards: both suggestions and search give the rush Blue-Eyes only.
            await Guides.AddGuide(new Guide { Name = "Rush", GuideTopicId = 2 });
            var cut = Open(2);
            Click(cut, "Add New Card");
            cut.WaitForElement("form");
            var search = cut.FindComponent<RadzenAutoComplete>();
            await cut.InvokeAsync(() => search.Instance.LoadData.InvokeAsync(new LoadDataArgs { Filter = "blue" }));
            Assert.Equal(new[] { "Blue-Eyes White Dragon" }, ((IEnumerable<CardSuggestion>)search.Instance.Data).Select(c => c.Name));
            await cut.InvokeAsync(() => search.Instance.Change.InvokeAsync("Blue-Eyes White Dragon"));
            cut.WaitForAssertion(() => Assert.Single(cut.FindAll("#workSection .col-sm-3")));
            cut.Find("#workSection .col-sm-3").Click();
            cut.Find("form").Submit();
            // Result blocks inside the retried assertion until the read finishes.
            cut.WaitForAssertion(() => Assert.Equal(new List<int> { 102 }, Guides.GetGuideDetailsPageByGuideTopicId(2).Result.GuideCardList.Single().CardIDList));
        }

        [Fact]
        public async Task EditAndDeleteGuideCard_BringsBackSelectedCards()
        {
            var guide = await AddGuide("Combo");
            await Guides.AddGuideCard(new GuideCard { GuideId = guide.Id, GuideTopicId = 1, CardIDList = new() { 5 } });
            var cut = Open(1);

            Click(cut, "Edit Card");
            // Editing reloads the saved card ids as selected cards.
            cut.WaitForAssertion(() => Assert.Equal("Dark Magician", cut.Find("form .col-sm-2 b").TextContent));
            var search = cut.FindComponent<RadzenAutoComplete>();
            await cut.InvokeAsync(() => search.Instance.Change.InvokeAsync("Sage with Eyes of Blue"));
            cut.WaitForAssertion(() => cut.Find("#workSection .col-sm-3").Click());
            cut.Find("form").Submit();
            // The title joins the selected card names with a comma.
            cut.WaitForAssertion(() => Assert.Equal("Dark Magician, Sage with Eyes of Blue", cut.Find(".guide-title").TextContent.Trim()));

            Click(cut, "Edit Card");
            Click(cut, "Delete Card");
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".guide-title")));
            Assert.Empty((await Guides.GetGuideDetailsPageByGuideTopicId(1)).GuideCardList);
        }

        [Fact]
        public void BackToList_ListsTopicsLinkingToTheirPages()
        {
            var cut = Open(1);
            // The back link and the preview link both point to the managed topic.
            Assert.Equal("/manage/guides", cut.Find("a.btn").GetAttribute("href"));
            Assert.NotNull(cut.Find("a[href='/manage/guide/preview/details/1']"));
            var list = Render<YGOVN2.Client.Pages.ManageGuides>();
            // The list page links each seeded topic to its details page.
            list.WaitForAssertion(() => Assert.Equal(new[] { "/manage/guide/details/1", "/manage/guide/details/2" },
                list.FindAll("td a").Select(a => a.GetAttribute("href"))));
        }
    }
}
