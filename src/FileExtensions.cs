/*
 * Builds and clears file paths. BuildTimestampedPath creates the folder if needed, joins prefix,
 * separators, a UTC timestamp and the extension into a path, and deletes any file already there.
 * The other two methods delete or move a file only when the source exists.
 */
using System;
using System.IO;

public static class FileExtensions
{
    public static string BuildTimestampedPath(this string folderPath, string filePrefix, string fileExtension)
    {
        var nowTime = DateTime.UtcNow;
        // Seven UTC parts, year through millisecond, fill a format string that is decoded at
        // runtime.
        var timestamp = string.Format(StringDecoder.DecodeString(-1409456194), nowTime.Year, nowTime.Month, nowTime.Day, nowTime.Hour, nowTime.Minute, nowTime.Second, nowTime.Millisecond);

        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        var dest = Path.Combine(folderPath, filePrefix + StringDecoder.DecodeString(-1409456140) + timestamp + StringDecoder.DecodeString(-1409456132) + fileExtension);

        if (File.Exists(dest))
            File.Delete(dest);

        return dest;
    }

    public static void DeleteFile(this string filepath)
    {
        if (File.Exists(filepath))
            File.Delete(filepath);
    }

    public static void MoveReplacing(this string filepath, string dest)
    {
        if (File.Exists(filepath))
        {
            if (File.Exists(dest))
                File.Delete(dest);

            File.Move(filepath, dest);
        }
    }
}
