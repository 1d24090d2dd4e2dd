/*
 * Tests how notes are made, linked, moved, coloured, aligned and looked up on the shared static
 * map. Notes are added as the front end's clicks would add them, and results are read back from
 * the map's JSON through TestMap's helpers. The constructor clears the map before each test.
 */
using System.Linq;
using MapMyTime.Classes;
using Newtonsoft.Json.Linq;
using Xunit;
using static MapMyTime.Tests.TestMap;

namespace MapMyTime.Tests
{
    public class MapTests
    {
        public MapTests()
        {
            Clear();
        }

        /// <summary>
        /// Reads one midpoint or link end from the JSON as an x, y pair.
        /// </summary>
        private static (float, float) Point(JToken point) => ((float)point["x"], (float)point["y"]);

        [Fact]
        public void ClicksOnEmptyMapMakeTopLevelNotesInTheNextBaseColour()
        {
            var first = Add(100, 100);
            var second = Add(500, 500);

            Assert.Equal(0, (int)first["parentNodeId"]);
            Assert.Equal("Note...", (string)first["name"]);
            // The click becomes the note's centre, and the stored coordinates are its top-left
            // corner: x is 100 − 45 = 55, and y is 100 − 12 = 88, half of the 24 height that Add
            // passes.
            Assert.Equal(55f, (float)first["xCoordinate"]);
            Assert.Equal(88f, (float)first["yCoordinate"]);
            // Top-level notes take the BaseColours in order, so the first note is #1f77b4 and the
            // second #ff7f0e.
            Assert.Equal("#1f77b4", (string)first["fill"]);
            Assert.Equal("#ff7f0e", (string)second["fill"]);
        }

        [Fact]
        public void ClickNearANoteMakesItsLinkedChild()
        {
            var parent = Add(245, 112);
            // A click at (245, 200), just below the parent, resolves to that parent as the parent
            // of the new note.
            var parentNodeId = TimeMapMaster.GetParentNodeIdFromProximalNode(Id(parent), new[] { 245f, 200f });
            var child = Add(245, 200, parentNodeId);

            Assert.Equal(Id(parent), parentNodeId);
            Assert.Equal(Id(parent), (int)child["parentNodeId"]);
            // The changed set is a HashSet, so it is sorted before comparison; both ends of the
            // new link must be in it.
            Assert.Equal(new[] { Id(parent), Id(child) }, TimeMapMaster.GetChangedNodeSet().Result.OrderBy(x => x));
            parent = Node(Id(parent));
            // The child's centre is at y 200 and its height is 24, so its top midpoint is at 200 −
            // 12 = 188.
            Assert.Equal((245f, 188f), Point(child["midpointconnections"][(int)child["connection"]]));
            // The parent's centre is at y 112, so its bottom midpoint is at 112 + 12 = 124.
            Assert.Equal((245f, 124f), Point(parent["midpointconnections"][(int)child["parentNodeConnection"]]));
        }

        [Fact]
        public void UpdateTextRenamesTheNote()
        {
            var note = Add(100, 100);

            TimeMapMaster.UpdateText(Id(note), "Plans");

            Assert.Equal("Plans", (string)Node(Id(note))["name"]);

            var observer = new NodeObserver();
            // A detached node with id 7 shows that the observer records a node's id when its name
            // changes.
            var other = new TimeMapNodeBase(0, 0, 24, null) { nodeid = 7 };
            observer.Subscribe(other);
            other.name = "Plans";
            Assert.Equal(new[] { 7 }, observer.GetChangedNodeSet());

            observer.ClearChangedNodeSet();
            // Once the observer is cleared and unsubscribed, a later rename must not reach it.
            observer.Unsubscribe();
            other.name = "Other";
            Assert.Empty(observer.GetChangedNodeSet());
        }

        [Fact]
        public void MovingANoteGivesItsLinkAndItsChildrensLinks()
        {
            var parent = Add(245, 112);
            var child = Add(245, 200, Id(parent));

            // Each returned string is parsed as a JObject: first the moved note, then a link
            // detail for each of its children.
            var details = TimeMapMaster.RecalculateMovedNodeLinks(Id(parent), 300, 50).Select(JObject.Parse).ToList();

            Assert.Equal(new[] { Id(parent), Id(child) }, details.Select(Id));
            Assert.Equal((300f, 50f), ((float)details[0]["xcoordinate"], (float)details[0]["ycoordinate"]));
            // The parent's top-left corner moves to (300, 50), so its bottom midpoint becomes 300
            // + 45 = 345 and 50 + 24 = 74.
            Assert.Equal((345f, 74f), Point(details[1]["linkendpoints"][1]));
            // The child did not move, so its end of the link stays at its stored midpoint.
            Assert.Equal(Point(Node(Id(child))["midpointconnections"][0]), Point(details[1]["linkendpoints"][0]));
        }

