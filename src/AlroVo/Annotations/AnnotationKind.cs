namespace AlroVo.Annotations
{
    /// <summary>What a placed object is; AnnotationKinds reads it from the annotation's name.</summary>
    internal enum AnnotationKind
    {
        None,
        Signature,
        Image,
        Text,
        Ink
    }
}
