namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// Wi-Fi hardware address on macOS; callers must handle the null case.
/// </summary>
public interface IMacOsCoreWlanService
{
    /// <summary>
    /// The hardware address of the Wi-Fi interface, or null when there is none
    /// </summary>
    string? GetMacAddress();
}
