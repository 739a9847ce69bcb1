/*
 * Two button choices, OK alone or Yes and No.
 */
using System.Windows;
using System.Windows.Controls;

namespace Extension_Indexer {
    public enum MessageListBoxButton {
        OK,
        YesNo
    }
}
