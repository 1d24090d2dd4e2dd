namespace MapMyTime.Classes.Enums
{
    /// <summary>
    /// Top-level note colours, in order; Z stands for '#'.
    /// </summary>
    public enum BaseColours
    {
        Z1f77b4,
        Zff7f0e,
        Z2ca02c,
        Zd62728,
        Z9467bd,
        Z8c564b,
        Ze377c2,
        Z7f7f7f,
        Zbcbd22,
        Z17becf
    }
}
