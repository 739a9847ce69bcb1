/*
 * Dialog shown when a destination file already exists. It displays the source and destination
 * files with their sizes plus the proposed new name, then records which collision action the user
 * picked and whether to use it as the default. The caller reads collisionAction and
 * isDefaultCollisionAction once the window closes.
 */
using System;
using System.Windows;

namespace Extension_Indexer
{
    public partial class FileAlreadyExistsDiag : Window
    {
        /// <summary>
        /// Starts as ignoreFile, so closing the window without pressing a button counts as ignoring
        /// the file.
        /// </summary>
        private ExtensionIndexer.FileCollisionAction action;
        private bool isDefault;

        public FileAlreadyExistsDiag(string sourceFile, string destinationFile, string newFileName)
        {
            InitializeComponent();
            // -1 marks an unknown size; it stays -1 when FileInfo or its Length throws, for
            // example on a missing file.
            long sourceFileLen = -1;
            long destinationFileLen = -1;

            try
            {
                sourceFileLen = new System.IO.FileInfo(sourceFile).Length;
            }
            catch (Exception) { }

            try
            {
                destinationFileLen = new System.IO.FileInfo(destinationFile).Length;
            }
            catch (Exception) { }

            this.sourceFile.setNewFile(sourceFile, sourceFileLen, "");
            this.destinationFile.setNewFile(destinationFile, destinationFileLen, "");

            newName.Content = newFileName;

            action = ExtensionIndexer.FileCollisionAction.ignoreFile;
            isDefault = false;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their Name; a name not listed here leaves the action
            // unchanged but still closes the dialog.
            switch (((System.Windows.Controls.Button)sender).Name)
            {
                case "ignoreButton":
                    action = ExtensionIndexer.FileCollisionAction.ignoreFile;
                    break;

                case "overwriteButton":
                    action = ExtensionIndexer.FileCollisionAction.overwrite;
                    break;

                case "renameButton":
                    action = ExtensionIndexer.FileCollisionAction.rename;
                    break;
            }

            Close();
        }

        private void isDefaultActionCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and an indeterminate (null) state counts as not checked.
            isDefault = isDefaultActionCheckbox.IsChecked.HasValue && isDefaultActionCheckbox.IsChecked.Value;
        }

        public ExtensionIndexer.FileCollisionAction collisionAction { get { return action; } }
        public bool isDefaultCollisionAction { get { return isDefault; } }
    }
}
