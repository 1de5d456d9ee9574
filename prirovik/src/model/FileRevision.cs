/*
 * Data record for one change to one file in one commit. It holds keys to the file, the commit, an
 * optional blob and an optional source revision, with navigation properties for the first three.
 * The stored integer type column is exposed a second time as a ChangeType through Type, which
 * State uses when it schedules ADD, UPDATE, COPY, RENAME, RENAMED and DELETE changes.
 */
using System;

namespace prirovik.model
{
    public  class FileRevision
    {
        private int _id;
        private int _file_id;
        private Nullable<int> _blob_id;
        private int _commit_id;
        private int _type;
        private Nullable<int> _source_id;
   
        private Commit _commit;
        private File _file;
        private Blob _blob;

        public int id 
        {
            get {return this._id;}
            set {this._id=value;}
        }
    
        public int file_id 
        {
            get {return this._file_id;}
            set {this._file_id=value;}
        }
    
        public Nullable<int> blob_id 
        {
            get {return this._blob_id;}
            set {this._blob_id=value;}
        }
    
        public int commit_id 
        {
            get {return this._commit_id;}
            set {this._commit_id=value;}
        }
    
        public int type 
        {
            get {return this._type;}
            set {this._type=value;}
        }
    
        public Nullable<int> source_id 
        {
            get {return this._source_id;}
            set {this._source_id=value;}
        }
    
        public virtual Commit Commit 
        {
            get {return this._commit;}
            set {this._commit=value;}
        }
    
        public virtual prirovik.model.File File 
        {
            get {return this._file;}
            set {this._file=value;}
        }

        public virtual Blob Blob 
        {
            get {return this._blob;}
            set {this._blob=value;}
        }

        /// <summary>
        /// Casts to and from the stored int with no range check, so an int not defined in
        /// ChangeType reads back as an unnamed enum value.
        /// </summary>
        public ChangeType Type {
            get { return (ChangeType) type; }
            set { type = (int) value; }
        }
    }
}
