/*
 * Data record tying one branch and one file to a single FileRevision through revision_id. State
 * looks these up for each path it touches and, through Exist, treats a record whose revision is a
 * DELETE or RENAMED as an absent file.
 */
namespace prirovik.model
{
    public  class LatestRevision
    {
        private int _id;
        private int _branch_id;
        private int _file_id;
        private int _revision_id;

        private Branch _branch;
        /// <summary>
        /// Backs FileRevision, the navigation counterpart of revision_id.
        /// </summary>
        private FileRevision _revision;
        private File _file;

        
        public int id 
        {
            get {return this._id;}
            set {this._id=value;}
        }
    
        public int branch_id 
        {
            get {return this._branch_id;}
            set {this._branch_id=value;}
        }
    
        public int file_id 
        {
            get {return this._file_id;}
            set {this._file_id=value;}
        }
    
        public int revision_id 
        {
            get {return this._revision_id;}
            set {this._revision_id=value;}
        }
    
        public virtual Branch Branch 
        {
            get {return this._branch;}
            set {this._branch=value;}
        }
    
        public virtual FileRevision FileRevision 
        {
            get {return this._revision;}
            set {this._revision=value;}
        }
    
        public virtual prirovik.model.File File 
        {
            get {return this._file;}
            set {this._file=value;}
        }
    }
}
