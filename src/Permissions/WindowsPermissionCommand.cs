/*
 * Describes the Windows file system rights to grant and the security identifiers that receive
 * them. Values are built up through chained methods that each return the same instance.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Unity.Licensing.Platform.Permissions
{
    [SupportedOSPlatform("Windows")]
    public class WindowsPermissionCommand : PermissionCommand
    {
        public FileSystemRights FileSystemRights { get; set; }

        /// <summary>
        /// Replaces any identifiers added earlier with only the world (Everyone) SID, whereas the
        /// With methods append to the list.
        /// </summary>
        public override PermissionCommand AllRightsEveryoneNonRecursive()
        {
            FileSystemRights = k_FullReadWriteRights;
            SecurityIdentifiers = new List<SecurityIdentifier>()
                { new SecurityIdentifier(WellKnownSidType.WorldSid, null) };
            return this;
        }

        /// <summary>
        /// Starts empty; the With methods add to it, and List does not skip repeats, so calling one
        /// twice adds a duplicate entry.
        /// </summary>
        public IList<SecurityIdentifier> SecurityIdentifiers { get; set; } = new List<SecurityIdentifier>();

        public WindowsPermissionCommand WithRecursive()
        {
            ApplyRecursive = true;
            return this;
        }

        public WindowsPermissionCommand WithFullControl()
        {
            FileSystemRights = k_FullReadWriteRights;
            return this;
        }

        public WindowsPermissionCommand WithWindowsAdminGroup()
        {
            SecurityIdentifiers.Add(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null));
            return this;
        }

        public WindowsPermissionCommand WithCurrentUser()
        {
            // Adds the SID of the identity the process is running under.
            SecurityIdentifiers.Add(WindowsIdentity.GetCurrent().User);
            return this;
        }

        public WindowsPermissionCommand WithWindowsNetworkServiceGroup()
        {
            SecurityIdentifiers.Add(new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null));
            return this;
        }

        /// <summary>
        /// The set is ListDirectory, CreateFiles, AppendData and Delete; WithFullControl and the
        /// everyone preset both assign exactly this combination.
        /// </summary>
        private const FileSystemRights k_FullReadWriteRights = FileSystemRights.ListDirectory |
                                                               FileSystemRights.CreateFiles |
                                                               FileSystemRights.AppendData | FileSystemRights.Delete;
    }
}
