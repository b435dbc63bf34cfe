using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// Creates files and folders and sets the permissions of a <see cref="PermissionCommand"/> on one platform.
/// </summary>
public interface IPermissionHelper
{
    Result CreateFolderWithElevatedPermissions(string folderPath);

    Result CreateFileWithElevatedPermissions(string filePath);

    Result SetFolderPermissionWithElevatedPermissions(string folderPath);

    Result SetFilePermissionWithElevatedPermissions(string filePath);

    Result SetFolderPermissions(string folderPath);

    Result SetFilePermissions(string filePath);

    bool CheckIfPermissionsSet(string path);
}
