/*
 * WPF code-behind for a NorrorelUserControl; its constructor loads the associated XAML, which
 * defines the entire visible content of this control.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for NutrientReferenceTableEditView.xaml
/// </summary>
public partial class NutrientReferenceTableEditView : NorrorelUserControl
{
    public NutrientReferenceTableEditView()
    {
        // Creates the declared elements; named fields are assigned only here.
        InitializeComponent();
    }
}
