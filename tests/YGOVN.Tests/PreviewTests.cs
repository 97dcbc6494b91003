/*
 * Checks the guide preview page two ways. Over HTTP, the test client gets the server-prerendered
 * HTML, which is parsed with AngleSharp. Through bUnit, the interactive component is rendered
 * against the same services. Covered are the title and meta text, guide links and their ordering,
 * whether the deck comes before or after the text, example decks, persisted prerender state, the
 * 404 redirect for users without sign-in or role, and the card dialog that depends on screen
 * width.
 */
using AngleSharp.Html.Parser;
using Bunit;
using InterfaceService.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Preview = ManageGuideDetails.ManageGuideDetailsPreview;

namespace YGOVN.Tests
{
    public class PreviewTests : SiteTest
    {
        /// <summary>
        /// Waits until the given text appears, since the component loads its data asynchronously.
        /// </summary>
        private IRenderedComponent<Preview> Render(int id, string shown)
        {
            var cut = Render<Preview>(ps => ps.Add(p => p.id, id));
            cut.WaitForAssertion(() => Assert.Contains(shown, cut.Markup));
            return cut;
        }

        [Fact]
        public async Task Prerendered_ShowsMetaGuidesDecksInIsDeckLastOrder_ExampleDecksUnlessSpecial()
        {
            // Sort orders 1 and 2 fix the order of the links and sections.
            var intro = await AddGuide("Intro", 1);
            var combo = await AddGuide("Combo", 2);
            await Guides.AddGuideCard(new() { GuideId = intro.Id, GuideTopicId = 1, DeckId = 1, CardIDList = new() { 5 }, Description = "Text one" });
            // IsDeckLast puts this card's text before its deck; the other card shows its deck
            // first.
            await Guides.AddGuideCard(new() { GuideId = combo.Id, GuideTopicId = 1, DeckId = 2, IsDeckLast = true, CardIDList = new() { 6 }, Description = "Text two" });
            var client = Factory.CreateClient();
            var doc = new HtmlParser().ParseDocument(await client.GetStringAsync("/manage/guide/preview/details/1"));

            Assert.Equal("Hướng dẫn Blue-Eyes | Hướng dẫn chơi Archetype Hướng dẫn Blue-Eyes", doc.Title);
            Assert.Equal("Hướng dẫn Blue-Eyes. Blue-Eyes. Rồng Trắng Mắt Xanh. Cách chơi Blue-Eyes trong Duel Links. | Yu-Gi-Oh! Việt Nam | YGO Việt Nam",
                doc.QuerySelector("meta[name=description]").GetAttribute("content"));
            var links = doc.QuerySelectorAll("a.text-primary");
            Assert.Equal(new[] { "1/ Intro", "2/ Combo" }, links.Select(a => a.TextContent));
            // Each link's onclick names the section id of its guide.
            Assert.Contains("guide-id-" + combo.Id, links[1].GetAttribute("onclick"));
            var first = doc.GetElementById("guide-id-" + intro.Id).TextContent;
            var second = doc.GetElementById("guide-id-" + combo.Id).TextContent;
            Assert.True(first.IndexOf("Deck: Blue-Eyes Stone") < first.IndexOf("Text one"));
            Assert.True(second.IndexOf("Text two") < second.IndexOf("Deck: Blue-Eyes Sage"));
            Assert.Contains("Dark Magician Girl", second);
            Assert.Contains("Deck mẫu", doc.Body.TextContent);

            await Guides.AddGuide(new() { Name = "Rush", GuideTopicId = 2 });
            // Topic 2 has no example decks in the seed, so the section heading is missing.
            Assert.DoesNotContain("Deck mẫu", await client.GetStringAsync("/manage/guide/preview/details/2"));
        }

        [Fact]
        public async Task InteractivePage_TakesPersistedData_InsteadOfLoadingAgain()
        {
            var state = AddBunitPersistentComponentState();
            await AddGuide("Intro");
            Render(1, "1/ Intro");
            // Saves the first render's data into the persistent state; the database changes made
            // after this must not show.
            state.TriggerOnPersisting();
            var topic = await Guides.GetSingleGuideTopicServerById(1, false);
            topic.Name = "Renamed";
            await Guides.EditGuideTopic(topic);
            await Guides.AddGuide(new() { Name = "Later", GuideTopicId = 1 });

            // Topic name and guides are still the old ones, so the second render read the
            // persisted state rather than the database.
            var cut = Render(1, "1/ Intro");
            Assert.Contains("Hướng dẫn Blue-Eyes", cut.Markup);
            Assert.DoesNotContain("Later", cut.Markup);
        }

        [Fact]
        public async Task SignedOutOrWithoutRole_GoesTo404()
        {
            // An empty email signs the settings provider out; the client follows the redirect, so
            // RequestUri is the final /404.
            using var signedOut = Factory.WithWebHostBuilder(b => b.UseSetting("SignIn:Email", ""));
            var response = await signedOut.CreateClient().GetAsync("/manage/guide/preview/details/1");
            Assert.Equal("/404", response.RequestMessage.RequestUri.AbsolutePath);
            Assert.Contains("Không tìm thấy trang.", await response.Content.ReadAsStringAsync());

            // Signed in, but with an empty role.
            using var noRole = Factory.WithWebHostBuilder(b => b.UseSetting("SignIn:Role", ""));
            response = await noRole.CreateClient().GetAsync("/manage/guide/preview/details/1");
            Assert.Equal("/404", response.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public async Task CardClick_OpensDialogOnNarrowScreenOnly_UnknownIdHasNoGuide()
        {
            var guide = await AddGuide("Intro");
            await Guides.AddGuideCard(new() { GuideId = guide.Id, GuideTopicId = 1, CardIDList = new() { 5 } });
            // At width 1024 a card click opens no dialog; at 400 it does.
            JSInterop.Setup<double>("GetScreenWidth").SetResult(1024);
            var cut = Render(1, "1/ Intro");
            await cut.InvokeAsync(() => cut.Find("article .col-3").Click());
            Assert.Empty(cut.FindAll(".modal-dialog"));

            JSInterop.Setup<double>("GetScreenWidth").SetResult(400);
            await cut.InvokeAsync(() => cut.Find("article .col-3").Click());
            var dialog = cut.WaitForElement(".modal-dialog");
            Assert.Contains("Thông tin lá bài", dialog.TextContent);
            Assert.Contains("Dark Magician", dialog.QuerySelector(".card-modal").TextContent);
            cut.FindAll("button").First(b => b.TextContent == "Đóng").Click();
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".modal-dialog")));

            var unknown = Render(999, "Không có bài hướng dẫn.");
            // An unknown id leaves currentItem null and shows the no-guide text.
            unknown.WaitForAssertion(() => Assert.Null(unknown.Instance.currentItem));
        }
    }
}
