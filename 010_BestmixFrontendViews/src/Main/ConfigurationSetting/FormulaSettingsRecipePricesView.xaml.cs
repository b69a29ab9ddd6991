/*
 * Code-behind for a Norrorel user control, declaring nothing but a constructor with an empty body.
 */
using System.Windows.Controls;
using Norrorel.Framework.Frontend.WpfControls.Controls;

namespace Bestmix.Frontend.Views.Main.ConfigurationSetting;

public partial class FormulaSettingsRecipePricesView : NorrorelUserControl
{
    public FormulaSettingsRecipePricesView()
    {
    }
}
