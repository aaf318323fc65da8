/*
 * Tests three helpers on throwaway data: FileSignatures.IsKnownSignature on three leading bytes,
 * BuildTimestampedPath called on a folder path, and MoveReplacing called on a source path.
 */
using System;
using System.IO;
using Xunit;

namespace Player.Tests
{
    public class FileHelpersTests
    {
        [Fact]
        public void ImageSignaturesAreRecognised()
        {
            Assert.True(FileSignatures.IsKnownSignature(0x89, 0x50, 0x4E));
            // The bytes 0x42 0x4D 0x00 pass while 0x89 0x50 0x00 fail, so some signatures are
            // matched on their first two bytes only and others need all three.
            Assert.True(FileSignatures.IsKnownSignature(0x42, 0x4D, 0x00));
            Assert.True(FileSignatures.IsKnownSignature(0x4D, 0x4D, 0x00));
            Assert.False(FileSignatures.IsKnownSignature(0x89, 0x50, 0x00));
            Assert.False(FileSignatures.IsKnownSignature(0x00, 0x00, 0x00));
        }

        [Fact]
        public void TimestampedPathCreatesItsFolder()
        {
            // The folder has a fresh GUID name and does not exist yet, so the test shows that
            // BuildTimestampedPath creates it.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var path = folder.BuildTimestampedPath("rec", ".ts");
            Assert.True(Directory.Exists(folder));
            Assert.Equal(folder, Path.GetDirectoryName(path));
            Assert.StartsWith("rec", Path.GetFileName(path));
            Assert.EndsWith(".ts", path);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MoveReplacingOverwritesDestAndIgnoresMissingSource()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var src = Path.Combine(folder, "a.txt");
            var dest = Path.Combine(folder, "b.txt");
            File.WriteAllText(src, "new");
            File.WriteAllText(dest, "old");

            src.MoveReplacing(dest);
            Assert.Equal("new", File.ReadAllText(dest));
            Assert.False(File.Exists(src));

            // The source is already gone, so this second call must neither throw nor touch dest.
            src.MoveReplacing(dest);
            Assert.Equal("new", File.ReadAllText(dest));
            Directory.Delete(folder, true);
        }
    }
}
