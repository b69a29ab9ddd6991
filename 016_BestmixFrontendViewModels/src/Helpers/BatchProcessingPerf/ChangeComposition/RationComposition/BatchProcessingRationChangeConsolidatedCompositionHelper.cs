/*
 * Loads rations for the selected materials, gives each ration a default consolidated material
 * constraint for every consolidated composition value of the matching concentrate kind, and can
 * copy one ingredient's constraint settings onto the selected materials before building the grid
 * rows. Each constraint has stored values and visual values shown in the grid, linked by the
 * factor from GetFactor: visual equals stored times factor, and stored equals visual divided by
 * factor. GetRationConsolidatedCompositionRows must run first, since it builds the converters, the
 * customer lookup and the ration cache that every edit method reads. Edits record their ration ids
 * in ChangedRations, and SaveChanges persists only those rations. A new load clears the cache and
 * all unsaved edit marks.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

public class BatchProcessingRationChangeConsolidatedCompositionHelper
{
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private readonly WorkingDataSet _wds;
    private readonly FormulaHelper _formulaHelper;
    /// <summary>
    /// Keyed by ration id and material typed id, this holds a JSON snapshot of each constraint that
    /// is taken after its visual values are computed but before another ingredient's settings are
    /// copied onto it; Add throws if a pair repeats within one load.
    /// </summary>
    private readonly Dictionary<(int RationId, NorrorelTypedId MaterialTypedId), string> _constraintSnapshotsByRowIdentifier;

    private UnitConverterComposition _unitConverterComposition;
    private UnitConverterNutrient _unitConverterNutrient;

    /// <summary>
    /// Entries under key -1 apply to every ration, and other keys apply only to rations with that
    /// customer id; a missing key yields an empty group rather than an error.
    /// </summary>
    private ILookup<int, NorrorelTypedId> _selectedMaterialsByCustomerLookup;

    private string _targetCompositionTypeName;

    /// <summary>
    /// Replaced wholesale at the end of each load, so edit methods only find rations from the
    /// latest load.
    /// </summary>
    private Dictionary<int, Ration> RationsLocalCache { get; set; }

    /// <summary>
    /// Ids of rations whose constraints were edited or overwritten; SaveChanges uses it to pick
    /// what to persist.
    /// </summary>
    private HashSet<int> ChangedRations { get; set; }

    /// <summary>
    /// False when no target type was given, because the stored name is then null.
    /// </summary>
    private bool IsConcentrateForConcentrateRations => _targetCompositionTypeName == BestmixConcentratedRationType.Concentrate.Name;

    /// <summary>
    /// The converters are not built here; the first load creates them asynchronously and every
    /// later load reuses them.
    /// </summary>
    public BatchProcessingRationChangeConsolidatedCompositionHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _formulaHelper = new FormulaHelper(_bestmixSharedBusinessServices);
        _wds = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
        _constraintSnapshotsByRowIdentifier = [];

        RationsLocalCache = [];
        ChangedRations = [];
    }

    public async Task<BatchProcessingRationChangeCompositionRows> GetRationConsolidatedCompositionRows(
        List<NorrorelTypedId> selectedMaterials,
        List<ListRation> listRations,
        BestmixConcentratedRationType targetCompositionType,
        int? useConstraintsOfIngredientId,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper)
    {
        // Clearing first keeps a repeated load from hitting duplicate snapshot keys and from
        // saving edits made against rations that are no longer loaded.
        _constraintSnapshotsByRowIdentifier.Clear();
        RationsLocalCache.Clear();
        ChangedRations.Clear();

        _unitConverterComposition ??= await UnitConverterFactory.BuildUnitCompositionConverter(_bestmixSharedBusinessServices);
        _unitConverterNutrient ??= await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

        _targetCompositionTypeName = targetCompositionType?.Name;

        var rationChangeCompositionData = await RationChangeCompositionDataHelper.PrepareAndFetchData(
            selectedMaterials,
            listRations,
            _bestmixSharedBusinessServices,
            _formulaHelper,
            false);
        _selectedMaterialsByCustomerLookup = rationChangeCompositionData.SelectedMaterialsByCustomerLookup;

        var rations = rationChangeCompositionData.Rations;

        foreach (Ration ration in rations)
        {
            // A ration is handled on its concentrate constraints only if it is formulated as a
            // concentrate and the target type is Concentrate; otherwise its non-concentrate
            // constraints are used.
            var isConcentrate = ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations;
            // Defaults are added before the ingredient lookup and the filtering, so both can find
            // constraints that did not exist on the ration before.
            AddMissingConsolidatedMaterialConstraints(ration, isConcentrate);

            var useConstraintsOfIngredient = GetUseConstraintsOfIngredient(ration, isConcentrate, useConstraintsOfIngredientId);
            var rationConsolidatedMaterialConstraints = GetConsolidatedMaterialConstraintsFromRation(ration, isConcentrate);
            InitializeConstraints(ration, useConstraintsOfIngredient, rationConsolidatedMaterialConstraints);
        }

        // ToDictionary throws if two loaded rations share an id.
        RationsLocalCache = rations.ToDictionary(r => r.Id, r => r);

        var rows = RationChangeCompositionRowBuilder.BuildConsolidatedMaterialRows(
            selectedMaterials,
            rations,
            IsConcentrateForConcentrateRations,
            formulaTranslatedEnumHelper,
            formulaTranslatedInPercentEnumHelper,
            _constraintSnapshotsByRowIdentifier,
            _bestmixSharedBusinessServices);

        return rows;
    }

    /// <summary>
    /// For example, a percentual ration gets new constraints of type AmountMain and any other
    /// ration gets Absolute; values that already have a constraint of the same concentrate kind are
    /// left untouched. New constraints are collected first and appended in one call.
    /// </summary>
    private static void AddMissingConsolidatedMaterialConstraints(Ration ration, bool isConcentrate)
    {
        var missingConstraints = new List<ConsolidatedMaterialConstraint>();

        foreach (ConsolidatedCompositionValue consolidatedCompositionValue in ration.ConsolidatedComposition.Values
            .Where(x => x.IsConsolidatedConcentrate == isConcentrate))
        {
            ConsolidatedMaterialConstraint consolidatedMaterialConstraint = ration.ConsolidatedMaterialConstraints.Find(consolidatedCompositionValue.IngredientId, consolidatedCompositionValue.IsConsolidatedConcentrate);

            if (consolidatedMaterialConstraint is null)
            {
                consolidatedMaterialConstraint = new ConsolidatedMaterialConstraint(BestmixDomainType.Ingredient.Name, consolidatedCompositionValue.IngredientId, consolidatedCompositionValue.IsConsolidatedConcentrate)
                {
                    ConstraintTypeName = ration.IsPercentual ? BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name : BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name,
                };
                missingConstraints.Add(consolidatedMaterialConstraint);
            }
        }

        ration.ConsolidatedMaterialConstraints.AddRange(missingConstraints);
    }

    /// <summary>
    /// Null when no ingredient id is given or the ration has no constraint of that kind for it; a
    /// null result makes the copy step a no-op.
    /// </summary>
    private static ConsolidatedMaterialConstraint GetUseConstraintsOfIngredient(Ration ration, bool isConcentrate, int? useConstraintsOfIngredientId)
    {
        if (!useConstraintsOfIngredientId.HasValue)
        {
            return null;
        }

        return ration.ConsolidatedMaterialConstraints.Find(useConstraintsOfIngredientId.Value, isConcentrate);
    }

    /// <summary>
    /// For a ration of customer 7, the allowed materials are those under key -1 plus those under
    /// key 7; for customer -1 only the key -1 list is used, so the shared materials are not added
    /// twice.
    /// </summary>
    private List<ConsolidatedMaterialConstraint> GetConsolidatedMaterialConstraintsFromRation(Ration ration, bool isConcentrate)
    {
        var materialTypedIdsFilteredForCustomer = _selectedMaterialsByCustomerLookup[-1].ToList();

        if (ration.CustomerId != -1)
        {
            materialTypedIdsFilteredForCustomer = materialTypedIdsFilteredForCustomer.Concat(_selectedMaterialsByCustomerLookup[ration.CustomerId]).ToList();
        }

        return ration.ConsolidatedMaterialConstraints
            .Where(x => materialTypedIdsFilteredForCustomer.Contains(x.MaterialTypedId)
                        && x.IsConcentrate == isConcentrate)
            .ToList();
    }

    /// <summary>
    /// The snapshot is taken between computing the visual values and copying the ingredient
    /// settings, so it reflects the ration's own constraint rather than the copied one.
    /// </summary>
    private void InitializeConstraints(Ration ration, ConsolidatedMaterialConstraint useConstraintsOfIngredient, List<ConsolidatedMaterialConstraint> rationConsolidatedMaterialConstraints)
    {
        foreach (var constraint in rationConsolidatedMaterialConstraints)
        {
            UpdateVisualValuesOfConsolidatedConstraint(ration, constraint);

            _constraintSnapshotsByRowIdentifier.Add(
                new(ration.Id, constraint.MaterialTypedId),
                new ConstraintSnapshot(constraint).ToJson());

            ApplyConsolidatedConstraintsOfIngredient(useConstraintsOfIngredient, constraint, ration);
        }
    }

    /// <summary>
    /// The constraint type is copied along with the four values, and visual values are recomputed
    /// afterwards because the new type can change the factor. Marking the ration changed lets
    /// SaveChanges persist the copy even when the user edits nothing.
    /// </summary>
    private void ApplyConsolidatedConstraintsOfIngredient(ConsolidatedMaterialConstraint useConstraintsOfIngredient, ConsolidatedMaterialConstraint constraintToProcess, Ration ration)
    {
        if (useConstraintsOfIngredient is null)
        {
            return;
        }

        constraintToProcess.ConstraintTypeName = useConstraintsOfIngredient.ConstraintTypeName;
        constraintToProcess.Minimum = useConstraintsOfIngredient.Minimum;
        constraintToProcess.Maximum = useConstraintsOfIngredient.Maximum;
        constraintToProcess.LowerLimit = useConstraintsOfIngredient.LowerLimit;
        constraintToProcess.UpperLimit = useConstraintsOfIngredient.UpperLimit;

        UpdateVisualValuesOfConsolidatedConstraint(ration, constraintToProcess);

        ChangedRations.Add(ration.Id);
    }

    /// <summary>
    /// For example, a Minimum of 0.25 with a factor of 100 shows as 25; a null factor or null value
    /// gives a null visual value through lifted nullable arithmetic.
    /// </summary>
    private void UpdateVisualValuesOfConsolidatedConstraint(Ration ration, ConsolidatedMaterialConstraint constraintToProcess)
    {
        var factor = GetFactor(ration, constraintToProcess.ConstraintType);
        constraintToProcess.VisualMinimum = constraintToProcess.Minimum * factor;
        constraintToProcess.VisualMaximum = constraintToProcess.Maximum * factor;
        constraintToProcess.VisualLowerLimit = constraintToProcess.LowerLimit * factor;
        constraintToProcess.VisualUpperLimit = constraintToProcess.UpperLimit * factor;
    }

    /// <summary>
    /// The factor depends on the ration and the constraint type, and a reference value is converted
    /// from the base unit with the nutrient converter before use.
    /// </summary>
    private double? GetFactor(Ration ration, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
    {
        return FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(
            ration,
            ration,
            constraintType,
            value => FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(
                        ration,
                        _unitConverterNutrient,
                        value),
            _unitConverterComposition);
    }

    /// <summary>
    /// Changing the type keeps the numbers the user sees and rewrites the stored values under the
    /// new type's factor, e.g. a visual 25 under a new factor of 1 is stored as 25 instead of 0.25.
    /// </summary>
    public void SetConsolidatedMaterialConstraintType(int rationId, NorrorelTypedId materialTypedId, string constraintTypeName)
    {
        var ration = RationsLocalCache.GetValueForKey(rationId);
        var isConcentrate = ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations;

        var materialConstraint = ration.ConsolidatedMaterialConstraints.Find(materialTypedId.Id, isConcentrate);
        materialConstraint.ConstraintTypeName = constraintTypeName;

        var factor = GetFactor(ration, materialConstraint.ConstraintType);

        materialConstraint.Minimum = materialConstraint.VisualMinimum / factor;
        materialConstraint.Maximum = materialConstraint.VisualMaximum / factor;
        materialConstraint.LowerLimit = materialConstraint.VisualLowerLimit / factor;
        materialConstraint.UpperLimit = materialConstraint.VisualUpperLimit / factor;

        ChangedRations.Add(rationId);
    }

    /// <summary>
    /// Passes the call straight through to the private method and returns its task.
    /// </summary>
    public Task SetFormulaConsolidatedConstraintValueTask(string fieldName, List<RowCellValue> listRowCellArg)
    {
        return SetFormulaConsolidatedConstraintValue(fieldName, listRowCellArg);
    }

    /// <summary>
    /// Each cell is matched to its ration and material through the FormulaId and MaterialTypedId of
    /// one of the three row kinds, then the field named by fieldName is set.
    /// </summary>
    private async Task SetFormulaConsolidatedConstraintValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        foreach (var listRow in listRowCellArg)
        {
            var rationId = 0;
            NorrorelTypedId materialTypedId = null;

            if (listRow.CurrentRow is BatchProcessingRationChangeCompositionPerRationAndMaterialRow perRationAndMaterialRow)
            {
                rationId = perRationAndMaterialRow.FormulaId;
                materialTypedId = perRationAndMaterialRow.MaterialTypedId;
            }
            else if (listRow.CurrentRow is BatchProcessingRationChangeCompositionPerMaterialRow perMaterialRow)
            {
                rationId = perMaterialRow.FormulaId;
                materialTypedId = perMaterialRow.MaterialTypedId;
            }
            else if (listRow.CurrentRow is BatchProcessingRationChangeCompositionPerRationRow perRationRow)
            {
                rationId = perRationRow.FormulaId;
                materialTypedId = perRationRow.MaterialTypedId;
            }

            var ration = RationsLocalCache.GetValueForKey(rationId);
            var isConcentrate = ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations;
            var material = ration.ConsolidatedMaterialConstraints.Find(materialTypedId.Id, isConcentrate);

            // The visual value is stored as entered and the stored value is derived from it, e.g.
            // 30 with a factor of 100 is stored as 0.3.
            var numberValue = (double?)listRow.CellValue;

            var factor = GetFactor(ration, material.ConstraintType);

            switch (fieldName)
            {
                case nameof(ConsolidatedMaterialConstraint.VisualMinimum):
                    material.VisualMinimum = numberValue;
                    material.Minimum = numberValue / factor;
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualMaximum):
                    material.VisualMaximum = numberValue;
                    material.Maximum = numberValue / factor;
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualLowerLimit):
                    material.VisualLowerLimit = numberValue;
                    material.LowerLimit = numberValue / factor;
                    break;
                case nameof(ConsolidatedMaterialConstraint.VisualUpperLimit):
                    material.VisualUpperLimit = numberValue;
                    material.UpperLimit = numberValue / factor;
                    break;
                default:
                    // Cells processed before an unsupported field name keep their changes, because
                    // each cell is applied as the loop reaches it.
                    throw new Exception("Unsupported fieldName");
            }

            // The ration is marked even when the entered value equals the old one.
            ChangedRations.Add(rationId);
        }
        // All work above runs synchronously; this only lets the method return an already completed
        // task.
        await Task.CompletedTask;
    }

    public async Task<bool> SaveChanges()
    {
        // Only rations from the current cache are considered, so marks for rations outside the
        // latest load are ignored.
        var rationsToSave = RationsLocalCache.Values.Where(r => ChangedRations.Contains(r.Id)).ToList();
        return await RationChangeCompositionDataHelper.SaveChanges(rationsToSave, _bestmixSharedBusinessServices, true);
    }
}
