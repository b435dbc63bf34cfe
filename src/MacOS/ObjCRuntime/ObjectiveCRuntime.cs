/*
 * Binds three libobjc functions: register a selector from a native UTF-8 name pointer, send a
 * message with no arguments that returns a pointer, and look up a class by name.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform.MacOS.ObjCRuntime;

[SupportedOSPlatform("macOS")]
static partial class ObjectiveCRuntime
{
    [LibraryImport("/usr/lib/libobjc.A.dylib")]
    public static partial IntPtr sel_registerName(IntPtr selectorName);

    [LibraryImport("/usr/lib/libobjc.A.dylib", EntryPoint = "objc_msgSend")]
    public static partial IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector);

    [LibraryImport("/usr/lib/libobjc.A.dylib", StringMarshalling = StringMarshalling.Utf8)]
    public static partial IntPtr objc_getClass(string className);
}
