namespace Extension_Indexer {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using WinForms = System.Windows.Forms;

    /// <summary>
    /// Main window
    /// </summary>
    public partial class ExtensionIndexer {
        public enum SortingOptions { byPath, byName, bySize };
        public enum FileCollisionAction { ignoreFile, overwrite, rename, ask };
        Core.Indexer indexer = null; //Classe scanner vera e propria
        System.Windows.Threading.DispatcherTimer timerScan = new System.Windows.Threading.DispatcherTimer(); //Timer che aggiorna il titolo in continuo
        bool isScanning = false;
        SortingOptions fileListBoxSort = SortingOptions.byPath;
        bool fileListBoxSortInverted = false;


        
        /// <summary>
        /// Class constructor
        /// </summary>
        public ExtensionIndexer() {
            InitializeComponent();

            // Polls the indexer every tick; an empty current directory is the only signal that the
            // scan has ended, so the indexer must return an empty string, never null, once it is
            // done.
            timerScan.Tick += delegate(Object s, EventArgs a) { //everytime it tick it updates the title with the scan progress
                string
                    currentPath = indexer.getCurrentScanningDirectory();
                    
                if (currentPath.Length > 0)
                    this.pathLabel.Content = currentPath;
                else
                    scanFinished(); //stop the scan process, the scan is finished
            };
            // At 100 ms the label refreshes about ten times a second without flooding the
            // dispatcher.
            timerScan.Interval = TimeSpan.FromMilliseconds(100.0);
        }



        #region Scanner events



        /// <summary>
        /// It's raised when the program starts the scan
        /// </summary>
        private void scanStarted() {
            ((Storyboard)FindResource("ShowStopScan")).Begin(this);
            // Every control that reads or changes the index is disabled while the scan runs,
            // because the lists would otherwise show or act on a half-built index.
            this.selectFolder.IsEnabled = false;
            this.update.IsEnabled = false;
            this.deleteSelected.IsEnabled = false;
            this.moveSelected.IsEnabled = false;
            this.extensionListBox.IsEnabled = false;
            this.fileListBox.IsEnabled = false;
            this.stopScan.IsEnabled = true;
            this.timerScan.Start();
            this.isScanning = true;
        }



        /// <summary>
        /// It's raised when the scan process finishes for any reason
        /// </summary>
        private void scanFinished() {
            // The timer is stopped first so a late tick cannot call scanFinished a second time
            // while the UI is being restored.
            timerScan.Stop();
            isScanning = false;
            ((Storyboard)FindResource("HideStopScan")).Begin(this);
            this.selectFolder.IsEnabled = true;
            this.update.IsEnabled = true;
            this.deleteSelected.IsEnabled = true;
            this.moveSelected.IsEnabled = true;
            this.extensionListBox.IsEnabled = true;
            this.fileListBox.IsEnabled = true;
            this.stopScan.IsEnabled = false;
            // The label showed the directory being scanned; it is reset to the base directory,
            // which refreshFileListBox then passes to each row.
            this.pathLabel.Content = indexer.getBaseDirectory();
            this.refreshExtensionListBox();
            this.refreshFileListBox();
        }



        #endregion

        #region Public methods


        /// <summary>
        /// It starts a new scan
        /// </summary>
        public void startNewScan(string directory = null) {
            // A second scan is ignored while one runs; the Stop button must end the current one
            // first.
            if (!isScanning) {
                if (directory == null) {
                    WinForms.FolderBrowserDialog fbd = new WinForms.FolderBrowserDialog();
                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        directory = fbd.SelectedPath;
                }
                
                // Null here means the folder dialog was cancelled, so no indexer is created and
                // the previous one stays in use.
                if (directory != null) {
                    indexer = new Core.Indexer(directory);
                    indexer.startScan();
                    scanStarted();
                }
            }
        }



        /// <summary>
        /// It updates the current scan. Checks for new files, deleted files and so on.
        /// </summary>
        private void updateScan() {
            // Does nothing before the first scan; otherwise it rescans the same indexer and base
            // directory.
            if (indexer != null) {
                indexer.startScan();
                scanStarted();
            }
        }



