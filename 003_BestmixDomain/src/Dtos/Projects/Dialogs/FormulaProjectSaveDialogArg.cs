/*
 * Holds a formula project, set by the constructor, with its constraint and price saving settings.
 * Two flags choose whether constraints and prices are saved, and every property stays settable.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Projects.Dialogs
{
    public class FormulaProjectSaveDialogArg
    {
        public FormulaProjectSaveDialogArg(FormulaProject formulaProject)
        {
            FormulaProject = formulaProject;
        }

        public FormulaProject FormulaProject { get; set; }
        public BestmixConstraintSaving ConstraintSavingUserSetting { get; set; }
        public BestmixPriceSaving PriceSavingUserSetting { get; set; }
        public bool SaveConstraints { get; set; }
        public bool SavePrices { get; set; }
    }
}
