/*
 * Builds one shared history through the library, then checks reads of it two ways: through the
 * command-line program run in-process by Store.Run, and through direct calls on a PRIROVIK
 * instance. The constructor makes three commits on master from a setup instance and branches dev
 * between the second and third, so tests can compare master's head, older commits and dev. Helpers
 * build content streams, read back files that checkout wrote into the store's folder, and pull
 * commit ids out of log output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using prirovik.exceptions;
using Xunit;

namespace prirovik.tests
{
    /// <summary>
    /// On master: commit 2 adds /docs/a.txt, /docs/b.txt and /docs/sub/c.txt; commit 3 changes a.txt and
    /// removes b.txt; dev starts there; commit 4 adds /docs/notes.md on master.
    /// </summary>
    public class ReadTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the database and the "prirovik"
        /// config exist before any PRIROVIK is made.
        /// </summary>
        private readonly Store _store = new Store();
        private readonly PRIROVIK _prirovik;

        public ReadTests()
        {
            // The setup commits and the expected list and log output all name alice as author, so
            // she is inserted first.
            _store.AddUser("alice");
            // The setup instance is disposed before _prirovik is created, so the tests read
            // history written through a different instance.
            using (var setup = new PRIROVIK())
            {
                Commit(setup, "first", s =>
                {
                    s.AddFile("/docs/a.txt", p => Bytes("a1"));
                    s.AddFile("/docs/b.txt", p => Bytes("b"));
                    s.AddFile("/docs/sub/c.txt", p => Bytes("c"));
                });
                // Commit 3 updates a.txt and removes b.txt, so b.txt exists at commit 2 but not
                // from commit 3 on.
                Commit(setup, "second", s =>
                {
                    s.AddFile("/docs/a.txt", p => Bytes("a2"));
                    s.RemoveFile("/docs/b.txt");
                });
                // dev starts at master's head, commit 3, so it never sees notes.md from the next
                // commit.
                setup.CreateBranch("dev", "alice", "master");
                Commit(setup, "third", s => s.AddFile("/docs/notes.md", p => Bytes("n")));
            }
            _prirovik = new PRIROVIK();
        }

        public void Dispose()
        {
            // Disposed before the store deletes the folder that holds the database.
            _prirovik.Dispose();
            _store.Dispose();
        }

        /// <summary>
        /// Opens a session on master as alice and runs work to stage changes. If work throws,
        /// Finish is skipped and the session is only disposed.
        /// </summary>
        private static void Commit(PRIROVIK prirovik, string message, Action<CreateCommit> work)
        {
            using (var session = prirovik.StartCommit(message, "alice", "master"))
            {
                work(session);
                session.Finish();
            }
        }

        /// <summary>
        /// The argument passed to the content factory is ignored, and each call returns a fresh
        /// stream over the text's UTF-8 bytes.
        /// </summary>
        private static Stream Bytes(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        private string Local(string path) => System.IO.File.ReadAllText(Path.Combine(_store.Folder, path));

        private string Read(Stream content)
        {
            using (content)
                return new StreamReader(content).ReadToEnd();
        }

        /// <summary>
        /// Requires exit code 0 and returns the ids from lines that are exactly "commit N", in
        /// printed order. Output starting "commit 4\nAuthor: alice" yields [4].
        /// </summary>
        private int[] LoggedIds(params string[] args)
        {
            var (code, output) = _store.Run(new[] { "log" }.Concat(args).ToArray());
            Assert.Equal(0, code);
            return Regex.Matches(output, @"^commit (\d+)$", RegexOptions.Multiline).Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        }

        [Fact]
        public void Checkout_writes_a_folder_tree_or_a_file_from_a_branch_or_a_commit()
        {
            var local = _store.Folder + "/";
            // Checkout writes the folder's contents directly into the target, so /docs/a.txt lands
            // at out/a.txt.
            Assert.Equal(0, _store.Run("checkout", "-b", "master", "/docs/", local + "out").code);
            Assert.Equal("a2", Local("out/a.txt"));
            Assert.Equal("c", Local("out/sub/c.txt"));
            Assert.Equal("n", Local("out/notes.md"));
            Assert.False(System.IO.File.Exists(local + "out/b.txt"));

            _store.Run("checkout", "-c", "2", "/docs/", local + "old");
            Assert.Equal("b", Local("old/b.txt"));
            Assert.Equal("a1", Local("old/a.txt"));

            _store.Run("checkout", "-c", "2", "/docs/a.txt", local + "a.txt");
            Assert.Equal("a1", Local("a.txt"));
            // A target ending in "/" is taken as a folder, so the file keeps its name inside it.
            Assert.Equal(0, _store.Run("checkout", "-b", "master", "/docs/a.txt", local + "into/").code);
            Assert.Equal("a2", Local("into/a.txt"));
        }

        [Fact]
        public void Checkout_takes_exactly_one_source_and_reports_a_path_missing_at_the_commit()
        {
            // Giving both a branch and a commit, or neither, is refused with exit code 1 and the
            // same message.
            foreach (var sources in new[] { new[] { "-b", "master", "-c", "2" }, new string[0] })
            {
                var (code, output) = _store.Run(new[] { "checkout" }.Concat(sources).Concat(new[] { "/docs/", "x" }).ToArray());
                Assert.Equal(1, code);
                Assert.Contains("only single command (--commit and --branch) allowed at the same time", output);
            }
            // A path missing at the chosen commit gives exit code 2, distinct from argument
            // errors.
            var missing = _store.Run("checkout", "-c", "3", "/docs/b.txt", _store.Folder + "/b.txt");
            Assert.Equal(2, missing.code);
            Assert.Contains("File '/docs/b.txt' not found (rev.3).", missing.output);
        }

        [Fact]
        public void List_prints_folders_then_files_at_the_head_or_at_a_commit_and_filters_by_extension()
        {
            // Folder lines come first and carry tab-separated fields ending with the author. File
            // lines are bare paths, sorted here because their order is not checked.
            var lines = _store.Run("list", "--folders", "--files", "-b", "master", "/docs/").output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Matches(@"^/docs/sub/\t\t\t.+\t\t\talice$", lines[0]);
            Assert.Equal(new[] { "/docs/a.txt", "/docs/notes.md" }, lines.Skip(1).OrderBy(l => l));

            // Only direct children are listed, so sub/c.txt is absent even though it exists at
            // commit 2.
            var old = _store.Run("list", "--files", "-c", "2", "/docs/").output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "/docs/a.txt", "/docs/b.txt" }, old.OrderBy(l => l));

            Assert.Equal("/docs/a.txt\n", _store.Run("list", "--files", "-e", "txt", "-b", "master", "/docs/").output);
            // dev branched before notes.md was added, so the md filter prints nothing.
            Assert.Equal("", _store.Run("list", "--files", "-e", "md", "-b", "dev", "/docs/").output);
        }

        [Fact]
        public void List_reports_a_missing_kind_two_sources_and_an_extension_without_files()
        {
            var cases = new[]
            {
                (new[] { "-b", "master" }, "at least one argument required: --folders, --files"),
                (new[] { "--files", "-b", "master", "-c", "2" }, "--commit and --branch cannot appear both at the same time"),
                (new[] { "--folders", "-e", "txt", "-b", "master" }, "extension filtering works only for files"),
            };
            foreach (var (args, message) in cases)
            {
                var (code, output) = _store.Run(new[] { "list" }.Concat(args).Concat(new[] { "/" }).ToArray());
                Assert.Equal(1, code);
                Assert.StartsWith(message + "\n", output);
            }
        }

        [Fact]
        public void Log_prints_commits_newest_first_limited_skipped_or_for_one_path()
        {
            var (_, output) = _store.Run("log", "-b", "master", "--max-count=1");
            // The whole entry is checked: a header, the author, a date line of any form, a blank
            // line, and the message indented four spaces.
            Assert.Matches(@"^commit 4\nAuthor: alice\nDate:   .+\n\n    third\n$", output);

            Assert.Equal(new[] { 4, 3, 2, 1 }, LoggedIds("-b", "master"));
            Assert.Equal(new[] { 4, 3 }, LoggedIds("-b", "master", "--max-count=2"));
            // --start skips that many of the newest commits.
            Assert.Equal(new[] { 3, 2, 1 }, LoggedIds("-b", "master", "--start=1"));
            Assert.Equal(new[] { 3, 2, 1 }, LoggedIds("-b", "dev"));
            Assert.Equal(new[] { 3, 2 }, LoggedIds("-b", "master", "/docs/a.txt"));
            Assert.Equal(new[] { 3 }, LoggedIds("-b", "master", "--max-count=1", "/docs/a.txt"));
            // A folder path matches only commit 2, where /docs/ first appeared. Later commits that
            // change files inside it are not listed.
            Assert.Equal(new[] { 2 }, LoggedIds("-b", "master", "/docs/"));

            var missing = _store.Run("log");
            Assert.Equal(1, missing.code);
            Assert.StartsWith("Missing option: b|branch=", missing.output);
        }

        [Fact]
        public void Lookups_answer_for_the_head_and_for_an_older_commit()
        {
            var second = _prirovik.GetCommit(3);
            Assert.Equal("second", second.Message);
            Assert.Equal(new[] { "/docs/a.txt:UPDATE", "/docs/b.txt:DELETE" }, second.Changes.Select(e => e.Path + ":" + e.ChangeType).OrderBy(e => e));
            Assert.Equal(new[] { "/docs/", "/docs/sub/" }, _prirovik.GetCommit(2).Folders.Select(f => f.Path).OrderBy(p => p));
            Assert.Equal(3, _prirovik.GetFilesInCommit(2).Count);

            // CommitId is the commit that last changed the file as of the revision read: 3 at
            // master's head, 2 at commit 2.
            Assert.Equal(3, _prirovik.GetFile("master", "/docs/a.txt").CommitId);
            Assert.Equal(2, _prirovik.GetFile(2, "/docs/a.txt").CommitId);
            Assert.Equal("sub", _prirovik.GetFolder(2, "/docs/sub/").Name);
            // Folder lookups accept a path without the trailing slash and return the slashed form.
            Assert.Equal("/docs/sub/", _prirovik.GetFolder(2, "/docs/sub").Path);
            Assert.Equal("/docs/sub/", _prirovik.GetFolder("master", "/docs/sub").Path);
            Assert.False(_prirovik.FileExists("master", "/docs/b.txt"));
            Assert.True(_prirovik.FileExists(2, "/docs/b.txt"));
            Assert.True(_prirovik.FolderExists("dev", "/docs/sub"));
            Assert.False(_prirovik.FolderExists(1, "/docs/"));
            // A lookup by branch reports that branch's head, commit 4, in the message.
            Assert.Equal("File '/docs/b.txt' not found (rev.4).",
                Assert.Throws<RevisionNotFoundException>(() => _prirovik.GetFile("master", "/docs/b.txt")).Message);
            Assert.Equal("File '/docs/' not found (rev.1).",
                Assert.Throws<RevisionNotFoundException>(() => _prirovik.GetFolder(1, "/docs/")).Message);

            // The head result is compared only after dropping entries marked IsRemoved. Both
            // results include the folder itself.
            Assert.Equal(new[] { "/docs/", "/docs/a.txt", "/docs/notes.md", "/docs/sub/", "/docs/sub/c.txt" },
                _prirovik.GetAllNested("master", "/docs").Where(e => !e.IsRemoved).Select(e => e.Path).OrderBy(p => p));
            Assert.Equal(new[] { "/docs/", "/docs/a.txt", "/docs/b.txt", "/docs/sub/", "/docs/sub/c.txt" },
                _prirovik.GetAllNested(2, "/docs/").Select(e => e.Path).OrderBy(p => p));
        }

        [Fact]
        public void Content_comes_by_file_or_by_hash_and_counts_follow_the_log()
        {
            var file = _prirovik.GetFile(2, "/docs/a.txt");
            Assert.Equal("a1", Read(_prirovik.GetContent(file)));
            Assert.Equal("a1", Read(_prirovik.GetContent(file.Hash)));
            Assert.Equal(40, file.Hash.Length);
            // A hash one character short is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => _prirovik.GetContent(file.Hash.Substring(1)));

            Assert.Equal(4, _prirovik.GetLogCount("master"));
            Assert.Equal(2, _prirovik.GetLogCountForFile("/docs/a.txt", "master"));
            Assert.Equal(1, _prirovik.GetLogCountForFolder("/docs", "master"));
            // The arguments act like --start and --max-count: skipping 1 and taking 2 gives 3, 2.
            Assert.Equal(new[] { 3, 2 }, _prirovik.GetLog("master", 1, 2).Select(c => c.Id));
        }
    }
}
