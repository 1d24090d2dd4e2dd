/*
 * Carries one context-menu entry as a plain value: label, parent and control element names, input
 * type, the method name it is tied to, a numeric range and the node attribute the control
 * reflects.
 */
namespace MapMyTime.Classes.Structs
{
    public struct ContextMenuItem
    {
        public string menutext;
        public string menuparent;
        public string menuelement;
        public string menutype;
        public string dotnetmethod;
        /// <summary>
        /// Both limits are 0 in the Constants table except the font-size range, which uses 8 to 48.
        /// </summary>
        public int minvalue;
        public int maxvalue;
        public string attributename;

        public ContextMenuItem(string MenuText, string MenuParent, string MenuElement, string MenuType, string DotNetMethod, int MinValue, int MaxValue, string AttributeName)
        {
            menutext = MenuText;
            menuparent = MenuParent;
            menuelement = MenuElement;
            menutype = MenuType;
            dotnetmethod = DotNetMethod;
            minvalue = MinValue;
            maxvalue = MaxValue;
            attributename = AttributeName;
        }
    }
}
