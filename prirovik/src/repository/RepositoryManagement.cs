/*
 * Provides branch and commit operations over the Entity Framework context that the
 * RepositoryManagement base holds as _context. Lookups come in pairs: TryGet returns null when
 * nothing matches, and Get throws a domain exception. Creating, removing and locking a branch go
 * through stored procedures. Creation and removal then call Repository.Reload so that later reads
 * see the new rows. Commit.Create only builds an unsaved Commit, and CreateRelation adds the
 * BranchCommit that links it to a branch; neither saves.
 */
using prirovik.exceptions;
using prirovik.model;
using prirovik.repository;
using prirovik.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace prirovik.repository {
    // Here, so that Branch, Commit and File name the model types, not those of namespace prirovik.
    using prirovik.model;

    internal class BranchManagement : RepositoryManagement {

        public Branch TryGet(int branch_id) {
            return _context.Branches
                .FirstOrDefault(e => e.id == branch_id);
        }

        public Branch Get(int branch_id) {
            var branch = TryGet(branch_id);
            if (branch == null)
                throw new BranchDoesNotExistException(branch_id);
            return branch;
        }

        public Branch TryGet(string name) {
            return _context.Branches
                .FirstOrDefault(e => e.name == name);
        }

        public Branch Get(string name) {
            var branch = TryGet(name);
            if (branch == null)
                throw new BranchDoesNotExistException(name);
            return branch;
        }

        /// <summary>
        /// A commit can belong to several branches; ordering by branch id makes the lowest id the
        /// stable answer.
        /// </summary>
        public Branch TryGetByCommitId(int commit_id) {
            var result = _context.BranchCommits
                .Where(e => e.commit_id == commit_id)
                .OrderBy(e => e.branch_id)
                .FirstOrDefault();
            return result == null ? null : result.Branch;
        }

        public Branch GetByCommitId(int commit_id) {
            var branch = TryGetByCommitId(commit_id);
            if (branch == null)
                throw new BranchDoesNotExistException(null, commit_id);
            return branch;
        }

        public List<Branch> List() {
            return _context.Branches.ToList();
        }

        /// <summary>
        /// The new branch starts at the parent's latest commit, and a missing parent throws
        /// BranchDoesNotExistException before the procedure runs.
        /// </summary>
        public Branch Create(string name, int user_id, string parent_branch) {
            if (string.IsNullOrEmpty(name))
                throw new BranchCreationFailedException("Branch name cannot be empty");
            var parent = Get(parent_branch);
            var param = new System.Data.Entity.Core.Objects.ObjectParameter("new_branch_id", typeof(int));
            // The procedure reports the new branch id through the output parameter, which is read
            // only after the call; a non-positive result counts as failure.
            int res = _context.CreateBranch(name, parent.latest_commit_id, user_id, param);
            if (res <= 0)
                throw new BranchCreationFailedException();
            // Reload comes before Get so that the freshly inserted branch row can be found.
            Repository.Reload();
            return Get((int)param.Value);
        }
        public void Remove(int branch_id) {
            int result = _context.RemoveBranch(branch_id);
            if (result <= 0)
                throw new BranchRemoveFailedException();
            Repository.Reload();
        }

        /// <summary>
        /// LockBranch returns a positive count only when the lock was taken; the entity is reloaded
        /// either way, so its lock fields are the database's: this lock, or the one in force.
        /// </summary>
        public void Lock(Branch branch, int lock_timeout, int user_id) {
            int result = _context.LockBranch(branch.id, user_id, lock_timeout);
            _context.Entry(branch).Reload();
            // On failure, the exception carries the lock holder and release time read from the
            // reloaded row.
            if (result <= 0)
                throw new BranchLockedException(branch.lock_release_date.Value, branch.lock_user_id.Value);
        }
        public void Unlock(Branch branch) {
            // Clears the lock whoever holds it, and SaveChanges saves every pending change in the
            // context, not only this branch.
            branch.lock_user_id = null;
            branch.lock_release_date = null;
            Repository.SaveChanges();
            _context.Entry(branch).Reload();
        }

        public bool Exists(string name) {
            return _context.Branches.Any(e => e.name == name);
        }
    }

    internal class CommitManagement : RepositoryManagement {

        public Commit Create(string message, User user) {
            var c = new Commit() {
                message = message,
                User = user,
                date = DateTime.UtcNow
            };
            return c;
        }

        public BranchCommit CreateRelation(Branch branch, Commit commit) {
            return _context.BranchCommits.Add(new BranchCommit() {
                Branch = branch,
                Commit = commit,
            });
        }

        public Commit TryGet(int id) {
            return _context.Commits.FirstOrDefault(c => c.id == id);
        }

        public Commit Get(int id) {
            var commit = TryGet(id);
            if (commit == null)
                throw new CommitDoesNotExistException(id);
            return commit;
        }

        public int Count(int branch_id) {
            return _context.BranchCommits
                .Where(e => e.branch_id == branch_id).Count();
        }

        public int Count(int branch_id, string path) {
            var commits = _context.BranchCommits.Where(e => e.branch_id == branch_id).Select(e => e.Commit);
            var revisions = _context.FileRevisions.Where(e => e.File.path == path);
            // Counts commits on the branch that have a revision of exactly this path; the match is
            // plain string equality, so "/a" and "/a/" are different paths.
            return commits.Join(revisions, e => e.id, e => e.commit_id, (c, r) => c).Count();
        }

        /// <summary>
        /// Zero for start or max_count means no skip or no limit; commits come newest first, so
        /// start skips the latest ones.
        /// </summary>
        public List<Commit> List(int branch_id, int start = 0, int max_count = 0) {
            // If applies a step only when its condition holds; start 10 with max_count 5 returns
            // the 11th to 15th newest commits.
            return _context.BranchCommits
                .Where(e => e.branch_id == branch_id)
                .Select(e => e.Commit)
                .OrderByDescending(e => e.id)
                .If(start != 0, e => e.Skip(start))
                .If(max_count != 0, e => e.Take(max_count))
                .ToList();
        }

        /// <summary>
        /// Unlike Count, this takes the path first; it lists only commits on the branch that touch
        /// that exact path, with the same paging as List.
        /// </summary>
        public List<Commit> List(string path, int branch_id, int start = 0, int max_count = 0) {
            var commits = _context.BranchCommits.Where(e => e.branch_id == branch_id).Select(e => e.Commit);
            var revisions = _context.FileRevisions.Where(e => e.File.path == path);
            return commits.Join(revisions, e => e.id, e => e.commit_id, (entity, revision) => entity)
                .OrderByDescending(e => e.id)
                .If(start != 0, e => e.Skip(start))
                .If(max_count != 0, e => e.Take(max_count))
                .ToList();
        }
    }
}
