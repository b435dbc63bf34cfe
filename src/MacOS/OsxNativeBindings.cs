/*
 * Runs a binary as root after an interactive authorization prompt, copies the tool's output to
 * standard error, and returns the authorization status as an int. CreateLicenseDirectory uses this
 * to run mkdir -p with mode 777, so missing parents are created too.
 */
using Microsoft.Win32.SafeHandles;
using System.Runtime.Versioning;
using System.Text;

namespace Unity.Licensing.Platform.MacOS;

[SupportedOSPlatform("MacOS")]
public static class OsxNativeBindings
{
    public static int CreateLicenseDirectory(string directoryPath)
    {
        var mkdirBin = "/bin/mkdir";
        var arguments = new [] { "-m", "777", "-p", directoryPath };

        return ExecuteWithPrivilege(mkdirBin, arguments);
    }

    public static int ExecuteWithPrivilege(string binPath, string[] arguments) 
    {
        using var auth = Authorization.Create(
            AuthorizationFlags.InteractionAllowed |
            AuthorizationFlags.ExtendRights);

        var pipe = IntPtr.Zero;

        // On success, pipe receives a native FILE pointer connected to the tool's output.
        var status = auth.ExecuteWithPrivileges(binPath, AuthorizationFlags.None, arguments, ref pipe);
        if (status == AuthorizationStatus.Success)
        {
            // fileno turns the FILE pointer into a descriptor, and ownsHandle true makes the
            // SafeFileHandle close that descriptor on dispose.
            using var safeHandle = new SafeFileHandle(NativeMethods.fileno(pipe), true);
            using var fileStream = new FileStream(safeHandle, FileAccess.ReadWrite);
            using var reader = new StreamReader(fileStream, Encoding.UTF8);
            string? line;
            // Reads until end of stream, so the method blocks until the tool closes its output.
            while ((line = reader.ReadLine()) != null)
            {
                Console.Error.WriteLine(line);
            }
        }
        return (int)status;
    }
}
