/*
 * Presents one non-directory file revision as a read-only entity. It copies identity, path, commit
 * and change data, plus blob details when the revision has content, and derives Extension from
 * Path on demand.
 */
using prirovik.model;
using System;
using System.IO;

namespace prirovik
{
    public class File : BaseFileEntity
    {
        public override bool IsDirectory
        {
            get { return false; }
        }

        public String Extension
        {
            get
            {
                // Only a dot after the last slash counts: "a.b/c" gives "" and "x/y.tar.gz" gives
                // "gz"; with no dot, -1 is not greater than the slash position, so the result is
                // "".
                var sep_pos = Path.LastIndexOf( '/' );
                var dot_pos = Path.LastIndexOf( '.' );
                return dot_pos > sep_pos ? Path.Substring( dot_pos + 1 ) : "";
            }
        }

        internal int BlobID { get; private set; }
        public long Size { get; private set; }
        public string Hash { get; private set; }

        internal File( FileRevision revision )
        {
            if ( revision.File.is_directory )
                throw new ArgumentException();

            Id = revision.file_id;
            RevisionID = revision.id;
            Path = revision.File.path;
            Name = utils.FileUtils.GetFileName( Path );
            Date = revision.Commit.date;
            CommitId = revision.commit_id;
            UserName = revision.Commit.User.UserName;
            ChangeType = revision.Type;

            // Without a blob, BlobID and Size stay 0 and Hash stays null.
            if ( revision.Blob != null )
            {
                BlobID = revision.blob_id.Value;
                Size = revision.Blob.size.Value;
                Hash = revision.Blob.sha1;
            }
        }
    }
}
