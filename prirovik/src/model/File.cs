/*
 * Data record for a tracked path: id, the path, a folder string and a flag for directories;
 * FileRevision and LatestRevision refer to it through file_id and File.
 */
namespace prirovik.model
{
    public  class File
    {

        private int _id;
        private string _path;
        private string _folder;
        private bool _is_directory;
   
        public int id 
        {
            get {return this._id;}
            set {this._id=value;}
        }
    
        public string path 
        {
            get {return this._path;}
            set {this._path=value;}
        }
    
        public string folder 
        {
            get {return this._folder;}
            set {this._folder=value;}
        }
    
        public bool is_directory 
        {
            get {return this._is_directory;}
            set {this._is_directory=value;}
        }


    }
}
