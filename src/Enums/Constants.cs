/*
 * Holds the shared layout numbers, default node text and context-menu table that node sizing and
 * the proximity search read. The two default size fields are computed from the font size and
 * padding fields above them, so those fields must stay declared earlier in the class.
 */
using MapMyTime.Classes.Structs;

namespace MapMyTime.Classes.Enums
{
    public static class Constants
    {
        /// <summary>
        /// Read-only expression-bodied property, unlike the other members, which are mutable static
        /// fields that any code can reassign at runtime.
        /// </summary>
        public static string howtoUri => "https://raw.githubusercontent.com/Quateren/MapMyTimeMaps/master/UserGuide.json";

        public static int viewboxX = 700;
        public static int viewboxY = 700;

        /// <summary>
        /// Sits at the horizontal middle of the 700-unit viewbox (350 = 700 / 2).
        /// </summary>
        public static int rootNodeX = 350;
        public static int rootNodeY = 250;

        public static int textpaddingtoppx = 6;
        public static int textpaddingbottompx = 6;
        public static int textpaddingleftppx = 4;
        public static int textpaddingrightppx = 6;

        public static float nodedimensionfactor = 0.6f;

        public static int defaultfontsize = 10;
        public static int defaultnodeseperation = 6;
        public static int highlightrectboundary = 6;

        public static int proximityrectwidth = 180;
        public static int proximityrectheight = 180;

        public static string defaultnodetext = "Note...";

        /// <summary>
        /// Static initialisers run in textual order, so this reads the values declared above: 10 +
        /// 6 + 6 - 5 = 17. It is computed once, so later changes to those fields do not alter it.
        /// </summary>
        public static float defaultheight = defaultfontsize + textpaddingtoppx + textpaddingbottompx - 5;
        /// <summary>
        /// Eight font-size units plus left and right padding: 10 * 8 + 4 + 6 = 90. The node
        /// constructor uses the same formula with the node's own font size, and the proximity
        /// rectangles use this value as the margin on every side.
        /// </summary>
        public static float defaultwidth = (defaultfontsize * 8) + textpaddingleftppx + textpaddingrightppx;

        /// <summary>
        /// Meta info used to build the context menu for the node.
        /// </summary>
        public static ContextMenuItem[] contextmenuitems =
        {
            new ContextMenuItem
            (
                "Inherit",
                "xhtml:div",
                "xhtml:input",
                "checkbox",
                "UpdateInheritFlag",
                0,
                0,
                "childrenInherit"
            ),

            new ContextMenuItem
            (
                "Node Colour",
                "xhtml:div",
                "xhtml:input",
                "color",
                "UpdateNodeColourAsync",
                0,
                0,
                "fill"
            ),

            new ContextMenuItem
            (
                "Font Size",
                "xhtml:div",
                "xhtml:input",
                "range",
                "UpdateFontSizeAsync",
                8,
                48,
                "fontsizepx"
            ),

            new ContextMenuItem
            (
                "",
                "xhtml:div",
                "xhtml:button",
                "button",
                "DeleteNode",
                0,
                0,
                "deletebutton"
            ),

            new ContextMenuItem
            (
                "Auto Size",
                "xhtml:div",
                "xhtml:input",
                "checkbox",
                "UpdateAutosizeFlag",
                0,
                0,
                "autosize"
            )
        };
    }
}
