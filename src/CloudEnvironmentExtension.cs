/*
 * Holds one shared string constant, china, for naming a cloud environment.
 */
namespace Unity.Licensing.Platform;

public static class CloudEnvironmentExtension
{
    public const string China = "china";
}
