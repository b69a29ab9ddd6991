using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Classes.Wizard;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic
{
    /// <summary>
    /// A wizard page that offers its choices from a NorrorelEnum type as selection values.
    /// </summary>
    public interface IHasEnumSelectionValues<TEnum> : IWizardPageViewModel
        where TEnum : NorrorelEnum
    {
        List<SelectionValue<TEnum>> EnumSelectionValues { get; }
    }
}
