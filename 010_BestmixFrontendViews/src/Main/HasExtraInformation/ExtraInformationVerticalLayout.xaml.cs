/*
 * Code-behind for the vertical layout view. Its only logic is the constructor, which loads the
 * content defined in XAML through InitializeComponent.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Bestmix.Frontend.Views.Main.HasExtraInformation;

/// <summary>
/// Interaction logic for ExtraInformationVerticalLayout.xaml
/// </summary>
public partial class ExtraInformationVerticalLayout : NorrorelUserControl
{
    #region CONSTRUCTOR

    public ExtraInformationVerticalLayout()
    {
        InitializeComponent();
    }

    #endregion CONSTRUCTOR
}
