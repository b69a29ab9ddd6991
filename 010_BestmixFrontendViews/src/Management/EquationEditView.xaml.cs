/*
 * Constructs an equation editing control; its only member, the constructor, builds the element
 * tree from XAML.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for EquationEditView.xaml
/// </summary>
public partial class EquationEditView : NorrorelUserControl
{
    #region Ctor

    public EquationEditView()
    {
        // Code that touches named elements belongs after this call.
        InitializeComponent();
    }

    #endregion
}
