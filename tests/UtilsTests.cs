/*
 * Checks the utility helpers one behavior at a time: config loading and caching by file path,
 * integer parsing, stoppable iteration, dictionary removal by key test, a stream wrapper that
 * reports reads and writes, and string helpers for slash-separated virtual paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using prirovik.utils;
using Xunit;

namespace prirovik.tests
{
    public class UtilsTests
    {
        [Fact]
        public void Config_reads_by_xpath_and_loads_again_a_file_that_was_missing()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory("config").FullName, "later.config");

            // With true as the second argument, a missing file gives an invalid config that
            // answers "" for any path instead of throwing.
            var missing = Config.Get(file, true);
            Assert.False(missing.IsValid);
            Assert.Equal("", missing.GetText("commit/branch-lock-timeout"));
            Assert.Throws<FileNotFoundException>(() => Config.Get(file));

            System.IO.File.WriteAllText(file, "<config><db><provider>p</provider></db></config>");
            // Once the file exists, the same path loads. An absent element reads as "", and later
            // calls return the same cached instance.
            var loaded = Config.Get(file);
            Assert.Equal("p", loaded.GetText("db/provider"));
            Assert.Equal("", loaded.GetText("db/connection-string"));
            Assert.Same(loaded, Config.Get(file));
        }

        [Fact]
        public void ToInt_drops_underscores_reads_empty_as_zero_and_refuses_other_text()
        {
            Assert.Equal(3600, "3_600".ToInt());
            Assert.Equal(0, "".ToInt());
            Assert.Equal(0, ((string)null).ToInt());
            Assert.Throws<FormatException>(() => "an hour".ToInt());
        }

        [Fact]
        public void ForEach_with_stop_ends_before_the_next_item()
        {
            var seen = new List<int>();
            new[] { 1, 2, 3, 4 }.ForEach((item, stop) =>
            {
                // Calling stop does not end the current call, so 2 is still added. The loop only
                // refuses to move on to 3.
                if (item == 2) stop();
                seen.Add(item);
            });
            Assert.Equal(new[] { 1, 2 }, seen);
        }

        [Fact]
        public void RemoveWhere_removes_the_matching_keys_and_counts_them()
        {
            var state = new Dictionary<string, int> { { "/a/", 1 }, { "/a/b.txt", 2 }, { "/ab.txt", 3 } };
            // Only keys starting with "/a/" match, so "/ab.txt" stays despite sharing "/a".
            Assert.Equal(2, state.RemoveWhere(key => key.StartsWith("/a/")));
            Assert.Equal(new[] { "/ab.txt" }, state.Keys);
        }

        [Fact]
        public void StreamWithEvents_reports_what_was_read_and_writes_nothing_when_the_handler_throws()
        {
            var read = new List<int>();
            var stream = new StreamWithEvents(new MemoryStream(new byte[] { 1, 2, 3 }), (b, o, count) => read.Add(count), null);
            var buffer = new byte[8];
            while (stream.Read(buffer, 0, buffer.Length) > 0) { }
            // The callback fires for every Read, including the final one that returns 0, giving
            // counts 3 then 0.
            Assert.Equal(new[] { 3, 0 }, read);

            var target = new MemoryStream();
            // The write handler runs before the inner write, so when it throws, the target stays
            // empty.
            var refusing = new StreamWithEvents(target, null, (b, o, c) => throw new IOException("full"));
            Assert.Throws<IOException>(() => refusing.Write(new byte[] { 1 }, 0, 1));
            Assert.Equal(0, target.Length);
        }

        [Fact]
        public void Virtual_path_helpers_list_parent_folders_and_move_paths()
        {
            Assert.Equal(new[] { "/", "/a/", "/a/b/" }, "/a/b/f.txt".GetAllFoldersFromSinglePath());
            Assert.Equal(new[] { "/", "/a/", "/a/b/" }, "/a/b/".GetAllFoldersFromSinglePath());
            // Parents of several paths are merged, with the shared root listed once.
            Assert.Equal(new[] { "/", "/x/" }, Helpers.AffectedFolders(new[] { "/f.txt", "/x/g.txt" }));
            Assert.Equal("/b/x.txt", "/a/x.txt".MovePath("/a/", "/b/"));
            // MovePath requires the path to lie under the source folder.
            Assert.Throws<ArgumentException>(() => "/c/x.txt".MovePath("/a/", "/b/"));
            Assert.Equal("/a/", "/a".EnsureFolder());
            Assert.True("/a/".IsFolder());
        }
    }
}
