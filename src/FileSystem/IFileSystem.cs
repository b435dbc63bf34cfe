using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.FileProviders.Physical;

namespace Unity.Licensing.Platform.FileSystem;

    /// <summary>
    /// Abstraction of I/O operations of the backing system.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// default <see cref="GetCurrentUtcDateTime"/>
        ///  return synchronous time of DateTime.UTCNow
        /// </summary>
        public static readonly GetCurrentUtcDateTime DefaultGetCurrentUtcDateTime = () => DateTime.UtcNow;
        /// <summary>
        /// Check if the user have write access to the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        bool HasAuthorizationToWriteToPath(string path);
        
        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">The path of the directory.</param>
        /// <returns><c>True</c> if the directory exists, <c>False</c> otherwise.</returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// create directory
        /// </summary>
        /// <param name="path"></param>
        /// <returns>A <see cref="DirectoryInfo"/> instance.</returns>
        DirectoryInfo DirectoryCreateDirectory(string path);

        /// <summary>
        /// Enumerate files in a folder 
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="searchPattern">The search string to match against the names of files in <paramref name="path"/>.
        ///             This parameter can contain a combination of valid literal path and wildcard
        ///             (* and ?) characters, but doesn't support regular expressions.</param>
        /// <param name="searchOption">One of the enumeration values that specifies whether the search operation should include
        ///             all subdirectories or only the current directory.</param>
        /// <returns>An enumerable collection of full names (including paths) for the files in the directory.</returns>
        IEnumerable<string> DirectoryEnumerateFiles(string path, string searchPattern, SearchOption searchOption);

        /// <summary>
        /// Get information for file from the specific path
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>A <see cref="FileInfo"/> instance.</returns>
        FileInfo FileGetInfo(string path);

        /// <summary>
        /// Get <see cref="FileAttributes"/> from the specific path
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>A <see cref="FileAttributes"/> instance.</returns>
        FileAttributes FileGetAttributes(string path);

        /// <summary>
        /// Check if a file exists.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns><c>True</c> if the file exists, <c>False</c> otherwise.</returns>
        bool FileExists(string path);

        /// <summary>
        /// Opens  an existing file for reading.
        /// </summary>
        /// <param name="path">The file to be opened for reading.</param>
        /// <returns>A read-only <see cref="Stream"/> on the specified path.</returns>
        Stream FileOpenRead(string path);

        /// <summary>
        /// asynchronously creates a new file, write the specified string to the file, and then closes the file. If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="text">The string to write to the file.</param>
        /// <returns>a task that represents the asynchronous write operation</returns>
        Task WriteAllTextAsync(string path, string text);

        /// <summary>
        /// create a new file if file doesn't exist, write the specified string to the file, and then closes the file. If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="text">The string to write to the file.</param>
        void WriteAllText(string path, string text);

        /// <summary>
        /// create a new file if file doesn't exist, write the specified lines to the file, and then closes the file. If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">The file to write to.</param>
        /// <param name="lines">The lines to write to the file.</param>
        void WriteAllLines(string path, IEnumerable<string> lines);

        /// <summary>
        /// Read the file into string
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns></returns>
        string ReadAllText(string path);
        
        /// <summary>
        /// Read the file into string
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="fileMode">file open mode to read the file</param>
        /// <param name="fileAccess">file access option</param>
        /// <param name="fileShare">file share mode</param>
        /// <returns></returns>
        string ReadAllText(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare);
        
        /// <summary>
        /// Receive a full path and create every directories in the path if not exist
        /// </summary>
        /// <param name="fullPath">full path</param>
        void EnsureDirectoryPathToFile(string fullPath);

        /// <summary>
        /// Check if the explicit file exists, if not create its directories and the file with the given content
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileContent"></param>
        void EnsureFile(string filePath, string fileContent);

        /// <summary>
        /// create directory by full path
        /// </summary>
        /// <param name="fullPath">full path</param>
        void CreateDirectory(string fullPath);

        /// <summary>
        /// create file by specified path
        /// </summary>
        /// <param name="filePath">File path</param>
        void CreateFile(string filePath);

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="path">file path</param>
        void DeleteFile(string path);

        /// <summary>
        /// Delete directory
        /// </summary>
        /// <param name="path">directory path.</param>
        /// <param name="recursive">delete with recursive.</param>
        void DeleteDirectory(string path, bool recursive = true);

        /// <summary>
        /// Copy the files of a directory to a destination directory, creating it if needed, optionally with its sub directories.
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <param name="destDirName"></param>
        /// <param name="copySubDirs"></param>
        /// <param name="overrideFile"></param>
        void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs, bool overrideFile);

        /// <summary>
        /// Replaces destination directory contents, with every missing files, deep directories, symbolic links, after the action the source and dest folders will be identical
        /// </summary>
        /// <param name="sourceDirPath">source directory</param>
        /// <param name="destDirPath">destination directory</param>
        /// <param name="copySubDirs">copy sub directories</param>
        /// <param name="overrideFile">override files</param>
        void DirectoryReplace(string sourceDirPath, string destDirPath, bool copySubDirs, bool overrideFile);

        /// <summary>
        /// copy file
        /// </summary>
        /// <param name="sourceFileName">The name of the existing file to be copied</param>
        /// <param name="destFileName">The name of the new file to be created</param>
        /// <param name="overrideFile">Specify if the file should be overridden or not, if marked as false a unique destination file name is used.</param>
        void CopyFile(string sourceFileName, string destFileName, bool overrideFile = false);

        
        /// <summary>
        /// Get available space on a drive
        /// </summary>
        /// <param name="path">Path to get on which drive the "path" is located, then we check if there is enough space available on the drive</param>
        /// <returns>available free space in bytes</returns>
        long GetAvailableDiskSpace(string path);
        
        
        /// <summary>
        /// Build a file provider for the root folder
        /// </summary>
        /// <param name="root">Folder path</param>
        /// <param name="filters">(Optional) Folder filters</param>
        /// <returns>An IFileProvider instance for the folder path provided</returns>
        IFileProvider GetFileProvider(string root, ExclusionFilters filters = ExclusionFilters.Sensitive);

        /// <summary>
        /// Works on the real disk directly, not through any IFileSystem implementation. The action
        /// runs on the root first, then on every directory at any depth, then on every file. A
        /// missing path throws when enumeration starts.
        /// </summary>
        public static void ApplyActionToAllDirAndFiles(string path, Action<string> action)
        {
            action(path);
            // Enumeration is lazy, so entries are read from disk while actions run. An action that
            // renames or removes entries changes what is visited next.
            foreach (var dir in Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories))
            {
                action(dir);
            }

            // A second full walk of the tree, so files created by the directory actions are also
            // visited.
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                action(file);
            }
        }
    }

    /// <summary>
    /// A Func client code could use to get the current Coordinated Universal Time (UTC) date and time, expressed as the <see cref="DateTime"/>
    /// </summary>
    /// <returns>UTC Datetime of IFileSystem</returns>
    public delegate DateTime GetCurrentUtcDateTime();
