namespace ArcheryTimers.Code
{
    /// <summary>
    /// Platform settings of the device; on Android this shows or hides the navigation bar.
    /// </summary>
    public interface IDevice
    {
        void SetNavigationBarVisibility(bool bShow);
    }
}
