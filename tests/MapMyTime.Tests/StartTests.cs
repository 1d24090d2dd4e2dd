/*
 * Tests app startup. The first test checks that Startup's registrations build a map whose root
 * carries the default name and position. The other tests render App with bUnit, with the app's
 * services registered and its JavaScript calls set up, and check that the welcome modal depends on
 * the stored first-visit flag.
 */
using System.Net.Http;
using Blazor.FileReader;
using Blazored.Modal;
using Bunit;
using MapMyTime.Classes;
using MapMyTime.Components;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MapMyTime.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartupServicesBuildTheMapWithItsRoot()
        {
            // FirstJson is taken in TestMap's static constructor, before any test changes the map.
            var root = JObject.Parse(TestMap.FirstJson);

            Assert.Equal("MapMyTime", (string)root["name"]);
            Assert.Equal(0, (int)root["nodeid"]);
            Assert.Equal(350f, (float)root["xCoordinate"]);
            Assert.Equal(250f, (float)root["yCoordinate"]);
        }

        /// <summary>
        /// firstVisitFlag is the value that local storage's get returns to the app for
        /// "firstVisit"; null stands for a visit with no stored flag.
        /// </summary>
        private static BunitContext AppContext(bool? firstVisitFlag)
        {
            var context = new BunitContext();
            context.Services.AddSingleton(TestMap.Master);
            context.Services.AddBlazoredModal();
            context.Services.AddFileReaderService();
            context.Services.AddSingleton(new HttpClient());
            // The init call is answered for any arguments.
            context.JSInterop.SetupVoid("D3TimeMapUtilities.init", _ => true).SetVoidResult();
            context.JSInterop.Setup<bool?>("blazorLocalStorage.get", "firstVisit").SetResult(firstVisitFlag);
            return context;
        }

        [Fact]
        public void FirstVisitShowsWelcomeAndContinueStoresTheFlag()
        {
            using var context = AppContext(null);
            context.JSInterop.Setup<object>("D3TimeMapUtilities.setFirstVisit");
            var app = context.Render<App>();

            // The modal appears after rendering, so the check is retried until it passes.
            app.WaitForAssertion(() => Assert.Single(app.FindComponents<WelcomeModal>()));
            // Clicking the modal's primary button must store the flag once and close the modal.
            app.Find("button.btn-primary").Click();

            Assert.Single(context.JSInterop.Invocations["D3TimeMapUtilities.setFirstVisit"]);
            Assert.Empty(app.FindComponents<WelcomeModal>());
        }

        [Fact]
        public void ReturningVisitShowsNoWelcome()
        {
            using var context = AppContext(true);
            var app = context.Render<App>();

            // The flag is read exactly once, and when it is true no welcome modal is shown.
            Assert.Single(context.JSInterop.Invocations["blazorLocalStorage.get"]);
            Assert.Empty(app.FindComponents<WelcomeModal>());
        }
    }
}
