/*
 * Shows a modal dialog with a title, a message, a list of items in an expander, and either an OK
 * or a Yes/No button row; the pressed button sets the dialog's result.
 */
namespace Extension_Indexer {
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Logica di interazione per MessageListBox.xaml
	/// </summary>
	public partial class MessageListBox {
		public MessageListBox(string title, string message, string[] listItem, MessageListBoxButton buttons, bool expandeList = true) {
			this.InitializeComponent();
			
			Title = title;
			this.message.Text = message;
			this.expander.IsExpanded = expandeList;
			
			for (int i = 0; i < listItem.Length; i++)
				this.itemsList.Items.Add(listItem[i]);

			// Only the grid matching the requested buttons is made visible here.
			switch (buttons) {
				case MessageListBoxButton.OK: this.okButtonGrid.Visibility = System.Windows.Visibility.Visible; break;
				case MessageListBoxButton.YesNo: this.yesNoButtonGrid.Visibility = System.Windows.Visibility.Visible; break;
			}
		}

		private void button_Click(object sender, RoutedEventArgs e) {
			switch (((Button)sender).Name) {
				case "okButton":
				// OK and Yes both give true, so callers treat a true ShowDialog result as
				// confirmation; No gives false.
				case "yesButton": DialogResult = true; break;
				case "noButton": DialogResult = false; break;
			}

			this.Close();
		}
	}
}
