namespace Unity.Licensing.Platform;

/// <summary>
/// A cloud environment: its <see cref="CloudEnvironmentName"/> and its <see cref="CloudEnvironmentExtension"/>, if any.
/// </summary>
public class CloudEnvironmentInfo
{
    public string Name { get; set; }

    public string Extension { get; set; }
}
