/*
 * Drives the loading sheet of a ration edit screen. The ration template is taken from the edit
 * controller once, at construction. Its sub-tab settings then decide which of the options and
 * composition tabs are visible, and which one opens first.
 */
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    [UseViewFrom(typeof(FormulaLoadingSheetViewModel<>))]
    public sealed class RationLoadingSheetViewModel : FormulaLoadingSheetViewModel<Ration>
    {
        private readonly RationTemplate _rationTemplate;

        public RationLoadingSheetViewModel(FormulaEditController controller)
            : base(controller)
        {
            // The cast throws when the controller's template is not a RationTemplate; a null
            // template is stored as null.
            _rationTemplate = (RationTemplate)controller.FormulaRelatedTemplate;
        }

        /// <summary>
        /// The null-conditional chain makes a missing template, missing settings or a null answer
        /// all count as hidden, because only an explicit true passes the comparison.
        /// </summary>
        public override bool IsOptionsTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?
            .IsTabVisible(FormulaSubTabKey.LoadingSheetOptions.Name) == true;
        public override bool IsCompositionTabVisible => _rationTemplate?.TemplateSettings?.SubTabSettings?
            .IsTabVisible(FormulaSubTabKey.LoadingSheetComposition.Name) == true;
        
        /// <summary>
        /// Requires the template, its settings and its sub-tab settings to be non-null. The default
        /// sub-tab name maps to index 0 for options and 1 for composition; any other name,
        /// including null, gives -1.
        /// </summary>
        protected override void ActivateDefaultTab()
        {
            switch (_rationTemplate.TemplateSettings.SubTabSettings.GetDefaultSubTabName(FormulaTabKey.LoadingSheet.Name))
            {
                case "LoadingSheetOptions":
                    SelectedTabIndex = 0;
                    break;
                case "LoadingSheetComposition":
                    SelectedTabIndex = 1;
                    break;
                default:
                    SelectedTabIndex = -1;
                    break;
            }
        }
    }
}
