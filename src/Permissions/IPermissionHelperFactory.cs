namespace Unity.Licensing.Platform.Permissions;

/// <summary>
/// The helper is chosen by the running platform; an unknown platform throws
/// PlatformNotSupportedException.
/// </summary>
public interface IPermissionHelperFactory
{
    /// <summary>
    /// Create the permission helper of the running platform for the command
    /// </summary>
    IPermissionHelper Create<T>(T cmd) where T : PermissionCommand;
}
