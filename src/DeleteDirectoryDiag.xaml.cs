/*
 * Lets the user choose which of a set of folder paths to delete, and keeps the choice consistent
 * along the folder tree. The constructor sorts the paths part by part so each folder is followed
 * directly by its listed subfolders, and the selection fixes depend on that order. Each user
 * change is copied into selectionList, widened to take in subfolders of picked folders or narrowed
 * to drop parents of unpicked ones, then written back to the list box. After closing,
 * directoriesToDelete returns the kept picks, or nothing after Cancel.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.Windows.Controls;
using System.Collections.Generic;

namespace Extension_Indexer {
    /// <summary>
    /// Logica di interazione per DeleteDirectoryDiag.xaml
    /// </summary>
    public partial class DeleteDirectoryDiag : Window {
        /// <summary>
        /// Snapshot of the kept picks; it is replaced rather than edited on each read-back, and is
        /// what directoriesToDelete returns.
        /// </summary>
        private ArrayList selectionList;
        /// <summary>
        /// While true, directoryList_SelectionChanged ignores events, so selection changes made by
        /// this code are not treated as user picks.
        /// </summary>
        private bool disabeSelectionChangedEvent;

        public DeleteDirectoryDiag(string[] deletableDirectories) {
            InitializeComponent();

            selectionList = new ArrayList();

            List<string> list = new List<string>(deletableDirectories);
            // Orders by path parts, not whole strings, and a path that runs out first sorts first:
            // C:\a, C:\a\b, C:\ab come out in that order, keeping each folder's subfolders right
            // after it.
            list.Sort(delegate(string pathA, string pathB)
            {
                // Mixing rooted and relative paths makes sorting fail, so the dialog cannot be
                // built.
                if (Path.IsPathRooted(pathA) != Path.IsPathRooted(pathB)) {
                    throw new ArgumentException("It's impossible to compare a rooted path and a not rooted path");
                }

                List<string> directoriesA = separateDirectoriesFromPath(pathA);
                List<string> directoriesB = separateDirectoriesFromPath(pathB);
                int ret = 0;
                for (int i = 0; ret == 0 && (i < directoriesA.Count || i < directoriesB.Count); i++) {
                    if (i < directoriesA.Count && i < directoriesB.Count) { // i is still valid for both path
                        ret = String.Compare(directoriesA[i], directoriesB[i]);
                    } else if (i >= directoriesA.Count) { // i isn't valid for directoriesA
                        ret = -1;
                    } else { // i isn't valid for directoriesB
                        ret = 1;
                    }
                }

                return ret;
            });
            foreach (string path in list) {
                directoryList.Items.Add(path);
            }

            disabeSelectionChangedEvent = false;
        }

        public string[] directoriesToDelete {
            get {
                string[] ret = new string[selectionList.Count];
                for (int i = 0; i < selectionList.Count; i++) {
                    ret[i] = (string)selectionList[i];
                }
                return ret;
            }
        }

        #region MouseEvents

        private void selectAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            disabeSelectionChangedEvent = true;
            directoryList.SelectAll();
            // Read back here because the flag stopped the handler from updating selectionList.
            selectionList = new ArrayList(directoryList.SelectedItems);
            disabeSelectionChangedEvent = false;
        }

        private void deselectAll_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            disabeSelectionChangedEvent = true;
            directoryList.UnselectAll();
            selectionList = new ArrayList();
            disabeSelectionChangedEvent = false;
        }

        #endregion //MouseEvents

        #region ButtonEvents

        private void delete_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e) {
            // Emptying the picks makes directoriesToDelete return an empty array; Delete leaves
            // them in place.
            selectionList = new ArrayList();
            this.Close();
        }

        #endregion //ButtonEvents

        #region ListBoxSelectionChanged

        private void directoryList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!disabeSelectionChangedEvent) {
                // The change kind is guessed from counts. If more items are selected than were
                // stored, only subfolders are added. If exactly one fewer is selected, only
                // parents are removed. Any other change runs both passes, as does a click that
                // leaves one newly picked item.
                if (directoryList.SelectedItems.Count == 1 && e.AddedItems.Count > 0) { // only one item is selected, and it was just picked
                    fixSelectionList(true, true);
                } else if (directoryList.SelectedItems.Count > selectionList.Count) { // selection added
                    fixSelectionList(true, false);
                } else if (directoryList.SelectedItems.Count == (selectionList.Count - 1)) { // selection removed
                    fixSelectionList(false, true);
                } else { // selection changed (normal)
                    fixSelectionList(true, true);
                }
            }
        }

        private void fixSelectionList(bool checkSelection, bool checkDeselection) {
            selectionList = new ArrayList(directoryList.SelectedItems);

            if (checkSelection) {
                fixSelectedDirectories(selectionList);
            }
            if (checkDeselection) {
                fixDeselectedDirectories(selectionList);
            }

            // Writing the corrected picks back raises SelectionChanged, so the flag stops the
            // handler from running again.
            disabeSelectionChangedEvent = true;
            directoryList.SelectedItems.Clear();
            foreach (object item in selectionList) {
                directoryList.SelectedItems.Add(item);
            }
            disabeSelectionChangedEvent = false;
        }

        /// <summary>
        /// Walks the sorted items forward; a selected item becomes the anchor and each following
        /// item under it is added. With C:\a picked among C:\a, C:\a\b, C:\a\b\c, C:\d, both
        /// subfolders are added and C:\d is not.
        /// </summary>
        private void fixSelectedDirectories(ArrayList selectionList) {
            string selectedDir = null;

            for (int i = 0; i < directoryList.Items.Count; i++) {
                bool isSelected = selectionList.Contains(directoryList.Items[i]);

                if (selectedDir != null) { // last directory selected
                    if (isSubdirectory(selectedDir, (string)directoryList.Items[i]) < 0) { // is subdirectory of the last selected directory
                        if (!isSelected) {
                            selectionList.Add(directoryList.Items[i]);
                        }
                    } else { // is not
                        // Subfolders follow their parent directly, so the first item outside the
                        // anchor ends its run and may become the next anchor.
                        selectedDir = null; // nothing is selected
                    }
                }

                if (selectedDir == null) { // nothing selected
                    if (isSelected) { // a new directory is selected
                        selectedDir = (string)directoryList.Items[i];
                    }
                }
            }
        }

        /// <summary>
        /// Walks backward so an unselected folder is met before its parents; each earlier parent of
        /// it is removed and then acts as anchor itself. With C:\a\b unpicked, C:\a is removed even
        /// if C:\a\c stays picked.
        /// </summary>
        private void fixDeselectedDirectories(ArrayList selectionList) {
            string deselectedDir = null;

            for (int i = directoryList.Items.Count - 1; i >= 0; i--) {
                bool isSelected = selectionList.Contains(directoryList.Items[i]);

                if (deselectedDir != null) { // last directory deselected
                    if (isSubdirectory((string)directoryList.Items[i], deselectedDir) < 0) { // is subdirectory of the last deselected directory
                        if (isSelected) {
                            selectionList.Remove(directoryList.Items[i]);
                            // Marks it unselected so the next check makes it the anchor for its
                            // own parents.
                            isSelected = false;
                        }
                    }
                }

                if (!isSelected) { // a new directory is deselected
                    deselectedDir = (string)directoryList.Items[i];
                }
            }
        }

        #endregion //ListBoxSelectionChanged

        /// <summary>
        /// Peels off the last part until nothing is left, building the list from the root down:
        /// C:\a\b gives C:\, a, b. The three-character root is kept only because GetFileName
        /// returns empty for it; an empty part from a trailing separator is skipped.
        /// </summary>
        private static List<string> separateDirectoriesFromPath(string path) {
            List<string> ret = new List<string>();
            while ((path != null) && (path != "")) {
                string dir = Path.GetFileName(path);
                if (dir != "") {
                    ret.Insert(0, dir);
                } else if (path.Length == 3) {
                    ret.Insert(0, path);
                }
                path = Path.GetDirectoryName(path);
            }
            return ret;
        }

        /// <summary>
        /// Negative when A is a parent of B, positive when B is a parent of A, zero when a shared
        /// part differs or both have the same parts; parts are compared case-sensitively.
        /// isSubdirectory(C:\a, C:\a\b) gives 2 - 3 = -1.
        /// </summary>
        private static int isSubdirectory(string directoryA, string directoryB) {
            if (Path.IsPathRooted(directoryA) != Path.IsPathRooted(directoryB)) {
                throw new ArgumentException("It's impossible to compare a rooted path and a not rooted path");
            }

            List<string> list = separateDirectoriesFromPath(directoryA);
            List<string> listBase = separateDirectoriesFromPath(directoryB);
            for (int i = 0; i < list.Count && i < listBase.Count; i++) {
                if (list[i] != listBase[i]) {
                    return 0; // no common elements
                }
            }
            return list.Count - listBase.Count;
        }
    }
}
