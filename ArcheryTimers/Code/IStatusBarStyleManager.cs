namespace ArcheryTimers.Code
{
    /// <summary>
    /// Colours the platform's status bar; dark tint gives dark icons for a bright colour.
    /// </summary>
    public interface IStatusBarStyleManager
    {
        void SetColoredStatusBar(string hexColor, bool darkStatusBarTint);
    }
}