        /// <summary>
        /// It deletes the selected files
        /// </summary>
        private void deleteFiles() {
            string[]
                fileList = getSelectedFiles();

            if (fileList.Length > 0) {
                bool? result = new MessageListBox(
                    "Warning! Deleting files",
                    "Are you sure you want to delete " + fileList.Length + " files?",
                    fileList,
                    MessageListBoxButton.YesNo
                ).ShowDialog();

                // ShowDialog returns null if the window is closed without a button, which counts
                // as a refusal.
                if (result != null && result == true) { //if not null, the user clicked yes
                    List<string>
                        deletedTheseFiles = new List<string>(),
                        notDeletedTheseFiles = new List<string>();

                    // Each file is deleted on its own so that one failure does not stop the rest;
                    // failures are listed together afterwards.
                    foreach (string currentFilePath in fileList)
                        try {
                            File.Delete(currentFilePath);
                            deletedTheseFiles.Add(currentFilePath);
                        } catch (Exception) {
                            notDeletedTheseFiles.Add(currentFilePath);
                        }

                    if (notDeletedTheseFiles.Count > 0)
                        new MessageListBox(
                            "Warning! Errors deleting files",
                            "It hasn't been possible to delete the following files",
                            notDeletedTheseFiles.ToArray(),
                            MessageListBoxButton.OK
                        ).ShowDialog();

                    // Only files that were really deleted are passed on, so folders that still
                    // hold a file that could not be deleted are not offered for removal.
                    this.deleteEmptyDirectories(deletedTheseFiles.ToArray()); //delete eventully empty directories

                    // The index is updated only for deleted files, and the lists are rebuilt once
                    // at the end rather than per file.
                    foreach (string currentFilePath in deletedTheseFiles) //delete the files from the indexes, refreshlist refresh the GUI when all the files are deleted from indexes
                        indexer.deleteFile(currentFilePath);

                    this.refreshExtensionListBox();
                    this.refreshFileListBox();
                }
            }
        }



