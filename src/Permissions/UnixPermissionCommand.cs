/*
 * Holds the Unix file and folder modes that a permission helper applies. They are set through
 * chained preset methods that return the same instance. Each preset overwrites both modes, so the
 * last preset called wins. WithRecursive only sets the recursive flag.
 */
using System.IO;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform.Permissions
{
    [SupportedOSPlatform("Linux")]
    [SupportedOSPlatform("MacOS")]
    public class UnixPermissionCommand : PermissionCommand
    {
        /// <summary>
        /// All nine read, write and execute bits for user, group and other, which is octal 777.
        /// </summary>
        private const UnixFileMode k_FullReadWriteFileMode = UnixFileMode.OtherExecute |
                                                             UnixFileMode.OtherWrite | UnixFileMode.OtherRead |
                                                             UnixFileMode.GroupExecute | UnixFileMode.GroupWrite |
                                                             UnixFileMode.GroupRead | UnixFileMode.UserExecute |
                                                             UnixFileMode.UserWrite | UnixFileMode.UserRead;

        /// <summary>
        /// Octal 774: user and group get read, write and execute, while others may only read.
        /// </summary>
        private const UnixFileMode k_FilePermissionToGroup = UnixFileMode.OtherRead | UnixFileMode.GroupExecute | UnixFileMode.GroupWrite |
                                                             UnixFileMode.GroupRead | UnixFileMode.UserExecute |
                                                             UnixFileMode.UserWrite | UnixFileMode.UserRead;

        /// <summary>
        /// Octal 775: the file mode plus other-execute, which lets others enter the folder.
        /// </summary>
        private const UnixFileMode k_FolderPermissionToGroup = UnixFileMode.OtherExecute | UnixFileMode.OtherRead | 
                                                               UnixFileMode.GroupExecute | UnixFileMode.GroupWrite | 
                                                               UnixFileMode.GroupRead | UnixFileMode.UserExecute | 
                                                               UnixFileMode.UserWrite | UnixFileMode.UserRead;

        public UnixFileMode FileUnixPermission { get; set; }

        public UnixFileMode FolderUnixPermission { get; set; }

        public UnixPermissionCommand WithRecursive()
        {
            ApplyRecursive = true;
            return this;
        }

        public override UnixPermissionCommand AllRightsEveryoneNonRecursive()
        {
            FileUnixPermission = k_FullReadWriteFileMode;
            FolderUnixPermission = k_FullReadWriteFileMode;
            // Clears any earlier WithRecursive, so calling this preset after it produces a
            // non-recursive command.
            ApplyRecursive = false;
            return this;
        }
        
        public UnixPermissionCommand WithReadWriteToGroup()
        {
            // ApplyRecursive is left as it is, so this preset combines with WithRecursive in
            // either order.
            FileUnixPermission = k_FilePermissionToGroup;
            FolderUnixPermission = k_FolderPermissionToGroup;
            return this;
        }
    }
}
