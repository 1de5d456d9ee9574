/*
 * Reports a missing user, with a message built from either its numeric id or its name.
 */
using System;

namespace prirovik.exceptions {
	/** Thrown when operation with non-existing user detected. */
	public class UserDoesNotExistException : PrirovikException {

		public UserDoesNotExistException(int id) : base (String.Format("User with id {0} not found.", id)) {
		}

		public UserDoesNotExistException(string name) : base (String.Format("User '{0}' not found.", name)){
		}
	}
}
