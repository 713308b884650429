namespace AlroVo.Annotations
{
    /// <summary>The tool AnnotationToolManager has active.</summary>
    internal enum AnnotationTool
    {
        None,
        Placement,
        Text,
        Ink
    }
}
