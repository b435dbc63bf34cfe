/*
 * Carries out a UnixPermissionCommand on macOS in two ways. The elevated methods pass the work to
 * OsxNativeBindings, which runs touch or chmod with administrator rights and returns a status that
 * ToResult turns into a Result. The plain methods set modes in process through
 * File.SetUnixFileMode and UnixPermissionUtils, and always return Ok. Every method reads the
 * command's file mode, folder mode and recursive flag at call time.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.MacOS;

namespace Unity.Licensing.Platform.Permissions;

[SupportedOSPlatform("MacOS")]
public class OsxPermissionHelper : IPermissionHelper
{
    private readonly ILogger m_Logger;
    private UnixPermissionCommand m_Command;

    public OsxPermissionHelper(ILogger<OsxPermissionHelper> logger, UnixPermissionCommand command)
    {
        m_Logger = logger;
        m_Command = command;
    }

    public Result CreateFolderWithElevatedPermissions(string folderPath)
    {
        return ToResult(OsxNativeBindings.CreateLicenseDirectory(folderPath));
    }

    public Result CreateFileWithElevatedPermissions(string filePath)
    {
        return ToResult(OsxNativeBindings.ExecuteWithPrivilege("/usr/bin/touch", new[] { filePath }));
    }

    public Result SetFolderPermissionWithElevatedPermissions(string folderPath)
    {
        // chmod takes the mode as octal digits. With -R, chmod gives the folder mode to files
        // inside as well, whereas SetFolderPermissions gives files the file mode.
        var mode = ToOctal(m_Command.FolderUnixPermission);
        return ToResult(OsxNativeBindings.ExecuteWithPrivilege("/bin/chmod",
            m_Command.ApplyRecursive ? new[] { "-R", mode, folderPath } : new[] { mode, folderPath }));
    }

    public Result SetFilePermissionWithElevatedPermissions(string filePath)
    {
        return ToResult(OsxNativeBindings.ExecuteWithPrivilege("/bin/chmod", new[] { ToOctal(m_Command.FileUnixPermission), filePath }));
    }

    public Result SetFolderPermissions(string folderPath)
    {
        if (m_Command.ApplyRecursive)
        {
            // Each path under the folder gets the file mode when a file exists there, and the
            // folder mode otherwise.
            IFileSystem.ApplyActionToAllDirAndFiles(folderPath, p =>
                File.SetUnixFileMode(p, File.Exists(p) ? m_Command.FileUnixPermission : m_Command.FolderUnixPermission));
        }
        else
        {
            // Only the folder itself is changed here, with the folder mode passed for both mode
            // arguments.
            UnixPermissionUtils.SetPermission(folderPath, m_Command.FolderUnixPermission, m_Command.FolderUnixPermission);
        }

        return Result.Ok();
    }

    public Result SetFilePermissions(string filePath)
    {
        UnixPermissionUtils.SetPermission(filePath, m_Command.FileUnixPermission, m_Command.FolderUnixPermission);
        return Result.Ok();
    }

    public bool CheckIfPermissionsSet(string path)
    {
        return UnixPermissionUtils.CheckPermissionInternal(path, m_Command.FileUnixPermission,
            m_Command.FolderUnixPermission, m_Command.ApplyRecursive);
    }

    /// <summary>
    /// Converts the mode's integer value to base 8. For example, a mode worth 511 becomes "777",
    /// and a mode with no bits set becomes "0".
    /// </summary>
    private static string ToOctal(UnixFileMode mode) => Convert.ToString((int)mode, 8);

    /// <summary>
    /// A cancelled prompt maps to PermissionService.ErrorUserCancelled, so callers can tell it
    /// apart from other failures. Any other non-zero status is logged and returned with its number.
    /// </summary>
    private Result ToResult(int status)
    {
        switch ((AuthorizationStatus)status)
        {
            case AuthorizationStatus.Success:
                return Result.Ok();
            case AuthorizationStatus.Canceled:
                return Result.Fail(PermissionService.ErrorUserCancelled);
            default:
                m_Logger.LogWarning("Elevated command failed with status {Status}", status);
                return Result.Fail("Elevated command failed with status " + status);
        }
    }
}
