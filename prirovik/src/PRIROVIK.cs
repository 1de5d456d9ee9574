/*
 * Exposes one versioned file store through a single read Repository opened from a config name,
 * while every commit session gets its own Repository from DB(). Queries by branch name read the
 * branch head; queries by commit id first find the branch holding that commit, then pass the id so
 * results reflect that commit. Folder paths are normalised with EnsureFolder before every lookup,
 * while file paths are passed on exactly as given. Writes go only through CreateCommit sessions:
 * the caller queues operations, Finish writes them under a branch lock, and a successful Finish
 * calls _reload so this instance's reads see the new commit. The shortcut methods at the end wrap
 * one operation in its own session and return what Finish returns, which is null when nothing
 * changed.
 */
using prirovik.exceptions;
using prirovik.repository;
using prirovik.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace prirovik
{
    /// <summary>
    /// Entry point over one repository; owns a Repository for reads, while each commit session
    /// opens its own.
    /// </summary>
    public class PRIROVIK : IDisposable
    {
        /// <summary>
        /// Config name used for every Repository built by DB() and for the settings read in
        /// StartCommit.
        /// </summary>
        private string _config;
        /// <summary>
        /// Read repository created once in the constructor, refreshed by _reload and released by
        /// Dispose; commit sessions never write through it.
        /// </summary>
        private Repository _db;

        public PRIROVIK( string configName = null )
        {
            // A null config name falls back to "prirovik", which is also passed to Config.Get when a
            // commit starts.
            _config = configName ?? "prirovik";
            _db = DB();
        }

        public Branch GetBranch( int id )
        {
            return new Branch( _db.Branch.Get( id ) );
        }

        public Branch GetBranch( string name )
        {
            return new Branch( _db.Branch.Get( name ) );
        }

        public IEnumerable<Branch> ListBranches()
        {
            // The Select projection is deferred, so Branch wrappers are built only as the caller
            // enumerates the result.
            return _db.Branch.List().Select( e => new Branch( e ) );
        }

        public bool BranchExists( string name )
        {
            return _db.Branch.Exists( name );
        }

        public Branch CreateBranch( string name, string user_name, string parent_branch_name )
        {
            // The user name is resolved to a record first, and the new branch stores that user's
            // id together with the parent branch name.
            var user = _db.User.Get( user_name );
            var branch = _db.Branch.Create( name, user.id, parent_branch_name );
            return new Branch( branch );
        }

        public void RemoveBranch( string name )
        {
            // The name is resolved to an id because removal works by id.
            _db.Branch.Remove( _db.Branch.Get( name ).id );
        }

        public Commit GetCommit( int commit_id )
        {
            // The commit is paired with the branch that contains it, found from the commit id
            // rather than passed in by the caller.
            return new Commit( _db.Commit.Get( commit_id ), _db.Branch.GetByCommitId( commit_id ) );
        }

        public List<File> GetFilesInCommit( int commit_id )
        {
            // Builds the full Commit wrapper and hands back its file list.
            return GetCommit( commit_id ).Files;
        }

        public CreateCommit StartCommit( string branch_name )
        {
            var settings = Config.Get( _config, true );
            // For example, a setting of 120 is kept as is, while 0 or -5 ends up as 3600; the
            // value is later used as the lock timeout when the session's Finish locks the branch.
            var lock_timeout = settings.GetText( "commit/branch-lock-timeout" ).ToInt();
            // A missing, zero or negative setting falls back to 3600 seconds.
            if ( lock_timeout <= 0 )
                lock_timeout = 60 * 60; // 1 hour

            var branch = _db.Branch.Get( branch_name );
            // The session takes only the branch id and reloads the branch through its own
            // repository.
            return new CreateCommit( this, lock_timeout, branch.id );
        }

        public CreateCommit StartCommit( string message, string user, string branch )
        {
            // The message and user are set on the new session in one chain, so Finish does not
            // fail for a missing user; SetUser resolves the name through the session's own
            // repository.
            return StartCommit( branch )
                    .SetMessage( message )
                    .SetUser( user );
        }

        public int GetLogCount( string branch_name )
        {
            // Counts every commit on the branch, with no path filter.
            return _db.Commit.Count( _db.Branch.Get( branch_name ).id );
        }

        /// <summary>
        /// Private; the public file and folder variants check for null and normalise the path
        /// first.
        /// </summary>
        private int GetLogCount( string path, string branch_name )
        {
            return _db.Commit.Count( _db.Branch.Get( branch_name ).id, path );
        }

        public int GetLogCountForFile( string path, string branch_name )
        {
            path.ThrowIfNull( "path" );
            // File paths are not normalised, so the count matches only the exact path string
            // given.
            return GetLogCount( path, branch_name );
        }

        public int GetLogCountForFolder( string directory, string branch_name )
        {
            directory.ThrowIfNull( "directory" );
            // Folder paths are normalised with EnsureFolder so folder and file lookups use
            // distinct keys.
            return GetLogCount( directory.EnsureFolder(), branch_name );
        }

        /// <summary>
        /// start and max_count default to 0 and are passed through unchanged to Commit.List.
        /// </summary>
        public IEnumerable<Commit> GetLog( string branch_name, int start = 0, int max_count = 0 )
        {
            var branch = _db.Branch.Get( branch_name );
            // Wrap pairs each returned commit with the branch it was listed from.
            return _db.Commit.List( branch.id, start, max_count ).Wrap( branch );
        }

        private IEnumerable<Commit> GetLog( string path, string branch_name, int start = 0, int max_count = 0 )
        {
            var branch = _db.Branch.Get( branch_name );
            // Same listing as the branch-wide GetLog, narrowed to commits that touch the given
            // path.
            return _db.Commit.List( path, branch.id, start, max_count ).Wrap( branch );
        }

        public IEnumerable<Commit> GetLogForFile( string path, string branch_name, int start = 0, int max_count = 0 )
        {
            path.ThrowIfNull( "path" );
            return GetLog( path, branch_name, start, max_count );
        }

        public IEnumerable<Commit> GetLogForFolder( string directory, string branch_name, int start = 0, int max_count = 0 )
        {
            directory.ThrowIfNull( "directory" );
            return GetLog( directory.EnsureFolder(), branch_name, start, max_count );
        }

        public IEnumerable<Folder> GetFoldersList( string branch_name, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.Get( branch_name );
            // The flags select folders (true) and the 0 commit id means the branch head.
            return _db.Revision.ListOptimized( branch, directory.EnsureFolder(), 0, true, true ).Select( e => new Folder( e ) );
        }

        public IEnumerable<Folder> GetFoldersList( int commit_id, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            // Passing the commit id instead of 0 lists the folders as they were at that commit,
            // within the branch that holds it.
            return _db.Revision.ListOptimized( branch, directory.EnsureFolder(), commit_id, true, true ).Select( e => new Folder( e ) );
        }

        public Folder GetFolder( string branch_name, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.Get( branch_name );
            // With no commit id given, the lookup reads the branch head.
            var revision = _db.Revision.TryGetOptimized( branch, directory.EnsureFolder() );
            // A removed revision is treated the same as a missing one.
            if ( revision == null || revision.IsRemoved() )
                throw new RevisionNotFoundException( directory, branch.latest_commit_id );
            return new Folder( revision );
        }

        public Folder GetFolder( int commit_id, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            // The not-found error reports the requested commit id, while the branch-name overload
            // reports the branch's latest commit id.
            var revision = _db.Revision.TryGetOptimized( branch, directory.EnsureFolder(), commit_id );
            if ( revision == null || revision.IsRemoved() )
                throw new RevisionNotFoundException( directory, commit_id );
            return new Folder( revision );
        }

        public bool FolderExists( string branch_name, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.Get( branch_name );
            // As in GetFolder, the path is normalised to folder form here.
            return _db.Revision.Exists( branch.id, path.EnsureFolder() );
        }

        public bool FolderExists( int commit_id, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            return _db.Revision.Exists( branch.id, path.EnsureFolder(), commit_id );
        }

        public IEnumerable<BaseFileEntity> GetAllNested( string branch_name, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.Get( branch_name );
            // Each nested revision is turned into a BaseFileEntity by the factory, so one sequence
            // can hold both folder and file entries.
            return _db.Revision.AllNestedOptimized( branch, directory.EnsureFolder() ).Select( BaseFileEntityFactory.Create );
        }

        public IEnumerable<BaseFileEntity> GetAllNested( int commit_id, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            return _db.Revision.AllNestedOptimized( branch, directory.EnsureFolder(), commit_id ).Select( BaseFileEntityFactory.Create );
        }

        public IEnumerable<File> GetFilesList( string branch_name, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.Get( branch_name );
            // The false flag selects files instead of folders.
            return _db.Revision.ListOptimized( branch, directory.EnsureFolder(), 0, false, true ).Select( e => new File( e ) );
        }

        public IEnumerable<File> GetFilesList( int commit_id, string directory )
        {
            directory.ThrowIfNull( "directory" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            return _db.Revision.ListOptimized( branch, directory.EnsureFolder(), commit_id, false, true ).Select( e => new File( e ) );
        }

        public File GetFile( string branch_name, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.Get( branch_name );
            // Unlike GetFolder, the path is used as given, so a folder-form path is not turned
            // into a file lookup.
            var revision = _db.Revision.TryGetOptimized( branch, path );
            if ( revision == null || revision.IsRemoved() )
                throw new RevisionNotFoundException( path, branch.latest_commit_id );
            return new File( revision );
        }

        public File GetFile( int commit_id, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            var revision = _db.Revision.TryGetOptimized( branch, path, commit_id );
            if ( revision == null || revision.IsRemoved() )
                throw new RevisionNotFoundException( path, commit_id );
            return new File( revision );
        }

        public bool FileExists( string branch_name, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.Get( branch_name );
            // No EnsureFolder here, so this checks the exact path string under the branch head.
            return _db.Revision.Exists( branch.id, path );
        }

        public bool FileExists( int commit_id, string path )
        {
            path.ThrowIfNull( "path" );
            var branch = _db.Branch.GetByCommitId( commit_id );
            return _db.Revision.Exists( branch.id, path, commit_id );
        }

        public Stream GetContent( File file )
        {
            // BlobID 0 means the revision carries no blob, so there is no content to read.
            if ( file.BlobID == 0 )
                throw new ArgumentException();
            // The content is read by blob id through the read repository.
            return _db.Blob.GetContent( file.BlobID );
        }

        public Stream GetContent( string hash )
        {
            // Only a 40-character hash is accepted, matching the length of a hex SHA-1 digest.
            if ( hash == null || hash.Length != 40 )
                throw new ArgumentException();
            // Content is looked up by hash, so the same stream is returned for any file revision
            // sharing that content.
            return _db.Blob.GetContent( hash );
        }


        // shortcuts

        public Commit CopyFile( string from, int commit_id, string to, string user_name, string branch, string message )
        {
            // The using block disposes the session even if Finish throws, releasing its
            // repository.
            using ( var session = StartCommit( message, user_name, branch ) )
            {
                // Source with a commit id resolves the branch holding that commit, so a file can
                // be copied in from another branch; Finish returns null if the copy produced no
                // revision.
                session.CopyFile( session.Source( from, commit_id ), to );
                return session.Finish();
            }
        }

        public Commit CopyFolder( string from, int commit_id, string to, string user_name, string branch, string message )
        {
            using ( var session = StartCommit( message, user_name, branch ) )
            {
                // The session normalises both the source path and the target path to folder form
                // before queuing the copy.
                session.CopyFolder( session.Source( from, commit_id ), to );
                return session.Finish();
            }
        }

        public Commit MoveFile( string file, string to, string user_name, string branch, string message )
        {
            using ( var session = StartCommit( message, user_name, branch ) )
            {
                // A target in folder form keeps the file name and moves it; otherwise the target
                // is the new path.
                if ( to.IsFolder() ) session.MoveFileTo( file, to ); else session.RenameFile( file, to );
                return session.Finish();
            }
        }

        public Commit MoveFolder( string from, string to, string user_name, string branch, string message )
        {
            using ( var session = StartCommit( message, user_name, branch ) )
            {
                // Same choice as MoveFile: a folder-form target moves the folder into it under its
                // own name, otherwise the folder is renamed to the target path.
                if ( to.IsFolder() ) session.MoveFolderTo( from, to ); else session.RenameFolder( from, to );
                return session.Finish();
            }
        }

        internal Repository DB()
        {
            // Each call returns a new Repository that the caller owns and must dispose; sessions
            // dispose theirs, and a failed Finish uses a short-lived one to unlock the branch.
            return new Repository( _config );
        }

        /// <summary>
        /// Called after a successful commit so this instance's repository reflects the new branch
        /// state.
        /// </summary>
        internal void _reload()
        {
            // Only the read repository is refreshed; sessions already hold their own.
            _db.Reload();
        }

        public void Dispose()
        {
            // Releases only the read repository; sessions started from this instance dispose their
            // own repositories.
            _db.Dispose();
        }
    }
}
