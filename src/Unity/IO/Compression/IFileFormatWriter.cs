/*
 * Supplies header and footer bytes and is shown each block of bytes copied.
 */
namespace Unity.IO.Compression
{
    internal interface IFileFormatWriter
    {
        byte[] GetHeader();
        void UpdateWithBytesRead(byte[] buffer, int offset, int bytesToCopy);
        byte[] GetFooter();
    }
}
