/*
 * Constructs a rule editing control by loading its XAML markup.
 */
using System.Windows.Controls;

namespace Bestmix.Frontend.Views.Management;

public partial class CompendiumRuleEditView : UserControl
{
    public CompendiumRuleEditView() => InitializeComponent();
}
