/*
 * Code-behind that only loads the status line's markup.
 */
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class AssistantStatusLine : UserControl
{
    public AssistantStatusLine() => InitializeComponent();
}
