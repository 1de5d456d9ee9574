namespace prirovik.exceptions {
	/** Thrown when server cannot remove branch for some reason. */
	public class BranchRemoveFailedException : PrirovikException {

		/// <summary>
		/// Carries no reason text; prefer the message overload when the cause is known.
		/// </summary>
		public BranchRemoveFailedException() {
		}

		public BranchRemoveFailedException(string message) : base(message) {
		}
	}
}
