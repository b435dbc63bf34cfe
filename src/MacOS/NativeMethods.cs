/*
 * Declares the Security framework calls that create an authorization reference, run a tool with
 * administrator rights through it and free it, plus fileno. LibraryImport generates the
 * marshalling at compile time. A caller passes the handle from AuthorizationCreate's out parameter
 * to AuthorizationExecuteWithPrivileges and then hands it to AuthorizationFree.
 */
using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// The Security framework's authorization functions (Authorization.h) and the C library's fileno
/// </summary>
internal static unsafe partial class NativeMethods
{
    [LibraryImport(Constants.SecurityLibrary)]
    internal static partial AuthorizationStatus AuthorizationCreate(AuthorizationItemSet* rights,
        AuthorizationItemSet* environment, AuthorizationFlags flags, out IntPtr authorization);

    /// <summary>
    /// Tool path and arguments are marshalled as UTF-8. The communicationsPipe ref receives a C
    /// stream that fileno can turn into a descriptor.
    /// </summary>
    [LibraryImport(Constants.SecurityLibrary, StringMarshalling = StringMarshalling.Utf8)]
    internal static partial AuthorizationStatus AuthorizationExecuteWithPrivileges(IntPtr authorization,
        string pathToTool, AuthorizationFlags options, string[] arguments, ref IntPtr communicationsPipe);

    [LibraryImport(Constants.SecurityLibrary)]
    internal static partial AuthorizationStatus AuthorizationFree(IntPtr authorization, AuthorizationFlags flags);

    [LibraryImport("libc")]
    internal static partial int fileno(IntPtr stream);
}
