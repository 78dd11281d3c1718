/*
 * Runs the app end to end in bUnit: tests sign in through the page or the service, render App at a
 * URI, pick items in MudBlazor autocompletes and read the payment iframe's address. xUnit builds a
 * new AppTests for each test, so each test gets its own context and GarnoTixService, while the
 * class fixture's back end and its data are shared. Pages load data asynchronously, so checks go
 * through WaitForAssertion, WaitForState or WaitForElement rather than reading the markup at once.
 */
using Bunit;
using GarnoTix.Pages;
using GarnoTix.Services;
using GarnoTix.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using Xunit;

namespace GarnoTix.Tests
{
    // The app as Program joins it (App, MainLayout, the pages), with GarnoTixService against the back-end stand-in hosted in the test.
    public class AppTests : IClassFixture<WebApplicationFactory<Program>>, IAsyncLifetime
    {
        /// <summary>
        /// Holds the services, renderer and fake JS runtime; DisposeAsync disposes it after each
        /// test.
        /// </summary>
        private readonly BunitContext _context = new();
        private readonly GarnoTixService _service;

        public AppTests(WebApplicationFactory<Program> api)
        {
            // The waits include HTTP round trips to the hosted back end, hence the ten-second
            // limit.
            BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            // Loose mode answers JS calls that nobody set up with default values instead of
            // failing; displayMode is set to answer "browser".
            _context.JSInterop.Mode = JSRuntimeMode.Loose;
            _context.JSInterop.Setup<string>("displayMode").SetResult("browser");
            _context.Services.AddMudServices();
            // The factory's client reaches the back end in memory. As a singleton it is the same
            // object GarnoTixService gets, which is what lets the token-failure test dispose it.
            _context.Services.AddSingleton(api.CreateClient());
            _context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["AnyGatewayUrl"] = "http://gateway" }).Build());
            _context.Services.AddSingleton<GarnoTixService>();
            // Taken from the container so the test calls Login and ShowHideOverlay on the very
            // instance the components inject.
            _service = _context.Services.GetRequiredService<GarnoTixService>();
        }

        public Task InitializeAsync() => Task.CompletedTask;

        public Task DisposeAsync() => _context.DisposeAsync().AsTask();

        private NavigationManager Navigation => _context.Services.GetRequiredService<NavigationManager>();

        private IRenderedComponent<App> Open(string uri)
        {
            // Navigating before the first render makes the Router show that page at once.
            Navigation.NavigateTo(uri);
            return _context.Render<App>();
        }

        // Types into the autocomplete at that index, clicks the item of that name and returns the items it listed.
        private static string[] Choose(IRenderedComponent<App> app, int autocomplete, string typed, string item)
        {
            // Retried until the input exists; in these tests, index 0 is the sub-account box and
            // index 1 is the merchant location box.
            app.WaitForAssertion(() => app.FindAll(".mud-autocomplete input")[autocomplete].Input(typed));
            var listed = Array.Empty<string>();
            // listed is reassigned on each attempt, so it keeps the items from the attempt that
            // passed; typing "down" leaves only Downtown Store.
            app.WaitForAssertion(() => Assert.Contains(item, listed = app.FindAll(".mud-popover-open .mud-list-item").Select(i => i.TextContent).ToArray()));
            // Queried again because elements found inside the retried lambda may no longer be the
            // rendered ones.
            app.FindAll(".mud-popover-open .mud-list-item").First(i => i.TextContent == item).Click();
            return listed;
        }

        private async Task<IRenderedComponent<App>> OpenPayAsAlice()
        {
            // Signs in through the service, skipping the sign-in form, so the pay page can load
            // the biller's sub-accounts.
            Assert.True(await _service.Login("alice", "alice-pass"));
            var app = Open("/pay");
            // SubAccountSelector renders again once its sub-accounts are loaded.
            app.WaitForState(() => app.FindComponent<SubAccountSelector>().RenderCount > 1);
            return app;
        }

        [Fact]
        public void Start_OpensOnSignInBox()
        {
            var app = Open("/");

            Assert.Contains("Sign In", app.Find("h5").TextContent);
            Assert.NotNull(app.Find("input[placeholder=username]"));
            Assert.NotNull(app.Find("input[type=password][placeholder=password]"));
            Assert.Contains("Sign In", app.Find("button.mud-button-filled").TextContent);
        }

        [Fact]
        public void SignIn_RefusesEmptyOrWrongCredentials_AndLeadsToPay()
        {
            var app = Open("/");
            var snackbar = _context.Services.GetRequiredService<ISnackbar>();
            void SignIn(string username, string password)
            {
                // Cleared so the next wait sees only the message from this attempt.
                snackbar.Clear();
                app.Find("input[placeholder=username]").Change(username);
                app.Find("input[placeholder=password]").Change(password);
                app.Find("button.mud-button-filled").Click();
            }

            SignIn("alice", "");
            app.WaitForAssertion(() => Assert.Equal("Invalid credentials", app.Find(".mud-snackbar").TextContent));
            Assert.EndsWith("/", Navigation.Uri);

            SignIn("alice", "bob-pass");
            app.WaitForAssertion(() => Assert.Equal("Invalid credentials", app.Find(".mud-snackbar").TextContent));
            // Failed attempts never set Credentials, so they stay null until the right password is
            // given.
            Assert.Null(_service.Credentials);
            Assert.EndsWith("/", Navigation.Uri);

            SignIn("alice", "alice-pass");
            app.WaitForAssertion(() => Assert.Contains("Please select a Subaccount", app.Markup));
            Assert.EndsWith("/pay", Navigation.Uri);
            Assert.Equal((1u, 11u), (_service.Credentials!.BillerID, _service.Credentials.UserID));
        }

        /// <summary>
        /// Returns the src of the iframe that clicking Save renders, once Save is enabled.
        /// </summary>
        private static string SavedIframeUrl(IRenderedComponent<App> app)
        {
            app.WaitForAssertion(() => Assert.False(app.Find("button.mud-button-filled").HasAttribute("disabled")));
            app.Find("button.mud-button-filled").Click();
            return app.WaitForElement("iframe").GetAttribute("src")!;
        }

        [Fact]
        public async Task Pay_SeveralLocations_SaveShowsGatewayPageForSelection()
        {
            var app = await OpenPayAsAlice();
            // The user leaves the page and comes back: the page left must not set up an iframe any more.
            var left = app.FindComponent<Pay>().Instance;
            Navigation.NavigateTo("/");
            Navigation.NavigateTo("/pay");
            app.WaitForState(() => app.FindComponent<SubAccountSelector>().RenderCount > 1);

            // Typing "down" narrows the sub-account list to a single item.
            Assert.Equal(new[] { "Downtown Store" }, Choose(app, 0, "down", "Downtown Store"));
            Choose(app, 1, "", "Back Office");
            var url = SavedIframeUrl(app);

            // Each parameter is checked together with its & neighbours so that, for example,
            // billerId=1 cannot match billerId=10.
            Assert.StartsWith("http://gateway/payment/?", url);
            Assert.Contains("&billerId=1&", url);
            Assert.Contains("&providerId=100&", url);
            Assert.Contains("&userId=11&", url);
            Assert.Contains("&mlocid=2", url);
            // The back end's token is Guid.NewGuid().ToString("N"), which is 32 lowercase hex
            // digits.
            Assert.Matches("anymidTransaction=[0-9a-f]{32}&", url);
            Assert.Contains("paymentsource=walkin", url);
            Assert.Equal("SelraDor - RetailPay", app.FindComponent<Pay>().Instance.browserTitle);
            Assert.Empty(left.iframeUrl);
        }

        [Fact]
        public async Task NewPayment_GivesFreshIframeWithNewBlzIdAndToken()
        {
            var app = await OpenPayAsAlice();
            Choose(app, 0, "", "Downtown Store");
            Choose(app, 1, "", "Front Counter");
            var first = SavedIframeUrl(app);

            // The app bar's New Payment button calls GarnoTixService.NewPayment, which raises
            // MakeNewPayment.
            app.FindAll("header button").Single(b => b.TextContent == "New Payment").Click();
            app.WaitForAssertion(() => Assert.NotEqual(first, app.Find("iframe").GetAttribute("src")));

            // Captures a parameter's value after ? or & up to the next &; for "...&mlocid=2" it
            // gives "2".
            string Value(string url, string name) => System.Text.RegularExpressions.Regex.Match(url, $"[?&]{name}=([^&]*)").Groups[1].Value;
            var second = app.Find("iframe").GetAttribute("src")!;
            Assert.NotEqual(Value(first, "blzID"), Value(second, "blzID"));
            Assert.NotEqual(Value(first, "anymidTransaction"), Value(second, "anymidTransaction"));
            // A new payment keeps the saved location but gets a new blzID and a new token.
            Assert.Equal(Value(first, "mlocid"), Value(second, "mlocid"));

            // The token request fails: the user is told, the overlay goes and the iframe stays.
            _context.Services.GetRequiredService<HttpClient>().Dispose();
            // With the client disposed, the token request throws ObjectDisposedException instead
            // of reaching the back end.
            app.FindAll("header button").Single(b => b.TextContent == "New Payment").Click();
            app.WaitForAssertion(() => Assert.Contains("The payment page could not be loaded", app.Find(".mud-dialog").TextContent));
            Assert.Empty(app.FindAll(".mud-overlay .mud-progress-circular"));
            Assert.Equal(second, app.Find("iframe").GetAttribute("src"));
        }

        [Fact]
        public async Task Pay_OnePayFactoLocation_IsChosenForTheUser_AndSendsNoPaymentSource()
        {
            var app = await OpenPayAsAlice();

            Choose(app, 0, "", "Airport Kiosk");
            app.WaitForAssertion(() => Assert.False(app.Find("button.mud-button-filled").HasAttribute("disabled")));
            Assert.Single(app.FindAll(".mud-autocomplete"));
            var url = SavedIframeUrl(app);

            Assert.Contains("&mlocid=3", url);
            Assert.DoesNotContain("paymentsource", url);
        }

        [Fact]
        public async Task Pay_NoLocations_ShowsWarning_AndSaveStaysDisabled()
        {
            var app = await OpenPayAsAlice();

            Choose(app, 0, "", "Warehouse Outlet");

            app.WaitForAssertion(() => Assert.Contains("No Merchant Locations were found", app.Find(".mud-alert").TextContent));
            Assert.Single(app.FindAll(".mud-autocomplete"));
            Assert.True(app.Find("button.mud-button-filled").HasAttribute("disabled"));
        }

        [Fact]
        public void Overlay_ShowsWhileTheServiceHasItOn()
        {
            var app = Open("/");

            // Called from the test thread; MainLayout renders again through its OverlayChanged
            // handler.
            _service.ShowHideOverlay(true);
            app.WaitForAssertion(() => Assert.NotNull(app.Find(".mud-overlay .mud-progress-circular")));
            _service.ShowHideOverlay(false);
            // MudOverlay renders no element while it is not visible, so none are found.
            app.WaitForAssertion(() => Assert.Empty(app.FindAll(".mud-overlay")));
        }
    }
}
