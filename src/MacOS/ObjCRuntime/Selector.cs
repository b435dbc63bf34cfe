/*
 * Turns a managed name into a UTF-8 C string, registers it as an Objective-C selector, and frees
 * the temporary buffer even if registration throws.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform.MacOS.ObjCRuntime;

[SupportedOSPlatform("macOS")]
public struct Selector 
{
    public static IntPtr GetHandle(string name) 
    {
        var ptr = Marshal.StringToCoTaskMemUTF8 (name);
        try 
        {
            return ObjectiveCRuntime.sel_registerName (ptr);
        }
        finally 
        {
            Marshal.FreeCoTaskMem (ptr);
        }
    }
}
