namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// The OSStatus results of the Security framework's authorization functions (Authorization.h)
/// </summary>
public enum AuthorizationStatus
{
    Success = 0,         // errAuthorizationSuccess
    Canceled = -60006    // errAuthorizationCanceled
}
