/*
 * Code-behind for the horizontal layout view. Its only logic is the constructor, which loads the
 * content defined in XAML through InitializeComponent.
 */
using Norrorel.Framework.Frontend.WpfControls.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Bestmix.Frontend.Views.Main.HasExtraInformation;

/// <summary>
/// Interaction logic for ExtraInformationHorizontalLayout.xaml
/// </summary>
public partial class ExtraInformationHorizontalLayout : NorrorelUserControl
{
    #region CONSTRUCTOR

    public ExtraInformationHorizontalLayout()
    {
        InitializeComponent();
    }

    #endregion CONSTRUCTOR
}
