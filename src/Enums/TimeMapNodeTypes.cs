/*
 * Lists the kinds of time map node; BigGoal is the only one.
 */
namespace MapMyTime.Classes.Enums
{
    public enum TimeMapNodeTypes
    {
        BigGoal
    }
}
