/*
 * Reads the Wi-Fi interface hardware address through CoreWLAN while the framework stays loaded,
 * and returns null when no interface exists.
 */
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Unity.Licensing.Platform.MacOS.CoreWLAN;

namespace Unity.Licensing.Platform.MacOS;

[SupportedOSPlatform("MacOS")]
public class MacOsCoreWlanService : IMacOsCoreWlanService
{
    public string? GetMacAddress()
    {
        using var loader = FrameworkLoaderFactory.LinkCoreWlan();

        var client = new CWWiFiClient();
        return client.Interface?.HardwareAddress;
    }
}
