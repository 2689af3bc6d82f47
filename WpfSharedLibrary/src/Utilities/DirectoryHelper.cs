/*
 * Reports whether a path is the temporary directory itself or lies under it, comparing normalized
 * full paths without regard to case.
 */
namespace WpfSharedLibrary.Utilities
{
    public static class DirectoryHelper
    {
        public static bool IsInTemporaryDirectory(string path)
        {
            var fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            var tempPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath()));
            // The appended separator stops a sibling such as Temp2 from matching a temp folder
            // named Temp.
            return fullPath.Equals(tempPath, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith($"{tempPath}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);
        }
    }
}
