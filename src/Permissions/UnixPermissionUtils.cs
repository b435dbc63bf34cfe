/*
 * Gives a Unix path a required mode unless it is already present: fileMode is used for existing
 * files and folderMode for anything else. CheckPermissionInternal can instead check a whole
 * directory tree.
 */
using System.IO;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform.Permissions;

[SupportedOSPlatform("Linux")]
[SupportedOSPlatform("MacOS")]
public static class UnixPermissionUtils
{
    public static void SetPermission(string path, UnixFileMode fileMode, UnixFileMode folderMode, bool doRecursiveCheck = false)
    {
        // Even after a failed recursive check, only the top path's mode is changed.
        if (!CheckPermissionInternal(path, fileMode, folderMode, doRecursiveCheck))
            File.SetUnixFileMode(path, File.Exists(path) ? fileMode : folderMode);
    }

    public static bool CheckPermissionInternal(string path, UnixFileMode fileMode, UnixFileMode folderMode, bool doRecursiveCheck)
    {
        if (doRecursiveCheck)
            return CheckPermissionRecursive(path, fileMode);

        var pathMode = File.GetUnixFileMode(path);

        // HasFlag needs every required bit and accepts extra ones, so an actual mode of 0777
        // satisfies a required 0666.
        return File.Exists(path) ? pathMode.HasFlag(fileMode) : pathMode.HasFlag(folderMode);
    }

    private static bool CheckPermissionRecursive(string path, UnixFileMode mode)
    {
        // Directories in the recursive walk are checked against fileMode and may have extra bits.
        if (!File.GetUnixFileMode(path).HasFlag(mode))
            return false;
        
        foreach (var subPath in Directory.EnumerateDirectories(path))
        {
            if (!CheckPermissionRecursive(subPath, mode))
                return false;
        }
        
        foreach (var file in Directory.EnumerateFiles(path))
        {
            // Files must match the mode exactly, so a file with 0777 fails a required 0666.
            if (File.GetUnixFileMode(file) != mode)
                return false;
        }

        return true;
    }
}
