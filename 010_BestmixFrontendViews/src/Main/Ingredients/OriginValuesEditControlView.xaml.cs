/*
 * Thin code-behind: a NorrorelUserControl whose constructor only loads its XAML-defined elements.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Ingredients;

/// <summary>
/// Interaction logic for OriginValuesEditControlView.xaml
/// </summary>
public partial class OriginValuesEditControlView : NorrorelUserControl
{
    public OriginValuesEditControlView()
    {
        // Named fields stay null until this returns.
        InitializeComponent();
    }
}
