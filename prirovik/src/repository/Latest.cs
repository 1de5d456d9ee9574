/*
 * Query helpers built on the repository's shared database context. Each management class reaches
 * that context through its owning Repository, so the Repository field must be set before any query
 * runs. LatestManagement finds the latest revision of files in a branch by exact path, by direct
 * folder or by path prefix. It can optionally drop files whose latest change is a deletion or a
 * rename. Extensions supplies that removal filter, and UserManagement fetches users by id or name,
 * where Get throws and TryGet returns null.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using prirovik.model;
using prirovik.utils;
using prirovik.utils.db;
using System.Collections.Generic;

namespace prirovik.repository
{
    abstract class RepositoryManagement
    {
        /// <summary>
        /// Set by Repository.create right after construction; _context dereferences it, so it must
        /// not be null when a query runs.
        /// </summary>
        protected internal Repository Repository;

        /// <summary>
        /// Read through on every access, so after Repository.Reload each manager sees the new
        /// context.
        /// </summary>
        protected model.Context _context
        {
            get { return Repository._context; }
        }
    }

    class LatestManagement: RepositoryManagement
    {       

        /// <summary>
        /// Only adds the record to branch.LatestRevisions and does not save; it is persisted when
        /// the caller later saves changes.
        /// </summary>
        public LatestRevision Create(model.Branch branch, FileRevision revision)
        {
            LatestRevision latest = new LatestRevision
            {
                Branch = branch,
                File = revision.File,
                FileRevision = revision
            };
            branch.LatestRevisions.Add(latest);
            return latest;
        }

        /// <summary>
        /// Matches the exact path. With skip_removed, a file whose latest revision is a delete or a
        /// rename yields null, just like a missing one.
        /// </summary>
        public LatestRevision TryGet(int branch_id, string path, bool skip_removed = false)
        {
            return _context.LatestRevisions
                .Where(e => e.branch_id == branch_id)
                .Where(e => e.File.path == path)
                .If(skip_removed, q => q.SkipRemoved())
                .FirstOrDefault();
        }

        /// <summary>
        /// Matches only direct children through File.folder. If only_folders is null, both kinds
        /// are returned; true returns only directories and false only files.
        /// </summary>
        public List<LatestRevision> List(int branch_id, string directory, 
            bool? only_folders = null, bool skip_removed = false)
        {
            return _context.LatestRevisions
                .Where(e => e.branch_id == branch_id)
                    .Where(e => e.File.folder == directory)
                    .If(only_folders is bool, q => q.Where(
                        e => e.File.is_directory == only_folders.Value))
                    .If(skip_removed, q => q.SkipRemoved())
                .ToList();
        }

        /// <summary>
        /// Prefix match on path, so entries at every depth below directory are returned, e.g. "/a/"
        /// matches both "/a/b" and "/a/b/c".
        /// </summary>
        public List<LatestRevision> AllNested(int branch_id, string directory, bool skip_removed = false)
        {
            return _context.LatestRevisions
                .Where(e => e.branch_id == branch_id)
                .Where(e => e.File.path.StartsWith(directory))
                .If(skip_removed, q => q.SkipRemoved())
                .ToList();
        }
    }

    static class Extensions
    {
        public static IQueryable<FileRevision> SkipRemoved(this IQueryable<FileRevision> self)
        {
            // Treats both DELETE and RENAMED as removed; this member and the two below must stay
            // consistent with each other.
            return self.Where(e => e.type != (int)ChangeType.DELETE 
                && e.type != (int)ChangeType.RENAMED);
        }

        public static IQueryable<LatestRevision> SkipRemoved(this IQueryable<LatestRevision> self)
        {
            return self.Where(e => e.FileRevision.type != (int)ChangeType.DELETE
                && e.FileRevision.type != (int)ChangeType.RENAMED);
        }

        public static bool IsRemoved(this FileRevision self)
        {
            return self.type == (int)ChangeType.DELETE
                || self.type == (int)ChangeType.RENAMED;
        }

        /// <summary>
        /// Builds one repository-level Branch from the model branch and shares it among all wrapped
        /// commits; Select defers the work until the result is enumerated.
        /// </summary>
        public static IEnumerable<Commit> Wrap(this IEnumerable<model.Commit> self, model.Branch branch)
        {
            var branch_ = new Branch(branch);
            return self.Select(e => new Commit(e, branch_));
        }
    }

    class UserManagement : RepositoryManagement
    {
        public model.User TryGet(int id)
        {
            return _context.Users
                .FirstOrDefault(e => e.id == id);
        }

        /// <summary>
        /// Throws UserDoesNotExistException instead of returning null, for callers that require the
        /// user to exist.
        /// </summary>
        public model.User Get(int id)
        {
            var user = TryGet(id);
            if (user == null)
                throw new exceptions.UserDoesNotExistException(id);
            return user;
        }

        public model.User TryGet(string name)
        {
            return _context.Users
                .FirstOrDefault(e => e.UserName == name);
        }

        public model.User Get(string name)
        {
            var user = TryGet(name);
            if (user == null)
                throw new exceptions.UserDoesNotExistException(name);
            return user;
        }
    }
}
