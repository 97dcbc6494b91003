/*
 * Base for the page and service tests. It starts the real app through WebApplicationFactory on a
 * new temp folder with its own SQLite file and upload folder. bUnit resolves any service it lacks
 * from a scope of that app, so pages and tests share the app's registrations and data. Helpers
 * open the management page once it has loaded, click buttons by text and add guides to topic 1,
 * and disposal shuts the app down.
 */
using Bunit;
using InterfaceService.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Radzen;
using YGOVN2.Shared;
using Page = ManageGuideDetails.ManageGuideDetails;

namespace YGOVN.Tests
{
    // Renders the pages on the services that Program.cs registers, over a new seeded SQLite file.
    public abstract class SiteTest : BunitContext
    {
        /// <summary>
        /// Starts missing; the app's startup creates it.
        /// </summary>
        protected readonly string UploadPath;
        protected readonly WebApplicationFactory<Program> Factory;

        protected SiteTest()
        {
            // xUnit makes a new instance per test, so each test gets its own folder, database and
            // uploads.
            var dir = Directory.CreateTempSubdirectory("ygovn").FullName;
            UploadPath = Path.Combine(dir, "uploads");
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
                .UseSetting("ConnectionStrings:DefaultConnection", "Data Source=" + Path.Combine(dir, "test.db"))
                .UseSetting("UploadPath", UploadPath));
            // Radzen's services take the test's NavigationManager and JSRuntime.
            Services.AddRadzenComponents();
            // One scope is taken for the whole test, so every resolved service comes from that
            // scope.
            Services.AddFallbackServiceProvider(Factory.Services.CreateScope().ServiceProvider);
            // JS calls that were not set up return defaults rather than throwing; tests check
            // calls with VerifyInvoke.
            JSInterop.Mode = JSRuntimeMode.Loose;
            // A loaded CI machine renders the first queries slowly.
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        }

        protected IGuideService Guides => Services.GetRequiredService<IGuideService>();

        protected IRenderedComponent<Page> Open(int id)
        {
            var cut = Render<Page>(ps => ps.Add(p => p.id, id));
            // The page calls activateScrollNav once its data is loaded.
            Assert.True(SpinWait.SpinUntil(() => JSInterop.Invocations.Any(i => i.Identifier == "activateScrollNav"), 10000));
            // The preloader leaves once loading ends; only then are buttons and content there.
            cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".preloader")));
            return cut;
        }

        protected static void Click(IRenderedComponent<Page> cut, string text)
        {
            // Waits until the button exists, then clicks it on the renderer's dispatcher and
            // blocks until the handler returns.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("button"), b => b.TextContent.Trim() == text));
            cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click()).Wait();
        }

        protected async Task<Guide> AddGuide(string name, int sortOrder = 0)
        {
            // Always under topic 1. The service fills guide.Id on save, which callers use for
            // guide cards.
            var guide = new Guide { Name = name, SortOrder = sortOrder, GuideTopicId = 1 };
            await Guides.AddGuide(guide);
            return guide;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposed after bUnit's context, which holds services from this factory's scope.
            Factory.Dispose();
        }
    }
}
