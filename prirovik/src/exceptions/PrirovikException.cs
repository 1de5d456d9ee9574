/*
 * Base exception for the program; each constructor just passes its arguments on to Exception.
 */
using System;

namespace prirovik.exceptions {
	/** Root for all prirovik exceptions. */
	public class PrirovikException : Exception {

		public PrirovikException() {
		}

		public PrirovikException(string message) : base(message) {
		}

		public PrirovikException(string message, Exception inner) : base(message, inner) {
		}
	}
}
