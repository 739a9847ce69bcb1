/*
 * Tests Indexer against real files written under a fresh temporary folder. Helpers create the
 * files, run a scan and poll until it ends. The tests then compare the extension list, shown as
 * "extension:count", and the per-extension file lists against what was written. Scans run on a
 * separate thread, so each check after startScan waits through waitForScan or its own polling loop
 * with a time limit. One test uses reflection to reach Indexer's private index and scan thread, so
 * it can hold the index lock while a rescan is asked for.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Extension_Indexer.Core;
using Xunit;

namespace Extension_Indexer.Tests
{
    /// <summary>
    /// Each test gets its own folder under the system's temporary folder, removed afterwards.
    /// </summary>
    public class IndexerTests : IDisposable
    {
        /// <summary>
        /// Each test gets a new folder because xUnit creates a new instance of the class for every
        /// test.
        /// </summary>
        private string baseDirectory;

        public IndexerTests()
        {
            // The "N" format gives the Guid as 32 hex digits with no hyphens, so each instance
            // gets its own subfolder under the shared ExtensionIndexerTests folder.
            baseDirectory = Path.Combine(Path.GetTempPath(), "ExtensionIndexerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(baseDirectory);
        }

        public void Dispose()
        {
            Directory.Delete(baseDirectory, true);
        }

        private string createFile(string relativePath)
        {
            string path = pathOf(relativePath);
            // Creates any missing parent folders so that nested paths such as sub/deep/c.txt can
            // be written, then stores the relative path as the file's text.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, relativePath);
            return path;
        }

        private string pathOf(string relativePath)
        {
            return Path.Combine(baseDirectory, relativePath);
        }

        private Indexer scannedIndexer()
        {
            Indexer indexer = new Indexer(baseDirectory);
            indexer.startScan();
            waitForScan(indexer);
            return indexer;
        }

        /// <summary>
        /// Polls as the window's timer does: an empty current directory is the end of the scan.
        /// </summary>
        private static void waitForScan(Indexer indexer)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Any value other than the empty string means the scan is still running. The
            // two-minute limit makes a hung scan fail the test instead of looping forever.
            while (indexer.getCurrentScanningDirectory() != "")
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(2), "The scan did not end");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// The extension list as "extension:count", the way the window pairs the two arrays.
        /// </summary>
        private static string[] extensionsWithCounts(Indexer indexer)
        {
            string[] extensionList = null;
            int[] fileCounterList = null;
            // Both arrays come back through ref parameters, and index i of one pairs with index i
            // of the other.
            indexer.getExtensionsList(ref extensionList, ref fileCounterList);

            string[] result = new string[extensionList.Length];
            for (int i = 0; i < extensionList.Length; i++)
            {
                result[i] = extensionList[i] + ":" + fileCounterList[i];
            }
            return result;
        }

        [Fact]
        public void scanIndexesNestedFoldersByExtension()
        {
            createFile("a.txt");
            createFile(Path.Combine("sub", "b.TXT"));
            createFile(Path.Combine("sub", "deep", "c.txt"));
            createFile(Path.Combine("sub", "deep", "README"));
            createFile("d.cs");

            Indexer indexer = scannedIndexer();

            Assert.Equal("", indexer.getCurrentScanningDirectory());
            // The expected order shows that the list is sorted and that README's empty extension
            // comes first. It also shows that b.TXT is counted under .txt, so extensions are
            // grouped without regard to case.
            Assert.Equal(new[] { ":1", ".cs:1", ".txt:3" }, extensionsWithCounts(indexer));
            // Paths keep their case on disk (b.TXT) and come back in sorted order across nested
            // folders.
            Assert.Equal(new[] { pathOf("a.txt"), pathOf(Path.Combine("sub", "b.TXT")), pathOf(Path.Combine("sub", "deep", "c.txt")) },
                indexer.getFileListByExtension(".txt"));
            Assert.Equal(new[] { pathOf(Path.Combine("sub", "deep", "README")) }, indexer.getFileListByExtension(""));
        }

        [Fact]
        public void updateShowsTheDiskAgain()
        {
            string removed = createFile("a.txt");
            createFile(Path.Combine("sub", "b.txt"));
            Indexer indexer = scannedIndexer();

            File.Delete(removed);
            createFile(Path.Combine("sub", "c.md"));
            // The second scan must replace the earlier index rather than add to it. a.txt must
            // disappear and .md must appear.
            indexer.startScan();
            waitForScan(indexer);

            Assert.Equal(new[] { ".md:1", ".txt:1" }, extensionsWithCounts(indexer));
            Assert.Equal(new[] { pathOf(Path.Combine("sub", "b.txt")) }, indexer.getFileListByExtension(".txt"));
        }

        /// <summary>
        /// The test holds the index lock, as a thread reading the lists does, so the scan
        /// thread waits for it (WaitSleepJoin) while the rescan is asked for.
        /// </summary>
        [Fact]
        public void updateAbortsAScanThatWaitsForTheIndex()
        {
            createFile("a.txt");
            Indexer indexer = new Indexer(baseDirectory);
            // The private field names extensionsIndex and scanThread are read by reflection, so
            // renaming them breaks this test. oldScan is read before startScan, so the test relies
            // on the constructor creating the thread that startScan then runs.
            object index = typeof(Indexer).GetField("extensionsIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(indexer);
            Thread oldScan = (Thread)typeof(Indexer).GetField("scanThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(indexer);
            // The rescan runs on its own thread so that the test thread can keep holding the lock
            // while it checks that the old scan ends.
            Thread rescan = new Thread(indexer.startScan);

            lock (index)
            {
                indexer.startScan();
                Stopwatch watch = Stopwatch.StartNew();
                // Waits until the scan thread is blocked on the lock this test holds.
                while (oldScan.ThreadState != System.Threading.ThreadState.WaitSleepJoin)
                {
                    Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "The scan did not wait for the index");
                    Thread.Sleep(1);
                }

                rescan.Start();
                // The old scan must end while the lock is still held, so it is interrupted during
                // its wait rather than finishing its work.
                Assert.True(oldScan.Join(TimeSpan.FromSeconds(10)), "The waiting scan was not aborted");
            }

            // Once the lock is released, the rescan's call can finish. The new scan then counts
            // a.txt exactly once.
            rescan.Join();
            waitForScan(indexer);
            Assert.Equal(new[] { ".txt:1" }, extensionsWithCounts(indexer));
        }

        [Fact]
        public void stopEndsTheScanAndAFollowingScanIndexesEverything()
        {
            // 40 × 100 = 4000 folders with one file each, so the scan is still running straight
            // after startScan.
            for (int i = 0; i < 40; i++)
            {
                for (int j = 0; j < 100; j++)
                {
                    createFile(Path.Combine("d" + i, "d" + j, "f.dat"));
                }
            }

            Indexer indexer = new Indexer(baseDirectory);
            indexer.startScan();
            Assert.NotEqual("", indexer.getCurrentScanningDirectory());

            // stopScan must clear the current directory by the time it returns. The next startScan
            // must then count all 4000 files, not only those the stopped scan missed.
            indexer.stopScan();
            Assert.Equal("", indexer.getCurrentScanningDirectory());

            indexer.startScan();
            waitForScan(indexer);
            Assert.Equal(new[] { ".dat:4000" }, extensionsWithCounts(indexer));
        }

        [Fact]
        public void getFileListDuringAScanReturnsWholeSortedLists()
        {
            // 4000 files in one folder give the scan many additions to make while the lists are
            // being read.
            for (int i = 0; i < 4000; i++)
            {
                createFile(i + ".dat");
            }

            Indexer indexer = new Indexer(baseDirectory);
            indexer.startScan();
            Stopwatch watch = Stopwatch.StartNew();
            string[] files;
            do
            {
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(2), "The scan did not end");
                // Every snapshot taken while the scan is still adding files must already be
                // sorted. The loop ends once all 4000 files are listed.
                files = indexer.getFileList();
                string[] sorted = (string[])files.Clone();
                Array.Sort(sorted);
                Assert.Equal(sorted, files);
            } while (files.Length < 4000);
        }

        [Fact]
        public void deleteFileDropsThePathAndTheEmptiedExtension()
        {
            string first = createFile("a.txt");
            createFile("b.txt");
            string only = createFile("c.md");
            Indexer indexer = scannedIndexer();

            // deleteFile returns true when the path was indexed and has been removed.
            Assert.True(indexer.deleteFile(first));
            Assert.Equal(new[] { pathOf("b.txt") }, indexer.getFileListByExtension(".txt"));

            // Removing the only .md file removes .md from the extension list altogether, not just
            // its count.
            Assert.True(indexer.deleteFile(only));
            Assert.Equal(new[] { ".txt:1" }, extensionsWithCounts(indexer));

            // Not indexed, under an indexed extension and under an unknown one.
            Assert.False(indexer.deleteFile(first));
            // Deleting again returns false and leaves the index unchanged.
            Assert.False(indexer.deleteFile(only));
            Assert.Equal(new[] { ".txt:1" }, extensionsWithCounts(indexer));
        }

        [Fact]
        public void moveFileFollowsTheFileOnlyInsideTheBaseFolder()
        {
            string inside = createFile("a.txt");
            string leaving = createFile("b.txt");
            Indexer indexer = scannedIndexer();
            string moved = pathOf(Path.Combine("sub", "a.log"));

            // The target is under the base folder with a new extension, so the entry moves from
            // .txt to .log.
            indexer.moveFile(inside, moved);
            Assert.Equal(new[] { ".log:1", ".txt:1" }, extensionsWithCounts(indexer));
            Assert.Equal(new[] { moved }, indexer.getFileListByExtension(".log"));

            // A target outside the base folder drops the file from the index.
            indexer.moveFile(leaving, Path.Combine(Path.GetTempPath(), "elsewhere", "b.txt"));
            Assert.Equal(new[] { ".log:1" }, extensionsWithCounts(indexer));

            // A source that was never indexed adds nothing under either extension.
            indexer.moveFile(pathOf("none.txt"), pathOf("none.cs"));
            Assert.Equal(new[] { ".log:1" }, extensionsWithCounts(indexer));
        }

        [Fact]
        public void constructorRefusesNullAndUnrootedFolders()
        {
            Assert.Throws<ArgumentNullException>(() => new Indexer(null));
            // A relative folder is refused, just as null is.
            Assert.Throws<ArgumentException>(() => new Indexer(Path.Combine("some", "folder")));
        }

        [Fact]
        public void addFileRefusesUnrootedPathsAndPathsOutsideTheBaseFolder()
        {
            Indexer indexer = new Indexer(baseDirectory);

            Assert.Throws<ArgumentException>(() => indexer.addFile("a.txt"));
            Assert.Throws<ArgumentException>(() => indexer.addFile(Path.Combine(Path.GetTempPath(), "elsewhere", "a.txt")));
            // Neither refused call leaves anything in the index.
            Assert.Empty(extensionsWithCounts(indexer));
        }

        [Fact]
        public void getFileListByExtensionIgnoresCaseAndKnowsNoOtherExtension()
        {
            Indexer indexer = new Indexer(baseDirectory);
            // addFile works without any scan, and the path keeps the case it was given.
            indexer.addFile(pathOf("a.Txt"));

            Assert.Equal(new[] { pathOf("a.Txt") }, indexer.getFileListByExtension(".TXT"));
            Assert.Empty(indexer.getFileListByExtension(".md"));
        }
    }
}
