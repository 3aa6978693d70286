/*
 * Direction of a compression stream: Decompress is 0, Compress is 1.
 */
namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }
}
