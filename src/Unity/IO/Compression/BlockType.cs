/*
 * Deflate block kinds: stored without compression (0), fixed Huffman codes (1) and dynamic Huffman
 * codes (2).
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2
    }
}
