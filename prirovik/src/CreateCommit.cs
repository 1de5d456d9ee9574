/*
 * Builds one commit on one branch in steps. The caller sets a message and user, queues file and
 * folder operations into a State bound to a private repository session, then calls Finish or
 * Cancel. Finish locks the branch and turns each queued operation into a file revision. New
 * content is uploaded as blobs keyed by SHA-1, and the result is saved only if at least one
 * revision remains. Public operations other than the Source helpers reject use after Dispose.
 */
using prirovik.exceptions;
using prirovik.model;
using prirovik.repository;
using prirovik.utils;
using System;
using System.IO;

namespace prirovik
{
    public class CreateCommit : IDisposable
    {
        private string _message;
        private User _user;

        private PRIROVIK _prirovik;
        private int _lock_timeout;
        private Repository _db;
        private model.Branch _branch;
        private State _state;
        private bool _disposed = false;

        internal CreateCommit( PRIROVIK prirovik, int lock_timeout, int branch_id )
        {
            _prirovik = prirovik;
            _lock_timeout = lock_timeout;
            // This session serves the whole commit; Dispose closes it, Finish does not.
            _db = _prirovik.DB();
            _branch = _db.Branch.Get( branch_id );
            // State reads through this session's repository, so pending changes stay out of the
            // PRIROVIK repository.
            _state = new State( _db, branch_id );
        }

        public string Message
        {
            get
            {
                if ( _disposed )
                    throw new ObjectDisposedException( "this" );
                return _message;
            }
            set
            {
                if ( _disposed )
                    throw new ObjectDisposedException( "this" );
                _message = value;
            }
        }

        public CreateCommit SetMessage( string message )
        {
            Message = message;
            return this;
        }

