using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// Failures come back as a Result rather than exceptions; an unauthorized set can fall back to an
/// elevated request.
/// </summary>
public interface IPermissionService
{
    /// <summary>
    /// Ensure the file and its folder exist with the permissions of the command
    /// </summary>
    Result EnsureFileAndFolderExistWithPermission(string path, PermissionCommand command);

    /// <summary>
    /// Ensure the folder exists with the permissions of the command
    /// </summary>
    Result EnsureFolderWithPermission(string folderPath, PermissionCommand command);

    /// <summary>
    /// Ensure the file exists with the permissions of the command
    /// </summary>
    Result EnsureFileWithPermission(string filePath, PermissionCommand command);
}
