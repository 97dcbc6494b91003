/*
 * Builds the web app: Razor components with interactive server rendering, Radzen, an SQLite
 * context factory, and the site's services. Before serving, it creates and seeds the database and
 * makes sure the upload folder exists. That folder is then served at /uploads, next to the static
 * assets and the component routes, which also cover the two guide-details page assemblies. The
 * tests start this same setup through WebApplicationFactory with their own connection string and
 * upload path.
 */
using InterfaceService.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using Radzen;
using Stubs;
using YGOVN_Web.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the assets of the referenced libraries (Radzen, blazor.web.js) when run from the build output.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();
// A factory rather than a scoped context, because GuideService opens a fresh context for each
// call.
builder.Services.AddDbContextFactory<YgovnContext>(options => options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));

// The UploadPath setting is taken relative to the content root. An absolute setting, as in the
// tests, replaces the root entirely in Path.Combine.
var uploadPath = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["UploadPath"]);
// PhysicalFileProvider needs the folder to exist. CreateDirectory does nothing when the folder is
// already there.
Directory.CreateDirectory(uploadPath);
// Built by hand because the constructor takes the upload path as a plain string.
builder.Services.AddScoped(sp => new GuideService(sp.GetRequiredService<IDbContextFactory<YgovnContext>>(), uploadPath));
// Resolving through the concrete registration gives both interfaces the same instance within a
// scope.
builder.Services.AddScoped<IGuideService>(sp => sp.GetRequiredService<GuideService>());
builder.Services.AddScoped<IDeckService>(sp => sp.GetRequiredService<GuideService>());
builder.Services.AddScoped<CardService>();
builder.Services.AddScoped<ICardService>(sp => sp.GetRequiredService<CardService>());
builder.Services.AddScoped<ICardSuggestionService>(sp => sp.GetRequiredService<CardService>());
builder.Services.AddScoped<IUserService, UserService>();
builder.Services.AddScoped<IImageService, ImageService>();
builder.Services.AddScoped<IGameplayService, GameplayService>();
builder.Services.AddScoped<IUploadService, UploadService>();
builder.Services.AddScoped<ISlugService, SlugService>();
builder.Services.AddScoped<IAuthenticationStateProvider, SettingsAuthenticationStateProvider>();

var app = builder.Build();

// Runs once at startup, before any request, on a context of its own.
using (var db = app.Services.GetRequiredService<IDbContextFactory<YgovnContext>>().CreateDbContext())
{
    db.CreateAndSeed(app.Configuration["SignIn:Email"]);
}

// Matches the /uploads/ prefix that StoreImage puts on Guide.Image, so saved images are served
// from the upload folder.
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(uploadPath), RequestPath = "/uploads" });
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(ManageGuideDetails.ManageGuideDetails).Assembly, typeof(ManageGuideDetails.ManageGuideDetailsPreview).Assembly);

app.Run();
