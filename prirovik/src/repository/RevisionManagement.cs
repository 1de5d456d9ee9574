/*
 * Looks up file revisions on a branch as of a given commit. Each Optimized method reads
 * Repository.Latest when commit_id is 0 or equals the branch's latest_commit_id, and otherwise
 * calls the matching query method. Those query methods join the branch's BranchCommits with
 * FileRevisions by commit_id. Per file, they keep the revision with the highest commit_id.
 */
using System.Collections.Generic;
using System.Linq;
using prirovik.exceptions;
using prirovik.model;
using prirovik.utils;

namespace prirovik.repository {
    // Here, so that Branch, Commit and File name the model types, not those of namespace prirovik.
    using prirovik.model;

    internal class RevisionManagement : RepositoryManagement {
        /// <summary>
        /// Returns null when no revision matches. A nonzero commit_id other than the latest falls
        /// through to the TryGet query.
        /// </summary>
        public FileRevision TryGetOptimized(Branch branch, string path, int commit_id = 0) {
            if (commit_id == 0 || branch.latest_commit_id == commit_id)
                return Repository.Latest.TryGet(branch.id, path, false).Maybe(e => e.FileRevision);
            else
                return TryGet(branch.id, path, commit_id);
        }

        /// <summary>
        /// Turns the null from TryGetOptimized into a RevisionNotFoundException that carries the
        /// path and commit_id.
        /// </summary>
        public FileRevision GetOptimized(Branch branch, string path, int commit_id = 0) {
            var e = TryGetOptimized(branch, path, commit_id);
            if (e == null) throw new RevisionNotFoundException(path, commit_id);
            else return e;
        }

        /// <summary>
        /// Lists the entries whose File.folder equals directory. Passing only_folders as null
        /// returns files and folders alike.
        /// </summary>
        public List<FileRevision> ListOptimized(Branch branch, string directory, int commit_id = 0, bool? only_folders = null, bool skip_removed = false) {
            if (commit_id == 0 || branch.latest_commit_id == commit_id)
                return Repository.Latest.List(branch.id, directory, only_folders, skip_removed)
                         .Select(e => e.FileRevision)
                         .ToList();
            else
                return List(branch.id, directory, commit_id, only_folders, skip_removed);
        }

        /// <summary>
        /// Unlike ListOptimized, this matches every path that starts with directory, so it reaches
        /// entries at any depth.
        /// </summary>
        public List<FileRevision> AllNestedOptimized(Branch branch, string directory, int commit_id = 0, bool skip_removed = false) {
            if (commit_id == 0 || branch.latest_commit_id == commit_id)
                return Repository.Latest.AllNested(branch.id, directory, skip_removed)
                        .Select(e => e.FileRevision)
                        .ToList();
            else
                return AllNested(branch.id, directory, commit_id, skip_removed);
        }

        /// <summary>
        /// Picks the newest revision of this path among the branch's commits. When commit_id is
        /// nonzero, the lambda passed to ObjectUtils.If limits those commits to ones at or before
        /// commit_id. For example, take branch commits 3, 7 and 12, with revisions of the path at 3
        /// and 12. Asking for commit_id 10 keeps commits 3 and 7, so the revision at 3 is returned;
        /// asking for 0 returns the one at 12.
        /// </summary>
        public FileRevision TryGet(int branch_id, string path, int commit_id = 0) {
            return (
                from e in (
                    from a in ObjectUtils.If(
                        from e in _context.BranchCommits
                        where e.branch_id == branch_id
                        select e,
                        commit_id != 0, q => q.Where(e => e.commit_id <= commit_id))
                    join r in (
                        from e in _context.FileRevisions
                        where e.File.path == path
                        select e) on a.commit_id equals r.commit_id
                    select r)
                orderby e.commit_id descending
                select e
            ).FirstOrDefault();
        }

        /// <summary>
        /// Grouping by file_id and keeping the row whose commit_id equals the group's maximum gives
        /// one current revision per file. Say a file has revisions at commits 3 and 7: only the one
        /// at 7 stays. The skip_removed filter runs after that choice.
        /// </summary>
        public List<FileRevision> List(int branch_id, string directory, int commit_id = 0, bool? only_folders = null, bool skip_removed = false) {
            return ObjectUtils.If(
                from e in ObjectUtils.If(
                    from e in (
                        from a in ObjectUtils.If(
                            from e in _context.BranchCommits
                            where e.branch_id == branch_id
                            select e,
                            commit_id != 0, q => q.Where(e => e.commit_id <= commit_id))
                        join r in _context.FileRevisions on a.commit_id equals r.commit_id
                        select r)
                    where e.File.folder == directory
                    select e,
                    only_folders.HasValue, q => q.Where(e => e.File.is_directory == only_folders.Value))
                group e by e.file_id into file_revisions
                from r in file_revisions where r.commit_id == file_revisions.Max(x => x.commit_id)
                select r,
                skip_removed, q => q.SkipRemoved()
            ).ToList();
        }

        /// <summary>
        /// Uses the same per-file maximum as List, but matches paths with a prefix test instead of
        /// folder equality. It has no only_folders filter.
        /// </summary>
        public List<FileRevision> AllNested(int branch_id, string directory, int commit_id = 0, bool skip_removed = false) {
            return ObjectUtils.If(
                from e in (
                    from a in ObjectUtils.If(
                        from e in _context.BranchCommits
                        where e.branch_id == branch_id
                        select e,
                        commit_id != 0, q => q.Where(e => e.commit_id <= commit_id))
                    join r in (
                        from e in _context.FileRevisions
                        where e.File.path.StartsWith(directory)
                        select e) on a.commit_id equals r.commit_id
                    select r)
                group e by e.file_id into file_revisions
                from r in file_revisions where r.commit_id == file_revisions.Max(x => x.commit_id)
                select r,
                skip_removed, q => q.SkipRemoved()
            ).ToList();
        }

        /// <summary>
        /// Finds the same newest revision as TryGet, but it applies the path test after the join.
        /// </summary>
        public bool Exists(int branch_id, string path, int commit_id = 0) {
            var latest = (
                    from e in (
                        from a in ObjectUtils.If(
                            from e in _context.BranchCommits
                            where e.branch_id == branch_id
                            select e,
                            commit_id != 0, q => q.Where(e => e.commit_id <= commit_id))
                        join r in _context.FileRevisions on a.commit_id equals r.commit_id
                        select r)
                    where e.File.path == path
                    orderby e.commit_id descending
                    select e
                ).FirstOrDefault();
            // A path whose newest revision is a removal counts as absent, just like a path with no
            // revision.
            return latest != null && !latest.IsRemoved();
        }
    }
}
