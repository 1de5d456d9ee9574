/*
 * Adds every file of a local directory to a commit under a virtual prefix, naming each entry
 * prefix plus file name, and when recursive repeats this for each subdirectory with the prefix
 * extended by that subdirectory's name. Files are added before subdirectories, and no content is
 * read here: each file gets a loader that opens it read-only only when CreateCommit calls it.
 */
using System;
using System.IO;

using prirovik.utils;

namespace prirovik.dbfscmd
{
    public static class CreateCommitExtensions
    {
        public static void AddFilesFromDirectory(this CreateCommit commit, string directory, string prefix, bool recursive)
        {
            foreach (var file in Directory.EnumerateFiles(directory))
            {
                string virtual_path = FileUtils.CombinePath(prefix, FileUtils.GetFileName(file));
                commit.AddFile(virtual_path,
                               GetFileContentLoader(file)
                              );
            }
            if (recursive)
            {
                foreach (var subdir in Directory.EnumerateDirectories(directory))
                {
                    string virtual_path = FileUtils.CombinePath(prefix, FileUtils.GetFileName(subdir));
                    AddFilesFromDirectory(commit, subdir, virtual_path, true);
                }
            }
        }

        private static Func<string, Stream> GetFileContentLoader(string filename)
        {
            // The path the caller passes to the loader is ignored; the captured local filename is
            // what gets opened.
            return path => new FileStream(filename, FileMode.Open, FileAccess.Read);
        }
    }
}
