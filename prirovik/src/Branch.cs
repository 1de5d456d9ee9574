/*
 * Wraps a stored branch record as a public read-only view, copying its id, name, date and owner
 * name, and building Commit views for its latest and origin commits.
 */
using prirovik.model;
using System;

namespace prirovik
{
    public class Branch
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public System.DateTime Date { get; private set; }
        public string UserName { get; private set; }
        public Commit LatestCommit { get; private set; }
        public Commit OriginCommit { get; private set; }

        internal Branch( model.Branch branch )
        {
            Id = branch.id;
            Name = branch.name;
            Date = branch.date;
            UserName = branch.User.UserName;
            // Both commits get this wrapper as their Branch.
            LatestCommit = new Commit( branch.LatestCommit, this );
            OriginCommit = new Commit( branch.OriginCommit, this );
        }
    }
}
