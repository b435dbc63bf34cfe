/*
 * Makes sure that a folder, and then a file inside it, exist with the configured permissions, and
 * asks for elevation only after an UnauthorizedAccessException. Each Ensure method passes
 * HandlePermission six deferred, timed callbacks from a helper made for the command.
 * HandlePermission checks existence, then either sets permissions or creates the item and then
 * sets them. When access is denied and elevation is not needed, it reports success anyway. Any
 * other exception propagates to the caller.
 */
using System.Diagnostics;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.FileSystem;
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Platform.Permissions;

public class PermissionService : IPermissionService
{
    private readonly IFileSystem m_FileSystem;
    private readonly ILogger<PermissionService> m_Logger;
    private readonly IPermissionHelperFactory m_PermissionHelperFactory;
    
    public const string ErrorUserCancelled = "User cancelled elevated permission request";
    
    public PermissionService(IFileSystem fileSystem,
        IPermissionHelperFactory permissionHelperFactory,
        ILogger<PermissionService> logger)
    {
        m_FileSystem = fileSystem;
        m_Logger = logger;
        m_PermissionHelperFactory = permissionHelperFactory;
    }
    
    public Result EnsureFileAndFolderExistWithPermission(string path, PermissionCommand command)
    {
        // A relative path resolves against the current directory: with cwd /opt, "lic/a.ulf" gives
        // folder /opt/lic.
        var fullPath = Path.GetFullPath(path);
        var folder = Path.GetDirectoryName(fullPath);
        m_Logger.LogInformation("Ensuring path with permissions: {FullPath}", fullPath);
        
        // The file step is chained onto the folder result through OnSuccess.
        return EnsureFolderWithPermission(folder, command)
            .OnSuccess(() => EnsureFileWithPermission(fullPath, command));
    }

    public Result EnsureFolderWithPermission(string folderPath, PermissionCommand command)
    {
        // A new helper is built for each call, so the command decides which platform helper and
        // settings are used.
        var helper = m_PermissionHelperFactory.Create(command);
        // Every step is a lambda, so HandlePermission decides which ones run; the elevation check
        // runs only after access is denied.
        return HandlePermission(
            () => TimeFunction(nameof(NeedToAskElevatedPermission), () => NeedToAskElevatedPermission(folderPath, command.OnlyAskElevatedPrivilegeIfCannotWrite)),
            () => TimeFunction(nameof(m_FileSystem.DirectoryExists), () => m_FileSystem.DirectoryExists(folderPath)),
            () => TimeFunction(nameof(m_FileSystem.CreateDirectory), () => m_FileSystem.CreateDirectory(folderPath)),
            () => TimeFunction("SetFolderPermission", () => helper.SetFolderPermissions(folderPath)),
            () => TimeFunction(nameof(helper.SetFolderPermissionWithElevatedPermissions), () => helper.SetFolderPermissionWithElevatedPermissions(folderPath)),
            () => TimeFunction(nameof(helper.CreateFolderWithElevatedPermissions), () => helper.CreateFolderWithElevatedPermissions(folderPath)))
            .OnFailure(_ => m_Logger.LogWarning("Couldn't create or set permission on folder: {}", folderPath));
    }

    public Result EnsureFileWithPermission(string filePath, PermissionCommand command)
    {
        var helper = m_PermissionHelperFactory.Create(command);
        return HandlePermission(
            () => TimeFunction(nameof(NeedToAskElevatedPermission), () => NeedToAskElevatedPermission(filePath, command.OnlyAskElevatedPrivilegeIfCannotWrite)),
            () => TimeFunction(nameof(m_FileSystem.FileExists), () => m_FileSystem.FileExists(filePath)),
            () => TimeFunction(nameof(m_FileSystem.CreateFile), () => m_FileSystem.CreateFile(filePath)),
            () => TimeFunction(nameof(helper.SetFilePermissions), () => helper.SetFilePermissions(filePath)),
            () => TimeFunction(nameof(helper.SetFilePermissionWithElevatedPermissions), () => helper.SetFilePermissionWithElevatedPermissions(filePath)),
            () => TimeFunction(nameof(helper.CreateFileWithElevatedPermissions), () => helper.CreateFileWithElevatedPermissions(filePath)))
            .OnFailure(_ => m_Logger.LogWarning("Couldn't create or set permission on file: {}", filePath));
    }
    
    /// <summary>
    /// Example: if the item exists, setPermission throws UnauthorizedAccessException, and
    /// shouldAskForElevatedPermission returns false, the result is Ok. If it returns true, the
    /// elevated setter's result is returned.
    /// </summary>
    private Result HandlePermission(Func<bool> shouldAskForElevatedPermission, 
        Func<bool> checkIfExist,
        Action create,
        Func<Result> setPermission,
        Func<Result> setPermissionWithElevatedPermission,
        Func<Result> createWithElevatedPermission)
    {
        if (checkIfExist())
        {
            try
            {
                return HandleSetPermission(setPermission);
            }
            catch(UnauthorizedAccessException)
            {
                if (shouldAskForElevatedPermission())
                    return setPermissionWithElevatedPermission();
                
                return Result.Ok();
            }    
        }

        // The same catch covers both the plain create and the permission set that follows it.
        try
        {
            create();
            return HandleSetPermission(setPermission);
        }
        catch(UnauthorizedAccessException)
        {
            if (shouldAskForElevatedPermission())
                return createWithElevatedPermission()
                    .OnSuccess(() => HandleSetPermission(setPermission));

            return Result.Ok();
        }
    }
    
    /// <summary>
    /// Elevation is requested whenever the flag is false; when the flag is true, it is requested
    /// only if the path is not writable.
    /// </summary>
    private bool NeedToAskElevatedPermission(string filePath, bool onlyAskElevatedPrivilegeIfCannotWrite)
        => !onlyAskElevatedPrivilegeIfCannotWrite || !m_FileSystem.HasAuthorizationToWriteToPath(filePath);

    private Result HandleSetPermission(Func<Result> setPermission)
    {
        var result = setPermission();
        
        // The error text must match exactly what the helpers return; the Windows helper returns
        // this failure when its ACL rules already exist.
        if (result is {Success: false, Error: "Permission already set"})
        {
            m_Logger.LogDebug("Permission already set");
            return Result.Ok();
        }

        return result;
    }
    
    /// <summary>
    /// Logs the elapsed milliseconds at debug level; if func throws, nothing is logged.
    /// </summary>
    private T TimeFunction<T>(string name, Func<T> func)
    {
        var watch = Stopwatch.StartNew();
        var result = func();
        m_Logger.LogDebug("Time to execute permission function {name} : {time}", name, watch.ElapsedMilliseconds);
        return result;
    }
    
    private void TimeFunction(string name, Action func)
    {
        var watch = Stopwatch.StartNew();
        func();
        m_Logger.LogDebug("Time to execute permission function {name} : {time}", name, watch.ElapsedMilliseconds);
    }
}
