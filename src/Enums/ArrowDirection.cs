namespace MapMyTime.Classes.Enums
{
    /// <summary>
    /// Named as KeyboardEvent.key values; each value is the connection side it points to.
    /// </summary>
    public enum ArrowDirection
    {
        ArrowUp = 0,
        ArrowRight = 1,
        ArrowDown = 2,
        ArrowLeft = 3
    }
}
