using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Unity.Licensing.Platform.MacOS.ObjCRuntime;

namespace Unity.Licensing.Platform.MacOS.CoreWLAN;

/// <summary>
/// A CoreWLAN Wi-Fi interface
/// </summary>
[SupportedOSPlatform("macOS")]
public class CWInterface
{
    private readonly IntPtr m_Handle;

    internal CWInterface(IntPtr handle)
    {
        m_Handle = handle;
    }

    /// <summary>
    /// The interface's hardware address, or null when it has none
    /// </summary>
    public string? HardwareAddress
    {
        get
        {
            var nsString = ObjectiveCRuntime.IntPtr_objc_msgSend(m_Handle, Selector.GetHandle("hardwareAddress"));
            if (nsString == IntPtr.Zero)
                return null;

            return Marshal.PtrToStringUTF8(ObjectiveCRuntime.IntPtr_objc_msgSend(nsString, Selector.GetHandle("UTF8String")));
        }
    }
}
