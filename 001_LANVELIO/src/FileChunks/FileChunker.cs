/*
 * Splits a file into fixed-size parts by index and checks that a list of parts rebuilds the file
 * byte for byte.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable disable
namespace FileChunks
{
  internal static class FileChunker
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static byte[] ReadFileBytes(string filePath) => File.ReadAllBytes(filePath);

    public static int CountFileParts(string filePath, int partSize)
    {
      // The count is always one more than the number of whole parts: 10 bytes in parts of 4 gives
      // 3, and 8 bytes also gives 3, with an empty last part.
      return (int) (new FileInfo(filePath).Length / (long) partSize + 1L);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static byte[] ReadFilePart(string filePath, int partIndex, int partSize)
    {
      using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
      {
        long start = (long) partIndex * partSize;
        // The length is partSize clipped to the bytes that remain, never negative, so an index at
        // or past the end yields an empty array.
        byte[] part = new byte[(int) System.Math.Max(0L, System.Math.Min((long) partSize, stream.Length - start))];
        stream.Position = System.Math.Min(start, stream.Length);
        int read = 0;
        while (read < part.Length)
          read += stream.Read(part, read, part.Length - read);
        return part;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ValidateParts(string filePath, List<byte[]> parts)
    {
      return parts.SelectMany(part => part).SequenceEqual(ReadFileBytes(filePath));
    }
  }
}
