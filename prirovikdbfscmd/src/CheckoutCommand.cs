/*
 * Writes stored content out to the local disk, either a whole folder tree (virtual path ending in
 * '/') or a single file, read at a given commit or at a branch's head. Run first requires exactly
 * one of --commit and --branch, then picks the mode by the trailing slash. Folder mode recurses
 * through _saveFolderRecursively, which relies on _files and _folders to choose the commit or
 * branch overload of the store's listing calls.
 */
using System;

using prirovik.utils;
using ManyConsole;
using System.Linq;
using System.Collections.Generic;

namespace prirovik.dbfscmd
{
    public class CheckoutCommand : ConsoleCommand
    {
        /// <summary>
        /// -1 marks "no --commit given", so an explicit --commit=-1 behaves as if the option were
        /// absent.
        /// </summary>
        int commit_id;
        string branch_name;

        public CheckoutCommand()
        {
            commit_id = -1;

            SkipsCommandSummaryBeforeRunning();
            IsCommand("checkout", "get files content");

            HasOption<int>("c|commit=", "provide commit id", v => commit_id = v);
            HasOption<string>("b|branch=", "branch name", v => branch_name = v);

            HasAdditionalArguments(2, "<virtual-path> <real-path>");
        }
        public override int Run(string[] remainingArguments)
        {
            _checkArguments(remainingArguments);

            PRIROVIK prirovik = Program.GetPRIROVIK();

            string virtual_path = remainingArguments[0];
            string real_path = remainingArguments[1];

            // A trailing slash alone decides the mode, e.g. "docs/" saves a tree while
            // "docs/a.txt" saves one file.
            bool is_folder = virtual_path[virtual_path.Length - 1] == '/';

            if (is_folder) // save folder
            {
                _saveFolderRecursively(prirovik, real_path, virtual_path);
            }
            else // save single file
            {
                // A single file comes from the commit, or with --branch from the branch's head.
                File file = commit_id != -1 ? prirovik.GetFile(commit_id, virtual_path) : prirovik.GetFile(branch_name, virtual_path);
                var filename = real_path;
                // A real path ending in '/' is taken as a target directory, so "a.txt" checked out
                // to "out/" lands in out/a.txt under the stored file's name.
                if (real_path[real_path.Length - 1] == '/')
                {
                    filename = FileUtils.CombinePath(real_path, file.Name);
                }
                FileUtils.SaveToFile(prirovik.GetContent(file),
                                     filename);
            }

            return 0;
        }

        void _checkArguments(string[] remainingArguments)
        {
            bool commit = (commit_id != -1);
            bool branch = (!String.IsNullOrEmpty(branch_name));

            // Equal flags mean both options were set or neither was, and either case is rejected
            // before any store access.
            if (commit == branch)
                throw new ConsoleHelpAsException("only single command (--commit and --branch) allowed at the same time");
        }

        void _saveFolderRecursively(PRIROVIK prirovik, string real_path, string virtual_path)
        {
            // The local directory is created before its files are written; each subfolder then
            // recurses with both the real and the virtual path extended by the folder name.
            FileUtils.CreateDir(real_path);

            _files(prirovik, virtual_path).ToList().ForEach(
                file => FileUtils.SaveToFile(prirovik.GetContent(file),
                    FileUtils.CombinePath(real_path, file.Name)));

            _folders(prirovik, virtual_path).ToList().ForEach(
                folder => _saveFolderRecursively(prirovik, FileUtils.CombinePath(real_path, folder.Name), 
                    FileUtils.CombinePath(virtual_path, folder.Name)));
        }

        IEnumerable<File> _files(PRIROVIK prirovik, string directory)
        {
            return commit_id != -1 ? prirovik.GetFilesList(commit_id, directory) : prirovik.GetFilesList(branch_name, directory);
        }

        IEnumerable<Folder> _folders(PRIROVIK prirovik, string directory)
        {
            return commit_id != -1 ? prirovik.GetFoldersList(commit_id, directory) : prirovik.GetFoldersList(branch_name, directory);
        }
    }
}
