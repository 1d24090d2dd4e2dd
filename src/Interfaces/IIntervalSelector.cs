/*
 * Reads the start point and the end point of an interval type.
 */
namespace MapMyTime.Interfaces
{
    public interface IIntervalSelector<TInterval, TPoint>
    {
        TPoint GetStart(TInterval item);
        TPoint GetEnd(TInterval item);
    }
}
