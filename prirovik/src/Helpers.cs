/*
 * Extension helpers for argument checks, null-propagating calls, bulk dictionary removal and
 * slash-separated repository paths. Paths follow one rule: a trailing '/' marks a folder. IsFolder
 * tests for it, and EnsureFile and EnsureFolder drop or add it. GetAllFoldersFromSinglePath and
 * AffectedFolders expand file paths into all their ancestor folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace prirovik {
    internal static class Helpers {

        public static void ThrowIfNull<T>(this T argument, string name) {
            if (argument == null)
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// An empty string also raises ArgumentNullException, not ArgumentException.
        /// </summary>
        public static void ThrowIfNullOrEmpty(this string argument, string name) {
            if (string.IsNullOrEmpty(argument)) {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Returns '@null' if 'self' is null, otherwise the result of 'fn' applied to 'self'.
        /// </summary>
        public static R Maybe<T, R>(this T self, Func<T, R> fn, R @null = default(R)) {
            if (self == null)
                return @null;
            return fn(self);
        }

        /// <summary>
        /// Counts only keys actually removed, so missing keys add nothing and a repeated key counts
        /// once; for example, range [a, a, b] against a dictionary holding only a returns 1.
        /// </summary>
        public static int RemoveRange<T, P, R>(this IDictionary<T, P> target, IEnumerable<R> range, Func<R, T> key_selector) {
            int removed_entries = 0;
            foreach (var element in range) {
                if (target.Remove(key_selector(element)))
                    removed_entries++;
            }
            return removed_entries;
        }

        // return list of all folders, even if some files do not contain parent folder.
        // ex: [ /file1.txt, /folder2/file2.txt, /folder2/folder3/file3.txt ] -->
        //      --> [ /, /folder2/, /folder2/folder3/ ]
        public static IList<string> AffectedFolders(IList<string> added_files) {
            return added_files
                .SelectMany(e => GetAllFoldersFromSinglePath(e))
                .Distinct()
                .ToList();
        }

        // return ordered list of file folders
        // ex: /folder1/folder2/file.txt --> [/, /folder1/, /folder1/folder2/]
        public static IList<string> GetAllFoldersFromSinglePath(this string path) {
            // The path must start with '/': element 0 is the empty text before it and the last
            // element is the file name, so the loop skips both; "/a/b/f.txt" splits into ["", "a",
            // "b", "f.txt"] and yields "/", "/a/", "/a/b/".
            string[] splitted = path.Split('/');
            List<string> folders = new List<string>(splitted.Length - 1);
            folders.Add("/");
            for (int i = 1; i < splitted.Length - 1; i ++) {
                // folders[i - 1] is the prefix built on the previous pass, because one folder is
                // added per index; a folder path such as "/a/" splits into ["", "a", ""] and so
                // includes "/a/" itself.
                folders.Add(folders[i - 1] + splitted[i] + '/');
            }
            return folders;
        }

        public static string MovePath(this string path, string from, string to) {
            if (!path.StartsWith(from))
                throw new ArgumentException("Path " + path + " doesn't starts from " + from);
            // Swaps the prefix: "/a/x.txt" moved from "/a/" to "/b/" gives "/b/x.txt". The check
            // is a plain string prefix test.
            return to + path.Substring(from.Length);
        }

        /// <summary>
        /// Strips one trailing '/' and writes the result back through ref; "/" becomes "" and an
        /// empty string is left unchanged.
        /// </summary>
        public static string EnsureFile(ref string path) {
            if (IsFolder(path))
                path = path.Substring(0, path.Length - 1);
            return path;
        }
        public static string EnsureFolder(ref string path) {
            if (!IsFolder(path))
                path += '/';
            return path;
        }
        /// <summary>
        /// Unlike the ref overload, this returns a new string and leaves the caller's variable
        /// alone.
        /// </summary>
        public static string EnsureFolder(this string path) {
            if (IsFolder(path))
                return path;
            return path + '/';
        }

        public static bool IsFolder(this string path) {
            // A null path throws NullReferenceException.
            return path.EndsWith("/");
        }
    }
}
