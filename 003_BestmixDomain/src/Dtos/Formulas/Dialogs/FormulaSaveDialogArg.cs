/*
 * Bundles what a formula save dialog needs: the formula, flags that choose which sections are
 * shown and whether cancelling is allowed, per-area flags for asking a reason for change, and
 * flags for what gets saved. Every member is a public settable property, so any value can be
 * changed after construction.
 */
namespace Bestmix.Domain.Dtos.Formulas.Dialogs;

using System.Collections.Generic;
using DomainObjects.Formulas;
using NorrorelEnums;

public class FormulaSaveDialogArg
{
    /// <summary>
    /// Sets only five properties. The price, constraint and swing saving settings keep their enum
    /// defaults, ChangedSubRecipes stays null, and every other flag starts false.
    /// </summary>
    public FormulaSaveDialogArg(
        Formula formula,
        bool isOpenedFromOtherEntity,
        bool showPrices,
        bool showConstraints,
        bool canCancel)
    {
        Formula = formula;
        IsOpenedFromOtherEntity = isOpenedFromOtherEntity;
        ShowPrices = showPrices;
        ShowConstraints = showConstraints;
        CanCancel = canCancel;
    }

    public Formula Formula { get; set; }
    public bool IsOpenedFromOtherEntity { get; set; }
    public List<RecipeBase>? ChangedSubRecipes { get; set; }
    public BestmixPriceSaving PriceSavingUserSetting { get; set; }
    public BestmixConstraintSaving ConstraintSavingUserSetting { get; set; }
    public BestmixSwingSaving SwingSavingUserSetting { get; set; }

    public bool ShowSubRecipesPart { get; set; }

    public bool ShowPrices { get; set; }
    public bool ShowConstraints { get; set; }
    public bool ShowSwing { get; set; }
    public bool CanCancel { get; set; }

    /// <summary>
    /// There is one reason-for-change flag per area of the formula, and the constructor sets none
    /// of them.
    /// </summary>
    public bool AskReasonForChangeForConstraints { get; set; }
    public bool AskReasonForChangeForParameters { get; set; }
    public bool AskReasonForChangeForRecipeDeclaration { get; set; }
    public bool AskReasonForChangeForGeneral { get; set; }
    public bool AskReasonForChangeParameterSettings { get; set; }
    public bool AskReasonForChangeForAllergens { get; set; }
    public bool AskReasonForChangeForClaims { get; set; }
    public bool AskReasonForChangeForAnalysisValues { get; set; }
    public bool AskReasonForChangeForComposition { get; set; }

    /// <summary>
    /// Like the reason flags, these start false and change only through their setters.
    /// </summary>
    public bool SavePrices { get; set; }
    public bool SaveConstraints { get; set; }
    public bool SaveSwing { get; set; }
    public bool SaveSubRecipes { get; set; }
    public bool SaveDeclarationSelections { get; set; }
    public bool SaveSubrecipesAsManual { get; set; }
    public bool SaveSubrecipesAsFixed { get; set; }
    public bool SaveReasonForChange { get; set; }
}
