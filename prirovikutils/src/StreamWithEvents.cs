/*
 * Wraps another stream and reports the bytes passing through it to optional read and write
 * callbacks. Seeking, length and flushing go to the inner stream unchanged. Dispose is not
 * overridden, so closing the inner stream is left to its owner.
 */
using System;
using System.IO;

namespace prirovik.utils
{
    public class StreamWithEvents : Stream
    {
        public delegate void StreamEventHandler(byte[] buffer, int offset, int count);

        public StreamWithEvents(Stream stream, StreamEventHandler onRead, StreamEventHandler onWrite)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            _inner = stream;
            _onread = onRead;
            _onwrite = onWrite;
        }

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanRead => _inner.CanRead;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override void SetLength(long value)
        {
            _inner.SetLength(value);
        }

        public override long Position
        {
            get => _inner.Position;

            set => _inner.Position = value;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _inner.Seek(offset, origin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var result = _inner.Read(buffer, offset, count);
            // This fires after the read with the count actually read, which is 0 at end of stream,
            // so the callback sees only filled bytes.
            _onread?.Invoke(buffer, offset, result);
            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // This fires before the data reaches the inner stream, so if the callback throws,
            // nothing is written.
            _onwrite?.Invoke(buffer, offset, count);
            _inner.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        protected Stream _inner;
        protected StreamEventHandler _onread;
        protected StreamEventHandler _onwrite;
    }
}
