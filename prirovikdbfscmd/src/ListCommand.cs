/*
 * Turns flags and one positional path into list queries: Run first validates the flag mix, then
 * picks commit or branch as the source and asks the store for folder and/or file lists under that
 * path. Folders print their path, date and user, while files print only their path and pass
 * through the optional extension filter.
 */
using System;
using System.Collections.Generic;

using prirovik.utils;
using ManyConsole;

namespace prirovik.dbfscmd
{
    /// <summary>
    /// Lists the folders and/or files under a virtual path, taken from either one commit or a
    /// branch's head.
    /// </summary>
    public class ListCommand : ConsoleCommand
    {
        /// <summary>
        /// Both flags start false, and _checkArguments rejects a run that leaves both unset.
        /// </summary>
        bool _is_files;
        bool _is_folders;
        /// <summary>
        /// Matched against File.Extension by exact string equality.
        /// </summary>
        string _ext;

        int? _commit_id;
        string _branch;

        public ListCommand()
        {
            _is_files = false;
            _is_folders = false;

            SkipsCommandSummaryBeforeRunning();

            IsCommand("list", "get files/folders lists");

            HasOption("files", "", v => _is_files = v != null);
            HasOption("folders", "", v => _is_folders = v != null);
            HasOption("e|extension=", "provide file extension to filter by", v => _ext = v);

            // A nullable value tells "not given" apart from commit 0.
            HasOption<int>("c|commit=", "provide commit id", v => _commit_id = v);
            HasOption<string>("b|branch=", "provide branch name", v => _branch = v);

            // Exactly one positional argument is required, so Run can read index 0 directly.
            HasAdditionalArguments(1, "<virtual-path>");
        }
        public override int Run(string[] remainingArguments)
        {
            _checkArguments(remainingArguments);

            string virtual_path = remainingArguments[0];

            PRIROVIK prirovik = Program.GetPRIROVIK();

            // The casts below read the value already checked to be non-null here.
            if (_commit_id != null)
            {
                if (_is_folders)
                {
                    // When both flags are set, folders are printed before files.
                    _listFolders(prirovik.GetFoldersList((int)_commit_id, virtual_path));
                }
                if (_is_files)
                {
                    _listFiles(prirovik.GetFilesList((int)_commit_id, virtual_path));
                }
            }
            else
            {
                // _checkArguments ensures _branch is non-empty on this path.
                if (_is_folders)
                    _listFolders(prirovik.GetFoldersList(_branch, virtual_path));
                if (_is_files)
                    _listFiles(prirovik.GetFilesList(_branch, virtual_path));
            }
            return 0;
        }

        void _checkArguments(string[] remainingArguments)
        {
            // The rules below make --commit and --branch mutually exclusive while requiring one of
            // them.
            if (!_is_folders && !_is_files) 
                throw new ConsoleHelpAsException("at least one argument required: --folders, --files");

            if (_commit_id == null && String.IsNullOrEmpty(_branch))
                throw new ConsoleHelpAsException("one argument required: --commit, --branch");

            if (_commit_id != null && !String.IsNullOrEmpty(_branch))
                throw new ConsoleHelpAsException("--commit and --branch cannot appear both at the same time");

            // An extension given together with only --folders is rejected rather than silently
            // ignored.
            if (!_is_files && !String.IsNullOrEmpty(_ext))
                throw new ConsoleHelpAsException("extension filtering works only for files");
        }

        void _listFolders(IEnumerable<Folder> folders)
        {
            foreach(var folder in folders)
            {
                // Columns are split by three tabs, so long paths can shift the date and user
                // columns out of line.
                Console.WriteLine("{0}\t\t\t{1}\t\t\t{2}", folder.Path, folder.Date, folder.UserName);

            }
        }

        void _listFiles(IEnumerable<File> files)
        {
            foreach (var file in files)
            {
                // With --extension set, a file whose Extension differs is skipped; without it,
                // every file prints.
                if (!String.IsNullOrEmpty(_ext) && file.Extension != _ext) continue;
                Console.WriteLine(file.Path);
            }
        }
    }
}
