/*
 * Declares the ration-specific library values view model, which only forwards its user setting key
 * and origin to the generic formula base class and displays with that base class's view.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(FormulaLibraryValuesViewModel<>))]
    public class RationLibraryValuesViewModel
        : FormulaLibraryValuesViewModel<Bestmix.Domain.DomainObjects.Formulas.Ration>
    {
        public RationLibraryValuesViewModel(NorrorelUserSettingKey userSettingKey, LibraryValuesViewModel.ViewModelOrigin viewModelOrigin)
            : base(userSettingKey, viewModelOrigin)
        {
        }
    }
}
