/*
 * Code-behind that only loads the promotion bar's markup.
 */
using System.Windows.Controls;

namespace SoldaZa.App.Views;

public partial class FreemiumPromotionBar : UserControl
{
    public FreemiumPromotionBar() => InitializeComponent();
}
