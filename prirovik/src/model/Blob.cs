/*
 * Plain data record with an id, a sha1 string and a nullable size; a FileRevision points to one
 * through blob_id and Blob.
 */
using System;

namespace prirovik.model
{
    public  class Blob
    {

        private int _id;
        private string _sha1;
        private Nullable<long> _size;
   
        public int id 
        {
            get {return this._id;}
            set {this._id=value;}
        }
    
        public string sha1 
        {
            get {return this._sha1;}
            set {this._sha1=value;}
        }
    
        public Nullable<long> size 
        {
            get {return this._size;}
            set {this._size=value;}
        }


    }
}
