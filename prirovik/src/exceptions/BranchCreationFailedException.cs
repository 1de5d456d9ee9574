namespace prirovik.exceptions {
	/** Thrown when creation of new branch failed for some reason. */
	public class BranchCreationFailedException : PrirovikException {

		/// <summary>
		/// Carries no reason text; prefer the message overload when the cause is known.
		/// </summary>
		public BranchCreationFailedException() {
		}

		public BranchCreationFailedException(string message) : base (message) {
		}
	}
}
