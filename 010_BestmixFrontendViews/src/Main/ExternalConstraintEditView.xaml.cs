/*
 * Code-behind for a user control defined in XAML, with no logic beyond loading it.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main;

/// <summary>
/// Interaction logic for ExternalConstraintEditView.xaml
/// </summary>
public partial class ExternalConstraintEditView : NorrorelUserControl
{
    public ExternalConstraintEditView()
    {
        // Builds the elements declared in the markup.
        InitializeComponent();
    }
}
