/*
 * Entity classes for branches, users and the link between a branch and a commit. Each one exposes
 * integer foreign-key columns alongside virtual navigation properties that Entity Framework can
 * populate.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using prirovik.model;

namespace prirovik.model
{
    public class Branch
    {
        public Branch()
        {
            // Starts with an empty set, so LatestManagement.Create can add a revision to a new
            // branch without checking for null.
            this.LatestRevisions = new HashSet<LatestRevision>();
        }
    
        public int id { get; set; }
        public int user_id { get; set; }
        public int origin_commit_id { get; set; }
        public int latest_commit_id { get; set; }
        public string name { get; set; }
        public System.DateTime date { get; set; }
        /// <summary>
        /// Both lock fields are nullable, so a branch can carry no lock owner and no release time.
        /// </summary>
        public Nullable<int> lock_user_id { get; set; }
        public Nullable<System.DateTime> lock_release_date { get; set; }
    
        public virtual Commit LatestCommit { get; set; }
        public virtual Commit OriginCommit { get; set; }
        public virtual User User { get; set; }
        public virtual User LockUser { get; set; }
        public virtual ICollection<LatestRevision> LatestRevisions { get; set; }
    }

    public class User
    {
        public int id { get; set; }
        public string UserName { get; set; }
    }
    
    public class BranchCommit
    {
        public int id { get; set; }
        /// <summary>
        /// Together with commit_id, this links one branch to one commit through the Branch and
        /// Commit navigation properties below.
        /// </summary>
        public int branch_id { get; set; }
        public int commit_id { get; set; }
        
        public virtual Branch Branch { get; set; }
        public virtual Commit Commit { get; set; }
    }
}
