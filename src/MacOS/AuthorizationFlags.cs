namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// The AuthorizationFlags of the Security framework (Authorization.h)
/// </summary>
[Flags]
public enum AuthorizationFlags : uint
{
    None = 0,                      // kAuthorizationFlagDefaults
    InteractionAllowed = 1 << 0,   // kAuthorizationFlagInteractionAllowed
    ExtendRights = 1 << 1,         // kAuthorizationFlagExtendRights
    DestroyRights = 1 << 3         // kAuthorizationFlagDestroyRights
}
