using MapMyTime;
using MapMyTime.Classes;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using System.Linq;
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

        /// <summary>
        /// A click at (x, y) as the front end makes it, with the height it measures.
        /// </summary>
        public static JObject Add(float x, float y, int parentNodeId = 0)
        {
            return JObject.Parse(TimeMapMaster.AddNewNodeAsync(new[] { x, y }, parentNodeId, 24).Result);
        }

        public static int Id(JObject node) => (int)node["nodeid"];

        public static JObject Node(int nodeid)
        {
            return JObject.Parse(TimeMapMaster.GetJsonDataAsync().Result).DescendantsAndSelf().OfType<JObject>().First(x => x["nodeid"] != null && (int)x["nodeid"] == nodeid);
        }
    }
}
