// Stand-in for Unity.IO.Compression (the gzip reader plug-in): a read stream handing decompression
// on to System.IO.Compression, and the InputBuffer type IFileFormatReader names.
using System;
using System.IO;

namespace Unity.IO.Compression {
    internal class InputBuffer { }

    public class GZipStream : Stream {
        readonly Stream inner;

        public GZipStream(Stream stream, CompressionMode mode) {
            // Only decompression is accepted, and any other mode throws. The plug-in's GZipStream,
            // like the .NET one, can also compress.
            if (mode != CompressionMode.Decompress) throw new NotSupportedException();
            inner = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }
}
