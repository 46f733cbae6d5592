namespace SoldaZa.App.Views;

/// <summary>
/// The account panel MainWindow shows while MainViewModel.IsAccountOpen is set: sign in, sign out,
/// recover, retry and cancel through MainViewModel.Account, and close through CloseAccountCommand.
/// </summary>
public partial class AccountView : System.Windows.Controls.UserControl
{
    public AccountView()
    {
        InitializeComponent();
    }
}
