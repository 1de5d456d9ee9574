/*
 * Data record for a commit: id, author id, message and date, plus navigation properties to its
 * User and to the FileRevisions made in it.
 */
using System;
using System.Collections.Generic;

namespace prirovik.model
{
    public  class Commit
    {
        private int _id;
        private int _user_id;
        private string _message;
        private System.DateTime _date;
        private prirovik.model.User _user;
        private ICollection<FileRevision> _file_revisions;

        public Commit()
        {
            // Starts with an empty HashSet so a new commit can collect revisions without a null
            // check; the same revision object added twice is kept once.
            this._file_revisions = new HashSet<FileRevision>();
        }

    
    
        public int id 
        {
            get {return this._id;}
            set {this._id=value;}
        }
    
        public int user_id 
        {
            get {return this._user_id;}
            set {this._user_id=value;}
        }
    
        public string message 
        {
            get {return this._message;}
            set {this._message=value;}
        }
    
        public System.DateTime date 
        {
            get {return this._date;}
            set {this._date=value;}
        }
    
        public virtual prirovik.model.User User 
        {
            get {return this._user;}
            set {this._user=value;}
        }
    
        public virtual ICollection<prirovik.model.FileRevision> FileRevisions 
        {
            get {return this._file_revisions;}
            set {this._file_revisions=value;}
        }
    
    }
}
