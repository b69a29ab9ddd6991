/*
 * Builds the grid rows that show a formula's internal material constraints and the materials they
 * apply to, all read from the one Formula entity given to the constructor. Constraint grids are
 * transposed: each row stands for one field (type, minimum, maximum, cost and so on) and holds one
 * ExtraConstraintTypedValue per constraint of the requested type, ordered by constraint Id.
 * Material grids go the other way: one row per material, whose VisualValues hold that material's
 * numerator factor under every internal constraint of the entity. The four public methods are
 * independent; each builds a fresh list or collection, so they can be called in any order and
 * repeatedly.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using System.ComponentModel.Design;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Holds no mutable state of its own; every public method reads the entity afresh, so results
/// reflect the entity as it is at the moment of the call, not when the helper was created.
/// </summary>
public sealed class FormulaGetInternalConstraintsHelper
{
    /// <summary>
    /// Passed on to the consolidated composition helper and to FormulaHelper; this class uses it
    /// only for those calls.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// The formula whose constraints, composition, sub-formulas and flags feed every row built
    /// here; its runtime type (Recipe or Product) switches columns on and off.
    /// </summary>
    private readonly Formula _entity;
    /// <summary>
    /// Prefix of the key used to fetch translated constraint-type choices; the methods append an
    /// underscore and a constraint type name to it.
    /// </summary>
    private readonly string _translatedEnumHelperToken;
    /// <summary>
    /// Root minimum and maximum columns appear only when this is true and the entity is also a
    /// Recipe; either condition alone is not enough.
    /// </summary>
    private readonly bool _hasFunctionOptionRootOptimize;

    #region Constructors

    /// <summary>
    /// Only stores its arguments; no lookups or validation happen until one of the row methods is
    /// called.
    /// </summary>
    public FormulaGetInternalConstraintsHelper(IBestmixSharedBusinessServices businessServices, Formula entity, string translatedEnumHelperToken, bool hasFunctionOptionRootOptimize)
    {
        _businessServices = businessServices;
        _entity = entity;
        _translatedEnumHelperToken = translatedEnumHelperToken;
        _hasFunctionOptionRootOptimize = hasFunctionOptionRootOptimize;
    }

    #endregion

    /// <summary>
    /// Returns one row per consolidated composition entry, each carrying its factor under every
    /// internal constraint of the entity.
    /// </summary>
    public List<InternalMaterialConstraintRow> GetInternalMaterialMaterialRows()
    {
        // The generic helper is told to produce InternalMaterialConstraintRow items, so the
        // consolidated rows can be passed straight to SetVisualValues.
        var ingredientRowHelper = new ConsolidatedCompositionRowHelper<InternalMaterialConstraintRow>(_businessServices);
        var internalMainRows = ingredientRowHelper.ConsolidateComposition(_entity);
        // Must run after consolidation, because it keys the lookup on each row's DomainKey and
        // replaces any VisualValues the rows already had.
        SetVisualValues(internalMainRows);

        return internalMainRows;
    }

    /// <summary>
    /// Collects the Sum rows first and the Ratio rows after them into one collection; the two
    /// groups are told apart by the constraint type name each row carries.
    /// </summary>
    public InternalMaterialConstraintRowCollection GetInternalMaterialConstraintRows()
    {
        var internalMaterialConstraintRows = new InternalMaterialConstraintRowCollection();
        // DisplaySequence restarts at 0 inside each builder, so sequence numbers are unique only
        // within the Sum group or within the Ratio group, not across the whole collection.
        GetInternalConstraintSumRows(internalMaterialConstraintRows, BestmixInternalMaterialConstraintType.Sum);
        // Ratio rows contribute exactly two rows (the blank row and the type row), whatever the
        // number of ratio constraints.
        GetInternalConstraintRatioRows(internalMaterialConstraintRows, BestmixInternalMaterialConstraintType.Ratio);
        return internalMaterialConstraintRows;
    }

    /// <summary>
    /// Lists the materials of the main formula and, when it is formulated as a concentrate, those
    /// of its concentrate sub-formula, each joined with its composition amounts and then given its
    /// factors under every internal constraint.
    /// </summary>
    public List<InternalMaterialConstraintRow> GetInternalMainMainRows()
    {
        var internalMainMainRows = new List<InternalMaterialConstraintRow>();
        // A concentrate is looked for only when FormulateAsConcentrate is set; then the first
        // included sub-formula flagged IsConcentrate is taken, and if none is flagged the result
        // is null just as when the flag is off.
        var concentrate = _entity.FormulateAsConcentrate 
                              ? _entity.IncludedSubFormulas.FirstOrDefault(x => x.IsConcentrate) 
                              : null;
        // Used below to keep the concentrate's own recipe base out of the material list; when
        // there is no concentrate it is null and matches no real Id.
        var concentrateId = concentrate?.Id;

        // Local function run once for the main formula and once for the concentrate, appending to
        // the shared internalMainMainRows list, so main rows always come before concentrate rows.
        void Act(MaterialConstraintCollection materialConstraints, CompositionValueCollection composition, bool isConcentrate)
        {
            // Because && binds tighter than ||, every ingredient is kept, while a recipe base is
            // kept only when its Id differs from the concentrate's. The GroupJoin followed by
            // SelectMany with DefaultIfEmpty is a left outer join on DomainKey: a constraint with
            // no composition entry still gives one row with all amounts null, and a constraint
            // matching two composition entries gives two rows.
            materialConstraints.Where(materialConstraint => materialConstraint.IsIngredient ||
                                                            materialConstraint.IsRecipeBase && materialConstraint.Id != concentrateId)
                               .GroupJoin(
                                   composition,
                                   materialConstraint => materialConstraint.DomainKey,
                                   compositionValue => compositionValue.DomainKey,
                                   (materialConstraint, leftJoined) => new
                                                                       {
                                                                           materialConstraint,
                                                                           leftJoined
                                                                       })
                               .SelectMany(
                                   a => a.leftJoined.DefaultIfEmpty(),
                                   (a, compositionValue) => new
                                                            {
                                                                a.materialConstraint,
                                                                compositionValue
                                                            })
                               .ForEach(
                                   x =>
                                   {
                                       // Every amount is read through ?. so an unmatched material
                                       // gets null amounts rather than failing; IsConcentrate
                                       // records which of the two passes produced the row.
                                       var internalMainMainRow = new InternalMaterialConstraintRow
                                                                 {
                                                                     MaterialId = x.materialConstraint.Id,
                                                                     MaterialTypeName = x.materialConstraint.MaterialTypeName,
                                                                     IsConcentrate = isConcentrate,
                                                                     IsEnzyme = x.materialConstraint.IsEnzyme,
                                                                     IsActiveProduct = x.materialConstraint.IsActiveProduct,
                                                                     VisualAmountAbsolute = x.compositionValue?.VisualAmountAbsoluteMain,
                                                                     VisualAmountAbsoluteDM = x.compositionValue?.VisualAmountAbsoluteDMMain,
                                                                     VisualAmountAbsoluteRef = x.compositionValue?.VisualAmountAbsoluteRefMain,
                                                                     VisualAmountPercentage = x.compositionValue?.VisualAmountPercentageMain,
                                                                     VisualAmountPercentageConcentrate = x.compositionValue?.VisualAmountPercentageConcentrate,
                                                                     VisualAmountPercentageDM = x.compositionValue?.VisualAmountPercentageDMMain,
                                                                     VisualAmountPercentageRef = x.compositionValue?.VisualAmountPercentageRefMain,
                                                                     IngredientOverlayDescription = x.compositionValue?.IngredientOverlayDescription
                                                                 };

                                       internalMainMainRows.Add(internalMainMainRow);
                                   });
        }

        // The main formula pass; its rows are marked as not coming from the concentrate.
        Act(_entity.MaterialConstraints, _entity.Composition, false);

        // Without a concentrate only the main formula's materials appear.
        if (concentrate != null)
        {
            // The concentrate's constraints go through the same filter, so a recipe base in it
            // whose Id equals the concentrate's own Id is also dropped.
            Act(concentrate.MaterialConstraints, concentrate.Composition, true);
        }
        
        // Called once after both passes, so main and concentrate rows alike get one visual value
        // per internal constraint of the main entity.
        SetVisualValues(internalMainMainRows);

        return internalMainMainRows;
    }

    /// <summary>
    /// Builds the main-level constraint grid in a fixed order: combination rows, then sum, ratio
    /// and nutrient contribution rows, each group numbering its DisplaySequence from 0.
    /// </summary>
    public InternalMaterialConstraintRowCollection GetInternalMainConstraintRows()
    {
        var internalMainConstraintRows = new InternalMaterialConstraintRowCollection();
        // MainComb rows come first and use whole-number values rather than decimals.
        GetInternalMainConstraintCombRows(internalMainConstraintRows);
        // Shares the sum-row builder with GetInternalMaterialConstraintRows; only the constraint
        // type filter differs.
        GetInternalConstraintSumRows(internalMainConstraintRows, BestmixInternalMaterialConstraintType.MainSum);
        GetInternalConstraintRatioRows(internalMainConstraintRows, BestmixInternalMaterialConstraintType.MainRatio);
        // Nutrient contribution rows take their values from CreateNutrientContributionValue
        // instead of an inline if-chain.
        GetInternalConstraintNutrientContributionRows(internalMainConstraintRows, BestmixInternalMaterialConstraintType.MainNutrientContribution);
        return internalMainConstraintRows;
    }

    /// <summary>
    /// Gives each material row one value per internal constraint of the entity, in the entity's own
    /// constraint order (not sorted by Id), holding the factor that constraint's numerator assigns
    /// to the row's material.
    /// </summary>
    private void SetVisualValues(IEnumerable<IHasExtraConstraintTypedValueList> internalMaterialConstraintRows)
    {
        foreach (var internalMaterialConstraintRow in internalMaterialConstraintRows)
        {
            // Replaces, not extends, any earlier list, so calling this twice on the same rows does
            // not duplicate values.
            internalMaterialConstraintRow.VisualValues = new List<ExtraConstraintTypedValue>();

            // Takes every internal constraint regardless of type, so a row holds as many values as
            // the entity has internal constraints.
            foreach (var internalMaterialConstraint in _entity.InternalMaterialConstraints)
            {
                // A material not named in a MainComb constraint shows 0, which a Bool column reads
                // as unselected; for other types the missing factor is left null so the cell stays
                // empty.
                var emptySelected = internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb ? (double?)0 : null;
                var dataType = internalMaterialConstraint.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb 
                                    ? NorrorelDataType.Bool 
                                    : NorrorelDataType.Numeric;

                // Looks up the numerator entry whose DomainKey equals the row's; only numerator
                // constraints are searched here.
                var factorValue = internalMaterialConstraint.Constraints.NumeratorConstraints.GetByDomainKey(internalMaterialConstraintRow.DomainKey);
                // The constraint's Id and DomainKey are stored with the value so the cell can be
                // traced back to the constraint it belongs to.
                internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                               {
                                                                   VisualValue = factorValue != null ? factorValue.Factor : emptySelected
                                                               });
            }
        }
    }

    /// <summary>
    /// Appends one row per visible field of a sum-like constraint type, each row holding one value
    /// per constraint of that type. Columns are pruned in three stages: the inclusion flag in the
    /// header table, the concentrate check, and the per-header reference and product checks in the
    /// loop.
    /// </summary>
    private void GetInternalConstraintSumRows(INorrorelObservableCollection internalConstraintRows, BestmixInternalMaterialConstraintType internalConstraintType)
    {
        var formulaHelper = new FormulaHelper(_businessServices);
        // Decides whether the percentage-style fields are shown with batch tokens or percentage
        // tokens; the same properties are read either way.
        var isOnBatchWeight = formulaHelper.IsOnBatchWeight(_entity);

        // Recipes and products label the absolute amount row with the ingoing weight token; any
        // other material type uses the plain weight token.
        var headerNameOfRefColumn = (_entity.MaterialTypeName == BestmixDomainType.Recipe.Name || _entity.MaterialTypeName == BestmixDomainType.Product.Name) 
                                        ? BestmixToken.Field_IngoingWeight_Unit.Name 
                                        : BestmixToken.Field_Weight_Unit.Name;

        // Products never show the dry-matter or reference rows; see IsValidColumnForProduct.
        var isProduct = _entity is Product;
        // Computed the same way in each builder that offers root minimum and maximum rows.
        var hasRootOptimizeOptions = _hasFunctionOptionRootOptimize && _entity is Recipe;

        // Each tuple is token name, property name, data type and an include flag; only entries
        // whose flag is true survive. Every token here must also have a branch in the if-chain
        // below, or building the values throws as soon as there is at least one constraint.
        var headerInfoList = (from item in new[]
                                          {
                                              (NorrorelTranslateToken.Empty.Name, (string?)null, NorrorelDataType.None, true),
                                              (headerNameOfRefColumn, nameof(InternalMaterialConstraintRow.VisualAmountAbsolute), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_UnitDM.Name, nameof(InternalMaterialConstraintRow.VisualAmountAbsoluteDM), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_AbsoluteRef.Name, nameof(InternalMaterialConstraintRow.VisualAmountAbsoluteRef), NorrorelDataType.Numeric, true),
                                              (isOnBatchWeight ? BestmixToken.Field_Batch.Name : BestmixToken.Field_Percentage.Name, nameof(InternalMaterialConstraintRow.VisualAmountPercentage), NorrorelDataType.Numeric, true),
                                              (isOnBatchWeight ? BestmixToken.Field_BatchDM.Name : BestmixToken.Field_PercentageDM.Name, nameof(InternalMaterialConstraintRow.VisualAmountPercentageDM), NorrorelDataType.Numeric, true),
                                              (isOnBatchWeight ? BestmixToken.Field_BatchRef.Name : BestmixToken.Field_PercentageRef.Name, nameof(InternalMaterialConstraintRow.VisualAmountPercentageRef), NorrorelDataType.Numeric, true),
                                              (isOnBatchWeight ? BestmixToken.Field_BatchConcentrate.Name : BestmixToken.Field_AmountConcentrate.Name, nameof(InternalMaterialConstraintRow.VisualAmountPercentageConcentrate), NorrorelDataType.Numeric, true),
                                              (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.TextFieldList, true),
                                              (BestmixToken.Field_AmountType.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.Numeric, true),
                                              (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.Numeric, true),
                                              (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_LowerLimit.Name, nameof(InternalMaterialConstraint.VisualLowerLimit), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_UpperLimit.Name, nameof(InternalMaterialConstraint.VisualUpperLimit), NorrorelDataType.Numeric, true),
                                              
                                              (NorrorelTranslateToken.Field_RootMin.Name, nameof(InternalMaterialConstraint.VisualRootMinimum), NorrorelDataType.Numeric, hasRootOptimizeOptions),
                                              (NorrorelTranslateToken.Field_RootMax.Name, nameof(InternalMaterialConstraint.VisualRootMaximum), NorrorelDataType.Numeric, hasRootOptimizeOptions),
                                              
                                              (BestmixToken.Field_CostUnit.Name, nameof(InternalMaterialConstraint.VisualCostUnit), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_From.Name, nameof(InternalMaterialConstraint.VisualCostFrom), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_Till.Name, nameof(InternalMaterialConstraint.VisualCostTill), NorrorelDataType.Numeric, true)
                                          }
                where item.Item4
                select item).ToList();
        
        // Sorting by Id fixes the order of values inside every row, so all rows of this type line
        // up value for value.
        var internalMaterialConstraints = _entity.InternalMaterialConstraints
                                                 .Where(x => x.ExtraConstraintType == internalConstraintType)
                                                 .OrderBy(x => x.Id)
                                                 .ToList();

        // The choice list is always fetched under the Sum key, also when building MainSum rows, so
        // both sum types offer the same type choices.
        var translatedInternalMaterialConstraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedInternalMaterialConstraintTypes($"{_translatedEnumHelperToken}_{BestmixInternalMaterialConstraintType.Sum.Name}");

        // Without concentrate formulation, neither the concentrate amount row nor the concentrate
        // amount type may be offered.
        if (!_entity.FormulateAsConcentrate)
        {
            // Filters on the property name, which removes the concentrate row whichever of its two
            // token names was chosen by isOnBatchWeight.
            headerInfoList = headerInfoList
                                .Where(x => x.Item2 != nameof(InternalMaterialConstraintRow.VisualAmountPercentageConcentrate))
                                .ToList();

            // Removes the concentrate amount option from the Type row's choice list only;
            // constraints already of that type still show their own current value.
            translatedInternalMaterialConstraintTypes = translatedInternalMaterialConstraintTypes
                                                            .Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
                                                            .ToList();
        }

        // Incremented only when a row is actually added, so skipped headers leave no gaps; for a
        // product without a valid reference nutrient and without concentrate, the blank row gets
        // 0, the weight row 1, the percentage or batch row 2 and the Type row 3.
        var rowNumber = 0;
        
        // The fourth tuple item, the include flag, was already applied when the list was built and
        // is discarded here.
        foreach (var (tokenName, propertyName, dataType, _) in headerInfoList)
        {
            // Reference rows are hidden when the entity lacks a valid reference nutrient with a
            // value.
            if (!IsValidColumnForReferenceNutrient(tokenName))
            {
                continue;
            }

            // Dry-matter and reference rows are hidden for products.
            if (!IsValidColumnForProduct(isProduct, tokenName))
            {
                continue;
            }

            // The row carries its header token, the property it shows and the constraint type
            // name, which is what keeps rows of different types apart in the shared collection.
            var internalMaterialConstraintRow = new InternalMaterialConstraintRow(tokenName, propertyName, internalConstraintType.Name)
                                                {
                                                    VisualValues = new List<ExtraConstraintTypedValue>(),
                                                    DisplaySequence = rowNumber++
                                                };

            // Added before its values are filled; with no constraints of this type the row stays
            // in the collection with an empty value list.
            internalConstraintRows.Add(internalMaterialConstraintRow);

            // One value per constraint; the branch is chosen by the row's token, and every branch
            // stores the constraint's Id and DomainKey alongside the value.
            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                // The blank row holds a null for each constraint, giving each constraint a column
                // with no content.
                if (tokenName == NorrorelTranslateToken.Empty.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = null
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_Weight_Unit.Name || tokenName == BestmixToken.Field_IngoingWeight_Unit.Name)
                {
                    // Both weight token names read the same absolute amount, matching the two
                    // choices made for headerNameOfRefColumn.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountAbsolute
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_UnitDM.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountAbsoluteDM
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_AbsoluteRef.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountAbsoluteRef
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_Percentage.Name || tokenName == BestmixToken.Field_Batch.Name)
                {
                    // The percentage and batch tokens are alternatives chosen by isOnBatchWeight,
                    // so one branch serves both; the DM, ref and concentrate branches below pair
                    // their tokens the same way.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountPercentage
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_PercentageDM.Name || tokenName == BestmixToken.Field_BatchDM.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountPercentageDM
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_PercentageRef.Name || tokenName == BestmixToken.Field_BatchRef.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountPercentageRef
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_AmountConcentrate.Name || tokenName == BestmixToken.Field_BatchConcentrate.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountPercentageConcentrate
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Type.Name)
                {
                    // The Type cell carries its current type and display text plus the full choice
                    // list sorted by DisplaySequence; each constraint gets its own new list.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = new ExtraConstraintListValue(internalMaterialConstraint.ConstraintTypeName, internalMaterialConstraint.DisplayValue),
                                                                       ListValues = translatedInternalMaterialConstraintTypes
                                                                                    .OrderBy(x => x.DisplaySequence)
                                                                                    .Select(x => new ExtraConstraintListValue(x.Name, x.DisplayValue))
                                                                                    .ToList()
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_AmountType.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualAmountOnType
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Min.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualMinimum
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Max.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualMaximum
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_LowerLimit.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualLowerLimit
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_UpperLimit.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualUpperLimit
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_RootMin.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualRootMinimum
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_RootMax.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualRootMaximum
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_CostUnit.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualCostUnit
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_From.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualCostFrom
                                                                   });
                }
                else if (tokenName == BestmixToken.Field_Till.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.VisualCostTill
                                                                   });
                }
                else
                {
                    // Reached only for a header token with no branch above, and only while at
                    // least one constraint is being filled.
                    throw new Exception($"No row definition for {tokenName}");
                }
            }
        }
    }

    /// <summary>
    /// Returns false only for the three reference tokens and only while the entity has no valid
    /// reference nutrient and value; every other token passes.
    /// </summary>
    private bool IsValidColumnForReferenceNutrient(string tokenName)
    {
        // When the entity has a valid reference nutrient, every token is accepted.
        if (!_entity.HasValidReferenceNutrientAndValue)
        {
            if (tokenName == BestmixToken.Field_AbsoluteRef.Name ||
                tokenName == BestmixToken.Field_PercentageRef.Name ||
                tokenName == BestmixToken.Field_BatchRef.Name)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Static because it needs only the product flag computed by the caller; for non-products every
    /// token passes.
    /// </summary>
    private static bool IsValidColumnForProduct(bool isProduct, string tokenName)
    {
        if (isProduct)
        {
            // The six tokens cover both the batch and the percentage spelling of the dry-matter
            // and reference rows, plus the absolute dry-matter and reference rows.
            if (tokenName == BestmixToken.Field_UnitDM.Name ||
                tokenName == BestmixToken.Field_AbsoluteRef.Name ||
                tokenName == BestmixToken.Field_BatchDM.Name ||
                tokenName == BestmixToken.Field_PercentageDM.Name ||
                tokenName == BestmixToken.Field_BatchRef.Name ||
                tokenName == BestmixToken.Field_PercentageRef.Name)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ratio constraints show only the blank row and the Type row; each of the two rows gets one
    /// value per constraint of the given type.
    /// </summary>
    private void GetInternalConstraintRatioRows(INorrorelObservableCollection internalConstraintRows, BestmixInternalMaterialConstraintType internalConstraintType)
    {
        // A plain list with no include flag, since both rows are always shown.
        var headerInfoList = new List<(string tokenName, string? propertyName, NorrorelDataType dataType)>
                             {
                                 (NorrorelTranslateToken.Empty.Name, null, NorrorelDataType.None),
                                 (NorrorelTranslateToken.Field_Type.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.TextFieldList)
                             };

        // Sorted by Id so both rows list constraint values in the same order.
        var internalMaterialConstraints = _entity.InternalMaterialConstraints
                                                 .Where(x => x.ExtraConstraintType == internalConstraintType)
                                                 .OrderBy(x => x.Id)
                                                 .ToList();

        // Always fetched under the Ratio key, whichever ratio type is being built; unlike the sum
        // rows, these choices are used in the order returned, without sorting by DisplaySequence.
        var translatedInternalMaterialConstraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedInternalMaterialConstraintTypes($"{_translatedEnumHelperToken}{"_"}{BestmixInternalMaterialConstraintType.Ratio.Name}");

        var rowNumber = 0;

        // Any token added to headerInfoList needs a branch in the loop below, or the else throws
        // once there is a constraint to fill.
        foreach (var (tokenName, propertyName, dataType) in headerInfoList)
        {
            var internalMaterialConstraintRow = new InternalMaterialConstraintRow(tokenName, propertyName, internalConstraintType.Name)
                                                {
                                                    VisualValues = new List<ExtraConstraintTypedValue>(),
                                                    DisplaySequence = rowNumber++
                                                };
            internalConstraintRows.Add(internalMaterialConstraintRow);

            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                if (tokenName == NorrorelTranslateToken.Empty.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = null
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Type.Name)
                {
                    // Same shape as the sum Type cell: the current type with its display text plus
                    // a fresh choice list per constraint.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = new ExtraConstraintListValue(internalMaterialConstraint.ConstraintTypeName, internalMaterialConstraint.DisplayValue),
                                                                       ListValues = translatedInternalMaterialConstraintTypes
                                                                                    .Select(x => new ExtraConstraintListValue(x.Name, x.DisplayValue))
                                                                                    .ToList()
                                                                   });
                }
                else
                {
                    // Only the blank and Type tokens have branches here.
                    throw new Exception($"No row definition for {tokenName}");
                }
            }
        }
    }

    /// <summary>
    /// Builds the MainComb rows, whose values count materials and so are shown as whole numbers.
    /// </summary>
    private void GetInternalMainConstraintCombRows(INorrorelObservableCollection internalMainConstraintRows)
    {
        // Root rows appear only when the root optimize option is on and the entity is a Recipe.
        var hasRootOptimizeOptions = _hasFunctionOptionRootOptimize && _entity is Recipe;

        // Every non-blank entry is NumericInt; the MaterialsUsed row reads NumberUsed, not the
        // property named in the tuple.
        var headerInfoList = (from item in new[]
                                          {
                                              (NorrorelTranslateToken.Empty.Name, (string?)null, NorrorelDataType.None, true),
                                              (NorrorelTranslateToken.Field_MaterialsUsed.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.NumericInt, true),
                                              (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.NumericInt, true),
                                              (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.NumericInt, true),
                                              (NorrorelTranslateToken.Field_RootMin.Name, nameof(InternalMaterialConstraint.VisualRootMinimum), NorrorelDataType.NumericInt, hasRootOptimizeOptions),
                                              (NorrorelTranslateToken.Field_RootMax.Name, nameof(InternalMaterialConstraint.VisualRootMaximum), NorrorelDataType.NumericInt, hasRootOptimizeOptions)
                                          }
                where item.Item4
                select item).ToList();
        
        // The type is fixed to MainComb here rather than passed in by the caller.
        var internalMaterialConstraints = _entity.InternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb)
                                                 .OrderBy(x => x.Id)
                                                 .ToList();

        var rowNumber = 0;
        // The include flag was applied when the list was built and is ignored here.
        foreach (var (tokenName, propertyName, dataType, _) in headerInfoList)
        {
            // DisplaySequence runs 0, 1, 2 and so on in header order; with root rows hidden there
            // are four rows.
            var internalMaterialConstraintRow = new InternalMaterialConstraintRow(tokenName, propertyName, BestmixInternalMaterialConstraintType.MainComb.Name)
                                                {
                                                    VisualValues = new List<ExtraConstraintTypedValue>(),
                                                    DisplaySequence = rowNumber++
                                                };
            internalMainConstraintRows.Add(internalMaterialConstraintRow);

            foreach (var internalMaterialConstraint in internalMaterialConstraints)
            {
                if (tokenName == NorrorelTranslateToken.Empty.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = null
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_MaterialsUsed.Name)
                {
                    // NumberUsed is stored as it comes, without the rounding applied to the limit
                    // rows below.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = internalMaterialConstraint.NumberUsed
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Min.Name)
                {
                    // Adding 0.5 and casting to int? rounds to the nearest whole number for
                    // non-negative values: 2.4 gives 2.9 and becomes 2, 2.5 gives 3.0 and becomes
                    // 3. A null minimum stays null through the lifted addition and cast. For
                    // negative values the cast truncates toward zero, so -2.7 becomes -2.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = (int?)(internalMaterialConstraint.VisualMinimum + 0.5)
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_Max.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = (int?)(internalMaterialConstraint.VisualMaximum + 0.5)
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_RootMin.Name)
                {
                    // Root limits use the same add-half-and-cast rounding as the plain minimum and
                    // maximum.
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = (int?)(internalMaterialConstraint.VisualRootMinimum + 0.5)
                                                                   });
                }
                else if (tokenName == NorrorelTranslateToken.Field_RootMax.Name)
                {
                    internalMaterialConstraintRow.VisualValues.Add(new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                                                                   {
                                                                       VisualValue = (int?)(internalMaterialConstraint.VisualRootMaximum + 0.5)
                                                                   });
                }
            }
        }
    }

    /// <summary>
    /// Appends one row per visible nutrient contribution field, each holding one value per
    /// constraint of the given type, produced by CreateNutrientContributionValue.
    /// </summary>
    private void GetInternalConstraintNutrientContributionRows(INorrorelObservableCollection internalConstraintRows, BestmixInternalMaterialConstraintType internalConstraintType)
    {
        var hasRootOptimizeOptions = _hasFunctionOptionRootOptimize && _entity is Recipe;

        // Same include-flag pattern as the other builders: root rows depend on the option and on
        // the entity being a Recipe. Every token listed must have a case in
        // CreateNutrientContributionValue.
        var headerInfoList = (from item in new[]
                                          {
                                              (NorrorelTranslateToken.Empty.Name, (string?)null, NorrorelDataType.None, true),
                                              (BestmixToken.Field_Contribution.Name, nameof(InternalMaterialConstraint.VisualAmountOnType), NorrorelDataType.Numeric, true),
                                              (NorrorelTranslateToken.Field_NutrientContributionType.Name, nameof(InternalMaterialConstraint.ConstraintTypeName), NorrorelDataType.Text, true),
                                              (NorrorelTranslateToken.Field_Min.Name, nameof(InternalMaterialConstraint.VisualMinimum), NorrorelDataType.Numeric, true),
                                              (NorrorelTranslateToken.Field_Max.Name, nameof(InternalMaterialConstraint.VisualMaximum), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_LowerLimit.Name, nameof(InternalMaterialConstraint.VisualLowerLimit), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_UpperLimit.Name, nameof(InternalMaterialConstraint.VisualUpperLimit), NorrorelDataType.Numeric, true),

                                              (NorrorelTranslateToken.Field_RootMin.Name, nameof(InternalMaterialConstraint.VisualRootMinimum), NorrorelDataType.Numeric, hasRootOptimizeOptions),
                                              (NorrorelTranslateToken.Field_RootMax.Name, nameof(InternalMaterialConstraint.VisualRootMaximum), NorrorelDataType.Numeric, hasRootOptimizeOptions),

                                              (BestmixToken.Field_CostUnit.Name, nameof(InternalMaterialConstraint.VisualCostUnit), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_From.Name, nameof(InternalMaterialConstraint.VisualCostFrom), NorrorelDataType.Numeric, true),
                                              (BestmixToken.Field_Till.Name, nameof(InternalMaterialConstraint.VisualCostTill), NorrorelDataType.Numeric, true),
                                          }
                where item.Item4
                select item).ToList();
        
        
        // Sorted by Id so every row lists its constraint values in the same order.
        var internalMaterialConstraints = _entity.InternalMaterialConstraints
                                                 .Where(x => x.ExtraConstraintType == internalConstraintType)
                                                 .OrderBy(x => x.Id)
                                                 .ToList();

        // Fetched under the MainNutrientContribution key whatever type is passed in.
        var translatedInternalMaterialConstraintTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedInternalMaterialConstraintTypes($"{_translatedEnumHelperToken}{"_"}{BestmixInternalMaterialConstraintType.MainNutrientContribution.Name}");

        if (!_entity.FormulateAsConcentrate)
        {
            headerInfoList = headerInfoList
                                .Where(x => x.Item2 != nameof(InternalMaterialConstraintRow.VisualAmountPercentageConcentrate))
                                .ToList();

            translatedInternalMaterialConstraintTypes = translatedInternalMaterialConstraintTypes
                                                            .Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name)
                                                            .ToList();
        }

        var rowNumber = 0;

        // Unlike the sum builder, no header is skipped here for missing reference nutrients or for
        // products.
        foreach (var headerInfo in headerInfoList)
        {
            // The values are built eagerly by ToList inside the initializer, so a token without a
            // case throws here, before the row is added; with no constraints the row gets an empty
            // list and nothing throws.
            var internalMaterialConstraintRow = new InternalMaterialConstraintRow(headerInfo.Item1, headerInfo.Item2, internalConstraintType.Name)
                                                {
                                                    VisualValues = (from item in internalMaterialConstraints
                                                                    let tokenName = headerInfo.Item1
                                                                    let dataType = headerInfo.Item3
                                                                    select CreateNutrientContributionValue(item, tokenName, dataType)).ToList(),
                                                    DisplaySequence = rowNumber++
                                                };
            // Rows are added in header order with DisplaySequence counting up from 0.
            internalConstraintRows.Add(internalMaterialConstraintRow);
        }
    }
    /// <summary>
    /// Maps one constraint and one header token to the value shown in that cell. The cases match
    /// the token against nameof of the token member, so a token is found only when its Name equals
    /// its member name; any other text falls through to the default and throws.
    /// </summary>
    internal static ExtraConstraintTypedValue CreateNutrientContributionValue(InternalMaterialConstraint internalMaterialConstraint, string tokenName, NorrorelDataType dataType)
    {
        // Each case passes the constraint's Id and DomainKey along with the value.
        switch (tokenName)
        {
            case nameof(NorrorelTranslateToken.Empty):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = null
                       };
            // The contribution row shows VisualAmountPercentage, although its header entry names
            // VisualAmountOnType as the property.
            case nameof(BestmixToken.Field_Contribution):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualAmountPercentage
                       };
            // Every constraint shows the same fixed OnProduct display text here, not a value read
            // from the constraint.
            case nameof(NorrorelTranslateToken.Field_NutrientContributionType):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = BestmixFormulaNutrientValueType.OnProduct.DisplayValue
                       };
            case nameof(NorrorelTranslateToken.Field_Min):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualMinimum
                       };
            case nameof(NorrorelTranslateToken.Field_Max):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualMaximum
                       };
            case nameof(BestmixToken.Field_LowerLimit):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualLowerLimit
                       };
            case nameof(BestmixToken.Field_UpperLimit):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualUpperLimit
                       };
            case nameof(NorrorelTranslateToken.Field_RootMin):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualRootMinimum
                       };
            case nameof(NorrorelTranslateToken.Field_RootMax):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualRootMaximum
                       };
            case nameof(BestmixToken.Field_CostUnit):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualCostUnit
                       };
            case nameof(BestmixToken.Field_From):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualCostFrom
                       };
            case nameof(BestmixToken.Field_Till):
                return new ExtraConstraintTypedValue(dataType, internalMaterialConstraint.Id, internalMaterialConstraint.DomainKey)
                       {
                           VisualValue = internalMaterialConstraint.VisualCostTill
                       };
            default:
                // Raised for any header token not handled above, for example one added to the
                // header table without a matching case.
                throw new ArgumentOutOfRangeException($"No row definition for {tokenName}");
        }
    }
}
