/*
 * WPF view class for ChangeMultipleRecipesWithoutIncludedView; the constructor only loads the
 * matching XAML markup and adds no logic.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Wizard.Copy.Formulas;

/// <summary>
/// Interaction logic for ChangeMultipleRecipesWithoutIncludedView.xaml
/// </summary>
public partial class ChangeMultipleRecipesWithoutIncludedView : NorrorelUserControl
{
    public ChangeMultipleRecipesWithoutIncludedView()
    {
        // Named XAML elements stay null until this call returns.
        InitializeComponent();
    }
}
