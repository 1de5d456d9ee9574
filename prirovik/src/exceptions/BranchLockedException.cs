using System;

namespace prirovik.exceptions {
	/** Thrown when operation of taking branch lock failed. */
	public class BranchLockedException : PrirovikException {
		/** Lock release timestamp on server. */
		public DateTime ReleaseDate { get; private set; }
		/** User id that has locked the branch. */
		public int UserId { get; private set; }

		/// <summary>
		/// Both values come from the lock holder, so a caller can wait until ReleaseDate or report
		/// who holds the branch.
		/// </summary>
		public BranchLockedException(DateTime lock_release_date, int user_id) : base ("Branch is locked.") {
			ReleaseDate = lock_release_date;
			UserId = user_id;
		}
	}
}
