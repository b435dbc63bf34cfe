/*
 * Tests PermissionService in two ways. With the real Linux helper factory it works on files in a
 * temporary folder and checks the resulting Unix modes. With FakeHelper, which records calls and
 * can throw UnauthorizedAccessException, it pins the order in which the service falls back to the
 * elevated helper methods. The factory tests check that the helper type follows the platform flags
 * of a FakeRuntimeInfo, and that an unknown platform throws.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform.Permissions;

namespace Unity.Licensing.Platform.Tests;

public class PermissionTests : TemporaryFolder
{
    /// <summary>
    /// 0b111_111_111 is read, write and execute for user, group and others, octal 777.
    /// </summary>
    const UnixFileMode k_AllRights = (UnixFileMode)0b111_111_111;

    static readonly IRuntimeInfo s_RuntimeInfo = new RuntimeInfo();

    /// <summary>
    /// FakeHelper is also a factory that returns itself, so passing it here makes the service use
    /// it.
    /// </summary>
    static PermissionService MakeService(IPermissionHelperFactory factory) => new PermissionService(
        new FileSystem.FileSystem(s_RuntimeInfo, NullLogger<FileSystem.FileSystem>.Instance),
        factory,
        NullLogger<PermissionService>.Instance);

    static PermissionService MakeService() => MakeService(new PermissionHelperFactory(s_RuntimeInfo, NullLoggerFactory.Instance));

    [Fact]
    public void EnsureFileAndFolderExistWithPermission_CreatesBothWithAllRights()
    {
        var file = PathTo("licenses", "Unity_lic.ulf");

        // The non-recursive all-rights command gives both the new folder and the new file the mode
        // rwxrwxrwx.
        var result = MakeService().EnsureFileAndFolderExistWithPermission(file, PermissionCommand.Make(s_RuntimeInfo).AllRightsEveryoneNonRecursive());

        Assert.True(result.Success);
        Assert.Equal(k_AllRights, File.GetUnixFileMode(PathTo("licenses")));
        Assert.Equal(k_AllRights, File.GetUnixFileMode(file));
    }

    [Fact]
    public void EnsureFolderWithPermission_Recursive_SetsTheGroupRightsOnAllContent()
    {
        var folder = PathTo("shared");
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "sub", "file.txt"), "content");
        var command = new UnixPermissionCommand().WithReadWriteToGroup().WithRecursive();
        var helper = new PermissionHelperFactory(s_RuntimeInfo, NullLoggerFactory.Instance).Create(command);
        // This confirms the permissions are not already set, so the true result below comes from
        // the service.
        Assert.False(helper.CheckIfPermissionsSet(folder));

        var result = MakeService().EnsureFolderWithPermission(folder, command);

        Assert.True(result.Success);
        Assert.True(helper.CheckIfPermissionsSet(folder));
        Assert.Equal(command.FileUnixPermission, File.GetUnixFileMode(Path.Combine(folder, "sub", "file.txt")));
        // The recursive command reaches nested content, and files and folders each get their own
        // mode from the command.
        Assert.Equal(command.FolderUnixPermission, File.GetUnixFileMode(Path.Combine(folder, "sub")));
    }

    [Fact]
    public void UnixSetPermission_GivesAFolderTheFolderMode()
    {
        var folder = PathTo("folder");
        Directory.CreateDirectory(folder);

        // The path is a folder, so it gets the folder mode (rwxrwxrwx) and not the file mode
        // 0b110_110_110 (rw for everyone).
        UnixPermissionUtils.SetPermission(folder, (UnixFileMode)0b110_110_110, k_AllRights);

        Assert.Equal(k_AllRights, File.GetUnixFileMode(folder));
    }

    [Fact]
    public void UnauthorizedOnAnExistingFolder_AsksForElevatedPermission_AndGivesItsResult()
    {
        // The first set call throws, and the elevated call returns a cancellation failure.
        var helper = new FakeHelper { Unauthorized = 1, Elevated = Result.Fail(PermissionService.ErrorUserCancelled) };
        var command = PermissionCommand.Make(s_RuntimeInfo).AllRightsEveryoneNonRecursive();

        var result = MakeService(helper).EnsureFolderWithPermission(m_Root, command);

        Assert.Equal(PermissionService.ErrorUserCancelled, result.Error);
        // After the plain set throws, the service asks for elevation once and returns that failure
        // unchanged, with no second plain attempt.
        Assert.Equal(new[] { "SetFolderPermissions", "SetFolderPermissionWithElevatedPermissions" }, helper.Calls);
    }

    [Fact]
    public void UnauthorizedOnAWritablePath_WhenOnlyAskingIfItCannotWrite_DoesNotAsk()
    {
        var helper = new FakeHelper { Unauthorized = 1 };
        var command = PermissionCommand.Make(s_RuntimeInfo).AllRightsEveryoneNonRecursive();
        // The test can write to m_Root, so with this option the exception does not lead to an
        // elevated request, and the result is still a success.
        command.OnlyAskElevatedPrivilegeIfCannotWrite = true;

        var result = MakeService(helper).EnsureFolderWithPermission(m_Root, command);

        Assert.True(result.Success);
        Assert.Equal(new[] { "SetFolderPermissions" }, helper.Calls);
    }

    [Fact]
    public void UnauthorizedOnANewFile_CreatesItWithElevatedPermission_ThenSetsThePermission()
    {
        var helper = new FakeHelper { Unauthorized = 1 };

        var result = MakeService(helper).EnsureFileWithPermission(PathTo("new.ulf"), PermissionCommand.Make(s_RuntimeInfo));

        Assert.True(result.Success);
        // The file does not exist yet. The plain set throws, the file is then created with
        // elevation, and the plain set runs again, this time returning the Ok in Set.
        Assert.Equal(new[] { "SetFilePermissions", "CreateFileWithElevatedPermissions", "SetFilePermissions" }, helper.Calls);
    }

    [Fact]
    public void PermissionAlreadySet_IsASuccess_AndAnyOtherFailureStopsBeforeTheFile()
    {
        var file = PathTo("licenses", "Unity_lic.ulf");
        var command = PermissionCommand.Make(s_RuntimeInfo);

        // A failure whose error is "Permission already set" counts as a success for the whole
        // operation.
        Assert.True(MakeService(new FakeHelper { Set = Result.Fail("Permission already set") })
            .EnsureFileAndFolderExistWithPermission(file, command).Success);

        // File.Delete does nothing when the file is missing, so the second run starts without the
        // file either way.
        File.Delete(file);
        var result = MakeService(new FakeHelper { Set = Result.Fail("disk error") })
            .EnsureFileAndFolderExistWithPermission(file, command);

        Assert.Equal("disk error", result.Error);
        // Any other error from the folder step is returned as it is, and the file is never
        // created.
        Assert.False(File.Exists(file));
    }

    public static TheoryData<string, Type> Platforms => new()
    {
        { "Windows", typeof(WindowsPermissionHelper) },
        { "Linux", typeof(LinuxPermissionHelper) },
        { "OSX", typeof(OsxPermissionHelper) },
    };

    [Theory]
    [MemberData(nameof(Platforms))]
    public void PermissionHelperFactory_CreatesTheHelperOfThePlatform(string platform, Type helperType)
    {
        // The platform name is stored as OSVersion, and each Is… flag compares against it.
        var runtimeInfo = new FakeRuntimeInfo(platform);

        var helper = new PermissionHelperFactory(runtimeInfo, NullLoggerFactory.Instance).Create(PermissionCommand.Make(runtimeInfo));

        Assert.IsType(helperType, helper);
    }

    [Fact]
    public void PermissionHelperFactory_OnAnUnknownPlatform_Throws()
    {
        var factory = new PermissionHelperFactory(new FakeRuntimeInfo("Plan 9"), NullLoggerFactory.Instance);

        // "Plan 9" matches no flag, so the factory throws, and its message contains the OSVersion.
        var exception = Assert.Throws<PlatformNotSupportedException>(() => factory.Create(new UnixPermissionCommand()));
        Assert.Contains("Plan 9", exception.Message);
    }

    sealed class FakeRuntimeInfo : IRuntimeInfo
    {
        public FakeRuntimeInfo(string platform) => OSVersion = platform;
        public bool IsWindows => OSVersion == "Windows";
        public bool IsOSX => OSVersion == "OSX";
        public bool IsLinux => OSVersion == "Linux";
        public bool IsWindows10OrGreater => IsWindows;
        public string OSVersion { get; }
        public string RuntimeIdentifier => OSVersion;
    }

    // A helper whose set methods throw UnauthorizedAccessException the first Unauthorized times, then give Set
    sealed class FakeHelper : IPermissionHelper, IPermissionHelperFactory
    {
        /// <summary>
        /// Post-decrement: with a value of 1, the first set call sees 1 &gt; 0 and throws, and
        /// every later call sees 0 or less and returns Set.
        /// </summary>
        public int Unauthorized;
        public Result Set = Result.Ok();
        public Result Elevated = Result.Ok();
        /// <summary>
        /// The names of the methods that were called, in the order they were called.
        /// </summary>
        public readonly List<string> Calls = new();

        public IPermissionHelper Create<T>(T cmd) where T : PermissionCommand => this;

        Result Record(string call, Result result)
        {
            Calls.Add(call);
            return result;
        }

        Result RecordSet(string call)
        {
            Calls.Add(call);
            // The counter keeps going below zero, which still fails the greater-than-zero test.
            if (Unauthorized-- > 0)
                throw new UnauthorizedAccessException();
            return Set;
        }

        public Result CreateFolderWithElevatedPermissions(string folderPath) => Record(nameof(CreateFolderWithElevatedPermissions), Elevated);
        public Result CreateFileWithElevatedPermissions(string filePath) => Record(nameof(CreateFileWithElevatedPermissions), Elevated);
        public Result SetFolderPermissionWithElevatedPermissions(string folderPath) => Record(nameof(SetFolderPermissionWithElevatedPermissions), Elevated);
        public Result SetFilePermissionWithElevatedPermissions(string filePath) => Record(nameof(SetFilePermissionWithElevatedPermissions), Elevated);
        public Result SetFolderPermissions(string folderPath) => RecordSet(nameof(SetFolderPermissions));
        public Result SetFilePermissions(string filePath) => RecordSet(nameof(SetFilePermissions));
        /// <summary>
        /// This always reports the permissions as not set.
        /// </summary>
        public bool CheckIfPermissionsSet(string path) => false;
    }
}
