/*
 * Tests of the branch command, and of the branch lock that a commit session holds while
 * committing. Each test gets its own Store, because xUnit makes a new instance for every test and
 * disposes it afterwards. The command line is driven through Store.Run, which gives back an exit
 * code and the printed text. Results are checked through that text, through SQL run by
 * Store.Scalar, or through a PRIROVIK object.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using prirovik.exceptions;
using Xunit;

namespace prirovik.tests
{
    public class BranchTests : IDisposable
    {
        private readonly Store _store = new Store();

        public void Dispose() => _store.Dispose();

        [Fact]
        public void Branch_lists_master_with_its_latest_commit_its_user_and_its_creator()
        {
            // The bare command and --list must print the same line: master at revision 1, whose
            // latest commit is by admin and which admin created, with nothing else listed.
            foreach (var args in new[] { new[] { "branch" }, new[] { "branch", "--list" } })
            {
                var (code, output) = _store.Run(args);
                Assert.Equal(0, code);
                Assert.Matches(@"^master\s+# rev\.1\s+admin\s+# created by admin\s*$", output);
            }
        }

        [Fact]
        public void Branch_creates_a_branch_with_the_history_and_files_of_its_start_point()
        {
            _store.AddUser("alice");
            _store.Run("commit", "-m", "docs", "--user=admin", "--branch=master",
                "--add=" + _store.Local("a.txt", "a"), "--path=/docs/a.txt");

            // The arguments are the new name, then the start point. dev starts at master's
            // revision 2, so its latest commit is admin's docs commit, while its creator is alice,
            // the --user given.
            var (code, output) = _store.Run("branch", "--user=alice", "dev", "master");
            Assert.Equal(0, code);
            Assert.Matches(@"^dev\s+# rev\.2\s+admin\s+# created by alice", output);
            // In the listing, master's line comes before dev's.
            Assert.Matches(@"master.*\n.*dev", _store.Run("branch").output);
            using (var prirovik = new PRIROVIK())
            {
                // dev carries master's two revisions, the initial one and the docs commit, and the
                // file added by the second.
                Assert.Equal(2, prirovik.GetLogCount("dev"));
                Assert.True(prirovik.FileExists("dev", "/docs/a.txt"));
            }
        }

        [Fact]
        public void Branch_create_reports_a_taken_name_an_unknown_user_a_missing_start_point_and_mixed_options()
        {
            _store.AddUser("alice");
            Assert.Equal(0, _store.Run("branch", "--user=alice", "dev", "master").code);

            // A second dev fails with code 2 and leaves Branches at two rows, master and the first
            // dev.
            var taken = _store.Run("branch", "--user=alice", "dev", "master");
            Assert.Equal(2, taken.code);
            Assert.Contains("ERROR: ", taken.output);
            Assert.Equal(2L, _store.Scalar("SELECT COUNT(*) FROM Branches"));

            var nobody = _store.Run("branch", "--user=nobody", "x", "master");
            Assert.Equal(2, nobody.code);
            Assert.Contains("User 'nobody' not found.", nobody.output);

            var nowhere = _store.Run("branch", "--user=alice", "x", "nowhere");
            Assert.Equal(2, nowhere.code);
            Assert.Contains("Branch 'nowhere' does not exist.", nowhere.output);

            // --user together with --remove is refused; only a nonzero code is checked here, not a
            // particular one.
            var mixed = _store.Run("branch", "--user=alice", "--remove", "dev");
            Assert.NotEqual(0, mixed.code);
            Assert.Contains("only single command (--user, --list and --remove) allowed", mixed.output);
        }

        [Fact]
        public void Branch_remove_drops_the_branch_with_its_rows_and_fails_the_second_time()
        {
            _store.AddUser("alice");
            _store.Run("branch", "--user=alice", "dev", "master");

            // --remove takes just the branch name and needs no --user.
            var (code, output) = _store.Run("branch", "--remove", "dev");
            Assert.Equal(0, code);
            Assert.Contains("Branch dev has been removed", output);
            Assert.DoesNotContain("dev", _store.Run("branch").output);
            // No BranchCommits or LatestRevisions row may point at a branch id that no longer
            // exists, so the branch's rows must go with it.
            Assert.Equal(0L, _store.Scalar("SELECT COUNT(*) FROM BranchCommits WHERE branch_id NOT IN (SELECT id FROM Branches)"));
            Assert.Equal(0L, _store.Scalar("SELECT COUNT(*) FROM LatestRevisions WHERE branch_id NOT IN (SELECT id FROM Branches)"));

            var again = _store.Run("branch", "--remove", "dev");
            Assert.Equal(2, again.code);
            Assert.Contains("Branch 'dev' does not exist.", again.output);
        }

        [Fact]
        public void Commit_lock_refuses_a_second_session_until_it_expires_and_is_released_after_finish()
        {
            _store.AddUser("alice");
            using (var first = new PRIROVIK())
            using (var second = new PRIROVIK())
            {
                // Both sessions target master, and two has its change queued before one starts its
                // work.
                var one = first.StartCommit("one", "alice", "master");
                var two = second.StartCommit("two", "admin", "master");
                two.AddFolder("/two/");
                BranchLockedException locked = null;
                Commit during = null;
                // The callback runs while one holds master's lock, so two.Finish inside it first
                // meets that lock.
                one.AddFile("/one.txt", path =>
                {
                    // one holds the lock of master while its content is read
                    locked = Assert.Throws<BranchLockedException>(() => two.Finish());
                    // The sleep outlasts the configured lock timeout, so the second try of
                    // two.Finish can take the expired lock and commit.
                    Thread.Sleep(1500); // past commit/branch-lock-timeout
                    during = two.Finish();
                    return new MemoryStream(new byte[] { 1 });
                });
                // one finishes only after two has committed from inside its callback.
                var done = one.Finish();

                // 2 is the id expected for alice, who started session one and so holds the lock.
                Assert.Equal(2, locked.UserId);
                // ReleaseDate is checked after the 1.5-second sleep, so it must already lie in the
                // past.
                Assert.InRange(locked.ReleaseDate, DateTime.UtcNow.AddSeconds(-10), DateTime.UtcNow);
                Assert.NotNull(during);
                // one started first but finished last, so its commit has the higher id.
                Assert.True(done.Id > during.Id);
                // After both sessions finish, master's lock_user_id is NULL, which reaches the
                // test as DBNull.Value.
                Assert.Equal(DBNull.Value, _store.Scalar("SELECT lock_user_id FROM Branches WHERE name = @p0", "master"));
                // Both sessions' changes end up on master; the root entry itself is left out of
                // the comparison.
                Assert.Equal(new[] { "/one.txt", "/two/" }, first.GetAllNested("master", "/").Where(e => e.Path != "/").Select(e => e.Path).OrderBy(p => p));
            }
        }
    }
}
