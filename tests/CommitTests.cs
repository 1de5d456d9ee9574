/*
 * Tests of committing through the commit command line, through commit sessions, and through the
 * copy and move shortcuts of PRIROVIK. Each test starts with alice added and three local files
 * under src (a.txt, b.txt and sub/c.txt) in the store's folder. Commit runs the command as alice
 * on master with the extra operations given, and Text reads a file's content back through its own
 * PRIROVIK. Results are checked by exit codes and printed summaries, by existence and listing
 * queries, and by SQL on the Blobs table. The read-only case calls chattr, so it needs that tool
 * and the right to set the immutable flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace prirovik.tests
{
    public class CommitTests : IDisposable
    {
        private readonly Store _store = new Store();
        private readonly PRIROVIK _prirovik;
        private readonly string _src;

        public CommitTests()
        {
            _store.AddUser("alice");
            _store.Local("src/a.txt", "a");
            _store.Local("src/b.txt", "b");
            _store.Local("src/sub/c.txt", "c");
            // The local folder that holds the three files, passed to --add when a whole folder is
            // committed.
            _src = Path.Combine(_store.Folder, "src");
            _prirovik = new PRIROVIK();
        }

        public void Dispose()
        {
            _prirovik.Dispose();
            _store.Dispose();
        }

        /// <summary>
        /// The fixed options come first and the test's operations follow in the order given, so a
        /// test can vary only the order of --add and --path.
        /// </summary>
        private (int code, string output) Commit(params string[] operations)
        {
            return _store.Run(new[] { "commit", "-m", "work", "--user=alice", "--branch=master" }.Concat(operations).ToArray());
        }

        /// <summary>
        /// Disposes both the content stream and its own PRIROVIK before returning, so a read leaves
        /// nothing open.
        /// </summary>
        private string Text(string branch, string path)
        {
            using (var prirovik = new PRIROVIK())
            using (var content = prirovik.GetContent(prirovik.GetFile(branch, path)))
                return new StreamReader(content).ReadToEnd();
        }

        private static Stream Bytes(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// Fails the test when chattr exits with a nonzero code; +i sets the immutable flag and -i
        /// clears it.
        /// </summary>
        private static void Chattr(string flag, string path)
        {
            var chattr = new System.Diagnostics.ProcessStartInfo("chattr") { ArgumentList = { flag, path } };
            using (var process = System.Diagnostics.Process.Start(chattr))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void Commit_adds_a_local_folder_with_or_without_its_subfolders()
        {
            var (code, output) = _store.Run("commit", "-m", "first", "--user=alice", "--branch=master", "--add=" + _src, "--path=/docs");
            Assert.Equal(0, code);
            // Revision 2 follows master's initial revision, and the three files are a.txt, b.txt
            // and sub/c.txt.
            Assert.Equal("[master 2] first\n 3 files changed\n", output);
            Assert.Equal("c", Text("master", "/docs/sub/c.txt"));
            Assert.True(new PRIROVIK().FolderExists("master", "/docs/"));
            Assert.True(new PRIROVIK().FolderExists("master", "/docs/sub/"));

            // --no-recursion takes only a.txt and b.txt, so 2 files are committed and no sub
            // folder is made.
            Assert.Contains(" 2 files changed", Commit("--add=" + _src, "--path=/flat", "--no-recursion").output);
            Assert.False(new PRIROVIK().FolderExists("master", "/flat/sub/"));

            // a read-only file (immutable, since root may write any file) is read, not opened to write
            var locked = _store.Local("locked/ro.txt", "ro");
            Chattr("+i", locked);
            // The flag is cleared in finally, so the store's folder can still be deleted when an
            // assertion fails.
            try
            {
                // The immutable file is committed both through its folder and on its own.
                Assert.Contains(" 1 file changed", Commit("--add=" + Path.GetDirectoryName(locked), "--path=/locked").output);
                Assert.Contains(" 1 file changed", Commit("--add=" + locked, "--path=/ro.txt").output);
            }
            finally
            {
                Chattr("-i", locked);
            }
            Assert.Equal("ro", Text("master", "/locked/ro.txt"));
            Assert.Equal("ro", Text("master", "/ro.txt"));
        }

        [Fact]
        public void Commit_adds_one_file_with_its_path_given_before_or_after()
        {
            Assert.Contains(" 1 file changed", Commit("--add=" + Path.Combine(_src, "a.txt"), "--path=/docs/one.txt").output);
            // --path may come before --add and still pairs with it.
            Assert.Contains(" 1 file changed", Commit("--path=/docs/two.txt", "--add=" + Path.Combine(_src, "b.txt")).output);
            Assert.Equal("a", Text("master", "/docs/one.txt"));
            Assert.Equal("b", Text("master", "/docs/two.txt"));
        }

        [Fact]
        public void Commit_records_only_changed_content_and_aborts_when_nothing_changed()
        {
            Commit("--add=" + _src, "--path=/docs");
            // Identical content gives code 0 with the abort message; --time adds the
            // execution-time line after it.
            var (code, output) = Commit("--add=" + _src, "--path=/docs", "--time");
            Assert.Equal(0, code);
            Assert.StartsWith("nothing to commit, abort\nExecution took ", output);

            _store.Local("src/b.txt", "b2");
            Assert.Contains(" 1 file changed", Commit("--add=" + _src, "--path=/docs").output);
            // Commit 3 lists only b.txt; the unchanged a.txt and sub/c.txt are not recorded again.
            Assert.Equal(new[] { "/docs/b.txt" }, new PRIROVIK().GetFilesInCommit(3).Select(f => f.Path));
            Assert.Equal("b2", Text("master", "/docs/b.txt"));
        }

        [Fact]
        public void Commit_removes_a_file_and_a_folder_with_everything_in_it()
        {
            Commit("--add=" + _src, "--path=/docs");
            // A path ending in / removes a folder, and c.txt inside it goes with it.
            Assert.Contains(" 2 files changed", Commit("--remove=/docs/a.txt", "--remove=/docs/sub/").output);
            var prirovik = new PRIROVIK();
            Assert.False(prirovik.FileExists("master", "/docs/a.txt"));
            Assert.False(prirovik.FolderExists("master", "/docs/sub/"));
            Assert.False(prirovik.FileExists("master", "/docs/sub/c.txt"));
            Assert.True(prirovik.FileExists("master", "/docs/b.txt"));
        }

        [Fact]
        public void Commit_copies_into_a_folder_from_an_older_commit_and_from_another_branch()
        {
            Commit("--add=" + _src, "--path=/docs");
            _store.Run("branch", "--user=alice", "dev", "master");
            _store.Run("commit", "-m", "dev", "--user=alice", "--branch=dev", "--add=" + _store.Local("dev.txt", "on dev"), "--path=/docs/a.txt");
            _store.Local("src/a.txt", "a2");
            // Master's commit 2 now holds a.txt as "a", dev holds it as "on dev", and master's
            // latest commit holds "a2".
            Commit("--add=" + _src, "--path=/docs");

            // The form is source, optionally followed by :commit or :branch, then :: and the
            // target; a target ending in / copies into that folder under the source's name, so
            // this gives /backup/a.txt.
            Assert.Contains(" 1 file changed", Commit("--copy=/docs/a.txt::/backup/").output);
            Commit("--copy=/docs/a.txt:2::/old.txt");
            Commit("--copy=/docs/a.txt:dev::/fromdev.txt");
            Assert.Equal("a2", Text("master", "/backup/a.txt"));
            Assert.Equal("a", Text("master", "/old.txt"));
            Assert.Equal("on dev", Text("master", "/fromdev.txt"));
            // A copied file keeps COPY as its change type.
            Assert.Equal(ChangeType.COPY, new PRIROVIK().GetFile("master", "/old.txt").ChangeType);
        }

        [Fact]
        public void Commit_renames_a_file_moves_it_into_a_folder_and_renames_a_folder_with_its_content()
        {
            _store.Local("src/sub/docs/d.txt", "d");
            Commit("--add=" + _src, "--path=/docs");
            Assert.Contains(" 2 files changed", Commit("--move=/docs/a.txt::/docs/renamed.txt").output);
            Commit("--move=/docs/renamed.txt::/other/");
            // /docs/ is moved with everything in it, including the nested sub/docs/d.txt, whose
            // folder shares the moved folder's name.
            Commit("--move=/docs/::/manual/");

            var prirovik = new PRIROVIK();
            Assert.Equal("a", Text("master", "/other/renamed.txt"));
            Assert.Equal("c", Text("master", "/manual/sub/c.txt"));
            Assert.Equal("d", Text("master", "/manual/sub/docs/d.txt"));
            // After the moves only /manual/ and /other/ remain at the top level.
            Assert.Equal(new[] { "/manual/", "/other/" }, prirovik.GetFoldersList("master", "/").Select(f => f.Path).OrderBy(p => p));
            Assert.False(prirovik.FolderExists("master", "/docs/"));
            Assert.False(prirovik.FileExists("master", "/docs/a.txt"));
        }

        [Fact]
        public void Commit_reports_an_add_without_path_a_missing_local_path_and_copy_or_move_without_separator()
        {
            // Each wrong form gives code 2 and ArgumentException's default message: --add with no
            // --path, and --copy or --move without the :: separator.
            foreach (var wrong in new[] { "--add=" + _src, "--copy=/docs/a.txt", "--move=/docs/a.txt" })
            {
                var (code, output) = Commit(wrong);
                Assert.Equal(2, code);
                Assert.Contains("ERROR: Value does not fall within the expected range.", output);
            }
            var missing = Commit("--add=" + Path.Combine(_src, "none.txt"), "--path=/none.txt");
            Assert.Equal(2, missing.code);
            Assert.Contains("ERROR: file doesn't exist", missing.output);
            // None of the failed commands committed anything, so master still has only its initial
            // revision.
            Assert.Equal(1, _prirovik.GetLogCount("master"));
        }

        [Fact]
        public void Session_copies_files_and_folders_as_they_were_at_a_commit_without_their_deleted_files()
        {
            // Commit 2 adds a.txt, c.txt, d.txt and the empty folder /empty/deep; commit 3 then
            // deletes a.txt, changes c.txt to c2 and removes /empty/.
            using (var session = _prirovik.StartCommit("first", "alice", "master"))
            {
                session.AddFile("/docs/a.txt", path => Bytes("a"));
                session.AddFile("/docs/sub/c.txt", path => Bytes("c"));
                session.AddFile("/docs/sub/docs/d.txt", path => Bytes("d"));
                session.AddFolder("/empty/deep");
                session.Finish();
            }
            using (var session = _prirovik.StartCommit("second", "alice", "master"))
            {
                session.RemoveFile("/docs/a.txt");
                session.AddFile("/docs/sub/c.txt", path => Bytes("c2"));
                session.RemoveFolder("/empty/");
                session.Finish();
            }
            using (var session = _prirovik.StartCommit("copies", "alice", "master"))
            {
                // CopyFileTo and CopyFolderTo place the source inside the target under its own
                // name, giving /x/c.txt and /y/sub/c.txt from commit 2.
                session.CopyFileTo(session.Source(_prirovik.GetFile(2, "/docs/sub/c.txt")), "/x/");
                session.CopyFolderTo(session.Source(_prirovik.GetFolder(2, "/docs/sub/")), "/y/");
                // CopyFolder copies the folder's content into the target itself; /docs/ at commit
                // 3 holds c2 and no a.txt, which that commit deleted.
                session.CopyFolder(session.Source("/docs/", 3), "/z/");
                // Copying /empty/ from commit 2 brings back the folder that commit 3 removed,
                // together with its empty subfolder deep.
                session.CopyFolder(session.Source("/empty/", 2), "/empty/");
                Assert.NotNull(session.Finish());
            }

            Assert.True(_prirovik.FolderExists("master", "/empty/deep/"));
            Assert.Equal("c", Text("master", "/x/c.txt"));
            Assert.Equal("c", Text("master", "/y/sub/c.txt"));
            Assert.Equal("c2", Text("master", "/z/sub/c.txt"));
            Assert.Equal("d", Text("master", "/z/sub/docs/d.txt"));
            Assert.False(_prirovik.FileExists("master", "/z/a.txt"));
            Assert.Equal(new[] { "/docs/", "/empty/", "/x/", "/y/", "/z/" },
                _prirovik.GetFoldersList("master", "/").Select(f => f.Path).OrderBy(p => p));
        }

        [Fact]
        public void Shortcuts_copy_and_move_files_and_folders_in_one_commit_each()
        {
            Commit("--add=" + _src, "--path=/docs");
            // Each shortcut makes a commit of its own, so the ids run from 3 to 6 after the setup
            // commit 2.
            Assert.Equal(3, _prirovik.CopyFile("/docs/a.txt", 2, "/a-copy.txt", "alice", "master", "copy file").Id);
            Assert.Equal(4, _prirovik.CopyFolder("/docs/sub/", 2, "/sub-copy/", "alice", "master", "copy folder").Id);
            Assert.Equal(5, _prirovik.MoveFile("/a-copy.txt", "/moved/", "alice", "master", "move file").Id);
            // The folder paths may be given without trailing slashes; the result is still
            // /sub-moved/c.txt.
            Assert.Equal(6, _prirovik.MoveFolder("/sub-copy", "/sub-moved", "alice", "master", "rename folder").Id);

            Assert.Equal("a", Text("master", "/moved/a-copy.txt"));
            Assert.Equal("c", Text("master", "/sub-moved/c.txt"));
            Assert.False(_prirovik.FileExists("master", "/a-copy.txt"));
            Assert.False(_prirovik.FolderExists("master", "/sub-copy/"));
            Assert.Equal(6, _prirovik.GetLogCount("master"));
        }

        [Fact]
        public void Cancel_ends_a_session_without_a_commit_and_finish_needs_a_user()
        {
            var cancelled = _prirovik.StartCommit("cancelled", "alice", "master");
            cancelled.AddFolder("/never/");
            // After Cancel the session is disposed, so a later Finish throws
            // ObjectDisposedException.
            cancelled.Cancel();
            Assert.Throws<ObjectDisposedException>(() => cancelled.Finish());

            // A session started with only a branch has no user, and its Finish is refused.
            using (var anonymous = _prirovik.StartCommit("master"))
            {
                anonymous.AddFolder("/never/");
                Assert.Equal("user is not specified", Assert.Throws<InvalidOperationException>(() => anonymous.Finish()).Message);
            }
            // Neither session added a commit or the folder.
            Assert.Equal(1, _prirovik.GetLogCount("master"));
            Assert.False(_prirovik.FolderExists("master", "/never/"));
        }

        [Fact]
        public void Content_is_stored_once_per_hash_and_several_megabytes_whole_from_any_stream()
        {
            var big = new byte[5 * 1024 * 1024];
            // A fixed seed gives the same data on every run.
            new Random(7).NextBytes(big);
            using (var session = _prirovik.StartCommit("big", "alice", "master"))
            {
                session.AddFile("/big.bin", path => new MemoryStream(big));
                // The same bytes, sent through a stream that cannot seek or report its length,
                // must still be stored whole and give the same hash.
                session.AddFile("/same.bin", path => new ReadOnce(big));
                session.Finish();
            }

            var file = _prirovik.GetFile("master", "/big.bin");
            var read = new MemoryStream();
            using (var content = _prirovik.GetContent(file.Hash))
                content.CopyTo(read);
            Assert.Equal(big, read.ToArray());
            Assert.Equal(big.Length, file.Size);
            Assert.Equal(file.Hash, _prirovik.GetFile("master", "/same.bin").Hash);
            // Both files share one hash, so Blobs holds a single row.
            Assert.Equal(1L, _store.Scalar("SELECT COUNT(*) FROM Blobs"));
        }

        /// <summary>
        /// Content that can be read once only, like a network stream.
        /// </summary>
        private class ReadOnce : Stream
        {
            private readonly MemoryStream _inner;
            public ReadOnce(byte[] data) { _inner = new MemoryStream(data); }
            public override bool CanRead => true;
            /// <summary>
            /// With CanSeek false and Length and Position throwing, the code under test can neither
            /// learn the size in advance nor rewind the stream.
            /// </summary>
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => _inner.Read(buffer, offset, count);
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
