/*
 * Shows one file as a directory part and a name part, with its size shown through a
 * ByteShowerTextBlock. The full path is kept for the filePath property, while only the displayed
 * directory is shortened relative to an optional base directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Extension_Indexer.Controls
{
    /// <summary>
    /// Logica di interazione per FilePathShower.xaml
    /// </summary>
    public partial class FilePathShower : UserControl
    {
        private string path;
      
        public FilePathShower()
        {
            InitializeComponent();
        }

        public FilePathShower(string filePath, long fileSize, string baseDirectory = "")
        {
            InitializeComponent();

            setNewFile(filePath, fileSize, baseDirectory);
        }
        
        public void setNewFile(string filePath, long fileSize, string baseDirectory)
        {
            path = filePath;

            // With base "C:\Data" and file "C:\Data\a\b.txt", the prefix is cut to give
            // "\a\b.txt", and the '.' gives ".\a\b.txt". The name removal below then leaves
            // ".\a\".
            if (baseDirectory.Length > 0)
            {
                filePath = filePath.Substring(baseDirectory.Length);

                if (filePath[0] != '\\')
                {
                    filePath = '\\' + filePath;
                }

                filePath = '.' + filePath;
            }

            string currentFileName = System.IO.Path.GetFileName(path);
            // Cuts the name from the end of the possibly shortened text, using the length of the
            // name taken from the full path.
            filePath = filePath.Remove(filePath.Length - currentFileName.Length, currentFileName.Length);

            relativePath.Text = filePath;

            fileName.Text = currentFileName;

            // A negative size shows "(unknown)". That template has no '%', so the 0 passed with it
            // never appears.
            if (fileSize >= 0)
            {
                this.fileSize.setText("(%)", fileSize);
            }
            else
            {
                this.fileSize.setText("(unknown)", 0);
            }
        }

        public string filePath
        {
            get { return path; }
        }
    }
}
