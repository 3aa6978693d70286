/*
 * Format layer for decompression: reads header and footer from an InputBuffer, is shown copied
 * output bytes, and has a Validate step.
 */
namespace Unity.IO.Compression
{
    internal interface IFileFormatReader
    {
        bool ReadHeader(InputBuffer input);
        bool ReadFooter(InputBuffer input);
        void UpdateWithBytesRead(byte[] buffer, int offset, int bytesToCopy);
        void Validate();
    }
}
