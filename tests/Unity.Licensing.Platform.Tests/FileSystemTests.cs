/*
 * Tests FileSystem against real files in the per-test folder that TemporaryFolder creates and
 * deletes. Each test makes its files through the file system itself, acts, and then checks
 * contents or whole folder trees. Entries lists every file and folder under a root as relative
 * paths in ordinal order, so a single assertion can compare a whole tree.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Platform.FileSystem;

namespace Unity.Licensing.Platform.Tests;

public class FileSystemTests : TemporaryFolder
{
    /// <summary>
    /// Built with the real RuntimeInfo and a null logger, so it takes the code path of the machine
    /// the tests run on.
    /// </summary>
    readonly IFileSystem m_FileSystem = new FileSystem.FileSystem(new RuntimeInfo(), NullLogger<FileSystem.FileSystem>.Instance);

    [Fact]
    public void EnsureFile_CreatesFoldersAndFile_AndLeavesAnExistingFileAlone()
    {
        var file = PathTo("a", "b", "file.txt");

        m_FileSystem.EnsureFile(file, "first");
        // The second call brings different content, and the assertion below shows that it does not
        // overwrite an existing file.
        m_FileSystem.EnsureFile(file, "second");

        Assert.Equal("first", m_FileSystem.ReadAllText(file));
    }

    [Fact]
    public void WriteAllLines_ThenReadAllText_GivesTheLines()
    {
        var file = PathTo("lines.txt");

        m_FileSystem.WriteAllLines(file, new[] { "one", "two" });

        // Every line, the last one included, ends with Environment.NewLine, so two lines give
        // "one\ntwo\n" on Linux.
        Assert.Equal($"one{Environment.NewLine}two{Environment.NewLine}", m_FileSystem.ReadAllText(file));
    }

    [Fact]
    public void DeleteDirectory_RemovesTheFolderAndItsContent()
    {
        var folder = PathTo("folder");
        // The missing parent folders are created too, so the folder has nested content when it is
        // deleted.
        m_FileSystem.EnsureFile(Path.Combine(folder, "sub", "file.txt"), "content");

        m_FileSystem.DeleteDirectory(folder);

        Assert.False(m_FileSystem.DirectoryExists(folder));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DirectoryCopy_CopiesFiles_AndSubFoldersOnlyWhenAsked(bool copySubDirs)
    {
        m_FileSystem.EnsureFile(PathTo("source", "top.txt"), "top");
        m_FileSystem.EnsureFile(PathTo("source", "sub", "deep.txt"), "deep");

        m_FileSystem.DirectoryCopy(PathTo("source"), PathTo("dest"), copySubDirs, false);

        Assert.Equal("top", m_FileSystem.ReadAllText(PathTo("dest", "top.txt")));
        // With copySubDirs false, top.txt is still copied but sub/deep.txt is not.
        Assert.Equal(copySubDirs, m_FileSystem.FileExists(PathTo("dest", "sub", "deep.txt")));
    }

    [Fact]
    public void DirectoryCopy_FromAMissingSource_Throws()
    {
        Assert.Throws<DirectoryNotFoundException>(() =>
            m_FileSystem.DirectoryCopy(PathTo("missing"), PathTo("dest"), true, false));
    }

    [Fact]
    public void DirectoryReplace_LeavesTheDestinationTheSameAsTheSource()
    {
        m_FileSystem.EnsureFile(PathTo("source", "kept.txt"), "new");
        m_FileSystem.EnsureFile(PathTo("source", "sub", "deep.txt"), "deep");
        m_FileSystem.EnsureFile(PathTo("dest", "kept.txt"), "old");
        m_FileSystem.EnsureFile(PathTo("dest", "extra.txt"), "extra");
        m_FileSystem.EnsureFile(PathTo("dest", "extraFolder", "file.txt"), "extra");

        // dest starts with the extra.txt file and the extraFolder folder that source lacks, and an
        // older kept.txt.
        m_FileSystem.DirectoryReplace(PathTo("source"), PathTo("dest"), true, true);

        // Ordinal order puts "kept.txt" before "sub" and "sub" before "sub/deep.txt"; the extra
        // entries are gone.
        Assert.Equal(new[] { "kept.txt", "sub", Path.Combine("sub", "deep.txt") }, Entries(PathTo("dest")));
        Assert.Equal("new", m_FileSystem.ReadAllText(PathTo("dest", "kept.txt")));
    }

    [Fact]
    public void CopyFile_WithoutOverride_KeepsTheExistingFileAndWritesAUniqueName()
    {
        m_FileSystem.WriteAllText(PathTo("source.ulf"), "source");
        m_FileSystem.WriteAllText(PathTo("dest.ulf"), "existing");

        m_FileSystem.CopyFile(PathTo("source.ulf"), PathTo("dest.ulf"));
        // A second copy without override, with dest.ulf and dest (1).ulf both taken, goes to the
        // next free number, dest (2).ulf.
        m_FileSystem.CopyFile(PathTo("source.ulf"), PathTo("dest.ulf"));

        Assert.Equal("existing", m_FileSystem.ReadAllText(PathTo("dest.ulf")));
        Assert.Equal("source", m_FileSystem.ReadAllText(PathTo("dest (1).ulf")));
        Assert.Equal("source", m_FileSystem.ReadAllText(PathTo("dest (2).ulf")));
    }

    [Fact]
    public void CopyFile_WithOverride_OverwritesTheFile()
    {
        m_FileSystem.WriteAllText(PathTo("source.ulf"), "source");
        m_FileSystem.WriteAllText(PathTo("dest.ulf"), "existing");

        m_FileSystem.CopyFile(PathTo("source.ulf"), PathTo("dest.ulf"), true);

        Assert.Equal("source", m_FileSystem.ReadAllText(PathTo("dest.ulf")));
        // With override there is no numbered copy; only the two original files remain.
        Assert.Equal(new[] { "dest.ulf", "source.ulf" }, Entries(m_Root));
    }

    [Fact]
    public void HasAuthorizationToWriteToPath_ForAFolderAndANewFile_LeavesNoFileBehind()
    {
        Assert.True(m_FileSystem.HasAuthorizationToWriteToPath(m_Root));
        Assert.True(m_FileSystem.HasAuthorizationToWriteToPath(PathTo("new.txt")));

        // Both probes leave the folder empty, so checking a folder or a new file path leaves no
        // file behind.
        Assert.Empty(Entries(m_Root));
    }

    [Fact]
    public void GetAvailableDiskSpace_IsPositive()
    {
        // The range starts at 1, so zero free space fails the test.
        Assert.InRange(m_FileSystem.GetAvailableDiskSpace(m_Root), 1, long.MaxValue);
    }

    [Fact]
    public void GetFileProvider_ServesTheFilesOfTheFolder()
    {
        m_FileSystem.WriteAllText(PathTo("file.txt"), "content");

        var provider = m_FileSystem.GetFileProvider(m_Root);

        // Names are looked up relative to the folder given to GetFileProvider.
        Assert.True(provider.GetFileInfo("file.txt").Exists);
        Assert.False(provider.GetFileInfo("missing.txt").Exists);
    }

    static string[] Entries(string folder) => Directory
        .GetFileSystemEntries(folder, "*", SearchOption.AllDirectories)
        .Select(entry => Path.GetRelativePath(folder, entry))
        .Order(StringComparer.Ordinal)
        .ToArray();
}
