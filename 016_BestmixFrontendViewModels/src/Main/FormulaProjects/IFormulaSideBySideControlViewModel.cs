/*
 * Declares a side-by-side formula control bound to a SideBySide entity. It carries a nutrient
 * selection table and can have multiple views. It is set up for a project and its template with
 * nine user setting keys and a site id for filtering. Later site changes arrive through
 * OnAfterSiteFilterSelected.
 */
#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public interface IFormulaSideBySideControlViewModel : Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.IHasEntity<Bestmix.Domain.DomainObjects.Formulas.SideBySide>, Bestmix.Frontend.ViewModels.Interfaces.IHasNutrientSelectionTable, Norrorel.Framework.Frontend.Interfaces.ViewModels.ICanHaveMultipleViews
    {
        /// <summary>
        /// All nine keys share one enum type, so two swapped keys still compile. Callers must pass
        /// them in the declared order.
        /// </summary>
        System.Threading.Tasks.Task InitializeForProject(
            Bestmix.Domain.DomainObjects.Formulas.FormulaProject project,
            Bestmix.Domain.DomainObjects.Formulas.FormulaProjectTemplate projectTemplate,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaAnalysisNstKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaCompositionFilterKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaAnalysisViewSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaAnalysisFilterSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaCompositionValueTypeSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaAnalysisValueTypeSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaCompositionGridSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaAnalysisGridSettingKey,
            Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey formulaParametersGridSettingKey,
            int formulaSiteIdForFilter);

        void OnAfterSiteFilterSelected(int siteId);
    }
}
