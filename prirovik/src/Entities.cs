/*
 * Turns data-model file revisions into read-only entities for one path at one commit, and wraps a
 * file, folder or bare path as a source whose revision id and blob can be looked up.
 * BaseFileEntityFactory.Create picks Folder or File by the revision's directory flag. Each entity
 * copies its id, path, commit date, commit id, user name and change type once in its constructor,
 * and only subclasses can set them. Source resolves its name and path from File first, then
 * Folder, then Path, and GetInfo queries the repository only when no File is set.
 */
using prirovik.exceptions;
using prirovik.model;
using prirovik.repository;
using prirovik.utils;
using System;

namespace prirovik {
    public abstract class BaseFileEntity {
        public abstract bool IsDirectory {
            get;
        }
        public int Id {
            get;
            protected set;
        }
        /// <summary>
        /// Protected internal so that Source.GetInfo, in the same assembly, can read a file's
        /// revision id without a database query.
        /// </summary>
        protected internal int RevisionID {
            get;
            protected set;
        }
        public string Name {
            get;
            protected set;
        }
        public string Path {
            get;
            protected set;
        }
        public DateTime Date {
            get;
            protected set;
        }
        public int CommitId {
            get;
            protected set;
        }
        public string UserName {
            get;
            protected set;
        }
        public ChangeType ChangeType {
            get;
            protected set;
        }
        /// <summary>
        /// Determines whether this entity shouldn't exists in working directory
        /// </summary>
        public bool IsRemoved {
            // Both DELETE and RENAMED count as removed; every other change type returns false.
            get {
                return ChangeType == ChangeType.DELETE || ChangeType == ChangeType.RENAMED;
            }
        }
    }

    public class Folder : BaseFileEntity {
        public override bool IsDirectory {
            get {
                return true;
            }
        }
        /// <summary>
        /// Only directory revisions are accepted; Name is the last part of Path ("" for the root).
        /// </summary>
        internal Folder(model.FileRevision revision) {
            // A non-directory revision raises an ArgumentException with no message; Create avoids
            // this by testing the same flag first.
            if (!revision.File.is_directory)
                throw new ArgumentException();
            Id = revision.file_id;
            RevisionID = revision.id;
            Path = revision.File.path;
            Name = FileUtils.GetFileName(Path);
            Date = revision.Commit.date;
            CommitId = revision.commit_id;
            // Reads through revision.Commit.User, so the commit and its user must be reachable
            // from the revision.
            UserName = revision.Commit.User.UserName;
            ChangeType = revision.Type;
        }
    }
    public static class BaseFileEntityFactory {
        public static BaseFileEntity Create(model.FileRevision revision) {
            if (revision.File.is_directory)
                return new Folder(revision);
            else
                return new File(revision);
        }
    }

    internal class Source : ISource {
        public File File { get; set; }
        public Folder Folder { get; set; }
        public string Path { get; set; }

        public int BranchID { get; set; }

        public int CommitID { get; set; }

        /// <summary>
        /// Precedence is File, then Folder, then the last segment of Path; with all three null it
        /// throws InvalidOperationException.
        /// </summary>
        public string Name() {
            if (File != null)
                return File.Name;
            if (Folder != null)
                return Folder.Name;
            if (Path != null)
                return FileUtils.GetFileName(Path);
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Same precedence as Name, but returns Path as it is, possibly null, instead of throwing.
        /// </summary>
        public string GetPath() {
            if (File != null)
                return File.Path;
            if (Folder != null)
                return Folder.Path;
            return Path;
        }

        /// <summary>
        /// With File set, both values come from File and the blob is fetched by its id; otherwise
        /// the revision for Path on branch BranchID at CommitID is looked up, and Folder is not
        /// consulted.
        /// </summary>
        public Info GetInfo(Repository db) {
            FileRevision revision = null;
            // Branch.Get throws BranchDoesNotExistException if BranchID matches no branch.
            if (File == null)
                revision = db.Revision.GetOptimized(db.Branch.Get(BranchID), Path, CommitID);
            return new Info() {
                RevisionID = File != null ? File.RevisionID : revision.id,
                Blob = File != null ?
                    db.Blob.TryGet(File.BlobID) :
                    revision.Maybe(e => e.Blob)
            };
        }

        public class Info {
            public int RevisionID {
                get;
                set;
            }
            public Blob Blob {
                get;
                set;
            }
        }
    }

    /// <summary>
    /// Adds no members; it lets a Source be handed out as an IFileSource.
    /// </summary>
    internal class FileSource : Source, IFileSource {
    }

    internal class DirectorySource : Source, IDirectorySource {
    }
}
