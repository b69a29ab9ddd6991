/*
 * Constructs a full-screen equation editing control; its only member, the constructor, builds the
 * element tree from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for EquationFullScreenEditView.xaml
/// </summary>
public partial class EquationFullScreenEditView : NorrorelUserControl
{
    #region Ctor

    public EquationFullScreenEditView()
    {
        // Code that touches named elements belongs after this call returns.
        InitializeComponent();
    }

    #endregion
}
