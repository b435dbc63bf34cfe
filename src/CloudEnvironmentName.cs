/*
 * Holds the production, staging and dev environment names; UnityPaths defaults to production.
 */
namespace Unity.Licensing.Platform;

public static class CloudEnvironmentName
{
    public const string Production = "production";
    public const string Staging = "staging";
    public const string Dev = "dev";
}
