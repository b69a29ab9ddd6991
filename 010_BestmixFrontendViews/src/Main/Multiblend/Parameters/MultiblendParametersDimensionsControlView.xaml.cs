/*
 * Presents XAML-declared content through a NorrorelUserControl subclass that defines no members
 * besides its constructor.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.Multiblend.Parameters;

/// <summary>
/// Interaction logic for MultiblendParametersDimensionsControlView.xaml
/// </summary>
public partial class MultiblendParametersDimensionsControlView : NorrorelUserControl
{
    public MultiblendParametersDimensionsControlView()
    {
        // Generated by the XAML build step from the matching markup.
        InitializeComponent();
    }
}