        /// <summary>
        /// It moves the selected files in a selected path
        /// </summary>
        private void moveFiles() {
            string[]
                sourceFileList = getSelectedFiles();

            if (sourceFileList.Length > 0) {
                WinForms.FolderBrowserDialog
                    fbd = new WinForms.FolderBrowserDialog();

                fbd.Description = "Select the destination directory";

                if (fbd.ShowDialog() == WinForms.DialogResult.OK) {
                    bool? result = new MessageListBox(
                        "Warning! Moving files",
                        "Are you sure you want to move " + sourceFileList.Length + " files from their currently position to " + fbd.SelectedPath + "?",
                        sourceFileList,
                        MessageListBoxButton.YesNo
                    ).ShowDialog();

                    if (result != null && result == true) { //if not null, the user clicked yes
                        // The collision choice starts as ask and becomes fixed for the rest of the
                        // loop only when the user marks it as the default.
                        FileCollisionAction
                            fca = FileCollisionAction.ask;
                        List<string>
                            movedTheseFiles = new List<string>(),
                            newFilePaths = new List<string>(),
                            notMovedTheseFiles = new List<string>();
                        string
                            newPath, newFilename;
                        int
                            fileNumber;

                        foreach (string sourcePath in sourceFileList) {
                            try {
                                // newPath is the target under the original name; newFilename
                                // becomes the first free name of the form "name (n).ext".
                                newPath = Path.Combine(fbd.SelectedPath, Path.GetFileName(sourcePath));
                                newFilename = Path.GetFileName(sourcePath);
                                fileNumber = 1;
                                
                                // Example: if "a.txt" and "a (1).txt" exist in the target, the
                                // loop stops at "a (2).txt". The counter only grows, so the loop
                                // ends once a free name is found.
                                while (File.Exists(Path.Combine(fbd.SelectedPath, newFilename))) {
                                    newFilename = Path.GetFileNameWithoutExtension(sourcePath) + " (" + fileNumber++ + ")" + Path.GetExtension(sourcePath);
                                }

                                // An unchanged name means the target was free and the file moves
                                // without asking.
                                if (newFilename == Path.GetFileName(sourcePath)) { //there is no collision
                                    File.Move(sourcePath, newPath);

                                    movedTheseFiles.Add(sourcePath);
                                    newFilePaths.Add(newPath);
                                } else {
                                    // cda is the action for this file only; fca keeps the
                                    // remembered default between files.
                                    FileCollisionAction
                                        cda = fca;

                                    if (cda == FileCollisionAction.ask) {
                                        FileAlreadyExistsDiag
                                            fileExistsDiag = new FileAlreadyExistsDiag(sourcePath, newPath, newFilename);

                                        fileExistsDiag.ShowDialog();
                                        cda = fileExistsDiag.collisionAction;

                                        if (fileExistsDiag.isDefaultCollisionAction)
                                            fca = cda;
                                    }

                                    switch (cda) {
                                        case FileCollisionAction.overwrite:
                                            // The existing target is deleted first because
                                            // File.Move does not overwrite an existing file,
                                            // unless the target is the source file itself.
                                            if (String.Compare(newPath, sourcePath, true) != 0)
                                                File.Delete(newPath);
                                            File.Move(sourcePath, newPath);

                                            movedTheseFiles.Add(sourcePath);
                                            newFilePaths.Add(newPath);
                                            break;
                                        case FileCollisionAction.rename:
                                            // The free name found above replaces the clashing one.
                                            newPath = Path.Combine(fbd.SelectedPath, newFilename);
                                            File.Move(sourcePath, newPath);

                                            movedTheseFiles.Add(sourcePath);
                                            newFilePaths.Add(newPath);
                                            break;
                                        case FileCollisionAction.ignoreFile:
                                            notMovedTheseFiles.Add(sourcePath);
                                            break;
                                        case FileCollisionAction.ask:
                                            // The dialog must return a concrete action; if it
                                            // returns ask, the throw lands in the catch below and
                                            // the file is listed as not moved.
                                            throw new ApplicationException("The action can't be \"ask\" at this point");
                                    }
                                }

                            } catch (Exception) {
                                // Any I/O error, a dialog that returns ask, or a file that is
                                // skipped on purpose all end in the same error list.
                                notMovedTheseFiles.Add(sourcePath);
                            }
                        }

                        if (notMovedTheseFiles.Count > 0)
                            new MessageListBox(
                                "Warning! Errors moving files",
                                "It hasn't been possible to move these " + notMovedTheseFiles.Count + " files",
                                notMovedTheseFiles.ToArray(),
                                MessageListBoxButton.OK
                            ).ShowDialog();

                        // Source folders are checked only for files that really left them.
                        this.deleteEmptyDirectories(movedTheseFiles.ToArray()); //delete eventully empty directories

                        // movedTheseFiles and newFilePaths are filled in pairs, so the same index
                        // gives the old and new path of one file.
                        for (int i = 0; i < movedTheseFiles.Count; i++) //delete files from index, refreshList refresh the gui when all the files are deleted from indexes
                            indexer.moveFile(movedTheseFiles[i], newFilePaths[i]);

                        this.refreshExtensionListBox();
                        this.refreshFileListBox();
                    }
                }
            }
        }



