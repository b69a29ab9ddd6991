/*
 * Code-behind for a user control whose constructor does nothing but load the control's XAML
 * markup.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Common;

/// <summary>
/// Interaction logic for IntermediateParameterGridView.xaml
/// </summary>
public partial class IntermediateParameterGridView : NorrorelUserControl
{
    public IntermediateParameterGridView()
    {
        InitializeComponent();
    }
}
