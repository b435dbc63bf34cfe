/*
 * Implements IFileSystem as thin wrappers over System.IO's File, Directory, FileStream and
 * DriveInfo, plus a PhysicalFileProvider factory. Most members forward a single framework call, so
 * its exceptions reach the caller unchanged, and the logger is written only when a write-access
 * probe fails unexpectedly. Composite members build on the simple ones: EnsureFile chains
 * FileExists, EnsureDirectoryPathToFile and WriteAllText, and DirectoryReplace first lists what to
 * delete, then calls DirectoryCopy, then deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Platform.FileSystem
{
    public class FileSystem : IFileSystem
    {
        readonly IRuntimeInfo m_RuntimeInfo;
        readonly ILogger<FileSystem> m_Logger;

        public FileSystem(IRuntimeInfo runtimeInfo, ILogger<FileSystem> logger)
        {
            m_RuntimeInfo = runtimeInfo;
            m_Logger = logger;
        }

        /// <summary>
        /// Builds its own RuntimeInfo and a NullLogger, so errors logged by
        /// HasAuthorizationToWriteToPath are discarded for instances made this way.
        /// </summary>
        internal FileSystem()
        {
            m_RuntimeInfo = new RuntimeInfo();
            m_Logger = Microsoft.Extensions.Logging.Abstractions.NullLogger<FileSystem>.Instance;
        }

        /// <summary>
        /// Tests write access by really opening the path for writing: an existing file is opened in
        /// place, a directory gets a temp file inside it, and any other path is created as the file
        /// itself. An empty path matches neither check and File.Create throws ArgumentException,
        /// giving false; a missing parent directory throws DirectoryNotFoundException, an
        /// IOException, giving true.
        /// </summary>
        public bool HasAuthorizationToWriteToPath(string path)
        {
            var isDirectory = DirectoryExists(path);
            var isFile = FileExists(path);

            FileStream fs = null;
            try
            {
                if (isFile)
                {
                    // Write access with FileMode.Open does not truncate, and nothing is written,
                    // so the file's contents are left as they were.
                    fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                }
                else
                {
                    // Buffer size 1 and DeleteOnClose mean nothing is buffered and the created
                    // file disappears when the stream is disposed in finally.
                    fs = File.Create(isDirectory ? Path.Combine(path, "tmp_file.tmp") : path, 1, FileOptions.DeleteOnClose);
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // unauthorized to access
                return false;
            }
            catch (IOException)
            {
                // miscellaneous exception, file is probably in use.
                // this could also be caused by something completely different
                // so we assume that we have write access on the given path.
                return true;
            }
            catch (Exception e)
            {
                // Any other failure, such as the ArgumentException for an empty path, is logged
                // and counted as no write access.
                m_Logger.LogError(e, "Error while checking write access to path: {path}", path);
                return false;
            }
            finally
            {
                // Disposing also fires DeleteOnClose, removing the file the probe created.
                fs?.Dispose();
            }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public virtual DirectoryInfo DirectoryCreateDirectory(string path)
        {
            return Directory.CreateDirectory(path);
        }

        public IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }

        public FileInfo FileGetInfo(string path)
        {
            return new FileInfo(path);
        }

        public FileAttributes FileGetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public Stream FileOpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Task WriteAllTextAsync(string path, string text)
        {
            return File.WriteAllTextAsync(path, text);
        }

        public void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Unlike the one-argument overload, lets the caller pick mode and sharing, such as
        /// FileShare.ReadWrite to read a file another process holds open for writing.
        /// </summary>
        public string ReadAllText(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            using var fs = new FileStream(path, fileMode, fileAccess, fileShare);
            using StreamReader sr = new StreamReader(fs);
            
            return sr.ReadToEnd();
        }
        public void WriteAllLines(string path, IEnumerable<string> lines)
        {
            // A null list or blank path makes this a silent no-op; an empty list still creates or
            // truncates the file to zero length.
            if (lines == null || String.IsNullOrWhiteSpace(path))
                return;
            using (StreamWriter textWriter = new StreamWriter(path))
            {
                foreach (string line in lines)
                    textWriter.WriteLine(line);
            }
        }

        public void CreateFile(string filePath)
        {
            // FileMode.Create truncates an existing file, and the stream is disposed at once,
            // leaving an empty file.
            using var _ = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public void DeleteDirectory(string path, bool recursive = true)
        {
            Directory.Delete(path, recursive);
        }

        public void EnsureDirectoryPathToFile(string fullPath)
        {
            // Creates only the missing directories above the file, not the file; a bare file name
            // yields an empty directory name, which CreateDirectory rejects.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
        }

        public void EnsureFile(string filePath, string fileContent)
        {
            // Writes only when the file is absent, so an existing file's content is left as is.
            if (!FileExists(filePath))
            {
                EnsureDirectoryPathToFile(filePath);
                WriteAllText(filePath, fileContent);
            }
        }

        public void CreateDirectory(string fullPath)
        {
            Directory.CreateDirectory(fullPath);
        }

        public void DirectoryReplace(string sourceDirPath, string destDirPath, bool copySubDirs, bool overrideFile)
        {
            var allSubFileAndDirFromSource = Directory.GetFileSystemEntries(sourceDirPath, "*", SearchOption.AllDirectories).ToList();

            var filesToDelete = Directory.GetFileSystemEntries(destDirPath, "*", SearchOption.AllDirectories)
                .ToList().Where(x =>
                {
                    // A destination entry is queued for deletion when its path minus the
                    // destination prefix matches no source path minus the source prefix; for
                    // source C:\a holding C:\a\x.txt and destination C:\b holding C:\b\x.txt and
                    // C:\b\y.txt, the relative paths are \x.txt and \y.txt, so only C:\b\y.txt is
                    // queued.
                    return !allSubFileAndDirFromSource.Select(y => y.Remove(0, sourceDirPath.Length))
                        .Contains(x.Remove(0, destDirPath.Length));
                }).ToList();

            // The deletion list is fixed before copying, so entries this copy adds are not
            // deleted.
            DirectoryCopy(sourceDirPath, destDirPath, copySubDirs, overrideFile);

            filesToDelete.ForEach(x =>
            {
                // A queued entry may already be gone because its parent directory was deleted
                // earlier in the loop; then both checks fail and it is skipped.
                if (File.Exists(x))
                {
                    File.Delete(x);
                }
                else if (DirectoryExists(x))
                {
                    Directory.Delete(x, true);
                }
            });
        }

        public void CopyFile(string sourceFileName, string destFileName, bool overrideFile = false)
        {
            // Overwrite is off here, so the target name comes from CommonUtils.GetUniqueFileName
            // and File.Copy runs with overwrite false.
            if (!overrideFile)
                destFileName = CommonUtils.GetUniqueFileName(destFileName);

            File.Copy(sourceFileName, destFileName, overrideFile);
        }

        public long GetAvailableDiskSpace(string path)
        {
            DriveInfo info = new DriveInfo(Path.GetPathRoot(path));
            // AvailableFreeSpace, unlike TotalFreeSpace, takes the current user's disk quota into
            // account.
            return info.AvailableFreeSpace;
        }

        public void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overrideFile)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // Subdirectories are listed before the destination is created, so a destination nested
            // inside the source is not among those copied.
            DirectoryInfo[] dirs = dir.GetDirectories();
            
            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in dir.GetFiles())
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // With overrideFile false, CopyTo throws IOException at the first existing target,
                // leaving the files copied before it in place.
                file.CopyTo(tempPath, overrideFile);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subDir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subDir.Name);
                    // copySubDirs is passed down, so the recursion walks the whole tree.
                    DirectoryCopy(subDir.FullName, tempPath, copySubDirs, overrideFile);
                }
            }
        }
        
        public IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.Sensitive)
        {
            
            // By default ExclusionFilters.Sensitive hides dot-prefixed, hidden and system entries;
            // the provider constructor throws unless root is an absolute path.
            return new PhysicalFileProvider(root, filters);
        }
    }
}
