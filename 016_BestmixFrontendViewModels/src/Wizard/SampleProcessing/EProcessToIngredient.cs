/*
 * Choice of ingredient to process to; Existing is 0, the default.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing
{
    public enum EProcessToIngredient
    {
        Existing,
        New,
        CustomerSpecific
    }
}
