namespace Elravo.Utils.Annotations
{
    /// <summary>
    /// The urgency of an annotation.
    /// </summary>
    public enum AnnotationPriority
    {
        Medium
    }
}
