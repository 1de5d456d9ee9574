/*
 * Two Stream adapters over one binary field each, and each stream owns its field and disposes it.
 * Reads pass straight to the field reader. Writes gather in memory, and only disposing the writer
 * stream sends them to the field, so nothing reaches the field before then.
 */
using System;
using System.IO;

namespace prirovik.utils.db
{
	/// <summary>
	/// Read-only, forward-only Stream over a field reader; disposing it disposes the reader.
	/// </summary>
	public class FieldReaderStream : Stream
	{
		private IBinaryFieldReader _reader;

		public FieldReaderStream(IBinaryFieldReader reader)
		{
			_reader = reader;
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		/// <summary>
		/// The field's int Size, widened to long.
		/// </summary>
		public override long Length => _reader.Size;

		public override long Position
		{
			get => _reader.Position;
			set => throw new NotSupportedException();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return _reader.Read(buffer, offset, count);
		}

		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			// Nulling the reader below makes a second Dispose do nothing.
			if (disposing && _reader != null)
			{
				_reader.Dispose();
				_reader = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Write-only Stream over a field writer. What is written is kept until the stream is disposed
	/// and then handed to the writer in one Write, as the fallback writer takes a single Write.
	/// </summary>
	public class FieldWriterStream : Stream
	{
		private IBinaryFieldWriter _writer;
		private MemoryStream _buffer = new MemoryStream();

		public FieldWriterStream(IBinaryFieldWriter writer)
		{
			_writer = writer;
		}

		public override bool CanRead => false;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => _buffer.Length;

		public override long Position
		{
			// Writes only append, so this is the count of bytes buffered so far.
			get => _buffer.Position;
			set => throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			_buffer.Write(buffer, offset, count);
		}

		public override void Flush() { }
		public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();

		protected override void Dispose(bool disposing)
		{
			if (disposing && _writer != null)
			{
				try
				{
					// GetBuffer returns the whole backing array, which may be longer than the
					// data, so the count comes from Length: 5 bytes written into a 256-byte array
					// sends 5.
					_writer.Write(_buffer.GetBuffer(), 0, (int)_buffer.Length);
				}
				finally
				{
					// Runs even if Write throws. Clearing _writer makes a second Dispose skip the
					// write, so the data is never sent twice.
					_writer.Dispose();
					_writer = null;
					_buffer = null;
				}
			}
			base.Dispose(disposing);
		}
	}
}
