/*
 * Displays a byte count inside a text template. setText replaces each single '%' in the template
 * with a readable size from byteConversionsToString, turns '%%' into a literal '%', and writes the
 * result to the shower text block.
 */
using System.Windows;
using System.Windows.Controls;

namespace Extension_Indexer.Controls
{
    /// <summary>
    /// Logica di interazione per ByteShowerTextBlock.xaml
    /// </summary>
    public partial class ByteShowerTextBlock : UserControl
    {
        public ByteShowerTextBlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A template of "(%)" with 1536 bytes gives "(1.5 kB)", and "100%%" gives "100%". Every
        /// lone '%' receives the same size string.
        /// </summary>
        public void setText(string text, long byteValue)
        {
            string numericValue = byteConversionsToString(byteValue);
            string newText = "";

            for (int i = 0; i < text.Length; i++)
            {
                // Ricerca della stringa "%%"
                if (text[i] == '%')
                {
                    // Trovata
                    if (i + 1 < text.Length && text[i + 1] == '%')
                    {
                        newText += '%';
                        i++;
                    }
                    // Non trovata
                    else
                    {
                        newText += numericValue;
                    }
                }
                else
                {
                    newText += text[i];
                }
            }

            shower.Text = newText;
        }

        public string getText()
        {
            return shower.Text;
        }

        public static string byteConversionsToString(long byteSize)
        {
            int conversions = 0;
            double dimension = byteSize;

            // Divides by 1024 at most four times, so the largest unit is T. For example, 1536
            // becomes 1.5 after one pass, which leaves conversions at 1.
            while (dimension >= 1024 && conversions <= 3)
            {
                dimension /= 1024;
                conversions++;
            }

            // Truncates rather than rounds to two decimals, so 1.999 becomes 1.99. ToString uses
            // the current culture's decimal separator.
            dimension = (int)(dimension * 100) / 100.0;

            string dimensionText = dimension.ToString() + ' ';

            switch (conversions)
            {
                case 1:
                    dimensionText += 'k';
                    break;
                case 2:
                    dimensionText += 'M';
                    break;
                case 3:
                    dimensionText += 'G';
                    break;
                case 4:
                    dimensionText += 'T';
                    break;
            }

            // With zero conversions no prefix is added, so 500 gives "500 B".
            dimensionText += 'B';

            return dimensionText;
        }
    }
}
