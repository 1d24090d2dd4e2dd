/*
 * Tests the note menu and keyboard actions on a column of four notes that the constructor builds
 * on a cleared map. UpdateInheritFlag stops the colour passing down at the grandchild.
 * NodesToChange gives the nodes that a colour or font change applies to, starting from the child.
 * Each test builds on this same column, except the arrow test, which clears the map and lays out a
 * row of its own.
 */
using System.Linq;
using MapMyTime.Classes;
using MapMyTime.Classes.Enums;
using Newtonsoft.Json.Linq;
using Xunit;
using static MapMyTime.Tests.TestMap;

namespace MapMyTime.Tests
{
    public class MenuAndKeyboardTests
    {
        /// <summary>
        /// These are the ids of the four notes in the column, from the top-level note down.
        /// </summary>
        private readonly int _parent, _child, _grandchild, _greatgrandchild;

        /// <summary>
        /// A top-level note over a column of three: the child inherits, the grandchild does not.
        /// </summary>
        public MenuAndKeyboardTests()
        {
            Clear();
            _parent = Id(Add(245, 112));
            _child = Id(Add(245, 200, _parent));
            _grandchild = Id(Add(245, 300, _child));
            _greatgrandchild = Id(Add(245, 400, _grandchild));
            TimeMapMaster.UpdateInheritFlag(_grandchild, false);
        }

        /// <summary>
        /// These are the nodes that an edit to the child reaches, found by following the inherit
        /// flags down from the child.
        /// </summary>
        private int[] NodesToChange() => TimeMapMaster.ReturnNodesToChangeAsync(_child).Result;

        [Fact]
        public void ColourReachesInheritingChildrenAndStopsPastANonInheritingOne()
        {
            TimeMapMaster.UpdateNodeColourAsync(NodesToChange(), "#123456");

            // The child inherits, so the grandchild is included; the grandchild does not inherit,
            // so the edit stops there and the great-grandchild is left out.
            Assert.Equal(new[] { _grandchild, _child }, NodesToChange());
            Assert.Equal("#123456", (string)Node(_child)["fill"]);
            Assert.Equal("#123456", (string)Node(_grandchild)["fill"]);
            Assert.NotEqual("#123456", (string)Node(_greatgrandchild)["fill"]);
            Assert.NotEqual("#123456", (string)Node(_parent)["fill"]);
        }

        [Fact]
        public void FontSizeChangesTheNotesToChange()
        {
            TimeMapMaster.UpdateFontSizeAsync(NodesToChange(), 20);

            Assert.Equal(20, (int)Node(_grandchild)["fontsizepx"]);
            // The great-grandchild is past the non-inheriting grandchild, so it keeps the size of
            // 10.
            Assert.Equal(10, (int)Node(_greatgrandchild)["fontsizepx"]);
        }

        [Fact]
        public void DeleteTakesAnInheritingSubtreeOrMovesChildrenUp()
        {
            // The menu's single button item calls DeleteNode by its method name, so renaming that
            // method would break the menu.
            Assert.Equal(nameof(TimeMapMaster.DeleteNode), Constants.contextmenuitems.Single(x => x.menutype == "button").dotnetmethod);

            // The grandchild does not inherit, so deleting it moves its child up to the
            // grandchild's parent; the moved notes come back as JSON.
            var moved = TimeMapMaster.DeleteNode(_grandchild).Select(JObject.Parse).ToList();

            Assert.Equal(new[] { _greatgrandchild }, moved.Select(Id));
            Assert.Equal(_child, (int)Node(_greatgrandchild)["parentNodeId"]);

            // The child does inherit, so deleting it takes its whole remaining subtree with it.
            TimeMapMaster.DeleteNode(_child);

            Assert.Empty(Node(_parent)["children"]);

            TimeMapMaster.UpdateProximityMapAsync(new[] { _parent });
            // After the proximity update, a click where the child was resolves to the parent
            // again.
            Assert.Equal(_parent, TimeMapMaster.GetParentNodeIdFromProximalNode(_parent, new[] { 245f, 210f }));
        }

        [Fact]
        public void AutosizeFlagIsKept()
        {
            TimeMapMaster.UpdateAutosizeFlag(_child, false);

            Assert.False((bool)Node(_child)["autosize"]);
        }

        [Fact]
        public void ArrowKeysMoveAlongARowAndMakeANoteAtItsEnd()
        {
            // The constructor's column is cleared here because this test needs a row of siblings.
            Clear();
            var parent = Id(Add(245, 112));
            var first = Add(245, 400, parent);
            var middle = Id(Add(260, 405, parent));
            // The first note's top-left x is 200; the others snap beside it at 200 + 96 = 296 and
            // 296 + 96 = 392.
            var last = Add(360, 405, parent);

            Assert.Equal(middle, TimeMapMaster.ProcessArrowEvent("ArrowDown", parent).navigatetoid);
            Assert.Equal(parent, TimeMapMaster.ProcessArrowEvent("ArrowUp", middle).navigatetoid);
            Assert.Equal(Id(last), TimeMapMaster.ProcessArrowEvent("ArrowRight", middle).navigatetoid);
            Assert.Equal(Id(first), TimeMapMaster.ProcessArrowEvent("ArrowLeft", middle).navigatetoid);

            var newNote = TimeMapMaster.ProcessArrowEvent("ArrowRight", Id(last));
            // Moving right from the last note finds no note, so navigatetoid is 0 and the answer
            // describes a new note under the same parent.
            Assert.Equal((0, parent), (newNote.navigatetoid, newNote.newnodeparentid));
            // The new note's centre is the last note's x of 392, plus its width of 90, plus the
            // gap of 6, plus half a width of 45.
            Assert.Equal(392f + 90 + 45 + 6, newNote.x);
            Assert.Equal(388f + 12, newNote.y);
        }
    }
}
