/*
 * Starts the WebAssembly app. Startup registers services and root components on the host builder,
 * and only then is the host built and run.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MapMyTime
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            var startup = new Startup();
            startup.ConfigureServices(builder.Services);
            startup.Configure(builder.RootComponents);
            await builder.Build().RunAsync();
        }
    }
}
