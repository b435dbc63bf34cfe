/*
 * Checks RuntimeInfo and CommonUtils.GetMacAddresses on the machine running the tests. That
 * machine must be Linux with exactly one loopback interface and at least one other interface that
 * has a hardware address.
 */
using System.Net.NetworkInformation;

namespace Unity.Licensing.Platform.Tests;

public class PlatformInfoTests
{
    [Fact]
    public void RuntimeInfo_DescribesThisLinuxMachine()
    {
        var runtimeInfo = new RuntimeInfo();

        Assert.True(runtimeInfo.IsLinux);
        Assert.False(runtimeInfo.IsWindows || runtimeInfo.IsOSX || runtimeInfo.IsWindows10OrGreater);
        Assert.StartsWith("linux-", runtimeInfo.RuntimeIdentifier);
        Assert.Contains("Linux", runtimeInfo.OSVersion);
    }

    [Fact]
    public void GetMacAddresses_LeavesOutLoopback_InTheColonForm()
    {
        // Single throws unless there is exactly one loopback interface.
        var loopback = NetworkInterface.GetAllNetworkInterfaces()
            .Single(networkInterface => networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback);

        var addresses = CommonUtils.GetMacAddresses().ToList();

        Assert.NotEmpty(addresses);
        Assert.All(addresses, address => Assert.Matches("^[0-9a-f]{2}(:[0-9a-f]{2})*$", address));
        // The loopback address is formatted the way GetMacAddresses formats addresses, so the two
        // strings can be compared.
        Assert.DoesNotContain(string.Join(":", loopback.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2"))), addresses);
    }
}
