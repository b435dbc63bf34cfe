// Uses the library as its callers do: dotnet run --project example -- <folder>
using Microsoft.Extensions.Logging;
using Unity.Licensing.Platform;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;

// The program expects exactly one argument, the folder that holds the licences folder. Any other
// count prints the usage line and exits with code 1 before any work starts.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <folder>");
    return 1;
}

// The `using` declaration disposes the factory only when the top-level program ends, so every
// logger created from it below stays usable until then.
using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
var runtimeInfo = new RuntimeInfo();
Console.WriteLine($"OS: {runtimeInfo.OSVersion}, runtime identifier: {runtimeInfo.RuntimeIdentifier}");
Console.WriteLine($"Unity common folder: {UnityPaths.UnityCommonDirectory}");
Console.WriteLine($"Unity user folder: {UnityPaths.UnityUserDirectory}");
Console.WriteLine($"Unity log folder: {UnityPaths.LogfileDirectory}");
Console.WriteLine($"Licence paths: {string.Join(", ", UnityPaths.LicensePaths)}");
Console.WriteLine($"ULF licence path: {UnityPaths.UlfLicensePath}");
Console.WriteLine($"Mutex path of Unity/Licensing: {UnityPaths.GetMutexPath("Unity/Licensing")}");

// The same RuntimeInfo goes to the file system, the helper factory and the permission command, so
// all of them act for the same platform.
var fileSystem = new FileSystem(runtimeInfo, loggerFactory.CreateLogger<FileSystem>());
var permissionService = new PermissionService(fileSystem,
    new PermissionHelperFactory(runtimeInfo, loggerFactory),
    loggerFactory.CreateLogger<PermissionService>());

// The licence file path is the argument folder, then LicensesFolderName, then Unity_lic.ulf.
var licensesFolder = Path.Combine(args[0], UnityPaths.LicensesFolderName);
var licenseFile = Path.Combine(licensesFolder, "Unity_lic.ulf");
var result = permissionService.EnsureFileAndFolderExistWithPermission(licenseFile,
    PermissionCommand.Make(runtimeInfo).AllRightsEveryoneNonRecursive());
// A failed ensure only prints its error, and the run carries on to write into the same file.
Console.WriteLine($"Ensure {licenseFile}: {(result.Success ? "success" : "failure: " + result.Error)}");

fileSystem.WriteAllLines(licenseFile, new[] { "example licence content" });
// Both copies use the licence file as source and destination, and the listing below shows what the
// folder holds afterwards.
fileSystem.CopyFile(licenseFile, licenseFile);
fileSystem.CopyFile(licenseFile, licenseFile);
Console.WriteLine($"Files in {licensesFolder}:");
// Only the top folder is listed, and Order() sorts the names so the output is the same on every
// run.
foreach (var file in fileSystem.DirectoryEnumerateFiles(licensesFolder, "*", SearchOption.TopDirectoryOnly).Order())
    Console.WriteLine($"  {file}");

Console.WriteLine($"MAC addresses: {string.Join(", ", CommonUtils.GetMacAddresses())}");
// The exit code is 0 whenever the argument count is right, even if the ensure step failed.
return 0;