        /// <summary>
        /// It deletes empty directories after a file delete/move operation
        /// </summary>
        /// <param name="fileList"></param>
        private void deleteEmptyDirectories(string[] fileList) {
            // Collects folders that are empty after the operation, kept sorted so BinarySearch
            // works and the insertion point can be taken from its result.
            List<string>
                directoryToCheck = new List<string>();

            foreach (string filePath in fileList) {
                string
                    filePathOrDirectory = filePath;
                bool
                    indentLoop = true;

                while (indentLoop) { //Indent while because you must check for the higher directory level, until it has other files inside. This means delete all sub-directories in a cascade. High directoryLevel are saved in front of the list, at the bottom of the list there are sub-dir
                    // The first step turns the file path into its folder; each later step climbs
                    // to the parent.
                    filePathOrDirectory = Path.GetDirectoryName(filePathOrDirectory); //must be executed before the first check to skip last level (we only need to delete directories, not files)

                    int
                        index = directoryToCheck.BinarySearch(filePathOrDirectory); 

                    // A folder is a candidate only if it is not yet listed, is not a drive root,
                    // and holds no files.
                    if (index < 0 && Path.GetPathRoot(filePathOrDirectory) != filePathOrDirectory && new List<string>(Directory.EnumerateFiles(filePathOrDirectory)).Count == 0) { //The path must not be root, if it is root you can't continue to delete its parent (there isn't a parent), the other 2 control that the directory is empty and it wasn't already added to the list
                        List<string>
                            dirInside = new List<string>(Directory.EnumerateDirectories(filePathOrDirectory));

                        // A folder with no files still counts as full if any subfolder is not
                        // already a listed candidate; that stops the climb.
                        for (int i = 0; i < dirInside.Count && indentLoop != false; i++) {
                            if (directoryToCheck.BinarySearch(dirInside[i]) < 0) //I must be sure that the sub-dir was already added to the list if the directory is empty, all yet added directories, at the end, must be empty
                                indentLoop = false;
                        }
                    } else {
                        indentLoop = false; //If I'm here there is one file inside the checked directory, it's useless to go deeper, the parent directory can't be deleted
                    }

                    // index is negative here, so ~index is the sorted insertion point BinarySearch
                    // reports.
                    if (indentLoop)
                        directoryToCheck.Insert(~index, filePathOrDirectory); //adding the file path to an alphabetic sorted dir list
                }
            }

            {
                List<string>
                    directoriesToDelete = new List<string>();
        
                // With no candidates no dialog is shown and nothing is deleted.
                if (directoryToCheck.Count > 0) {
                    DeleteDirectoryDiag
                        deleteDirDiag = new DeleteDirectoryDiag(directoryToCheck.ToArray());
        
                    deleteDirDiag.ShowDialog();
        
                    directoriesToDelete = new List<string>(deleteDirDiag.directoriesToDelete);
                }
        
                { //deleting authorized directories
                    List<string>
                        deletedDirs = new List<string>();

                    {
                        List<string>
                            notDeletedDirs = new List<string>();

                        // In the sorted list a parent comes before its subfolders; reversing
                        // deletes children first, since Directory.Delete without recursion fails
                        // on a folder that is not empty.
                        directoriesToDelete.Reverse();

                        foreach (string currentDir in directoriesToDelete) {
                            try {
                                Directory.Delete(currentDir);
                                deletedDirs.Add(currentDir);
                            } catch (Exception) {
                                notDeletedDirs.Add(currentDir);
                            }
                        }

                        if (notDeletedDirs.Count > 0)
                            new MessageListBox(
                                "Warning! Errors during the deletion of directories",
                                "It was not possible to delete these " + notDeletedDirs.Count + " directories",
                                notDeletedDirs.ToArray(),
                                MessageListBoxButton.OK
                            ).ShowDialog();
                    }
                }
            }
        }



        /// <summary>
        /// It returns file paths that are selected in the fileListBox and all file paths that are included in the selected extensions.
        /// File selected in the fileListBox have the priority on those in the extensionListBox.
        /// </summary>
        /// <returns></returns>
        private string[] getSelectedFiles() {
            // Files picked in the file list take priority; the selected extensions are used only
            // when nothing is picked there.
            IList
                list = this.fileListBox.SelectedItems;
            string[]
                result;

            if (list.Count > 0) {
                result = new string[list.Count];

                for (int i = 0; i < list.Count; i++)
                    result[i] = ((Extension_Indexer.Controls.FilePathShower)list[i]).filePath;

                return result;
            }

            list = this.extensionListBox.SelectedItems;

            List<string>
                filesToManage = new List<string>();

            for (int i = 0; i < list.Count; i++)
                filesToManage.AddRange(indexer.getFileListByExtension(((Extension_Indexer.Controls.ExtensionListItem)list[i]).extension));

            return filesToManage.ToArray();
        }



        /// <summary>
        /// It refreshes the extension list box
        /// </summary>
        private void refreshExtensionListBox() {
            this.extensionListBox.Items.Clear();

            string[]
                extensions = new string[0];
            int[]
                numberOfFile = new int[0];

            // The indexer fills two parallel arrays; counts[i] belongs to extensions[i].
            indexer.getExtensionsList(ref extensions, ref numberOfFile);
                
            for (int i = 0; i < extensions.Length; i++)
                this.extensionListBox.Items.Add(new Extension_Indexer.Controls.ExtensionListItem(extensions[i], numberOfFile[i]));
        }



