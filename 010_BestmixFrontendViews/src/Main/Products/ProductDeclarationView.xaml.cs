/*
 * WPF view class without logic; content is declared in markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Products;

/// <summary>
/// Interaction logic for ProductDeclarationView.xaml
/// </summary>
public partial class ProductDeclarationView : NorrorelUserControl
{
    public ProductDeclarationView()
    {
        // Builds it when the control is constructed.
        InitializeComponent();
    }
}
