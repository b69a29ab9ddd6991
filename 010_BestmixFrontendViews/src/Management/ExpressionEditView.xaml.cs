/*
 * Constructs an expression editing control; its only member, the constructor, builds the element
 * tree from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;
using Bestmix.Frontend.ViewModels.Management;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for ExpressionEditView.xaml
/// </summary>
public partial class ExpressionEditView : NorrorelUserControl
{
    #region Ctor

    public ExpressionEditView()
    {
        // Code that touches named elements belongs after this call.
        InitializeComponent();
    }

    #endregion
}
