namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// Finds the placeholder pictures of a deck made elsewhere and tags them.
    /// </summary>
    internal interface IPlaceholderDetector
    {
        void FindAndTagPlaceholder(PresentationProxy presentation);
    }
}
