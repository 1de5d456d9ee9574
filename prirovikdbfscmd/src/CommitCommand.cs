/*
 * Builds one commit on a branch from a sequence of command-line operations: removals, additions
 * from local files or directories, copies and moves. Option callbacks append Argument entries to
 * m_args in parse order, and Run replays them against the CreateCommit from StartCommit, which is
 * kept in m_commit and used by every helper. Each --add must be paired with a --path (other
 * operations may sit between them), and a leftover half fails before Finish. Finish yields null
 * when nothing changed; the result is printed before the commit object is disposed.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using prirovik.utils;
using ManyConsole;

namespace prirovik.dbfscmd
{
    public class CommitCommand : ConsoleCommand
    {
        private string message;
        private string _user;
        private string _branch;
        private bool _recursion;
        private bool _time;

        private List<Argument> m_args;
        private CreateCommit m_commit;

        /// <summary>
        /// One queued operation; Remove, Add and Path use arg, while Copy and Move use source and
        /// dest, and Copy may also carry a branch_name or commit_id naming where the source is read
        /// from.
        /// </summary>
        private class Argument
        {
            public enum Type
            {
                Remove,
                Add,
                Path,
                Copy, // pair: --copy=<source>::<dest>
                Move, // pair: --move=<source>::<dest>
            }

            public Type type;
            public string arg;

            // for Copy & Move only:
            public string source;
            public string dest;
            public string branch_name;
            /// <summary>
            /// Stays 0 when no numeric id was given, which Run treats as "no commit id".
            /// </summary>
            public int commit_id;

            public Argument() { }

            public Argument(Type type, string arg)
            {
                this.type = type;
                this.arg = arg;
            }
        }

        public CommitCommand()
        {
            _recursion = true; // default value
            _time = false;

            m_args = new List<Argument>();

            SkipsCommandSummaryBeforeRunning();

            IsCommand("commit", "create commit");

            HasRequiredOption("m|message=", "provide commit message", v => message = v);
            HasRequiredOption("user=", "provide user name", v => _user = v);
            HasRequiredOption("branch=", "provide branch name", v => _branch = v);
            HasOption("remove=", "provide virtual path to remove", v => m_args.Add(
                new Argument(Argument.Type.Remove, v)));
            HasOption("add=", "provide path to add", v => m_args.Add(
                new Argument(Argument.Type.Add, v)));
            HasOption("path=", "provide virtual path or path prefix", v => m_args.Add(
                new Argument(Argument.Type.Path, v)));
            // A flag option receives a non-null value when given, so --no-recursion sets
            // _recursion to false and directory additions then take only the top-level files.
            HasOption("no-recursion", "", v => _recursion = v == null);

            HasOption("copy=", "<from>[:<commit_id|branch_name>]::<to>", _copy);
            HasOption("move=", "<from>::<to>", _move);
            HasOption("time", "", v => _time = v != null);
        }

        private void _copy(string command)
        {
            var arg = new Argument { type = Argument.Type.Copy };

            // Example: "a/b.txt:5::c/" splits into "a/b.txt:5" and "c/"; the first part splits on
            // ':' into "a/b.txt" and "5", so commit_id becomes 5, and since "c/" ends in '/' the
            // dest becomes "c/" combined with "b.txt". A non-numeric suffix such as "main" is
            // stored as branch_name instead.
            var paths = command.Split(new string[] { "::" }, StringSplitOptions.None);
            if (paths.Length != 2) throw new ArgumentException();

            var source = paths[0].Split(':');
            if (source.Length == 2) // commit_id|branch_name given
                if (!Int32.TryParse(source[1], out arg.commit_id))
                    arg.branch_name = source[1];

            // Folder sources are rejected; only single files can be copied.
            if (source[0].EndsWith("/"))
                throw new NotImplementedException();
            
            arg.source = source[0];
            
            if (paths[1].EndsWith("/")) // source is a file, dest is a folder -> new filename is source's
                arg.dest = FileUtils.CombinePath(paths[1], FileUtils.GetFileName(source[0]));
            else
                arg.dest = paths[1];

            m_args.Add(arg);
        }

        private void _move(string command)
        {
            var arg = new Argument { type = Argument.Type.Move };

            // Unlike copy, move takes no source commit or branch, and a single ':' inside either
            // path stays part of that path.
            var paths = command.Split(new string[] { "::" }, StringSplitOptions.None);
            if (paths.Length != 2) throw new ArgumentException();

            arg.source = paths[0];
            arg.dest = paths[1];

            m_args.Add(arg);
        }

        public override int Run(string[] remainingArguments)
        {
            _checkArguments(remainingArguments);

            Stopwatch sw = null;
            if (_time)
                sw = Stopwatch.StartNew();

            PRIROVIK prirovik = Program.GetPRIROVIK();

            m_commit = prirovik.StartCommit(message, _user, _branch);

            Commit commit;

            // A pending --add or --path waits here for its partner; operations of other types in
            // between do not reset it.
            Argument add_path = null; // holds last 'add' || 'path' operation
            foreach (var arg in m_args)
            {
                switch (arg.type)
                {
                    case Argument.Type.Remove:
                        m_remove(arg.arg);
                        break;
                    case Argument.Type.Add:
                    case Argument.Type.Path:
                        m_process(ref add_path, arg);
                        break;
                    case Argument.Type.Copy:
                        // branch_name takes precedence over commit_id; a commit_id of 0 falls
                        // through to the overload that takes only the path.
                        var source = (arg.branch_name != null) ? m_commit.Source(arg.source, arg.branch_name) :
                                     (arg.commit_id != 0)      ? m_commit.Source(arg.source, arg.commit_id) :
                                     /* else */ m_commit.Source(arg.source);
                        m_commit.CopyFile(source, arg.dest);
                        break;
                    case Argument.Type.Move:
                        // The slash on source decides folder versus file; for files, the slash on
                        // dest decides between moving into a folder under the same name and
                        // renaming to a full new path.
                        if (arg.source.EndsWith("/")) // folder
                            m_commit.RenameFolder(arg.source, arg.dest);
                        else if (arg.dest.EndsWith("/")) // file: dest contains only folder
                            m_commit.MoveFileTo(arg.source, arg.dest);
                        else // file: dest contains filename
                            m_commit.RenameFile(arg.source, arg.dest);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            // An --add or --path with no partner aborts here, so Finish is never reached.
            if (add_path != null) throw new ArgumentException();
            commit = m_commit.Finish();

            if (commit != null)
            {
                Console.WriteLine("[{0} {1}] {2}", _branch, commit.Id, message);
                // Prints e.g. " 1 file changed" or " 3 files changed"; the 's' is dropped only for
                // a count of exactly 1.
                Console.WriteLine(" {0} file{1} changed", commit.Files.Count, commit.Files.Count != 1 ? "s" : "");
            }
            else
            {
                Console.WriteLine("nothing to commit, abort");
            }

            if(m_commit != null) m_commit.Dispose();

            if (_time)
            {
                sw.Stop();
                Console.WriteLine("Execution took {0} milliseconds", sw.ElapsedMilliseconds);
            }

            return 0;
        }

        private void _checkArguments(string[] remainingArguments)
        {
        }

        private void m_remove(string path)
        {
            // A trailing '/' selects folder removal; any other path removes a single file.
            if (path.EndsWith("/"))
                m_commit.RemoveFolder(path);
            else
                m_commit.RemoveFile(path);
        }

        /// <summary>
        /// Pairs an --add (local path) with a --path (virtual path) in either order: the first one
        /// seen is stored in last, and the second triggers m_add and clears last. Example:
        /// --path=docs/ then --add=./d yields m_add("./d", "docs/").
        /// </summary>
        private void m_process(ref Argument last, Argument current)
        {
            if (last == null)
            {
                last = current;
                return;
            }

            /* check correctness of the previous path: 
             * virtual  local  
             *       1      0 - error
             *       1      1 - add
             *       0      1 - add
             *       0      0 - add
             */
            // --path followed by --path: (1, 1) OR --add followed by --add: (0, 0)
            if (last.type == current.type) throw new ArgumentException();

            string real_path = (last.type == Argument.Type.Add) ? last.arg : current.arg;
            string virtual_path = (last.type == Argument.Type.Path) ? last.arg : current.arg;
            m_add(real_path, virtual_path);
            last = null;
        }

        private void m_add(string real_path, string virtual_path)
        {
            // A local file is added through a loader that opens it read-only when called; a
            // directory goes through AddFilesFromDirectory with the --no-recursion setting;
            // anything else fails with FileNotFoundException.
            if (System.IO.File.Exists(real_path))
                m_commit.AddFile(virtual_path, path => new FileStream(real_path, FileMode.Open, FileAccess.Read));
            else if (Directory.Exists(real_path))
                m_commit.AddFilesFromDirectory(real_path, virtual_path, _recursion);
            else
                throw new FileNotFoundException("file doesn't exist", real_path);
        }
    }
}
