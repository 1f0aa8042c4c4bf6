// Stand-in for the lzma native plug-in: unpacks the .lzma format (5 bytes of properties, then with hasHeader
// 8 bytes of the unpacked size, -1 when unknown, as `xz --format=lzma` writes it; else size gives it),
// handing on to SharpCompress. Returns 0 on success.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class lzma
{
    public static int decompressBuffer(byte[] inBuffer, ref byte[] outBuffer, bool hasHeader, int size)
    {
        try
        {
            byte[] properties = new byte[5];
            Array.Copy(inBuffer, properties, 5);
            long outSize = hasHeader ? BitConverter.ToInt64(inBuffer, 5) : size;
            int offset = hasHeader ? 13 : 5;
            MemoryStream input = new MemoryStream(inBuffer, offset, inBuffer.Length - offset);
            using (LzmaStream stream = new LzmaStream(properties, input, input.Length, outSize))
            {
                MemoryStream output = new MemoryStream();
                stream.CopyTo(output);
                outBuffer = output.ToArray();
            }
            return 0;
        }
        catch (Exception)
        {
            return 1;
        }
    }
}
