/*
 * Holds the outcome of a keyboard navigation step: the node id to move to, the parent id for a new
 * node, and a position. JsonInclude makes System.Text.Json serialise these public fields.
 */
using System.Text.Json.Serialization;

namespace MapMyTime.Classes.Structs
{
    public struct KeyboardNavigationResult
    {
        [JsonInclude]
        public int navigatetoid;
        [JsonInclude]
        public int newnodeparentid;
        [JsonInclude]
        public float x;
        [JsonInclude]
        public float y;

        #region Constructors
        public KeyboardNavigationResult(int NavigateToID, int NewNodeParentID, float X, float Y)
        {
            navigatetoid = NavigateToID;
            newnodeparentid = NewNodeParentID;
            x = X;
            y = Y;
        }
        #endregion
    }
}
