/*
 * Reports a missing branch by id, by name, or by the commit it was looked up from.
 */
using System;

namespace prirovik.exceptions {
	/** Thrown when operation with non-existing branch detected. */
	public class BranchDoesNotExistException : PrirovikException {

		public BranchDoesNotExistException(int id) : base (String.Format ("Branch with id {0} does not exist.", id)) {
		}

		public BranchDoesNotExistException(string name) : base (String.Format ("Branch '{0}' does not exist.", name)) {
		}

        /// <summary>
        /// The string argument is never read; it only keeps this signature apart from the name
        /// overload.
        /// </summary>
        public BranchDoesNotExistException(string not_used, int commit_id) : base (String.Format ("Branch cannot be found by commit '{0}'.", commit_id)) {
		}
	}
}
