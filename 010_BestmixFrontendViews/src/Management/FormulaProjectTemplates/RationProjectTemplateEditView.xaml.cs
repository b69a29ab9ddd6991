/*
 * WPF code-behind deriving from NorrorelUserControl; its constructor loads the associated XAML,
 * which carries the whole layout of this view.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.FormulaProjectTemplates;

/// <summary>
/// Interaction logic for RationProjectTemplateEditView.xaml
/// </summary>
public partial class RationProjectTemplateEditView : NorrorelUserControl
{
    public RationProjectTemplateEditView()
    {
        // Creates the declared elements; reading named fields before this call yields null.
        InitializeComponent();
    }
}
