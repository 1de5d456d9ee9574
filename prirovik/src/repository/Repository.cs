/*
 * Repository owns one database context, opened from a named configuration, and shares it with a
 * set of management objects. Each object is linked back to the Repository, so they all query and
 * save through the same context. SaveChanges logs each entity validation error before rethrowing.
 * BlobManagement stores blob content outside the tracked entity: Save inserts an empty row to get
 * its key, streams the content into the content column while hashing it, then saves the hash and
 * size. FileManagement builds a File entity without saving it, deriving its folder from the path.
 */
using System;
using System.Data.Entity.Validation;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using prirovik.model;
using prirovik.utils;
using prirovik.utils.db;
using prirovik.exceptions;

namespace prirovik.repository
{
    class Repository: IDisposable
    {
        /// <summary>
        /// Public and replaced by Reload; managers read it through Repository on every access
        /// rather than keeping their own copy.
        /// </summary>
        public prirovik.model.Context _context;
        string _config;

        public Repository(string configName = "prirovik")
        {
            _config = configName;
            _context = prirovik.model.Context.Create(_config);
            Commit = create<CommitManagement>();
            Branch = create<BranchManagement>();
            File = create<FileManagement>();
            Latest = create<LatestManagement>();
            Revision = create<RevisionManagement>();
            Blob = create<BlobManagement>();
            User = create<UserManagement>();
        }

        public CommitManagement Commit { get; private set; }
        public BranchManagement Branch { get; private set; }
        public FileManagement File { get; private set; }
        public LatestManagement Latest { get; private set; }
        public RevisionManagement Revision { get; private set; }
        public BlobManagement Blob { get; private set; }
        public UserManagement User { get; private set; }

        /// <summary>
        /// Sets the back-reference that RepositoryManagement._context reads; a manager built with
        /// new alone would fail on its first query.
        /// </summary>
        T create<T>()
            where T : RepositoryManagement, new()
        {
            var management = new T();
            management.Repository = this;
            return management;
        }

        /// <summary>
        /// Replacing the context drops all tracked, unsaved changes and cached entities; the
        /// managers keep working because they look the context up each time.
        /// </summary>
        public void Reload()
        {
            _context.Dispose();
            _context = prirovik.model.Context.Create(_config);
        }

        public void Dispose()
        {
            _context.Dispose();
        }

        public void SaveChanges()
        {
            try
            {
                _context.SaveChanges();
            }
            catch (DbEntityValidationException e)
            {
                // A failing entity can carry several property errors, and each one is logged as
                // Type.Property: message.
                foreach (var result in e.EntityValidationErrors)
                {
                    foreach (var error in result.ValidationErrors)
                    {
                        Log.Error("{0}.{1}: {2}",
                            result.Entry.Entity.GetType().Name, error.PropertyName, error.ErrorMessage);
                    }
                }

                // Rethrows the original exception, so callers still see the failure after it has
                // been logged.
                throw;
            }
        }
    }

    class BlobManagement : RepositoryManagement
    {
        /// <summary>
        /// These name the table and columns used by the raw stream reads and writes, which bypass
        /// the entity model.
        /// </summary>
        private const string SCHEMA = "prirovik";
        private const string TABLE = "Blobs";
        private const string CONTENT_FIELD = "content";
        private const string KEY_FIELD = "id";
        private const string HASH_FIELD = "sha1";

        public Blob TryGet(int id)
        {
            return _context.Blobs
                .FirstOrDefault(e => e.id == id);
        }
        
        public Blob TryGet(string sha1)
        {
            return _context.Blobs.Where(e => e.sha1 == sha1).FirstOrDefault();
        }

        /// <summary>
        /// Returns a stream over the content column of the row whose id column equals id; the sha1
        /// overload below selects by the hash column instead.
        /// </summary>
        public Stream GetContent(int id)
        {
            return DatabaseUtils.GetFieldReaderStream(
                _context.Database.Connection, SCHEMA, TABLE, CONTENT_FIELD, KEY_FIELD, id);
        }

        public Stream GetContent(string sha1)
        {
            return DatabaseUtils.GetFieldReaderStream(
                _context.Database.Connection, SCHEMA, TABLE, CONTENT_FIELD, HASH_FIELD, sha1);
        }

        /// <summary>
        /// The first save assigns blob.id, which the streaming write needs as its key. The content
        /// then goes straight to the database while the hash and byte count are computed in the
        /// same pass. The second save stores sha1 and size.
        /// </summary>
        public Blob Save(Stream content)
        {
            var blob = new Blob();
            _context.Blobs.Add(blob);
            Repository.SaveChanges();

            long size;
            blob.sha1 = CryptUtils.ComputeHashWhile(content, (stream) =>
                {
                    DatabaseUtils.SetFieldFromStream(
                        _context.Database.Connection, stream, SCHEMA, TABLE, CONTENT_FIELD, KEY_FIELD, blob.id);
                }, out size);
            blob.size = size;

            Repository.SaveChanges();
            
            return blob;
        }
    }

    class FileManagement : RepositoryManagement
    {
        public model.File Create(string path)
        {
            var file = new model.File
            {
                path = path,
                is_directory = Helpers.IsFolder(path)
            };
            
            // The root gets an empty folder; every other path gets its parent directory, passed
            // through EnsureFolder.
            if (path == "/")
                file.folder = "";
            else
                file.folder = Helpers.EnsureFolder(
                    FileUtils.GetDirectoryName(path));

            return file;
        }
    }
}
