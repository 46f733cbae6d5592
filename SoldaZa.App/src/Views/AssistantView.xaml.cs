/*
 * Chat host view that exposes the chat control's input box to callers.
 */
using System.Windows.Controls;
using SoldaZa.App.Controls;

namespace SoldaZa.App.Views;

public partial class AssistantView : UserControl
{
    public AssistantView()
    {
        InitializeComponent();
    }

    public TextBox InputBox => Chat.InputBox;
}
