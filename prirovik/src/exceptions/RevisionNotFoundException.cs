using System;

namespace prirovik.exceptions {
	/** Thrown when specified file revision cannot be found in specified commit version
     * (i.e. file has been created after or deleted before requested commit version). */
	public class RevisionNotFoundException : PrirovikException {
		/// <summary>
		/// Both the path and the commit id go into the message, e.g. "File 'a/b' not found
		/// (rev.7)." for path a/b and commit 7.
		/// </summary>
		public RevisionNotFoundException(string path, int commit_id) : base (String.Format("File '{0}' not found (rev.{1}).", path, commit_id)) {
		}
	}
}
