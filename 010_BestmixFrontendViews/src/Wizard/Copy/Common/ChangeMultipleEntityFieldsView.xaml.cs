/*
 * WPF view class for ChangeMultipleEntityFieldsView; its constructor does nothing but load the
 * paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Common;

/// <summary>
/// Interaction logic for ChangeMultipleEntityFieldsView.xaml
/// </summary>
public partial class ChangeMultipleEntityFieldsView : NorrorelUserControl
{
    public ChangeMultipleEntityFieldsView()
    {
        // Named elements from the markup are null until this returns.
        InitializeComponent();
    }
}
