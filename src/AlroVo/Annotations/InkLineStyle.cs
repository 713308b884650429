namespace AlroVo.Annotations
{
    /// <summary>
    /// The dash pattern of ink strokes. The values are stored as int in the InkLineStyle setting,
    /// so they must stay stable.
    /// </summary>
    internal enum InkLineStyle
    {
        Solid = 0,
        Dashed,
        Dotted,
        DashDot
    }
}
