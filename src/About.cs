/*
 * Window holding a close button and hyperlinks. Clicking a link hands its URI to Process.Start,
 * and any failure there shows a warning box instead of escaping the click handler.
 */
using System;
using System.Windows.Documents;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Extension_Indexer
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender must be a Hyperlink with NavigateUri set; a failed cast, a null URI
                // or a failed launch all end in the catch below.
                Process.Start(((Hyperlink)sender).NavigateUri.ToString());
            }
            catch (Exception)
            {
                MessageBox.Show("There isn't an application associated to sending mail", "Warning");
            }
        }
    }
}
