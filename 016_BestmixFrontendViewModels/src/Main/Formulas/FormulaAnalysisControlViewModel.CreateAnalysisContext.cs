/*
 * Builds the grid context for one nutrient analysis table of a formula editor, choosing its
 * columns from the formula type, the place the formula was opened from, enabled functions and
 * permissions. Fixed label columns come first, then value, constraint, guaranteed, limit-type,
 * difference, price and remark columns, each added only when its condition holds. Editable columns
 * send their changes back through shared handlers such as SetFormulaNutrientValue and
 * LimitTypeChanged, and pass along the analysis set the grid was built for. After the columns, the
 * rows, sequencer, filter, user settings, template settings, empty states and, for recipes and
 * rations, a paste handler are attached.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaAnalysisControlViewModel<TFormula> : ViewModelBase, IFormulaAnalysisControlViewModel, IHasEntity, IHasNutrientSelectionTable, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Returns a new context and does not attach it anywhere. bestmixAnalysisSet is captured by
        /// the edit callbacks, so each grid writes back into its own set. dynamicItems and
        /// dynamicSequencer are stored on the context unchanged. gridSettings are applied after all
        /// columns exist. limitTypes goes straight to the limit type lookup and may stay null.
        /// </summary>
        private NorrorelGridContext<AnalysisRow> CreateAnalysisContext(
            BestmixAnalysisSet bestmixAnalysisSet,
            Expression<Func<IEnumerable<AnalysisRow>>> dynamicItems,
            Expression<Func<INorrorelSequencer>> dynamicSequencer,
            List<NorrorelGridTemplateSetting> gridSettings,
            NorrorelUserSettingKey analysisGridSettingsKey,
            IList<ListLimitType> limitTypes = null
            )
        {
            // Read once and reused by several later conditions. The Recipe checks at 222 and 301
            // test Formula again directly and give the same result.
            var isRecipe = this.Formula is Recipe;
            // The auto filter row starts off while columns are added and is switched on at 280,
            // just before the template settings are applied.
            var context = new NorrorelGridContext<AnalysisRow>()
            {
                ShowAutoFilterRow = false
            };

            // The same opened-from test recurs below as the editability argument of most
            // constraint columns, so creating a product or opening from a product yields a
            // read-only constraint grid.
            if (_formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product))
            {
                // Hidden sub-optimal checkbox. Toggling goes to SetUse, and a row whose
                // DisAllowSuboptimal is true cannot be changed.
                var subOptimalGridFieldAnalysis = context.AddFieldCheckBox((GridFieldKeys.FormulaAnalysisGridFieldKey.SubOptimal), x => x.NutrientConstraint.SubOptimal, true, SetUse, false)
                                        .WithIsVisible(false)
                                        .WithDynamicIsReadonly<AnalysisRow>(x => x.DisAllowSuboptimal);
                // Marked as a hidden column in addition to WithIsVisible(false).
                subOptimalGridFieldAnalysis.IsHiddenColumn = true;

                // Only the column from the Total set is kept in _subOptimalGridFieldAnalysis.
                // Columns built for other sets are reachable only through their own context.
                if (bestmixAnalysisSet == BestmixAnalysisSet.Total)
                {
                    _subOptimalGridFieldAnalysis = subOptimalGridFieldAnalysis;
                }
            }

            // Identifying label columns. Code and Type are also the key columns handed to the
            // paste handler at 310.
            context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.Code), x => x.Nutrient.Code);
            context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.Descr), x => x.Nutrient.DescriptionText);
            // The extended description column is added but starts hidden.
            context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.ExtDescr), x => x.Nutrient.ExtendedDescriptionText)
                   .WithIsVisible(false);
            // Shows the unit's description, or its no-description text.
            context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.Unit), x => x.Unit.DescriptionOrNoDescription);
            // Shows the display form of the nutrient value type.
            context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.Type), x => x.NutrientValueType.DisplayValue);

            // The 22 row properties shared by every decorated analysis column: nine visual
            // constraint values, the two display values, eight equation-derived values and three
            // framework-overwritten flags. Each lambda is cast so the array gets one element type
            // and value-type members are boxed to object.
            var restrictionExpressions = new[]
            {
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualMinimum),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualMaximum),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualLowerLimit),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualUpperLimit),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualRootMinimum),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualRootMaximum),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualMinimumGuaranteed),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualMaximumGuaranteed),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.VisualTarget),
                 (Expression<Func<AnalysisRow, object>>)(x => x.DisplayValueOnType),
                 (Expression<Func<AnalysisRow, object>>)(x => x.CalculatedDisplayValueOnType),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.MinimumFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.MaximumFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.MinimumGuaranteedFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.MaximumGuaranteedFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.LowerLimitFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.UpperLimitFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.TargetFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.AnalysisValue.SupplyFromEquation),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.IsLimitsFrameworkValueOverwritten),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.IsMinMaxFrameworkValueOverwritten),
                 (Expression<Func<AnalysisRow, object>>)(x => x.NutrientConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten)
            };
            // The ValueStar column unwraps DisplayValueOnType and is never editable. The decorator
            // names its property as a string literal, whereas the later columns use nameof, so a
            // rename will not update this one.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.ValueStar), x => x.DisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, "DisplayValueOnType"), restrictionExpressions);

            // Product comparison columns exist only for recipes, and only when the user has the
            // UseProducts feature.
            if (isRecipe
                && Permissions.HasFeature(BestmixFeature.UseProducts))
            {
                // The product value decorator gets its own two-entry expression list instead of
                // the shared restriction list.
                var calculatedProductExpressionList = new[]
                {
                    (Expression<Func<AnalysisRow, object>>)(x => x.ProductDisplayValue),
                    (Expression<Func<AnalysisRow, object>>)(x => x.ProductSupplyFromEquation)
                };

                // Read-only product value, decorated through ProductAnalysisRestrictionsDecorator
                // with the literal property name.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.ProductValue), x => x.ProductDisplayValue, false, x => x.NumberOfDecimals)
                        .WithDecorator<AnalysisRow>(x => ProductAnalysisRestrictionsDecorator(x, "ProductDisplayValue"), calculatedProductExpressionList);

                // Difference to the product in percent, then in absolute terms, both shown with
                // the row's own decimals.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.ProductDiffPercentAnalysis), x => x.ProductDiffPercent, false, x => x.NumberOfDecimals);
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.ProductDiffAbsAnalysis), x => x.ProductDiffAbs, false, x => x.NumberOfDecimals);
                // Historical product value, read-only.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.HistoricalProductValue), x => x.HistoricalProductDisplayValue, false, x => x.NumberOfDecimals);

                // Sits inside the recipe-and-products block, so these previous-solution columns
                // need that condition as well as their flag, unlike the plain ones at 152.
                if (_buildPreviousSolutionCalculatedValueColumns)
                {
                    //calculated value based on the totals
                    context.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.PreviousSolutionDisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                           .WithHeaderImage(BestmixImage.PreviousSolution)
                           .WithFieldKey(GridFieldKeys.FormulaAnalysisGridFieldKey.PrevSolValueStar);

                    // The header text is the Diff token with the calculated-value token as a
                    // lowercased parameter. The field key is set by assigning Key at the end of
                    // the chain.
                    context.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(BestmixToken.Field_ValueCalculated), x => x.PreviousSolutionDiffDisplayValueOnType, false, x => x.NumberOfDecimals)
                           .WithHeaderImage(BestmixImage.PreviousSolution)
                           .Key = GridFieldKeys.FormulaAnalysisGridFieldKey.PrevSolValueStarDiff;
                }

                // Reference columns on the ValueStar basis. Their visibility is re-evaluated from
                // ShowReferenceFields through a closure rather than fixed at build time.
                if (_buildReferenceColumns)
                {
                    //calculated value based on the totals
                    context.AddFieldNumeric(BestmixToken.Field_ValueCalculated, x => x.ReferenceDisplayValueOnType.Value, false, x => x.NumberOfDecimals)
                           .WithHeaderImage(BestmixImage.Reference)
                           .WithDynamicIsVisible(() => ShowReferenceFields)
                           .WithFieldKey(GridFieldKeys.FormulaAnalysisGridFieldKey.RefValueStar);
                    
                    // Reference difference column, with its key assigned at the end of the chain
                    // like the one at 118.
                    context.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(BestmixToken.Field_ValueCalculated), x => x.DiffDisplayValueOnType, false, x => x.NumberOfDecimals)
                           .WithHeaderImage(BestmixImage.Reference)
                           .WithDynamicIsVisible(() => ShowReferenceFields)
                           .Key = GridFieldKeys.FormulaAnalysisGridFieldKey.RefValueStarDiff;
                }
            }

            //calculated value based on the totals
            var valueGridField = context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.Value), x => x.CalculatedDisplayValueOnType, x => x.IsValueReadOnly, x => x.NumberOfDecimals, OnAnalysisValueChanged)
                                        .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, "CalculatedDisplayValueOnType"), restrictionExpressions);
            

            // Products never allow editing of the Value column. For other formulas, editability is
            // re-read from AllowManualAnalysis each time it is asked, on top of the per-row
            // IsValueReadOnly passed when the field was added.
            if(this.Formula is Product)
            {
                valueGridField.IsEditable = false;
            }
            else
            {
                // A closure over this, so toggling AllowManualAnalysis later changes editability
                // without rebuilding the grid.
                valueGridField.DynamicIsEditable = () => this.AllowManualAnalysis;
            }

            // Previous-solution columns on the calculated Value basis. They need only the flag, so
            // any formula type can get them.
            if (_buildPreviousSolutionColumns)
            {
                // Uses the generic Value token with a previous-solution header image. The field
                // key distinguishes it from the main Value column.
                context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.PreviousSolutionCalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                       .WithHeaderImage(BestmixImage.PreviousSolution)
                       .WithFieldKey(GridFieldKeys.FormulaAnalysisGridFieldKey.PrevSolValue);

                // Difference to the previous solution, keyed by assignment at the end of the
                // chain.
                context.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(NorrorelTranslateToken.Field_Value), x => x.PreviousSolutionDiffCalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                       .WithHeaderImage(BestmixImage.PreviousSolution)
                       .Key = GridFieldKeys.FormulaAnalysisGridFieldKey.PrevSolValueDiff;
            }

            // Reference counterparts of the previous-solution columns, shown or hidden with
            // ShowReferenceFields.
            if (_buildReferenceColumns)
            {
                // Reference value on the calculated Value basis, kept apart by its field key and
                // header image.
                context.AddFieldNumeric(NorrorelTranslateToken.Field_Value, x => x.ReferenceCalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                       .WithHeaderImage(BestmixImage.Reference)
                       .WithDynamicIsVisible(() => ShowReferenceFields)
                       .WithFieldKey(GridFieldKeys.FormulaAnalysisGridFieldKey.RefValue);

                // Difference to the reference value, keyed by assignment at the end of the chain.
                context.AddFieldNumeric(BestmixToken.Field_Diff.WithParamsToLower(NorrorelTranslateToken.Field_Value), x => x.DiffCalculatedDisplayValueOnType, false, x => x.NumberOfDecimals)
                       .WithHeaderImage(BestmixImage.Reference)
                       .WithDynamicIsVisible(() => ShowReferenceFields)
                       .Key = GridFieldKeys.FormulaAnalysisGridFieldKey.RefValueDiff;
            }


            // A Use change goes to SetFormulaNutrientValue with this grid's analysis set and the
            // property name "Use". Rows with IsReadOnly cannot be changed.
            context.AddFieldCheckBox((GridFieldKeys.FormulaAnalysisGridFieldKey.Use), x => x.Use, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product), arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.Use), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly);

            // nameof(AnalysisRow.NutrientConstraint.VisualMinimum) evaluates to just
            // "VisualMinimum", so the handler and the decorator both receive the bare member name.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.Min), x => x.NutrientConstraint.VisualMinimum, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualMinimum), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualMinimum)), restrictionExpressions);

            // Maximum mirrors Minimum: the same editability test, per-row IsReadOnly and shared
            // restriction list.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.Max), x => x.NutrientConstraint.VisualMaximum, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualMaximum), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualMaximum)), restrictionExpressions);

            // Target uses its own editability rule: the control must not be read-only and the
            // manage-targets function must be present. Per row it checks IsTargetReadOnly rather
            // than IsReadOnly.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.Target), x => x.NutrientConstraint.VisualTarget, !_isReadOnly && HasFunctionManageNutrientTargets(), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualTarget), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsTargetReadOnly)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualTarget)), restrictionExpressions);

            // Lower and upper limits are editable only when the opened-from test passes and the
            // lower/upper-limit function is present.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit), x => x.NutrientConstraint.VisualLowerLimit, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product) && HasFunctionManageLowerAndUpperLimits(), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualLowerLimit), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualLowerLimit)), restrictionExpressions);

            // Upper limit follows the same rules as the lower limit.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit), x => x.NutrientConstraint.VisualUpperLimit, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product) && HasFunctionManageLowerAndUpperLimits(), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualUpperLimit), arg))
                   .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                   .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualUpperLimit)), restrictionExpressions);

            // Swing columns are display-only. The properties they read live on AnalysisRow itself,
            // not on NutrientConstraint.
            if (ShowSwingConstraints)
            {
                // Decorated with the swing member name while using the shared restriction list,
                // which contains no swing properties.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.SwingMin), x => x.VisualSwingMinimum, false, x => x.NumberOfDecimals)
                    .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.VisualSwingMinimum)), restrictionExpressions);

                // Swing maximum, built the same way as the swing minimum.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.SwingMax), x => x.VisualSwingMaximum, false, x => x.NumberOfDecimals)
                    .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.VisualSwingMaximum)), restrictionExpressions);
            }

            // Root columns need the root-optimization function and a recipe, and are left out when
            // the formula is opened from usage in a project. The single & evaluates both operands
            // before && applies.
            if (HasFunctionOptionRootOptimization() & isRecipe
                && _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.UsageInProject))
            {
                // Editing also requires the root min/max column function in addition to the usual
                // opened-from test.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.RootMin), x => x.NutrientConstraint.VisualRootMinimum, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product) && HasFunctionColumnRootMinMax(), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualRootMinimum), arg))
                       .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                       .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualRootMinimum)), restrictionExpressions);

                // Root maximum follows the same rules as the root minimum.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.RootMax), x => x.NutrientConstraint.VisualRootMaximum, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product) && HasFunctionColumnRootMinMax(), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualRootMaximum), arg))
                       .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                       .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualRootMaximum)), restrictionExpressions);
            }


            // Guaranteed values and the analysis method are shown for recipes and products only.
            // Rations do not get them.
            if (this.Formula is Recipe 
                || this.Formula is Product
            )
            {
                // Per row, guaranteed fields check IsGuaranteedReadOnly instead of IsReadOnly.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.MinimumGuaranteed), x => x.NutrientConstraint.VisualMinimumGuaranteed, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualMinimumGuaranteed), arg))
                       .WithDynamicIsReadonly<AnalysisRow>(x => x.IsGuaranteedReadOnly)
                       .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualMinimumGuaranteed)), restrictionExpressions);

                // Maximum guaranteed mirrors minimum guaranteed.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.MaximumGuaranteed), x => x.NutrientConstraint.VisualMaximumGuaranteed, _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product), x => x.NumberOfDecimals, arg => SetFormulaNutrientValue(bestmixAnalysisSet, nameof(AnalysisRow.NutrientConstraint.VisualMaximumGuaranteed), arg))
                       .WithDynamicIsReadonly<AnalysisRow>(x =>x.IsGuaranteedReadOnly)
                       .WithDecorator<AnalysisRow>(x => AnalysisRestrictionsDecorator(x, nameof(AnalysisRow.NutrientConstraint.VisualMaximumGuaranteed)), restrictionExpressions);

                // Shows the analysis method's description with whitespace removed, or its
                // no-description text.
                context.AddFieldLabel((GridFieldKeys.FormulaAnalysisGridFieldKey.AnalysisMethod), x => x.Nutrient.AnalysisMethod.DescriptionOrNoDescriptionWithoutWhitespaces);
            }

            // The limit type lookup appears for recipes, except when opened from usage in a
            // project.
            if (isRecipe
                && _formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.UsageInProject))
            {
                // Choices come from limitTypes. A selection calls LimitTypeChanged with the
                // analysis set, the row and the chosen type, and the cell displays the type's
                // description.
                context.AddFieldForeignKeyLookup(this, BestmixToken.Field_LimitType, x => x.NutrientConstraint.LimitType, limitTypes, null, null, (row, limitType) => LimitTypeChanged(bestmixAnalysisSet, row, limitType), false, x => x.NutrientConstraint.LimitType.DescriptionOrNoDescription)
                       .WithIsEditable(_formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product))
                       .WithDynamicIsReadonly<AnalysisRow>(x => x.IsReadOnly)
                       .WithShowClearButton(true)
                       .WithFieldKey(GridFieldKeys.FormulaAnalysisGridFieldKey.LimitType)
                       .WithApplyRichTextStyle(NorrorelTextStyle.None);
            }

            // Absolute difference uses the row's decimals.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.DiffAbs), x => x.VisualDifferenceAbsolute, false, x => x.NumberOfDecimals);
            // Percentage difference is always shown with 2 decimals, whatever the row's
            // NumberOfDecimals is.
            context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.DiffPercent), x => x.VisualDifferencePercentage, false, 2);


            // Price columns appear only with the show-prices function.
            if (HasFunctionShowPrices())
            {
                // Cost per unit uses _priceValuesDecimals for every row. From and Till use the
                // row's decimals.
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.CostPerUnit), x => x.NutrientConstraint.VisualCostUnit, false, _priceValuesDecimals);
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.From), x => x.NutrientConstraint.VisualCostFrom, false, x => x.NumberOfDecimals);
                context.AddFieldNumeric((GridFieldKeys.FormulaAnalysisGridFieldKey.Till), x => x.NutrientConstraint.VisualCostTill, false, x => x.NumberOfDecimals);
            }

            // Remark is shown for a ration only in its Total set, for products and for recipes,
            // and never when opened from a project, usage in a project, or a multiblend main or
            // sub recipe.
            if (((this.Formula is Ration && bestmixAnalysisSet == BestmixAnalysisSet.Total
                 || this.Formula is Product)
                || isRecipe) && !_formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.UsageInProject, FormulaOpenedFrom.Project, FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
            {
                // `is` binds tighter than `==`, so the editable argument reads (Formula is
                // Product) == false: remarks are editable everywhere except on products.
                context.AddFieldText((GridFieldKeys.FormulaAnalysisGridFieldKey.Remark), x => x.AnalysisRemark, (Formula is Product == false), OnAnalysisRemarkChanged);
            }

            // The data sources are attached only after every column exists.
            context.DynamicItems = dynamicItems;
            context.DynamicSequencer = dynamicSequencer;
            // The closure re-reads AnalysisFilter whenever the grid asks for its fixed filter.
            context.DynamicFixedFilter = () => AnalysisFilter;
            context.EnableCustomRowColoring = true;
            // Settings are fetched or created under the key passed in, so each analysis grid keeps
            // its own stored layout.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(analysisGridSettingsKey);
            // Copying a column to others is disabled when the control is used in a project.
            context.AllowCopyColumnTo = !_isUsedInProject;

            // When reference fields are shown, each field whose header image is named like the
            // reference token is made visible. This happens before the template settings are
            // applied at 281.
            if (this.ShowReferenceFields)
            {
                //make sure that the reference fields are visible
                context.GridFields
                       .Where(x => x.HeaderImage != null && x.HeaderImage.Name == BestmixToken.Field_Reference)
                       .ForEach(i => i.IsVisible = true);
            }
            // Turned on only here, after the columns exist and just before the template settings
            // are applied.
            context.ShowAutoFilterRow = true;
            // Applies the template settings to the fully built column set.
            context.ApplyTemplateSettings(gridSettings);
            // Empty states use the default configuration. DetermineCurrentEmptyStateCallback
            // chooses which state applies, shown at medium size.
            context.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Medium));

            // The paste column order is built from the formula type and the limits function. For
            // example, a ration without the limits function gets Min, Max, Target, Remark (4
            // columns), and a recipe with it gets all 10 listed tokens.
            if (this.Formula is Recipe
             || this.Formula is Ration)
            {
                //only these formulas have a paste action/button
                #region setting paste handler

                var pasteColumnSequence = new List<NorrorelTranslateToken>();
                // Min, Max and Target always lead the sequence, in this order.
                pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.Min.TranslateToken);
                pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.Max.TranslateToken);
                pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.Target.TranslateToken);

                // Lower and upper limits are included only when the user may manage them, matching
                // the editability of those columns.
                if (HasFunctionManageLowerAndUpperLimits())
                {
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.LowerLimit.TranslateToken);
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.UpperLimit.TranslateToken);
                }

                // Recipe-only entries follow the limits: guaranteed values first, then root min
                // and max.
                if (this.Formula is Recipe)
                {
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.MinimumGuaranteed.TranslateToken);
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.MaximumGuaranteed.TranslateToken);
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.RootMin.TranslateToken);
                    pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.RootMax.TranslateToken);
                }
                // Remark always ends the sequence.
                pasteColumnSequence.Add(GridFieldKeys.FormulaAnalysisGridFieldKey.Remark.TranslateToken);

                // Code and Type are passed as a separate key array from the value-column sequence.
                // The handler also gets the dialog provider.
                context.PasteContentHandler = new NorrorelGridDefaultPasteContentHandler(this.DialogProvider
                                                                               , new NorrorelTranslateToken[]{ GridFieldKeys.FormulaAnalysisGridFieldKey.Code.TranslateToken
                                                                                                          , GridFieldKeys.FormulaAnalysisGridFieldKey.Type.TranslateToken
                                                                                                          }
                                                                               , pasteColumnSequence
                                                                               );
                #endregion
            }

            // The caller receives the finished context, including the paste handler when one was
            // set.
            return context;
        }
    }
}
