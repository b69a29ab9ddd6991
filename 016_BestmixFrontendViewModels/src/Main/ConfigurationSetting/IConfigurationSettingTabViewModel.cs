/*
 * Declares a configuration setting tab with a translate-token title, async context creation,
 * enumeration of its form contexts, and async filling of fields for a wizard.
 */
namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting
{
    public interface IConfigurationSettingTabViewModel
    {
        Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken TabTitle { get; }

        System.Threading.Tasks.Task CreateContexts();

        System.Collections.Generic.IEnumerable<Norrorel.Framework.Frontend.Classes.Form.INorrorelFormContext> GetFormContexts();

        System.Threading.Tasks.Task FillFieldsForWizard();
    }
}
