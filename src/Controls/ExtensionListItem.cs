/*
 * List row showing one file extension and its file count. The count has no backing field: it lives
 * only as "(n)" text in a text box and is parsed back out on each read.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Extension_Indexer.Controls
{
    public partial class ExtensionListItem : UserControl
    {
        private string ext;

        public ExtensionListItem(string extension, int fileCount)
        {
            InitializeComponent();
            ext = extension;

            // An empty extension shows an italic placeholder, but the extension property still
            // returns the empty string.
            if (ext.Length > 0)
                this.extensionTextBox.Text = ext;
            else
            {
                this.extensionTextBox.Text = "(no extension)";
                this.extensionTextBox.FontStyle = FontStyles.Italic;
            }

            // The setter silently ignores negatives, so the constructor throws here to reject them
            // instead.
            if (fileCount < 0)
                throw new ArgumentException("file count can't be less of 0");
            this.fileCount = fileCount;
        }

        public int fileCount
        {
            get
            {
                // Strips the surrounding parentheses: "(42)" has length 4, Substring(1) gives
                // "42)", Remove(4 - 2) gives "42", which parses to 42.
                return int.Parse(this.fileCounterTextBox.Text.Substring(1).Remove(this.fileCounterTextBox.Text.Length - 2));
            }

            set
            {
                // A negative value leaves the previous text unchanged.
                if (value >= 0)
                    this.fileCounterTextBox.Text = '(' + value.ToString() + ')';
            }
        }

        public string extension { get { return ext; } }
    }
}