        /// <summary>
        /// It refreshes the sorting of the file list box
        /// </summary>
        private void refreshFileListBox() {
            this.fileListBox.Items.Clear();

            if (this.extensionListBox.SelectedItems.Count > 0) {
                IList
                    list = this.extensionListBox.SelectedItems;
                List<string>
                    sortedList = new List<string>();

                foreach(Controls.ExtensionListItem extItem in list)
                    sortedList.AddRange(indexer.getFileListByExtension(extItem.extension));

                sortFileList(sortedList, fileListBoxSort, fileListBoxSortInverted);

                long
                    fileSize, totalFileSize = 0;

                for (int i = 0; i < sortedList.Count; i++) {
                    // -1 marks a file whose size could not be read, such as one deleted after the
                    // scan; it is left out of the total but still listed.
                    fileSize = -1;

                    try {
                        fileSize = new FileInfo(sortedList[i]).Length;
                    } catch {}
                        
                    if (fileSize >= 0)
                        totalFileSize += fileSize;

                    this.fileListBox.Items.Add(new Controls.FilePathShower(sortedList[i], fileSize, (string)pathLabel.Content));
                }

                this.totalFileSize.setText("(Tot: %)", totalFileSize);
            } else {
                this.totalFileSize.setText("", 0);
            }
        }



        /// <summary>
        /// It manages the iteractions with the arrows used to set/select the way to sort the files in the list box
        /// </summary>
        /// <param name="sortMethod"></param>
        /// <param name="invertedOrder"></param>
        private void changeCurrentSorting(SortingOptions sortMethod, bool invertedOrder) {
            // Repeating the current sort is ignored, which also skips the animation and the
            // rebuild.
            if (sortMethod != this.fileListBoxSort || invertedOrder != this.fileListBoxSortInverted) {
                this.sortByPath.FontWeight = this.sortByName.FontWeight = this.sortBySize.FontWeight = FontWeights.Normal;

                switch (sortMethod) {
                    case SortingOptions.byPath: this.sortByPath.FontWeight = FontWeights.Bold; break;
                    case SortingOptions.byName: this.sortByName.FontWeight = FontWeights.Bold; break;
                    case SortingOptions.bySize: this.sortBySize.FontWeight = FontWeights.Bold; break;
                }

                if (invertedOrder)
                    ((Storyboard)FindResource("DescendingSort")).Begin(this);
                else
                    ((Storyboard)FindResource("AscendingSort")).Begin(this);

                this.fileListBoxSort = sortMethod;
                this.fileListBoxSortInverted = invertedOrder;

                this.refreshFileListBox();
            }
        }



        /// <summary>
        /// It sorts a fileList
        /// </summary>
        /// <param name="fileList"></param>
        /// <param name="sort"></param>
        /// <param name="inverseSort"></param>
        private static void sortFileList(List<string> fileList, SortingOptions sort, bool inverseSort) {
            switch (sort) {
                case SortingOptions.byName:
                    fileList.Sort(delegate(string str1, string str2) {
                        // Compares from the last backslash onward, so only file names count; a
                        // path with no backslash gives -1 and Substring uses the whole string.
                        int result = str1.Substring(str1.LastIndexOf('\\')).CompareTo(str2.Substring(str2.LastIndexOf('\\')));
                        
                        // Equal names are ordered by full path so the order stays total and the
                        // same every time.
                        if (result == 0) //I want to be sure that the sort is always the same, we must be able to get the same ordered list multiple times
                            result = str1.CompareTo(str2);

                        return result;
                    });
                    break;
                case SortingOptions.byPath:
                    fileList.Sort(delegate(string str1, string str2) { return str1.CompareTo(str2); });
                    break;
                case SortingOptions.bySize:
                    fileList.Sort(delegate(string str1, string str2) {
                        // A file that cannot be read counts as size 0, so the comparer never
                        // throws during Sort.
                        long size1 = 0, size2 = 0;

                        //try/catch needed because a file could not exist (in the process of updating)
                        try {
                            size1 = new FileInfo(str1).Length;
                        } catch {}

                        try {
                            size2 = new FileInfo(str2).Length;
                        } catch {}

                        if (size1 < size2) return -1;
                        if (size1 > size2) return +1;
                        return str1.CompareTo(str2); //if the files are of the same size, I sort them from the path name
                    });
                    break;
            }

            // Reversing after the sort gives exact descending order, tie-breaks included.
            if (inverseSort)
                fileList.Reverse();
        }



