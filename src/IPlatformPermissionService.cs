using System.Runtime.Versioning;

namespace Unity.Licensing.Platform;

/// <summary>
/// Return conventions differ by member, so read each member's doc before comparing a result to
/// null, 0, 1 or -1. The Osx members are marked MacOS-only, so the platform analyzer flags calls
/// not guarded by IRuntimeInfo.IsOSX.
/// </summary>
public interface IPlatformPermissionService
{
    /// <summary>
    /// Check input directory ownership, and transfer the ownership  to the root if needed 
    /// </summary>
    /// <param name="directoryToUpdate"> with full path </param>
    /// <returns>if everything goes fine, return null, 
    /// if the folder is not found and it is optional, return null,
    ///  if rootId does not have it set to something that is not default, return null
    /// otherwise return 1</returns>
    int? DropDirectoryOwnership(string directoryToUpdate);

    /// <summary>
    /// Using OS library to Check the POSIX file access to given file/directory
    /// </summary>
    /// <param name="pathname">The file/directory path with full path</param>
    /// <param name="mode">The Access mode</param>
    /// <returns>If succeed return 0, otherwise -1</returns>
    int CheckPosixFileAccess(string pathname, int mode);
    
    /// <summary>
    /// Create a directory with access to current user using osascript, newly created directory or file will not be affected.
    /// </summary>
    /// <param name="path">File path that need to create directory at previously</param>
    /// <returns>Return returncode, if it succeeded return null, otherwise return 1.</returns>
    [SupportedOSPlatform("MacOS")]
    int OsxCreateLicenseDirectoryWithAccess(string path);

    /// <summary>
    /// Execute command with administrator privileges
    /// </summary>
    /// <param name="binPath">Command file path</param>
    /// <param name="arguments">Command arguments</param>
    /// <returns>if the command has being executed successfully return 1, otherwise  -1</returns>
    [SupportedOSPlatform("MacOS")]
    int OsxExecuteWithPrivilege(string binPath, string[] arguments);
}
