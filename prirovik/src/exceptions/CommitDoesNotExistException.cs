using System;

namespace prirovik.exceptions {
	/** Thrown when operation with non-existing commit detected. */
	public class CommitDoesNotExistException : PrirovikException {

		/// <summary>
		/// The message says "Revision" but the id is a commit id.
		/// </summary>
		public CommitDoesNotExistException(int id) : base (String.Format("Revision {0} does not exist.", id)) {
		}
	}
}
