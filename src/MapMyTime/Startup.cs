using Microsoft.AspNetCore.Components.Builder;
using Microsoft.Extensions.DependencyInjection;
using MapMyTime.Classes;
using Microsoft.AspNetCore.Blazor.Services;
using BlazorModal;
using Blazor.FileReader;

namespace MapMyTime
{
    public class Startup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            // Registered as a singleton, so every component shares one TimeMapMaster instance for
            // the app's lifetime in the browser.
            services.AddSingleton<TimeMapMaster>();
            services.AddFileReaderService();
            services.AddSingleton<WebAssemblyUriHelper>(WebAssemblyUriHelper.Instance);
            services.AddBlazorModal();
        }

        public void Configure(IComponentsApplicationBuilder app)
        {
            // The selector "app" must match an element in the host page.
            app.AddComponent<App>("app");
        }
    }
}
