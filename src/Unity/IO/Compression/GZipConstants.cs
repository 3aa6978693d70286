/*
 * GZip header and footer values: ID1 and ID2 are the magic bytes, Deflate is compression method 8,
 * and the byte at offset 8 flags fastest (4) or maximum (2) compression.
 */
namespace Unity.IO.Compression
{
    internal static class GZipConstants
    {
        internal const int CompressionLevel_3 = 0x03;
        internal const int CompressionLevel_10 = 0x0a;
        internal const long FileLengthModulo = 0x100000000L; // 2^32
        internal const byte ID1 = 0x1F;
        internal const byte ID2 = 0x8B;
        internal const byte Deflate = 8;
        internal const int Xfl_HeaderPos = 8;
        internal const byte Xfl_FastestAlgorithm = 4;
        internal const byte Xfl_MaxCompressionSlowestAlgorithm = 2;
    }
}
