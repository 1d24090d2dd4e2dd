/*
 * Registers the app's services for dependency injection and mounts the root App component when the
 * Blazor WebAssembly host starts.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;
using MapMyTime.Classes;
using MapMyTime.Interfaces;
using Blazored.Modal;
using Blazor.FileReader;
using System.Net.Http;

namespace MapMyTime
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // As singletons, these three give every component the same instance for the app's
            // lifetime.
            services.AddSingleton<TimeMapMaster>();
            services.AddSingleton<ITwoDIntervalTree, TwoDIntervalTree>();
            services.AddSingleton<INodeObserver, NodeObserver>();
            services.AddFileReaderService();
            services.AddScoped(sp => new HttpClient());
            services.AddBlazoredModal();
        }

        public void Configure(RootComponentMappingCollection app)
        {
            // The "app" selector places App into the page element matching it.
            app.Add<App>("app");
        }
    }
}