        #endregion

        #region Windows event handling functions



        /// <summary>
        /// Load quick shortcuts
        /// S - start new scan
        /// U - update scanned files
        /// D - delete selected files
        /// M - move selected files
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            switch (e.Key) {
                // Delete and D do the same thing. Every key checks isScanning, as the disabled
                // buttons do, and startNewScan checks it too.
                case Key.S: if (!isScanning) this.startNewScan(); break; //If already scanning it doesn't start anything. The user must first stop the current scan
                case Key.U: if (!isScanning) this.updateScan(); break;
                case Key.Delete:
                case Key.D: if (!isScanning) this.deleteFiles(); break;
                case Key.M: if (!isScanning) this.moveFiles(); break;
            }
        }

        private void selectFolderButton_Click(object sender, RoutedEventArgs e) {
            this.startNewScan();
        }

        private void updateButton_Click(object sender, RoutedEventArgs e) {
            this.updateScan();
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e) {
            this.deleteFiles();
        }

        private void moveButton_Click(object sender, RoutedEventArgs e) {
            this.moveFiles();
        }

        private void stopButton_Click(object sender, RoutedEventArgs e) {
            if (isScanning) {
                indexer.stopScan();
                scanFinished();
            }
        }
        
        private void extensionListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            this.refreshFileListBox();
        }



        /// <summary>
        /// Open the selected file
        /// </summary>
        private void fileListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            if (this.fileListBox.SelectedItem != null) {
                string filePath = ((Extension_Indexer.Controls.FilePathShower)this.fileListBox.SelectedItem).filePath;
                
                try {
                    Process.Start(filePath);
                } catch {
                    MessageBox.Show("Can't execute\n" + filePath, "Error");
                }
            }
        }

        private void sortChoice_MouseDown(object sender, MouseButtonEventArgs e) {
            switch (((FrameworkElement)sender).Name) {
                case "sortByPath": this.changeCurrentSorting(SortingOptions.byPath, this.fileListBoxSortInverted); break;
                case "sortByName": this.changeCurrentSorting(SortingOptions.byName, this.fileListBoxSortInverted); break;
                case "sortBySize": this.changeCurrentSorting(SortingOptions.bySize, this.fileListBoxSortInverted); break;
                // The direction arrow keeps the current sort key and flips only the order.
                case "sortingVerse": this.changeCurrentSorting(fileListBoxSort, !this.fileListBoxSortInverted); break;//To change the verse of the sorting I call the function passing it the same sorting but with the verse different form the running one
            }
        }


        /// <summary>
        /// Show the informative tab (About)
        /// </summary>
        private void about_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            new About().ShowDialog();
        }


        /// <summary>
        /// Window drop handling.
        /// If only a directory is dropped on the main window it starts a new scan
        /// </summary>
        private void Window_Drop(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
                string[]
                    dragDropPaths = (string[])e.Data.GetData(DataFormats.FileDrop, true);

                // Several dropped items are refused; a single dropped file, not a folder, is
                // ignored without a message.
                if (dragDropPaths.Length > 1)// If there is more than one file/directory to manage I can't handle them
                    MessageBox.Show("Select one directory at a time", "Warning!");
                else
                    if (dragDropPaths.Length == 1 && Directory.Exists(dragDropPaths[0]))
                        startNewScan(dragDropPaths[0]);
            }
        }


        /// <summary>
        /// Stops the running scan on exit
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Stops the background scan so it does not keep running after the window closes.
            if (indexer != null)
                indexer.stopScan();
        }



        #endregion

    }
}
