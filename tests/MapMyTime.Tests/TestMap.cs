using MapMyTime;
using MapMyTime.Classes;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MapMyTime.Tests
{
    /// <summary>
    /// TimeMapMaster keeps its map in static fields and may be built once: every test shares the
    /// instance that Startup's registrations build, and starts from ClearMap.
    /// </summary>
    public static class TestMap
    {
        public static readonly TimeMapMaster Master;
        public static readonly string FirstJson;

        static TestMap()
        {
            var services = new ServiceCollection();
            new Startup().ConfigureServices(services);
            Master = services.BuildServiceProvider().GetRequiredService<TimeMapMaster>();
            FirstJson = TimeMapMaster.GetJsonDataAsync().Result;
        }

        public static void Clear()
        {
            _ = Master;
            TimeMapMaster.ClearMap();
        }
    }
}
