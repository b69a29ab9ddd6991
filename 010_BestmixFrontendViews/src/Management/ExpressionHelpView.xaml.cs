/*
 * Constructs the expression help view, which derives from NorrorelWindow rather than
 * NorrorelUserControl like the other views here, by loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ExpressionHelpView.xaml
/// </summary>
public partial class ExpressionHelpView : NorrorelWindow
{
    #region Ctor

    public ExpressionHelpView()
    {
        InitializeComponent();
    }

    #endregion
}
