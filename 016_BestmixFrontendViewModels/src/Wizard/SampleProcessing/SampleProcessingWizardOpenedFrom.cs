/*
 * Where the sample processing wizard was opened; SampleOverview, 0, is the default.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public enum SampleProcessingWizardOpenedFrom
    {
        SampleOverview,
        Ingredient,
        IngredientSiteOverlay,
        IngredientCustomerOverlay
    }
}
