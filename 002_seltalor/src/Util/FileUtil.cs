/*
 * Copies a directory tree into the target by first recreating every subdirectory and then copying
 * every file, building each target path by swapping the source path text for the target path text;
 * existing files are replaced unless overwrite is false.
 */
using System.IO;

namespace seltalor.Util;

public class FileUtil
{
    public static void CopyDirectory(string sourceDir, string targetDir, bool overwrite = true)
    {
        foreach (var dirPath in Directory.GetDirectories(sourceDir, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dirPath.Replace(sourceDir, targetDir));

        foreach (var filePath in Directory.GetFiles(sourceDir, "*.*", SearchOption.AllDirectories))
        {
            var targetFile = filePath.Replace(sourceDir, targetDir);
            // The first loop never creates the target root itself, so this call is what creates it
            // for files that sit directly in sourceDir.
            Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);
            File.Copy(filePath, targetFile, overwrite);
        }
    }
}
