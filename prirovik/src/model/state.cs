/*
 * Collects the pending changes of one branch as one Operation per path. The add, copy and rename
 * methods first call AddFolder so missing parent folders get ADD revisions, then set the path's
 * revision to a new FileRevision with a ChangeType. Each looked-up path is cached with the
 * branch's LatestRevision at first lookup, so later calls see the original branch plus this
 * object's edits. A later call on a path overwrites or cancels the earlier one, and Operations
 * yields only paths still holding a revision.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using prirovik.repository;
using prirovik.utils;
using System.Linq;

namespace prirovik.model
{
	class State
	{
		/// <summary>
		/// revision is the change to write (null means none), latest the branch's record for the
		/// path at first lookup; astream and previous_blob are set only by AddFile.
		/// </summary>
		public class Operation {
			public FileRevision revision;
			public LatestRevision latest;
			public AsyncStream astream;
			public Blob previous_blob;

			/// <summary>
			/// Called after scheduling a copy, rename or delete so data left by an earlier AddFile
			/// on that path is dropped.
			/// </summary>
			public void Clear() {
				astream = null;
				previous_blob = null;
			}
		}

		private Dictionary<string, Operation> _state = new Dictionary<string, Operation> ();

		private Repository _db;
		private int _branch;
		internal State(Repository db, int branch_id) {
			_db = db;
			_branch = branch_id;
		}

		public IEnumerable<Operation> Operations {
			get {
				// Entries cached only for lookup, or cancelled by RemoveFile or AddFolder, have a
				// null revision and are left out.
				return _state.Values.Where (e => e.revision != null);
			}
		}

		/// <summary>
		/// Type is UPDATE when the path currently Exists and ADD otherwise, so re-adding a deleted
		/// path is an ADD that reuses its File record.
		/// </summary>
		public void AddFile( string path, AsyncStream astream ){
			AddFolder (FileUtils.GetDirectoryName (path).EnsureFolder ());

			var operation = this.operation( path );
			operation.revision = new FileRevision {
				File = operation.latest?.File ?? _db.File.Create(path),
				Type = operation.latest.Exist() ? ChangeType.UPDATE : ChangeType.ADD
			};
			operation.astream = astream;
			operation.previous_blob = operation.latest?.FileRevision.Blob;
		}

		/// <summary>
		/// src.RevisionID becomes source_id; when the target is not removed and already points to
		/// the source blob, the method returns and any earlier pending change for the path stays.
		/// </summary>
		public void CopyFile( Source source, string path ) {
			AddFolder (FileUtils.GetDirectoryName (path).EnsureFolder ());

			var operation = this.operation( path );
			var src = source.GetInfo (_db);

			// don't allow copies to intersect
			if (operation.latest != null 
				&& !operation.latest.FileRevision.IsRemoved()
				&& src.Blob.id == operation.latest.FileRevision.blob_id)
				return;

			operation.revision = new FileRevision {
				File = operation.latest?.File ?? _db.File.Create(path),
				Type = ChangeType.COPY,
				Blob = src.Blob,
				source_id = src.RevisionID
			};
			operation.Clear ();
		}
			
		/// <summary>
		/// A source with a pending change in this state throws NotImplementedException; a source
		/// that does not Exist makes the call a no-op.
		/// </summary>
		public void RenameFile( string source, string target ) {
			AddFolder (FileUtils.GetDirectoryName (target).EnsureFolder ());

			var op_src = this.operation (source);
			if (op_src.revision != null)
				throw new NotImplementedException ("simultaneous operations");

			if (!op_src.latest.Exist ())
				return;

			var op_dst = this.operation (target);
			// The target gets a RENAME with the source blob and revision id unless it already
			// holds that same blob and is not removed; the source is marked RENAMED either way.
			if (op_dst.latest == null 
				|| op_dst.latest.FileRevision.IsRemoved ()
				|| op_dst.latest.FileRevision.blob_id != op_src.latest.FileRevision.blob_id) {
				op_dst.revision = new FileRevision {
					File = op_dst.latest?.File ?? _db.File.Create(target),
					Type = ChangeType.RENAME,
					Blob = op_src.latest.FileRevision.Blob,
					source_id = op_src.latest.revision_id
				};
				op_dst.Clear ();
			}

			op_src.revision = new FileRevision {
				File = op_src.latest.File,
				Type = ChangeType.RENAMED
			};
			op_src.Clear ();
		}

		/// <summary>
		/// If the path does not Exist, any pending change is cancelled: AddFile("/a.txt") then
		/// RemoveFile("/a.txt") on a branch without /a.txt leaves nothing to write.
		/// </summary>
		public void RemoveFile( string path ) {
			var op = this.operation (path);
			if (!op.latest.Exist ()) {
				op.revision = null;
				op.Clear ();
				return;
			}

			op.revision = new FileRevision {
				File = op.latest.File,
				Type = ChangeType.DELETE
			};
			op.Clear ();
		}

		/** Add single folder. */
		public void AddFolder( string path ) {
			// in reverse order so that we can break out when there's no need to create folders
			// (the cache will be up to date since root is always there)

			path.GetAllFoldersFromSinglePath().Reverse().ForEach ((folder, stop) => {
				var operation = this.operation (folder);

				// An existing folder with no pending change stops the walk; one with a pending
				// change has it cleared and the walk goes on.
				if (operation.latest.Exist()) {
					if (operation.revision == null)
						stop ();
					else
						operation.revision = null; // already scheduled to be created
					return;
				}

				// add operation
				operation.revision = new FileRevision {
					File = operation.latest?.File ?? _db.File.Create(folder),
					Type = operation.latest.Exist() ? ChangeType.UPDATE : ChangeType.ADD
				};
			});
		}

		public void CopyFolder( Source source, string path ) {
			AddFolder (FileUtils.GetDirectoryName (path).EnsureFolder ());
			var branch = _db.Branch.Get (source.BranchID);

			// Target-side latest records, removed ones included, are loaded in one query and
			// handed to operation(), so no per-path lookup is needed.
			var to_update = _db.Latest.AllNested (_branch, path, skip_removed: false)
				.ToDictionary (e => e.File.path);
			_db.Revision.AllNestedOptimized (branch, source.GetPath (), source.CommitID, skip_removed: true)
				.ForEach (copy => {
					// Only the source prefix is swapped, so a repeated segment deeper in a path stays.
					var new_path = copy.File.path.MovePath (source.GetPath (), path);
					LatestRevision latest = null;
					to_update.TryGetValue (new_path, out latest);

					var operation = this.operation (latest, new_path);

					// don't allow copies to intersect
					if (latest != null 
						&& !latest.FileRevision.IsRemoved()
						&& copy.blob_id == latest.FileRevision.blob_id)
						return;

					operation.revision = new FileRevision {
						File = operation.latest?.File ?? _db.File.Create(new_path),
						Type = ChangeType.COPY,
						Blob = copy.Blob,
						source_id = copy.id
					};
					operation.Clear ();
				});
		}

		/** Rename folder and obsucure all direct and nested folders and files. */
		public void RenameFolder( string source, string target ) {
			AddFolder (FileUtils.GetDirectoryName (target).EnsureFolder ());
            var to_update = _db.Latest.AllNested( _branch, target, false ).ToDictionary( e => e.File.path );
			// A pending change on any nested source entry throws, as in RenameFile.
			_db.Latest.AllNested (_branch, source, true).ForEach(l_renamed => {
				var op_renamed = this.operation (l_renamed);
				if (op_renamed.revision != null)
					throw new NotImplementedException ("simultaneous operations");
				
				// Same rule: only the source prefix of the path is replaced.
				var new_path = l_renamed.File.path.MovePath(source, target);
				LatestRevision l_replacing = null;
				to_update.TryGetValue (new_path, out l_replacing);
				
				var op_replacing = this.operation (l_replacing, new_path);
				if (l_replacing == null || l_replacing.FileRevision.IsRemoved () || l_replacing.FileRevision.blob_id != l_renamed.FileRevision.blob_id) {
					op_replacing.revision = new FileRevision {
						File = op_replacing.latest?.File ?? _db.File.Create(new_path),
						Type = ChangeType.RENAME,
						Blob = op_renamed.latest.FileRevision.Blob,
						source_id = op_renamed.latest.revision_id
					};
					op_replacing.Clear ();
				}
				
				op_renamed.revision = new FileRevision {
					File = op_renamed.latest.File, // new names have been added as add/rename handlers
					Type = ChangeType.RENAMED
				};
				op_renamed.Clear ();
			});
		}

		/** Remove folder (add revisions that mark files and folders for deletion). */
		public void RemoveFolder( string path )
		{
			// remove all pending operations
			_state.RemoveWhere (e => e.StartsWith (path));
			// Pending entries under path were just dropped, so each nested non-removed record
			// starts a fresh Operation and is marked DELETE.
			_db.Latest.AllNested (_branch, path, true).ForEach (latest => {
				var operation = this.operation (latest);

				// add operation
				operation.revision = new FileRevision {
					File = operation.latest.File,
					Type = ChangeType.DELETE
				};
				operation.Clear ();
			});
		}

		/// <summary>
		/// The first lookup of a path queries the branch; the cached Operation then keeps that
		/// state for every later call.
		/// </summary>
		private Operation operation( string path ) {
			Operation op;
			if (_state.TryGetValue (path, out op))
				return op;
			return _state [path] = new Operation {
				latest = _db.Latest.TryGet (_branch, path)
			};
		}
		/// <summary>
		/// Caches a caller-supplied latest, which may be null; an existing entry for the path wins
		/// and the argument is ignored.
		/// </summary>
		private Operation operation( LatestRevision latest, string path = null ) {
			if (path == null)
				path = latest.File.path;

			Operation op;
			if (_state.TryGetValue (path, out op))
				return op;
			return _state [path] = new Operation {
				latest = latest
			};
		}

	}

	static class StateExtensions { // state changes to state interpretation
		/// <summary>
		/// Null counts as not existing, as do DELETE and RENAMED revisions; as an extension method
		/// it can be called on a null latest.
		/// </summary>
		public static bool Exist(this LatestRevision latest) {
			return   latest != null 
				&& latest.FileRevision.Type != ChangeType.DELETE
				&& latest.FileRevision.Type != ChangeType.RENAMED;
		}
	}
}
