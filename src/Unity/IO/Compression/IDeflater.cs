/*
 * Disposable compressor interface: an input feed with a NeedsInput query, an output drain, and
 * Finish returning a bool plus a byte count.
 */
using System;

namespace Unity.IO.Compression
{
    internal interface IDeflater : IDisposable
    {
        bool NeedsInput();

        void SetInput(byte[] inputBuffer, int startIndex, int count);

        int GetDeflateOutput(byte[] outputBuffer);
        bool Finish(byte[] outputBuffer, out int bytesRead);
    }
}
