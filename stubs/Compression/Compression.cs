// Stand-in for the outside therapy-data library's Compression helper: a small working replacement written for this project.
using System.IO;
using System.IO.Compression;

namespace Zentevik.Obtedex.Compression
{
    /// <summary>Decompresses stored therapy data.</summary>
    public static class Compression
    {
        /// <summary>Returns the data as given (None) or inflated (GZip).</summary>
        public static byte[] Decompress(byte[] data, global::Compression.CompressionTypes compression)
        {
            if (compression == global::Compression.CompressionTypes.None)
            {
                return data;
            }
            using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