        [Fact]
        public void SwitchParentRelinksButNotIntoTheOwnSubtree()
        {
            var first = Add(100, 100);
            var second = Add(500, 100);
            var child = Add(100, 200, Id(first));
            var grandchild = Add(100, 300, Id(child));

            // The arguments are the note, its current parent and its new parent.
            TimeMapMaster.SwitchParent(Id(child), Id(first), Id(second));
            Assert.Equal(Id(second), (int)Node(Id(child))["parentNodeId"]);
            Assert.Empty(Node(Id(first))["children"]);

            Assert.Equal(Id(child), TimeMapMaster.GetConnectionNodeId(Id(grandchild), new[] { 100f, 300f }, Id(child)));
            // This asks to move the child under its own grandchild, which would make a loop; the
            // test expects both parent links to stay as they were.
            TimeMapMaster.SwitchParent(Id(child), Id(second), Id(grandchild));
            Assert.Equal(Id(second), (int)Node(Id(child))["parentNodeId"]);
            Assert.Equal(Id(child), (int)Node(Id(grandchild))["parentNodeId"]);
        }

        [Fact]
        public void UpdateTranslationIsKeptInTheMap()
        {
            TimeMapMaster.UpdateTranslation(new ZoomTransform { k = 2, x = 10, y = -5 });

            var root = Node(0);
            // The zoom transform is stored on the root as scale, xTranslate and yTranslate.
            Assert.Equal((2f, 10f, -5f), ((float)root["scale"], (float)root["xTranslate"], (float)root["yTranslate"]));
        }

        [Fact]
        public void SiblingsAlignInARowWithoutOverlap()
        {
            var parent = Add(245, 112);
            var first = Add(245, 200, Id(parent));
            var second = Add(260, 205, Id(parent));

            Assert.Equal((float)first["yCoordinate"], (float)second["yCoordinate"]);
            // The click at (260, 205) snaps onto the first sibling's row, one 90 note width plus a
            // gap of 6 to its right.
            Assert.Equal((float)first["xCoordinate"] + 90 + 6, (float)second["xCoordinate"]);
        }

        [Fact]
        public void ChildColourFollowsAnInheritingParentOnly()
        {
            var parent = Add(245, 112);
            var child = Add(245, 200, Id(parent));
            var grandchild = Add(245, 300, Id(child));

            Assert.False((bool)parent["childrenInherit"]);
            // The child gets its own colour, #ff7f0e, rather than its parent's #1f77b4, because
            // the top-level parent does not pass its colour down.
            Assert.Equal("#ff7f0e", (string)child["fill"]);
            Assert.True((bool)child["childrenInherit"]);
            // The child does pass its colour down, so the grandchild copies its fill.
            Assert.Equal((string)child["fill"], (string)grandchild["fill"]);
        }

        [Fact]
        public void ProximityMapIsReloadedWholeOnlyPastFifteenPercent()
        {
            var moved = Add(100, 100);
            var near = Add(445, 100);
            for (var i = 0; i < 5; i++)
            {
                Add(100 + i * 120, 600);
            }
            // The note moves to a new place, but the proximity map still holds its old position.
            TimeMapMaster.RecalculateMovedNodeLinks(Id(moved), 400, 160);

            // One id out of seven notes (eight with the root) stays under fifteen percent, so only
            // that note is updated and the moved note's new position is still unknown to the map.
            TimeMapMaster.UpdateProximityMapAsync(new[] { Id(near) });
            Assert.Equal(Id(near), TimeMapMaster.GetParentNodeIdFromProximalNode(Id(near), new[] { 445f, 190f }));

            // Two ids, even the same id twice, come to over fifteen percent, so the whole map is
            // reloaded and the moved note is now found at (445, 190).
            TimeMapMaster.UpdateProximityMapAsync(new[] { Id(near), Id(near) });
            Assert.Equal(Id(moved), TimeMapMaster.GetParentNodeIdFromProximalNode(Id(near), new[] { 445f, 190f }));
        }

        [Fact]
        public void FindNodesNeedsBothAxes()
        {
            var tree = new TwoDIntervalTree();
            var node = new TimeMapNodeBase(100, 100, 24, null) { nodeid = 1 };
            tree.AddNode(node);

            // The point (10, 10) lies in the node's range on both axes; moving either coordinate
            // out to 300 is enough to exclude it.
            Assert.Equal(new[] { 1 }, tree.FindNodes(new PointFloat(10, 10)));
            Assert.Empty(tree.FindNodes(new PointFloat(10, 300)));
            Assert.Empty(tree.FindNodes(new PointFloat(300, 10)));
        }
    }
}
