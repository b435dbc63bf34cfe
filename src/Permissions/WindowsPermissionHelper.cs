/*
 * Implements the permission helper with Windows ACLs. It checks whether every configured SID has
 * an Allow rule that covers the command's rights, and if not, adds FullControl Allow rules for
 * each SID. The elevated variants only log a warning and return Ok, so PermissionService treats
 * them as successes. When the rules already exist, the setters return the "Permission already set"
 * failure, which PermissionService turns into Ok.
 */
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;
using Unity.Licensing.Infrastructure;
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Platform.Permissions;

[SupportedOSPlatform("Windows")]
public class WindowsPermissionHelper : IPermissionHelper
{
    private WindowsPermissionCommand m_Command;
    private readonly ILogger m_Logger;

    public WindowsPermissionHelper(ILogger<WindowsPermissionHelper> logger, WindowsPermissionCommand command)
    {
        m_Logger = logger;
        m_Command = command;
    }

    public bool CheckIfPermissionsSet(string path)
    {
        var accounts = m_Command.SecurityIdentifiers;
        return CheckDirectorySecurity(path, accounts, m_Command.FileSystemRights, AccessControlType.Allow);
    }

    public Result CreateFolderWithElevatedPermissions(string folderPath)
    {
        m_Logger.LogWarning("Cannot create folder with elevated permission on {}", folderPath);
        return Result.Ok();
    }

    public Result CreateFileWithElevatedPermissions(string filePath)
    {
        m_Logger.LogWarning("Cannot create file with elevated permission on {}", filePath);
        return Result.Ok();
    }
    
    public Result SetFolderPermissionWithElevatedPermissions(string folderPath)
    {
        m_Logger.LogWarning("Cannot set permission on folder {}", folderPath);
        return Result.Ok();
    }

    public Result SetFilePermissionWithElevatedPermissions(string filePath)
    {
        m_Logger.LogWarning("Cannot set permission on file {}", filePath);
        return Result.Ok();
    }

    public Result SetFolderPermissions(string folderPath)
    {
        // This failure text is the signal PermissionService matches exactly to skip the item.
        if (CheckIfPermissionsSet(folderPath))
            return Result.Fail("Permission already set");

        // Grants FullControl, which contains every rights bit, so a later check against the
        // command's rights finds a matching rule.
        AddDirectorySecurity(folderPath, m_Command.SecurityIdentifiers,
            FileSystemRights.FullControl,
            AccessControlType.Allow,
            m_Command.ApplyRecursive);
        
        return Result.Ok();
    }

    public Result SetFilePermissions(string filePath)
    {
        if (CheckIfPermissionsSet(filePath))
            return Result.Fail("Permission already set");
        
        AddFileSecurity(filePath, m_Command.SecurityIdentifiers,
            FileSystemRights.FullControl,
            AccessControlType.Allow);
        
        return Result.Ok();
    }
    
    private static bool CheckDirectorySecurity(string directoryPath, IEnumerable<SecurityIdentifier> accounts, FileSystemRights rights, AccessControlType controlType)
    {
        var dInfo = new DirectoryInfo(directoryPath);
        var dSecurity = dInfo.GetAccessControl();
        // Includes both explicit and inherited rules, with identities resolved to SIDs so they can
        // be compared as strings.
        var acl = dSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
        
        // An empty account list returns true. A rule with FullControl satisfies a request for
        // Modify because the masked bits equal Modify, but a Read-only rule does not.
        return accounts.All(x => acl.Cast<FileSystemAccessRule>()
            .Any(rule => rule.IdentityReference.Value == x.Value &&
                         rule.AccessControlType == controlType &&
                         (rule.FileSystemRights & rights) == rights));
    }
    
    static void AddDirectorySecurity(string directoryPath, IEnumerable<SecurityIdentifier> accounts, FileSystemRights rights, AccessControlType controlType, bool applyRecursively)
    {
        var dInfo = new DirectoryInfo(directoryPath);
        var dSecurity = dInfo.GetAccessControl();
        // Inheritance flags make the rule apply to subfolders and files; None limits it to this
        // folder.
        var inheritanceFlags = applyRecursively ? InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit : InheritanceFlags.None;
        var propagationFlags = PropagationFlags.None;

        foreach (var account in accounts)
        {
            // AddAccessRule merges with any existing rule for the same SID, and the ACL is written
            // back after each account.
            dSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, inheritanceFlags, propagationFlags, controlType));
            dInfo.SetAccessControl(dSecurity);    
        }
    }

    static void AddFileSecurity(string filePath, IEnumerable<SecurityIdentifier> accounts, FileSystemRights rights, AccessControlType controlType)
    {
        var fInfo = new FileInfo(filePath);
        var fSecurity = fInfo.GetAccessControl();

        foreach (var account in accounts)
        {
            // File rules carry no inheritance flags.
            fSecurity.AddAccessRule(new FileSystemAccessRule(account, rights, controlType));
            fInfo.SetAccessControl(fSecurity);
        }
    }
}
