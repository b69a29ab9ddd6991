/*
 * Kinds of label creation: post-processing, recipe label or product label.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum CreateLabelType
{
    PostProcessing,
    RecipeLabel,
    ProductLabel
}
