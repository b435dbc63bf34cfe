namespace Unity.Licensing.Platform;

/// <summary>
/// Service to execute command on the operating system
/// </summary>
public interface ICmdService
{
    /// <summary>
    /// Gives two results: the int return value and the output text.
    /// </summary>
    int RunInBash(string cmd, out string output);
}
