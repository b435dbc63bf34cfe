/*
 * Base type for platform-specific permission settings: a factory picks the Windows or Unix
 * subclass, and each subclass fills in the abstract everyone-gets-rights preset.
 */
using System;

namespace Unity.Licensing.Platform.Permissions
{
    public abstract class PermissionCommand
    {
        public static PermissionCommand Make(IRuntimeInfo runtimeInfo)
        {
            if (runtimeInfo.IsWindows)
            {
                return new WindowsPermissionCommand();
            }

            if (PlatformHelper.RuntimeInfo.IsLinux || PlatformHelper.RuntimeInfo.IsOSX)
            {
                return new UnixPermissionCommand();
            }

            // Any platform other than Windows, Linux or macOS gets PlatformNotSupportedException.
            throw new PlatformNotSupportedException();
        }

        public bool ApplyRecursive { get; protected set; }

        public bool OnlyAskElevatedPrivilegeIfCannotWrite { get; set; }

        public abstract PermissionCommand AllRightsEveryoneNonRecursive();
    }
}
