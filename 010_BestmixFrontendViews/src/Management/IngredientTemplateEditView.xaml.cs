/*
 * Constructs the ingredient template editing control, whose whole setup is building the element
 * tree from XAML.
 */
using System.Windows;

namespace Bestmix.Frontend.Views.Management;

/// <summary>
/// Interaction logic for IngredientTemplateEditView.xaml
/// </summary>
public partial class IngredientTemplateEditView : Norrorel.Framework.Frontend.WpfControls.Controls.NorrorelUserControl
{
    public IngredientTemplateEditView()
    {
        InitializeComponent();
    }
}
