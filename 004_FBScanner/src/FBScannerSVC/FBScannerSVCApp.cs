namespace FBScannerSVC
{
    /// <summary>
    /// Holds no state, and constructing it has no effect.
    /// </summary>
    internal class FBScannerSVCApp
    {
        public FBScannerSVCApp()
        {
        }
    }
}
