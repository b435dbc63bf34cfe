using System.Net.NetworkInformation;

namespace Unity.Licensing.Platform;

public static class CommonUtils
{
    /// <summary>
    /// Find a file name that is not taken yet in the folder of the path
    /// </summary>
    /// <param name="path">The wanted file path</param>
    /// <returns>The path itself when no file is there, else the first free "name (n).ext" in the same folder</returns>
    public static string GetUniqueFileName(string path)
    {
        if (!File.Exists(path))
            return path;

        var folder = Path.GetDirectoryName(path);
        var name = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        for (var i = 1; ; i++)
        {
            var candidate = Path.Combine(folder, $"{name} ({i}){extension}");
            if (!File.Exists(candidate))
                return candidate;
        }
    }

    /// <summary>
    /// The physical addresses of the machine's network interfaces, loopback and empty ones left out
    /// </summary>
    /// <returns>The addresses in lower case with a colon between each two hex digits</returns>
    public static IEnumerable<string> GetMacAddresses()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(networkInterface => networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(networkInterface => networkInterface.GetPhysicalAddress().GetAddressBytes())
            .Where(bytes => bytes.Length > 0)
            .Select(bytes => string.Join(":", bytes.Select(b => b.ToString("x2"))))
            .ToList();
    }
}
