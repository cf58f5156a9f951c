using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

#nullable disable
namespace FileChunks
{
  internal static class FileChunker
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static byte[] ReadFileBytes(string filePath) => (byte[]) null;

    /// <summary>
    /// Always adds one part, so an exact multiple gets a trailing empty part: 2000 bytes at 1000
    /// gives 3, and an empty file gives 1. A partSize of zero throws.
    /// </summary>
    public static int CountFileParts(string filePath, int partSize)
    {
      return (int) (new FileInfo(filePath).Length / (long) partSize + 1L);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static byte[] ReadFilePart(string filePath, int partIndex, int partSize) => (byte[]) null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ValidateParts(string filePath, List<byte[]> parts) => true;
  }
}
