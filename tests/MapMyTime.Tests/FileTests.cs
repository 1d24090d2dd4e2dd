/*
 * Tests saving and loading the map as JSON, clearing it and naming it, all through the one static
 * TimeMapMaster that TestMap shares. xUnit builds a new FileTests for each test, so the
 * constructor's Clear gives each test an emptied map. State carries between tests only through
 * those static fields.
 */
using MapMyTime.Classes;
using Xunit;
using static MapMyTime.Tests.TestMap;

namespace MapMyTime.Tests
{
    public class FileTests
    {
        public FileTests()
        {
            Clear();
        }

        [Fact]
        public void SavedMapLoadsBackEqualAndNewNotesTakeTheNextFreeId()
        {
            // The root is id 0, so these three notes take ids 1, 2 and 3.
            var parent = Id(Add(245, 112));
            Add(245, 200, parent);
            Add(500, 500);
            TimeMapMaster.UpdateTranslation(new ZoomTransform { k = 2, x = 10, y = -5 });
            var saved = TimeMapMaster.GetJsonDataAsync().Result;

            TimeMapMaster.ClearMap();
            Assert.True(TimeMapMaster.LoadFromJson(saved));

            Assert.Equal(saved, TimeMapMaster.GetJsonDataAsync().Result);
            // After the reload the next note must get id 4, not 1, so the id counter follows the
            // loaded notes.
            Assert.Equal(4, Id(Add(600, 100)));
        }

        [Fact]
        public void JsonThatIsNotAMapLeavesTheMapUnchanged()
        {
            Add(245, 112);
            var before = TimeMapMaster.GetJsonDataAsync().Result;

            // A JSON array, text that is not JSON, and an empty string must each be refused
            // without touching the current map.
            foreach (var json in new[] { "[1, 2, 3]", "not json", "" })
            {
                Assert.False(TimeMapMaster.LoadFromJson(json));

                Assert.Equal(before, TimeMapMaster.GetJsonDataAsync().Result);
            }
        }

        [Fact]
        public void ClearMapLeavesTheRootAndStartsIdsAtOne()
        {
            TimeMapMaster.UpdateTranslation(new ZoomTransform { k = 2, x = 10, y = -5 });
            Add(245, 200, Id(Add(245, 112)));

            TimeMapMaster.ClearMap();

            var root = Node(0);
            Assert.Empty(root["children"]);
            // The coordinates go back to 350, 250, but the scale of 2 set before ClearMap is still
            // read back.
            Assert.Equal((350f, 250f, 2f), ((float)root["xCoordinate"], (float)root["yCoordinate"], (float)root["scale"]));
            Assert.Equal(1, Id(Add(100, 100)));
        }

        [Fact]
        public void MapNameIsTrimmedCutToTwentyOrTheDefault()
        {
            // The root note's text is the map name, and surrounding spaces are trimmed off.
            TimeMapMaster.UpdateText(0, "  Holiday plans  ");
            Assert.Equal("Holiday plans", TimeMapMaster.MapName());

            TimeMapMaster.UpdateText(0, "A name that runs past twenty characters");
            // Only the first twenty characters are kept.
            Assert.Equal("A name that runs pas", TimeMapMaster.MapName());

            TimeMapMaster.UpdateText(0, "   ");
            Assert.Equal("MapMyTime", TimeMapMaster.MapName());
        }
    }
}
