/*
 * A NorrorelUserControl with no logic in its code-behind; each instance builds its visual content
 * from the paired XAML file during construction.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Management.FormulaTemplates;

/// <summary>
/// Interaction logic for FormulaTemplateNutritionalInfoSettingsView.xaml
/// </summary>
public partial class FormulaTemplateNutritionalInfoSettingsView : NorrorelUserControl
{
    public FormulaTemplateNutritionalInfoSettingsView()
    {
        // Loads and connects the markup; any added setup belongs after this line.
        InitializeComponent();
    }
}
