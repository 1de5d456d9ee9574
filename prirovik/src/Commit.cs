/*
 * Wraps a stored commit as a read-only view. Scalar fields are copied, and each file revision
 * becomes a file or folder entity. The owning Branch view is either passed in or built from the
 * model branch.
 */
using prirovik.model;
using System.Collections.Generic;
using System.Linq;

namespace prirovik
{
    public class Commit
    {
        public int Id { get; private set; }
        public string Message { get; private set; }
        public System.DateTime Date { get; private set; }
        public string UserName { get; private set; }

        public Branch Branch { get; private set; }

        public List<BaseFileEntity> Changes { get; private set; }
        public List<File> Files { get; private set; }
        public List<Folder> Folders { get; private set; }

        internal Commit( model.Commit commit, Branch branch )
        {
            Id = commit.id;
            Message = commit.message;
            Date = commit.date;
            UserName = commit.User.UserName;
            Branch = branch;

            // Files and Folders are filtered from this same list, so each keeps the revision
            // order.
            Changes = commit.FileRevisions.Select( BaseFileEntityFactory.Create ).ToList();
            Files = Changes.OfType<File>().ToList();
            Folders = Changes.OfType<Folder>().ToList();
        }

        internal Commit( model.Commit commit, model.Branch branch ) : this( commit, new Branch( branch ) )
        {
        }
    }
}
