/*
 * Gives scripts static file and directory operations, forwarding each call to System.IO.File or
 * System.IO.Directory. Script strings and booleans are passed directly to those methods, which
 * relies on implicit conversions from ScriptString to string and from ScriptBoolean to bool. No
 * state is kept. Any IO exception from the framework reaches the caller unchanged.
 */
using System.IO;

namespace ZenvoLia
{
    [ScriptObjectClass("FileSystem", "Provides static methods for common file system operations. This object can not be instantiated in a script.")]
    public class ScriptFileSystem : ScriptMarshalByRefObject
    {
        // Hide constructor
        private ScriptFileSystem() {}

		[ScriptObjectMethodParameter("sourceFilePath", "The path of the file to copy.")]
        [ScriptObjectMethodParameter("destFilePath", "The destination file path.")]
        [ScriptObjectMethod("Copy File", "Copies an existing file to a new one.")]
        public static void CopyFile(ScriptString sourceFilePath, ScriptString destFilePath)
        {
            // Passes false for overwrite, so copying onto an existing file throws IOException
            // instead of replacing it.
            CopyFile(sourceFilePath, destFilePath, new ScriptBoolean(false));
        }

		[ScriptObjectMethodParameter("overwrite", "true if the destination file can be overwritten, otherwise false.")]
        [ScriptObjectMethodParameter("sourceFilePath", "The path of the file to copy.")]
        [ScriptObjectMethodParameter("destFilePath", "The destination file path.")]
        [ScriptObjectMethod("Copy File (overwritable)", "Copies an existing file to a new one. Overwriting a file of the same name is allowed.")]
        public static void CopyFile(ScriptString sourceFilePath, ScriptString destFilePath, ScriptBoolean overwrite)
        {
            // When overwrite is true, an existing destination file is replaced. A missing source
            // throws FileNotFoundException.
            File.Copy(sourceFilePath, destFilePath, overwrite);
        }

	    [ScriptObjectMethodParameter("destFilePath", "The path of the file to move.")]
        [ScriptObjectMethodParameter("sourceFilePath", "The path of the file to move.")]
        [ScriptObjectMethod("Move File", "Moves an existing file to a new location, providing the option to specify a new filename.")]
        public static void MoveFile(ScriptString sourceFilePath, ScriptString destFilePath)
        {
            // File.Move throws IOException if the destination already exists, rather than
            // overwriting it. The new file name is part of destFilePath.
            File.Move(sourceFilePath, destFilePath);
        }

        [ScriptObjectMethodParameter("filePath", "The path of the directory to check.")]
        [ScriptObjectMethod("File Exists", "Determines whether the specified file exists.")]
        public static ScriptBoolean FileExists(ScriptString filePath)
        {
            // File.Exists returns false instead of throwing for a directory path, a null or
            // invalid path, or a path the caller cannot access.
            return new ScriptBoolean(File.Exists(filePath));
        }

        [ScriptObjectMethod("Delete File", "Deletes the specified file. An error will not occur if the specified file does not exist.")]
        [ScriptObjectMethodParameter("path", "The path of the file to be deleted.")]
        public static void DeleteFile(ScriptString path)
        {
            // File.Delete does nothing when the file is missing. It does throw if the containing
            // directory does not exist or the file is in use.
            File.Delete(path);
        }

        [ScriptObjectMethodParameter("directoryPath", "The directory path to create.")]
        [ScriptObjectMethod("Create Directory", "Creates all the directories in the specified path.")]
        public static void CreateDirectory(ScriptString directoryPath)
        {
            // Creates every missing directory along the path. A directory that already exists is
            // not an error.
            Directory.CreateDirectory(directoryPath);
        }

		[ScriptObjectMethodParameter("sourceDirPath", "The path of the file or directory to move.")]
        [ScriptObjectMethodParameter("destDirPath", "The path of the new location for sourceDirPath.")]
        [ScriptObjectMethod("Move Directory", "Moves a file or directory and it's contents to a new location.")]
        public static void MoveDirectory(ScriptString sourceDirPath, ScriptString destDirPath)
        {
            // The source and destination must be on the same volume, and the destination must not
            // already exist.
            Directory.Move(sourceDirPath, destDirPath);
        }

        [ScriptObjectMethodParameter("directoryPath", "The path of the directory to check.")]
        [ScriptObjectMethod("Directory Exists", "Determines whether the specified directory exists.")]
        public static ScriptBoolean DirectoryExists(ScriptString directoryPath)
        {
            return new ScriptBoolean(Directory.Exists(directoryPath));
        }

	    [ScriptObjectMethodParameter("directoryPath", "The path of the empty directory to delete.")]
        [ScriptObjectMethod("Delete Directory", "Deletes the specified directory.")]
        public static void DeleteDirectory(ScriptString directoryPath)
        {
            // Deletes only an empty directory; one with contents throws IOException. The
            // two-argument overload can remove contents.
            Directory.Delete(directoryPath);
        }

        [ScriptObjectMethodParameter("directoryPath", "The path of the empty directory to delete. The directory must be writable and empty.")]
        [ScriptObjectMethodParameter("recursive", "true to delete directories, subdirectories, and files in the specified path, false otherwise.")]
        [ScriptObjectMethod("Delete Directory (recursive)", "Deletes the specified directory, and if indicated any subdirectories and files in the path.")]
        public static void DeleteDirectory(ScriptString directoryPath, ScriptBoolean recursive)
        {
            // With recursive set to false, this behaves like the single-argument overload.
            Directory.Delete(directoryPath, recursive);
        }
    }
}
