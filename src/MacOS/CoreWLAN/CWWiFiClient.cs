using System.Runtime.Versioning;
using Unity.Licensing.Platform.MacOS.ObjCRuntime;

namespace Unity.Licensing.Platform.MacOS.CoreWLAN;

/// <summary>
/// CoreWLAN's shared Wi-Fi client; the framework must be loaded, see <see cref="FrameworkLoaderFactory.LinkCoreWlan"/>
/// </summary>
[SupportedOSPlatform("macOS")]
public class CWWiFiClient
{
    private readonly IntPtr m_Handle;

    public CWWiFiClient()
    {
        m_Handle = ObjectiveCRuntime.IntPtr_objc_msgSend(ObjectiveCRuntime.objc_getClass("CWWiFiClient"), Selector.GetHandle("sharedWiFiClient"));
    }

    /// <summary>
    /// The default Wi-Fi interface, or null when there is none
    /// </summary>
    public CWInterface? Interface
    {
        get
        {
            var handle = ObjectiveCRuntime.IntPtr_objc_msgSend(m_Handle, Selector.GetHandle("interface"));
            return handle == IntPtr.Zero ? null : new CWInterface(handle);
        }
    }
}
