/*
 * Handles three analysis-grid actions: changing a nutrient constraint's limit type, switching the
 * nutrient selection table, and filling swing minimum and maximum values on analysis rows.
 * Limit-type changes run a shared function on the formula, rebind the analysis, and tell the
 * controller about the edit only on success. Table switches and swing updates both end with
 * ApplyNutrientSelection, so the shown rows are rebuilt after state changes. Selecting a table
 * also stores its id in user settings, under a key that depends on whether the formula is used in
 * a project.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

#nullable enable
namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged> where TFormula : Formula
    {
        protected async Task ChangeNutrientConstraintLimitType(AnalysisRow row, ListLimitType type, BestmixAnalysisSet bestmixAnalysisSet)
        {
            // Nothing happens when the chosen type already matches; a null type sends a null id,
            // which asks to remove the current limit type.
            if (type?.Id != row.NutrientConstraint.LimitTypeId)
            {
                if (_isUsedInProject)
                {
                    throw new NotImplementedException("Setting limit type only possible from Recipe details screen");
                }
                else
                {
                    FormulaSetNutrientLimitTypeArg functionArgument = new FormulaSetNutrientLimitTypeArg(bestmixAnalysisSet.Name, row.NutrientId, row.NutrientConstraint.ConstraintTypeName, type?.Id);
                    var result = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaSetNutrientLimitType, Formula, functionArgument);
                    // The analysis is rebound whether or not the call succeeded, so the grid shows
                    // the formula's state after the attempt.
                    RebindAnalysis();

                    if (result.Success)
                    {
                        Controller.OnNutrientConstraintEdited(Formula);
                    }
                }
            }
        }

        protected async Task SelectNutrientSelectionTable(ListNutrientSelectionTable nutrientSelectionTable)
        {
            NutrientSelectionTable = nutrientSelectionTable;
            // The user's sort order is dropped because the set of rows is about to change.
            AnalysisContext?.ClearUserSorting?.Invoke();

            bool isUsedInProject = _isUsedInProject;
            var userSettingKey = isUsedInProject ? Controller.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisNst) : Controller.GetOrCreateUserTemplateKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsFormula_NutrientSelectionTable);
            // When no table is chosen, null is stored as the setting value.
            UserSettingsService.Data.SetValueForKey(userSettingKey.Name, nutrientSelectionTable?.Id.ToString(), false);

            if (Analysis != null)
            {
                // The four cached sequences are reset so none are carried over from the previous
                // table.
                NutrientWithConstraintsSequence = null;
                IngoingNutrientWithConstraintsSequence = null;
                BasisNutrientWithConstraintsSequence = null;
                ConcentrateNutrientWithConstraintsSequence = null;
                await ApplyNutrientSelection();
            }

            // Raised even when there is no analysis yet, so listeners still learn of the new
            // table.
            OnNutrientSelectionTableChanged(NutrientSelectionTable);
        }

        protected async void SetSwingMinMaxNutrientConstraints()
        {
            if (ShowSwingConstraints)
            {
                List<SwingNutrientConstraint> nutrientConstraints;
                // Constraints come from the product itself, from the formula when opened from a
                // multiblend, or otherwise from the recipe swing helper.
                if (Formula is Product product)
                {
                    nutrientConstraints = product.SwingConstraints?.NutrientConstraints ?? new List<SwingNutrientConstraint>();
                }
                else if (_isOpenedFromMultiblend)
                {
                    if (_formulaOpenedFrom == FormulaOpenedFrom.Multiblend_SubRecipe)
                    {
                        // Sub-recipes opened from a multiblend return early, leaving visual swing
                        // values unchanged and skipping the reapply.
                        return;
                    }

                    nutrientConstraints = Formula.SwingConstraints?.NutrientConstraints ?? new List<SwingNutrientConstraint>();
                }
                else
                {
                    nutrientConstraints = (await _recipeSwingHelper.GetSwingConstraints()).NutrientConstraints;
                }

                // ToDictionary throws if two constraints share a NutrientId.
                Dictionary<int, SwingNutrientConstraint> dictionary = nutrientConstraints.ToDictionary((SwingNutrientConstraint x) => x.NutrientId);
                // Loaded lazily at most once, and only when some row has a bound and the premix
                // option applies.
                Dictionary<int, ListNutrient>? nutrientsDict = null;
                foreach (AnalysisRow row in from x in Analysis
                    where x.NutrientConstraint.ConstraintType == BestmixFormulaNutrientValueType.OnProduct
                    select x)
                {
                    SwingNutrientConstraint? valueForKey = dictionary.GetValueForKey(row.NutrientId);
                    double num = 1.0;
                    // The premix factor is looked at only when the row's constraint has a minimum
                    // or maximum and the formula's CalculateAnalysisOnEndProduct is not false.
                    if ((((valueForKey?.Minimum.HasValue).GetValueOrDefault() || (valueForKey?.Maximum.HasValue).GetValueOrDefault()) ? (Formula as IHasPremixOption) : null) is IHasPremixOption { CalculateAnalysisOnEndProduct: not false } hasPremixOption)
                    {
                        if (nutrientsDict == null)
                        {
                            nutrientsDict = (await ApiClient.GetListObjects<ListNutrient>(null)).ToDictionary((ListNutrient x) => x.Id);
                        }

                        double valueOrDefault = hasPremixOption.InclusionRate.GetValueOrDefault(1.0);
                        bool shouldApplyHasPremixOptionOnRef = ShouldApplyHasPremixOptionOnRef(nutrientsDict, Formula.HasValidReferenceNutrientAndValue, Formula.ReferenceNutrientId);
                        // Example: inclusion rate 0.5 with a minimum of 2.0 gives a factor of 0.5
                        // and a visual minimum from 1.0; a rate within 1E-05 of 1.0 leaves the
                        // factor at 1.
                        if (Math.Abs(valueOrDefault - 1.0) > 1E-05 && ShouldApplyFactorOnPremixOrOnEndProduct(nutrientsDict, row.NutrientId, row.NutrientConstraint.ConstraintTypeName, shouldApplyHasPremixOptionOnRef))
                        {
                            num *= valueOrDefault;
                        }
                    }

                    // A row without a matching constraint gets null, because null times the factor
                    // stays null.
                    row.VisualSwingMinimum = GetNutrientVisualValue(valueForKey?.Minimum * num, row.Nutrient.Id);
                    row.VisualSwingMaximum = GetNutrientVisualValue(valueForKey?.Maximum * num, row.Nutrient.Id);
                }

                await ApplyNutrientSelection();
            }
        }
    }
}