        public CreateCommit SetUser( string name )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );
            _user = _db.User.Get( name );
            return this;
        }

        public IFileSource Source( File file )
        {
            return new FileSource() { File = file };
        }

        public IDirectorySource Source( Folder folder )
        {
            // The source branch is the one holding the folder's commit, which may differ from the
            // branch being committed to.
            var branch = _db.Branch.GetByCommitId( folder.CommitId );
            return new DirectorySource() { Folder = folder, BranchID = branch.id, CommitID = folder.CommitId };
        }

        public ISource Source( string path )
        {
            return new Source() { Path = path, BranchID = _branch.id };
        }

        public ISource Source( string path, string branch_name )
        {
            var branch = _db.Branch.Get( branch_name );
            return new Source() { Path = path, BranchID = branch.id };
        }

        public ISource Source( string path, int commit_id )
        {
            var branch = _db.Branch.GetByCommitId( commit_id );
            return new Source() { Path = path, BranchID = branch.id, CommitID = commit_id };
        }

        public void AddFile( string path, Func<string, Stream> func )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            // The callback is not run here; it is wrapped as an AsyncStream, and upload invokes
            // such streams with the file path during Finish.
            _state.AddFile( path, new AsyncStream( func.Invoke ) );
        }

        public void CopyFile( ISource source, string path )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            // The cast requires the ISource to come from a Source helper; any other ISource
            // implementation throws InvalidCastException.
            _state.CopyFile( ( Source )source, path );
        }

        public void CopyFileTo( ISource source, string folder )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            var s = ( Source )source;
            _state.CopyFile( s, folder.CombinePath( s.Name() ) );
        }

        public void RenameFile( string source, string target )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            _state.RenameFile( source, target );
        }

        public void MoveFileTo( string file, string folder )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            var to = folder.CombinePath( file.GetFileName() );
            RenameFile( file, to );
        }

        public void RemoveFile( string path )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            _state.RemoveFile( path );
        }

        public void AddFolder( string path )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            _state.AddFolder( path.EnsureFolder() );
        }

        public void CopyFolder( ISource source, string path )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            var s = ( Source )source;
            // The source path is normalized to folder form in place, changing the caller's Source
            // object; a null Path is left null.
            if ( s.Path != null )
                s.Path = s.Path.EnsureFolder();

            _state.CopyFolder( s, path.EnsureFolder() );
        }

        public void CopyFolderTo( ISource source, string folder )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );
            CopyFolder( source, folder.CombinePath( ( ( Source )source ).Name() ) );
        }

        public void RenameFolder( string source, string target )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            // Both paths are converted to folder form before State sees them, as in the other
            // folder operations.
            _state.RenameFolder( source.EnsureFolder(), target.EnsureFolder() );
        }

        public void MoveFolderTo( string source, string folder )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );
            var to = folder.CombinePath( source.GetFileName() );
            RenameFolder( source, to );
        }

        public void RemoveFolder( string path )
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            _state.RemoveFolder( path.EnsureFolder() );
        }

        public void Cancel()
        {
            // Disposing drops the session before SaveChanges is reached, so queued operations are
            // never written.
            Dispose();
        }

        public Commit Finish()
        {
            if ( _disposed )
                throw new ObjectDisposedException( "this" );

            // Checked before locking, so a missing user never leaves the branch locked.
            if ( _user == null )
                throw new InvalidOperationException( "user is not specified" );

            _db.Branch.Lock( _branch, _lock_timeout, _user.id );

            Commit commit = null;
            bool failed = true;
            try
            {
                var created = finish();
                // A null result means nothing changed; Finish still treats that as success and
                // returns null.
                if ( created != null )
                    commit = new Commit( created, _branch );
                failed = false;
            }
            finally
            {
                // On success the same session releases the lock, then _reload is called on
                // PRIROVIK.
                if ( !failed )
                {
                    _db.Branch.Unlock( _branch );
                    _prirovik._reload();
                }
                else
                {
                    // On failure the lock is released through a fresh session and a branch
                    // reloaded by id, apart from _db, which still tracks the failed work; the
                    // exception then propagates.
                    using ( var db = _prirovik.DB() )
                        db.Branch.Unlock( db.Branch.Get( _branch.id ) );
                }
            }

            return commit;
        }

        private model.Commit finish()
        {
            var commit = _db.Commit.Create( _message, _user );

            _state.Operations.ForEach( o =>
            {
                if ( o.astream != null )
                {
                    var blob = upload( o.revision.File.path, o.astream,
                                       o.previous_blob.Maybe( e => e.sha1 ) );

                    // previous revision and new revision have identical content? skip..
                    if ( blob == null )
                        return;

                    // An unchanged upload returned above, so that operation adds no revision, no
                    // latest entry and nothing to the commit.
                    o.revision.Blob = blob;
                }

                // Without an existing latest entry a new one is created for the branch; otherwise
                // the entry is repointed at the new revision.
                if ( o.latest == null )
                    _db.Latest.Create( _branch, o.revision );
                else
                    o.latest.FileRevision = o.revision;

                o.revision.Commit = commit;
                commit.FileRevisions.Add( o.revision );
            } );

            // If every operation was skipped, the commit is not related to the branch and
            // SaveChanges is not reached here.
            if ( commit.FileRevisions.Count > 0 )
            {
                _db.Commit.CreateRelation( _branch, commit );

                _branch.LatestCommit = commit;
                _db.SaveChanges();

                return commit;
            }

            // empty commit, drop
            return null;
        }

        private Blob upload( string path, AsyncStream astream, string previous_hash = null )
        {
            Stream stream = null;
            string tmpfile = null;

            try
            {
                stream = astream( path );
                // This call may swap stream for a temp-file stream and set tmpfile; the finally
                // block cleans up both.
                var hash = calculateSHA1( ref stream, ref tmpfile );

                // Returning null tells finish to skip the operation, because the content matches
                // the previous blob.
                if ( previous_hash != null && hash == previous_hash )
                    return null;

                // Content already stored under this hash is reused instead of being saved again;
                // stream is back at the position hashing began from.
                return _db.Blob.TryGet( hash ) ?? _db.Blob.Save( stream );
            }
            finally
            {
                // The stream is disposed before the temp file is deleted, since it may be reading
                // that file.
                if ( stream != null )
                    stream.Dispose();

                if ( tmpfile != null )
                    System.IO.File.Delete( tmpfile );
            }
        }

        private string calculateSHA1( ref Stream stream, ref string tmpfile )
        {
            if ( stream.CanSeek )
            {
                // Seekable input is hashed in place and rewound to where it started, so it can
                // still be saved.
                var pos = stream.Position;
                var hash = CryptUtils.ComputeHash( stream );
                stream.Seek( pos, SeekOrigin.Begin );
                return hash;
            }

            tmpfile = Path.GetTempFileName();
            // The copy is needed because a lambda cannot capture a ref parameter.
            var tmp = tmpfile;

            // Non-seekable input is read once: the lambda writes the passed stream to the temp
            // file while the hash is computed.
            var hash_ = CryptUtils.ComputeHashWhile(
                stream,
                ( stream_ ) =>
                {
                    stream_.SaveToFile( tmp );
                }
            );

            stream.Dispose();

            // The caller's stream is replaced by a read stream over the temp copy, so Save reads
            // the same bytes that were hashed.
            stream = System.IO.File.OpenRead( tmpfile );

            return hash_;
        }

        public void Dispose()
        {
            // Repeated calls do nothing; after the first, methods that check _disposed throw
            // ObjectDisposedException.
            if ( !_disposed )
            {
                _branch = null;
                _user = null;
                _prirovik = null;

                if (_db != null) _db.Dispose();
                _db = null;

                _disposed = true;
            }
        }
    }
}
