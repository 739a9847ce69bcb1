/*
 * Keeps an index of files under a rooted base directory, grouped by lowercase extension: a
 * red-black tree of per-extension collectors, each holding a red-black tree of paths. A background
 * thread walks the directory tree depth-first and feeds the files it finds into addFile, while
 * callers read the index or apply add, delete and move events at the same time. One lock on the
 * extension index guards index changes and reads, and one on the in-progress directory tree is
 * held by the scan while it calls addFile, so those two are taken in that order. startScan must be
 * called to fill the index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

namespace Extension_Indexer.Core
{
    class Indexer
    {
        /// <summary>
        /// A value type whose only reference field is the path tree, so copies returned by the
        /// index share that tree, and adding through a copy changes the stored collector. Ordering
        /// in the index comes only from the lowercased extension.
        /// </summary>
        private struct FileCollectorByExtension : IComparable<FileCollectorByExtension>
        {
            private string ext;
            private RBTree<string> files;

            public FileCollectorByExtension(string extension)
            {
                // Lowercased so that ".TXT" and ".txt" share one collector.
                ext = extension.ToLower();
                // Paths are unique within a collector, so inserting the same path again leaves the
                // tree unchanged.
                files = new RBTree<string>(false);
            }

            public string extension
            {
                get
                {
                    return ext;
                }
            }

            public string[] getFileList()
            {
                return files.visitInorder();
            }

            public int countFiles()
            {
                return files.countKeys();
            }

            public void addFile(string filePath)
            {
                files.insert(filePath);
            }

            public bool deleteFile(string filePath)
            {
                return files.delete(filePath);
            }

            public int CompareTo(FileCollectorByExtension other)
            {
                return extension.CompareTo(other.extension);
            }
        }

        /// <summary>
        /// Node of the partly explored directory tree. subDirectories is null until the scan has
        /// listed the directory, and afterwards holds the children still to visit; the scan removes
        /// each child from the front once its files are added.
        /// </summary>
        private class DirectoryTreeNode
        {
            public string directoryName;
            public DirectoryTreeNode parentDirectory;
            public List<DirectoryTreeNode> subDirectories;

            public DirectoryTreeNode(string directoryName, DirectoryTreeNode parentDirectory)
            {
                this.directoryName = directoryName;
                this.parentDirectory = parentDirectory;
                subDirectories = null;
            }
        }

        string baseDirectory;
        RBTree<FileCollectorByExtension> extensionsIndex;
        Thread scanThread;

        /// <summary>
        /// Sentinel used as the root's parent and as the value of scanningTree when no scan is in
        /// progress; its subDirectories stays null.
        /// </summary>
        DirectoryTreeNode NIL;
        /// <summary>
        /// Root of the current scan's directory tree. It is replaced by NIL when the scan finishes
        /// or is stopped, and it also serves as a lock object.
        /// </summary>
        DirectoryTreeNode scanningTree;

        /// <summary>
        /// Only the shape of the path is checked; nothing is read from disk until startScan.
        /// </summary>
        public Indexer(string scanningDirectory)
        {
            if (scanningDirectory == null)
            {
                throw new ArgumentNullException("The scanning directory can't be null");
            }
            if (!System.IO.Path.IsPathRooted(scanningDirectory))
            {
                throw new ArgumentException("The scanning directory path has to be rooted");
            }

            baseDirectory = scanningDirectory;
            extensionsIndex = new RBTree<FileCollectorByExtension>(false);

            // The thread is created here but not started.
            scanThread = new Thread(scan);
            scanThread.Name = "Scanning directories";

            NIL = new DirectoryTreeNode("", null);
            scanningTree = new DirectoryTreeNode(baseDirectory, NIL);
        }

        public void startScan()
        {
            // A never-started thread is simply started. Any other state except Running rebuilds
            // the whole index through updateIndex, so a call after a finished scan rescans from
            // scratch, and a call while Running does nothing.
            if (scanThread.ThreadState == System.Threading.ThreadState.Unstarted)
            {
                scanThread.Start();
            }
            else if (scanThread.ThreadState != System.Threading.ThreadState.Running)
            {
                updateIndex();
            }
        }

        public void stopScan()
        {
            // Alive covers a scan thread blocked on a lock (WaitSleepJoin), not only a Running one.
            if (scanThread.IsAlive)
            {
                scanThread.Abort();
            }

            // Lock necessary to avoid priority inversion
            lock (scanningTree)
            {
                // Resetting to NIL stops getCurrentScanningDirectory from reporting the position
                // of the halted scan.
                scanningTree = NIL;
            }
        }

        private void updateIndex()
        {
            // The old thread is stopped first so that it cannot keep inserting into the index that
            // is about to be replaced.
            stopScan();

            lock(extensionsIndex)
            {
                extensionsIndex = new RBTree<FileCollectorByExtension>(false);
            }

            // A Thread object cannot be started a second time, so a new one is created for each
            // rescan.
            scanThread = new Thread(scan);
            scanThread.Name = "Scanning directories";

            lock (scanningTree)
            {
                scanningTree = new DirectoryTreeNode(baseDirectory, NIL);
            }

            // Started last so that the scan reads the fresh directory tree.
            scanThread.Start();
        }

        public string getCurrentScanningDirectory()
        {
            DirectoryTreeNode visitingDirectory;
            string currentDirectoryName;

            // The scan always works on the first child at each level, so following
            // subDirectories[0] from the root reaches the directory in progress. For example, if
            // C:\ lists C:\A first and C:\A lists C:\A\B first, not yet listed, the result is
            // C:\A\B. Before a scan this is the base directory, and after one ends it is NIL's
            // name.
            lock (scanningTree)
            {
                visitingDirectory = scanningTree;
                while (visitingDirectory.subDirectories != null && visitingDirectory.subDirectories.Count > 0)
                {
                    visitingDirectory = visitingDirectory.subDirectories[0];
                }
                currentDirectoryName = visitingDirectory.directoryName;
            }

            return currentDirectoryName;
        }

        public string getBaseDirectory()
        {
            return baseDirectory;
        }

        /// <summary>
        /// Both arrays are replaced, not filled in place, and run in parallel in ascending
        /// extension order, for example {".jpg", ".txt"} with {3, 12}. The counts are read after
        /// the lock is released.
        /// </summary>
        public void getExtensionsList(ref string[] extensionList, ref int[] fileCounterList)
        {
            FileCollectorByExtension[] extensions;
            lock (extensionsIndex)
            {
                extensions = extensionsIndex.visitInorder();
            }

            extensionList = new string[extensions.Length];
            fileCounterList = new int[extensions.Length];
            for (int i = 0; i < extensions.Length; i++)
            {
                extensionList[i] = extensions[i].extension;
                fileCounterList[i] = extensions[i].countFiles();
            }
        }

        /// <summary>
        /// The result is grouped by extension in ascending order and sorted by path within each
        /// group.
        /// </summary>
        public string[] getFileList()
        {
            FileCollectorByExtension[] extensions;
            List<string> fileList = new List<string>();

            // The file trees are read under the lock too, since the scan may be inserting into them.
            lock (extensionsIndex)
            {
                extensions = extensionsIndex.visitInorder();

                for (int i = 0; i < extensions.Length; i++)
                {
                    fileList.AddRange(extensions[i].getFileList());
                }
            }

            return fileList.ToArray();
        }

        public string[] getFileListByExtension(string extension)
        {
            // This default value only serves as the ref target and is overwritten when the search
            // succeeds.
            FileCollectorByExtension foundedExtension = new FileCollectorByExtension();
            List<string> fileList = new List<string>();

            lock (extensionsIndex)
            {
                // The search key is a new collector, so the extension is lowercased before it is
                // compared.
                if (extensionsIndex.search(new FileCollectorByExtension(extension), ref foundedExtension))
                {
                    fileList.AddRange(foundedExtension.getFileList());
                }
            }

            return fileList.ToArray();
        }

        public void addFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("The path can't be null");
            }

            // Checks run in this order: null, then rooted, then a substring test that
            // baseDirectory appears somewhere in filePath.
            if (!System.IO.Path.IsPathRooted(filePath))
            {
                throw new ArgumentException("The path has to be rooted");
            }
            else if (!filePath.Contains(baseDirectory)) // Tutta la directory base deve contenere filePath
            {
                throw new ArgumentException("The file has to be into the scanning directory");
            }
            else
            {
                // Lock necessario per evitare l'inversione di priorità
                lock (extensionsIndex)
                {
                    FileCollectorByExtension extensionCollector = new FileCollectorByExtension(Path.GetExtension(filePath));

                    // insert returns the stored collector when the extension already exists.
                    // Because that copy shares the path tree, the file lands in the indexed
                    // collector in either case.
                    extensionCollector = extensionsIndex.insert(extensionCollector);
                    extensionCollector.addFile(filePath);
                }
            }
        }

        public bool deleteFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("The path can't be null");
            }

            // No rooted or base-directory checks are made; any path is looked up by its extension
            // alone.
            lock (extensionsIndex)
            {
                FileCollectorByExtension extensionCollector = new FileCollectorByExtension(Path.GetExtension(filePath));

                // The found collector overwrites the search key, which gives access to the shared
                // path tree.
                if (extensionsIndex.search(extensionCollector, ref extensionCollector))
                {
                    bool deleteResult = extensionCollector.deleteFile(filePath);
                    // A collector left with no files is removed, so extensions without files drop
                    // out of the lists.
                    if (extensionCollector.countFiles() == 0)
                    {
                        extensionsIndex.delete(extensionCollector);
                    }

                    return deleteResult;
                }
            }

            return false;
        }

        public void moveFile(string sourceFile, string destinationFile)
        {
            if (sourceFile == null || destinationFile == null)
            {
                throw new ArgumentNullException("Paths can't be null");
            }

            // Se la cancellazione e' andata a buon fine inserisco il file di destinazione, se puo' far parte dell'indice
            if (deleteFile(sourceFile) && destinationFile.Contains(baseDirectory))
            {
                addFile(destinationFile);
            }
        }

        /// <summary>
        /// Walks the tree depth-first and adds a directory's files only after all of its
        /// subdirectories are done. Example: base B has children X and Y, and X has none. B is
        /// listed, the walk moves to X, X is listed empty, its files are added and X is removed
        /// from B's list. Back at B it moves to Y and handles it the same way, then B's list is
        /// empty, B's files are added, and the walk ends at NIL.
        /// </summary>
        private void scan()
        {
            DirectoryTreeNode currentDirectory;

            lock (scanningTree)
            {
                currentDirectory = scanningTree;
            }

            while (currentDirectory != NIL)
            {
                // The tree lock is held for each whole step, including the addFile calls, so
                // getCurrentScanningDirectory sees a consistent tree; extensionsIndex is locked
                // inside this lock.
                lock (scanningTree)
                {
                    if (currentDirectory.subDirectories == null)
                    {
                        currentDirectory.subDirectories = new List<DirectoryTreeNode>();
                        // Any listing error leaves an empty child list, so an unreadable directory
                        // is treated as a leaf.
                        try
                        {
                            new List<String>(Directory.EnumerateDirectories(currentDirectory.directoryName)).ForEach(
                                    delegate (String dirName)
                                    {
                                        currentDirectory.subDirectories.Add(new DirectoryTreeNode(dirName, currentDirectory)); 
                                    }
                                );
                        }
                        catch
                        { }
                    }

                    if (currentDirectory.subDirectories.Count > 0)
                    {
                        currentDirectory = currentDirectory.subDirectories[0];
                    }
                    else
                    {
                        // If enumeration fails partway, the files already added stay and the rest
                        // of that directory is skipped.
                        try
                        {
                            foreach (string currentFile in Directory.EnumerateFiles(currentDirectory.directoryName))
                            {
                                addFile(currentFile);
                            }
                        }
                        catch
                        { }

                        // Removing index 0 works because the current node is its parent's first
                        // child.
                        if (currentDirectory != scanningTree)
                        {
                            currentDirectory.parentDirectory.subDirectories.RemoveAt(0);
                        }
                        else
                        {
                            // Finishing the root marks the scan complete, and the root's parent is
                            // NIL, which ends the loop.
                            scanningTree = NIL;
                        }

                        currentDirectory = currentDirectory.parentDirectory;
                    }
                }
            }
        }
    }
}
