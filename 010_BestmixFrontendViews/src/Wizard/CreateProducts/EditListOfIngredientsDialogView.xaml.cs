/*
 * WPF view class for EditListOfIngredientsDialogView, a NorrorelUserControl whose constructor only
 * loads its paired XAML markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.CreateProducts;

/// <summary>
/// Interaction logic for EditListOfIngredientsDialogView.xaml
/// </summary>
public partial class EditListOfIngredientsDialogView : NorrorelUserControl
{
    public EditListOfIngredientsDialogView()
    {
        // Code using named markup elements must follow this call.
        InitializeComponent();
    }
}
