/*
 * Code-behind for a dialog-style user control whose content and bindings are all declared in XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Formulas.Popups;

/// <summary>
/// Interaction logic for RecipeCopyToNewVersionWithIncludesDialogView.xaml
/// </summary>
public partial class RecipeCopyToNewVersionWithIncludesDialogView : NorrorelUserControl
{
    public RecipeCopyToNewVersionWithIncludesDialogView()
    {
        // Creates the dialog's elements from the markup.
        InitializeComponent();
    }
}
