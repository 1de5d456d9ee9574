using System;

namespace prirovik.utils.db
{
	/// <summary>
	/// Reads one binary column of one row in pieces.
	/// </summary>
	public interface IBinaryFieldReader : IDisposable
	{
		int Size { get; }
		int Position { get; set; }
		int Read(byte[] buffer, int offset, int count);
	}

	/// <summary>
	/// Writes one binary column of one row; Position is where the next Write goes.
	/// </summary>
	public interface IBinaryFieldWriter : IDisposable
	{
		int Position { get; set; }
		void Write(byte[] buffer, int offset, int count);
	}
}
