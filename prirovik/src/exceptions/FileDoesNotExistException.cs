using System;

namespace prirovik.exceptions {
    /** Thrown when requested file or folder does not exist. */
	public class FileDoesNotExistException : PrirovikException {

		/** Filesystem path which was not be found. */
		public FileDoesNotExistException(string path) : base (String.Format ("File '{0}' not found.", path)) {
		}
	}
}
