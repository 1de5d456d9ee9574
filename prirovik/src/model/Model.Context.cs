/*
 * Entity Framework context for the model: one DbSet per entity, three wrappers that call stored
 * functions through ObjectContext.ExecuteFunction, and a factory that builds an entity connection
 * string from configuration. The mapping comes from the csdl, ssdl and msl resources named in
 * Create, not from code. Callers use the parameterless constructor, which reads a named connection
 * string, or Create, which goes through the string constructor.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace prirovik.model
{
    public class Context : DbContext
    {
        private DbSet<Blob> _blobs;
        private DbSet<BranchCommit> _branch_commits;
        private DbSet<Branch> _branches;
        private DbSet<Commit> _commits;
        private DbSet<FileRevision> _file_revisions;
        private DbSet<File> _files;
        private DbSet<User> _users;
        private DbSet<LatestRevision> _latest_revisions;

        /// <summary>
        /// "name=Context" makes Entity Framework read the connection string called Context from the
        /// application configuration file.
        /// </summary>
        public Context()
            : base("name=Context")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throws Entity Framework's database-first signal: building the model from code is
            // refused, so the mapping must come from the metadata resources in the connection
            // string.
            throw new UnintentionalCodeFirstException();
        }
    
        public DbSet<Blob> Blobs 
        {
            get {return this._blobs;}
            set {this._blobs=value;}
        }
    
        public DbSet<BranchCommit> BranchCommits 
        {
            get {return this._branch_commits;}
            set {this._branch_commits=value;}
        }
    
        public DbSet<Branch> Branches 
        {
            get {return this._branches;}
            set {this._branches=value;}
        }
    
        public DbSet<Commit> Commits 
        {
            get {return this._commits;}
            set {this._commits=value;}
        }
    
        public DbSet<FileRevision> FileRevisions 
        {
            get {return this._file_revisions;}
            set {this._file_revisions=value;}
        }
    
        public DbSet<File> Files 
        {
            get {return this._files;}
            set {this._files=value;}
        }
    
        public DbSet<User> Users 
        {
            get {return this._users;}
            set {this._users=value;}
        }
    
        public DbSet<LatestRevision> LatestRevisions 
        {
            get {return this._latest_revisions;}
            set {this._latest_revisions=value;}
        }
    
        /// <summary>
        /// Calls the CreateBranch function mapped in the model; new_branch_id is an output
        /// ObjectParameter the caller creates and reads after the call, and the return value is the
        /// affected row count ExecuteFunction reports.
        /// </summary>
        public virtual int CreateBranch(string name, Nullable<int> origin_commit_id, Nullable<int> user_id, ObjectParameter new_branch_id)
        {
            // A null argument still needs a typed parameter, so the type-only ObjectParameter
            // constructor is used and the function gets a database null.
            var nameParameter = name != null ?
                new ObjectParameter("name", name) :
                new ObjectParameter("name", typeof(string));
    
            var origin_commit_idParameter = origin_commit_id.HasValue ?
                new ObjectParameter("origin_commit_id", origin_commit_id) :
                new ObjectParameter("origin_commit_id", typeof(int));
    
            var user_idParameter = user_id.HasValue ?
                new ObjectParameter("user_id", user_id) :
                new ObjectParameter("user_id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("CreateBranch", nameParameter, origin_commit_idParameter, user_idParameter, new_branch_id);
        }
    
        /// <summary>
        /// Same pattern for LockBranch: every null argument goes through as a typed null.
        /// </summary>
        public virtual int LockBranch(Nullable<int> branch_id, Nullable<int> user_id, Nullable<int> timeout)
        {
            var branch_idParameter = branch_id.HasValue ?
                new ObjectParameter("branch_id", branch_id) :
                new ObjectParameter("branch_id", typeof(int));
    
            var user_idParameter = user_id.HasValue ?
                new ObjectParameter("user_id", user_id) :
                new ObjectParameter("user_id", typeof(int));
    
            var timeoutParameter = timeout.HasValue ?
                new ObjectParameter("timeout", timeout) :
                new ObjectParameter("timeout", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("LockBranch", branch_idParameter, user_idParameter, timeoutParameter);
        }
    
        /// <summary>
        /// Wraps the RemoveBranch function; a null branch_id is sent as a typed null.
        /// </summary>
        public virtual int RemoveBranch(Nullable<int> branch_id)
        {
            var branch_idParameter = branch_id.HasValue ?
                new ObjectParameter("branch_id", branch_id) :
                new ObjectParameter("branch_id", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("RemoveBranch", branch_idParameter);
        }

        /// <summary>
        /// Takes a complete connection string; Create passes one that includes the mapping
        /// metadata.
        /// </summary>
        public Context(string connectionString): base(connectionString) 
        {
        }

        /** Creates context. Reads configuration from 'configName' config. */
        public static Context Create(string configName = "prirovik") {
            // Reads the provider and connection string from the named config section, "prirovik" by
            // default.
            var coptions = utils.Config.Get(configName, false);
			var connectionstr = new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder() {
                Provider = coptions.GetText("db/provider"),
                ProviderConnectionString = coptions.GetText("db/connection-string"),
                Metadata = "res://*/model.Model.csdl" 
                    + "|res://*/model.Model.ssdl"
                    + "|res://*/model.Model.msl"
			};
            // The new context is returned undisposed; the caller owns it.
            return new Context (connectionstr.ToString());
        }
    }
}
