/*
 * Loads the rations chosen for a batch composition change, optionally appends selected materials
 * to them, and prepares grid rows for editing their material constraints, then writes edits back
 * and saves the rations that changed. GetCompositionRows resets the per-call state and fetches
 * data through RationChangeCompositionDataHelper. For each ration it optionally adds materials,
 * fills display values, snapshots each constraint and copies an ingredient's settings, then builds
 * the rows. The setters and SaveChanges work on RationsLocalCache, so they need a prior
 * row-building call. Stored limits and their Visual counterparts differ by one factor per ration
 * and constraint type, applied in both directions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalveTix.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using AutoMapper;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Jaldatia.Launcher.Shared;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Holds one batch edit session. The loaded rations, the changed ration ids and the constraint
/// snapshots are replaced on each row-building call, while the unit converters are built once and
/// kept.
/// </summary>
public class BatchProcessingRationChangeCompositionHelper
{
    private readonly Business.SharedFunctionExecutors.BestmixSharedBusinessServices
        _bestmixSharedBusinessServices;

    private readonly Domain.Helpers.WorkingDataSet _wds;
    private readonly Business.Helpers.FormulaHelper _formulaHelper;

    /// <summary>
    /// Rations of the current session keyed by ration id. It is filled only at the end of
    /// GetCompositionRows, so it is empty until the first call.
    /// </summary>
    private Dictionary<int, Bestmix.Domain.DomainObjects.Formulas.Ration> RationsLocalCache { get; set; }

    /// <summary>
    /// Ids of rations that received new materials, copied ingredient settings or grid edits, and
    /// only these rations are passed on by SaveChanges. As a set it counts repeated edits of one
    /// ration once.
    /// </summary>
    private HashSet<int> ChangedRations { get; set; }
    /// <summary>
    /// JSON snapshot of each edited constraint, keyed by ration id and material. Each one is taken
    /// before any ingredient settings are copied onto the constraint and is handed to the row
    /// builder.
    /// </summary>
    private readonly Dictionary<(int rationId, NorrorelTypedId materialTypedId), string> _constraintSnapshotsByRowIdentifier;

    private UnitConverterComposition _unitConverterComposition;
    private UnitConverterNutrient _unitConverterNutrient;
    /// <summary>
    /// Selected materials grouped by customer id. Key -1 holds materials offered to every ration,
    /// and a missing key yields an empty sequence rather than an error.
    /// </summary>
    private ILookup<int, NorrorelTypedId> _selectedMaterialsByCustomerLookup;
    private string _targetCompositionTypeName;

    /// <summary>
    /// Combined with Ration.FormulateAsConcentrate, this decides whether a ration's concentrate
    /// sub-formula or its main constraint list is edited.
    /// </summary>
    private bool IsConcentrateForConcentrateRations
    {
        get
        {
            return _targetCompositionTypeName == BestmixConcentratedRationType.Concentrate.Name;
        }
    }


    /// <summary>
    /// Builds the business services wrapper, then the formula helper and working data set on top of
    /// it. The caches start empty until rows are built.
    /// </summary>
    public BatchProcessingRationChangeCompositionHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _bestmixSharedBusinessServices = new(sharedBusinessServices);

        _formulaHelper = new(_bestmixSharedBusinessServices);

        _wds = new(_bestmixSharedBusinessServices.Context);
        _constraintSnapshotsByRowIdentifier = [];

        RationsLocalCache = [];

        ChangedRations = [];
    }

    /// <summary>
    /// This method prepares all required information to display the contents of the ration composition popup
    /// </summary>
    public async Task<BatchProcessingRationChangeCompositionRows> GetRationCompositionRows(string defaultAbsoluteConstraintTypeName,
        string defaultConcentrateConstraintTypeName, string defaultPercentualConstraintTypeName,
        List<NorrorelTypedId> selectedMaterials, List<ListRation> listRations,
        BestmixConcentratedRationType targetCompositionType, int? useConstraintsOfIngredientId,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper)
    {
        // Passes null for the product master map. With addNewMaterials false, AddNewMaterials, the
        // only reader of that map, is not called.
        return await GetCompositionRows(false, defaultAbsoluteConstraintTypeName, defaultConcentrateConstraintTypeName,
            defaultPercentualConstraintTypeName, selectedMaterials, null, listRations, targetCompositionType,
            useConstraintsOfIngredientId, formulaTranslatedEnumHelper, formulaTranslatedInPercentEnumHelper);
    }

    /// <summary>
    /// This method prepares all required information to display the contents of the ration composition popup but it also adds new materials to the ration
    /// </summary>
    public async Task<BatchProcessingRationChangeCompositionRows> GetRationCompositionRowsWithAddedMaterials(
        string defaultAbsoluteConstraintTypeName, string defaultConcentrateConstraintTypeName,
        string defaultPercentualConstraintTypeName,
        List<NorrorelTypedId> selectedMaterials, Dictionary<int, int> productmasterIdByActiveProductId, List<ListRation> listRations,
        BestmixConcentratedRationType targetCompositionType, int? useConstraintsOfIngredientId,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper)
    {
        // The map from active product id to product master id keeps a product out of a ration
        // whose concentrate recipe already carries the same product master.
        return await GetCompositionRows(true, defaultAbsoluteConstraintTypeName, defaultConcentrateConstraintTypeName,
            defaultPercentualConstraintTypeName, selectedMaterials, productmasterIdByActiveProductId, listRations,
            targetCompositionType, useConstraintsOfIngredientId, formulaTranslatedEnumHelper,
            formulaTranslatedInPercentEnumHelper);
    }

    /// <summary>
    /// Common part for the two public methods that prepare the grid contents
    /// </summary>
    private async Task<BatchProcessingRationChangeCompositionRows> GetCompositionRows(bool addNewMaterials,
        string defaultAbsoluteConstraintTypeName, string defaultConcentrateConstraintTypeName,
        string defaultPercentualConstraintTypeName,
        List<NorrorelTypedId> selectedMaterials, Dictionary<int, int> productmasterIdByActiveProductId, List<ListRation> listRations,
        BestmixConcentratedRationType targetCompositionType, int? useConstraintsOfIngredientId,
        FormulaTranslatedEnumHelper formulaTranslatedEnumHelper,
        FormulaTranslatedEnumHelper formulaTranslatedInPercentEnumHelper)
    {
        // Clears state from a previous call so that snapshots, cached rations and changed ids
        // describe only the rations loaded now. Without this, adding a snapshot key from the
        // earlier call again would make Dictionary.Add throw.
        _constraintSnapshotsByRowIdentifier.Clear();
        RationsLocalCache.Clear();
        ChangedRations.Clear();

        // The converters are built on the first call only and reused on later calls.
        _unitConverterComposition ??=
            await UnitConverterFactory.BuildUnitCompositionConverter(_bestmixSharedBusinessServices);
        _unitConverterNutrient ??=
            await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

        // This is set before the loop because IsConcentrateForConcentrateRations depends on it,
        // and that is read for every ration and later by the setters.
        _targetCompositionTypeName = targetCompositionType?.Name;

        var changeCompositionData =
            await RationChangeCompositionDataHelper.PrepareAndFetchData(selectedMaterials, listRations,
                _bestmixSharedBusinessServices, _formulaHelper, addNewMaterials);

        _selectedMaterialsByCustomerLookup = changeCompositionData.SelectedMaterialsByCustomerLookup;

        var rations = changeCompositionData.Rations;

        // Collects, per ration id, the materials appended by AddNewMaterials, which are handed to
        // the row builder.
        var newMaterialsAddedToRationCompositionByRation = new ConcurrentDictionary<int, List<NorrorelTypedId>>();

        foreach (var ration in rations)
        {
            // A ration is edited through its concentrate sub-formula only when it is formulated as
            // concentrate and the target type is Concentrate. Otherwise its main constraints are
            // used.
            var isConcentrate = ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations;

            if (addNewMaterials)
            {
                AddNewMaterials(ration, isConcentrate, defaultAbsoluteConstraintTypeName,
                    defaultConcentrateConstraintTypeName, defaultPercentualConstraintTypeName,
                    newMaterialsAddedToRationCompositionByRation, changeCompositionData.ProductMasterIdsByConcentrateRecipeId, productmasterIdByActiveProductId);
            }

            // Materials are added first so that GetMaterialConstraintsFromRation below also picks
            // up the new constraints. This gives them display values, snapshots and any copied
            // ingredient settings.
            var useConstraintsOfIngredient =
                GetUseConstraintsOfIngredient(ration, isConcentrate, useConstraintsOfIngredientId);

            var rationMaterialConstraints = GetMaterialConstraintsFromRation(ration, isConcentrate);

            InitializeConstraints(ration, useConstraintsOfIngredient, rationMaterialConstraints);
        }

        // Built only after the loop, so the setters see the rations with their additions.
        // Duplicate ration ids would make ToDictionary throw.
        RationsLocalCache = rations.ToDictionary(r => r.Id);

        return RationChangeCompositionRowBuilder.BuildMaterialRows(selectedMaterials, rations,
            IsConcentrateForConcentrateRations, formulaTranslatedEnumHelper, formulaTranslatedInPercentEnumHelper,
            newMaterialsAddedToRationCompositionByRation, _constraintSnapshotsByRowIdentifier,
            defaultAbsoluteConstraintTypeName, defaultPercentualConstraintTypeName, defaultConcentrateConstraintTypeName,
            _bestmixSharedBusinessServices);
    }

    /// <summary>
    /// Appends each selected material the ration lacks as a used constraint, numbered after the
    /// highest existing sequence. The ration is recorded as changed when anything was added.
    /// </summary>
    private void AddNewMaterials(
        Bestmix.Domain.DomainObjects.Formulas.Ration ration, bool isConcentrate, string defaultAbsoluteConstraintTypeName,
        string defaultConcentrateConstraintTypeName, string defaultPercentualConstraintTypeName,
        ConcurrentDictionary<int, List<NorrorelTypedId>> newMaterialsAddedToRationCompositionByRation,
        Dictionary<int, List<int>> productMasterIdsByConcentrateRecipeId, Dictionary<int, int> productmasterIdByActiveProductId)
    {
        // Example: a non-concentrate ration with absolute composition starts with the default
        // absolute type, and a percentual one with the default percentual type. A concentrate
        // always starts with the concentrate default, and the helper check below then returns the
        // name actually used.
        var constraintTypeName = isConcentrate
            ? defaultConcentrateConstraintTypeName
            : ration.HasAbsoluteComposition
                ? defaultAbsoluteConstraintTypeName
                : defaultPercentualConstraintTypeName;

        constraintTypeName =
            _formulaHelper.CheckDefaultConstraintTypeName(constraintTypeName, ration, isConcentrate, ration);

        // Materials under key -1 apply to every ration. A ration with its own customer also gets
        // that customer's materials.
        var materialTypedIdsFilteredForCustomer = _selectedMaterialsByCustomerLookup[-1].ToList();

        if (ration.CustomerId != -1)
        {
            materialTypedIdsFilteredForCustomer = materialTypedIdsFilteredForCustomer
                .Concat(_selectedMaterialsByCustomerLookup[ration.CustomerId]).ToList();
        }

        // Existing sequences 3 and 7 give 7, so new constraints get 8, 9 and so on. With no
        // constraints, DefaultIfEmpty supplies the type's default value as the start.
        var sequence = ration.MaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max();

		List<MaterialConstraint> newConstraints = [];

		HashSet<int> productmasterIds = [];

		// Product master ids of the ration's concentrate recipe. An empty set lets every material
		// through the product master filter below.
		if (ration.ConcentrateRecipeId is not null)
		{
			productmasterIds = productMasterIdsByConcentrateRecipeId.GetValueOrDefault((int)ration.ConcentrateRecipeId)?.ToHashSet() ?? [];
		}

		// First throws InvalidOperationException if the ration has no concentrate sub-formula. A
		// material counts as present only among sub-formula constraints flagged as concentrate
		// here, and only among unflagged constraints in the main list below.
		if (isConcentrate)
        {
			// Add to the concentrate rather to the main ration!!!
			var dummyForConcentrate = ration.IncludedSubFormulas.First(x => x.IsConcentrate);
			// Sequence is incremented inside Select, which ToList runs once in list order, so each
			// new constraint gets the next number.
			newConstraints = materialTypedIdsFilteredForCustomer.Where(x => 
                !dummyForConcentrate.MaterialConstraints.Any(y => y.MaterialTypedId == x && y.IsConcentrate) 
                && IsProductMasterIdAllowedForConcentrate(x))
                .Select(x => new MaterialConstraint(x, true) {
                    Use = true,
                    Sequence = ++sequence,
                    ConstraintTypeName = constraintTypeName,
                    IsActiveProduct = x.DomainTypeName == BestmixDomainType.Product.Name
                }).ToList();
            dummyForConcentrate.MaterialConstraints.AddRange(newConstraints);
        }
        else
        {
			// The same product master filter applies here, so a product is also skipped in the
			// main composition when its master is in the concentrate recipe.
			newConstraints = materialTypedIdsFilteredForCustomer.Where(x =>
				!ration.MaterialConstraints.Any(y => y.MaterialTypedId == x && !y.IsConcentrate)
                && IsProductMasterIdAllowedForConcentrate(x)
			).Select(x => new MaterialConstraint(x, false) {
                Use = true,
                Sequence = ++sequence,
                ConstraintTypeName = constraintTypeName,
                IsActiveProduct = x.DomainTypeName == BestmixDomainType.Product.Name
            }).ToList();
            ration.MaterialConstraints.AddRange(newConstraints);
        }

        // TryAdd keeps the first list if the same ration id comes again.
        if (newConstraints.Any())
        {
            newMaterialsAddedToRationCompositionByRation.TryAdd(ration.Id, newConstraints.Select(x => x.MaterialTypedId).ToList());
            ChangedRations.Add(ration.Id);
        }

		// Returns true for non-products or when the recipe has no product masters. Otherwise it
		// returns false when the product's master id is in the recipe set. An unmapped product is
		// looked up as master id 0.
		bool IsProductMasterIdAllowedForConcentrate(NorrorelTypedId materialTypedId)
		{
			if(productmasterIds.IsNullOrEmpty() || materialTypedId.DomainTypeName != BestmixDomainType.Product.Name)
			{
				return true;
			}

            var productmasterId = productmasterIdByActiveProductId.GetValueOrDefault(materialTypedId.Id);

			return !productmasterIds.Contains(productmasterId);
		}
	}

    /// <summary>
    /// Returns null when no ingredient was chosen. Otherwise it returns whatever Find yields for
    /// that ingredient in the same composition that is being edited for this ration.
    /// </summary>
    private static MaterialConstraint GetUseConstraintsOfIngredient(Bestmix.Domain.DomainObjects.Formulas.Ration ration, bool isConcentrate, int? useConstraintsOfIngredientId)
    {
        if (!useConstraintsOfIngredientId.HasValue)
        {
            return null;
        }

        MaterialConstraint useConstraintsOfIngredient;
        if (isConcentrate)
        {
            useConstraintsOfIngredient = ration.IncludedSubFormulas.First(x => x.IsConcentrate)
                .MaterialConstraints
                .Find(NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, useConstraintsOfIngredientId.Value), true);
        }
        else
        {
            useConstraintsOfIngredient = ration.MaterialConstraints.Find(NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, useConstraintsOfIngredientId.Value));
        }

        return useConstraintsOfIngredient;
    }

    /// <summary>
    /// Returns the ration's constraints for the selected materials visible to its customer. The
    /// concentrate branch keeps every matching sub-formula constraint, while the main branch drops
    /// those flagged as concentrate.
    /// </summary>
    private List<MaterialConstraint> GetMaterialConstraintsFromRation(Bestmix.Domain.DomainObjects.Formulas.Ration ration, bool isConcentrate)
    {
        var materialTypedIdsFilteredForCustomer = _selectedMaterialsByCustomerLookup[-1].ToList();

        if (ration.CustomerId != -1)
        {
            materialTypedIdsFilteredForCustomer = materialTypedIdsFilteredForCustomer
                .Concat(_selectedMaterialsByCustomerLookup[ration.CustomerId]).ToList();
        }

        List<MaterialConstraint> rationMaterialConstraints;
        if (isConcentrate)
        {
            rationMaterialConstraints = ration.IncludedSubFormulas.First(x => x.IsConcentrate).MaterialConstraints
                .Where(x => materialTypedIdsFilteredForCustomer.Contains(x.MaterialTypedId)).ToList();
        }
        else
        {
            rationMaterialConstraints = ration.MaterialConstraints
                .Where(x => !x.IsConcentrate && materialTypedIdsFilteredForCustomer.Contains(x.MaterialTypedId)).ToList();
        }

        return rationMaterialConstraints;
    }

    private void InitializeConstraints(Bestmix.Domain.DomainObjects.Formulas.Ration ration,
        MaterialConstraint useConstraintsOfIngredient,
        List<MaterialConstraint> rationMaterialConstraints)
    {
        foreach (var constraintToProcess in rationMaterialConstraints)
        {
            // NOTE: the factor of MaterialConstraintFactorApplied100 is applied to the VisualXXXX values.
            UpdateVisualValuesOfComposition(ration, constraintToProcess);

            // The snapshot is taken after display values are filled but before ingredient settings
            // are copied, so it records the constraint as loaded. Dictionary.Add throws if one
            // material appears twice in a ration's list.
            _constraintSnapshotsByRowIdentifier.Add((ration.Id, constraintToProcess.MaterialTypedId),
                new ConstraintSnapshot(constraintToProcess).ToJson());

            ApplyConstraintsOfIngredient(useConstraintsOfIngredient, constraintToProcess, ration);
        }
    }

    /// <summary>
    /// This method applies the constraints setting values of the selected ingredient to the given material in the formulation.
    /// </summary>
    private void ApplyConstraintsOfIngredient(MaterialConstraint useConstraintsOfIngredient,
        MaterialConstraint constraintToProcess, Bestmix.Domain.DomainObjects.Formulas.Ration ration)
    {
        // Copies the type, use flag and four limits but keeps root minimum and maximum. All
        // display values are then recomputed, because the new type can change the factor.
        if (useConstraintsOfIngredient != null)
        {
            constraintToProcess.ConstraintTypeName = useConstraintsOfIngredient.ConstraintTypeName;
            constraintToProcess.Use = useConstraintsOfIngredient.Use;
            constraintToProcess.Minimum = useConstraintsOfIngredient.Minimum;
            constraintToProcess.Maximum = useConstraintsOfIngredient.Maximum;
            constraintToProcess.LowerLimit = useConstraintsOfIngredient.LowerLimit;
            constraintToProcess.UpperLimit = useConstraintsOfIngredient.UpperLimit;

            UpdateVisualValuesOfComposition(ration, constraintToProcess);

            ChangedRations.Add(ration.Id);
        }
    }

    /// <summary>
    /// It calculates the visual values of the composition applying the apply100 also in the values
    /// </summary>
    private void UpdateVisualValuesOfComposition(Bestmix.Domain.DomainObjects.Formulas.Ration ration,
        MaterialConstraint constraintToProcess)
    {
        // Each Visual value is the stored value times one factor, and a null stored value stays
        // null.
        var factorApplied = MaterialConstraintFactorApplied100(ration, constraintToProcess.ConstraintType);

        constraintToProcess.VisualMinimum = constraintToProcess.Minimum * factorApplied;

        constraintToProcess.VisualMaximum = constraintToProcess.Maximum * factorApplied;

        constraintToProcess.VisualLowerLimit = constraintToProcess.LowerLimit * factorApplied;

        constraintToProcess.VisualUpperLimit = constraintToProcess.UpperLimit * factorApplied;

        constraintToProcess.VisualRootMinimum = constraintToProcess.RootMinimum * factorApplied;

        constraintToProcess.VisualRootMaximum = constraintToProcess.RootMaximum * factorApplied;
    }

    /// <summary>
    /// Example: with factor 1, an absolute or dry matter type and ApplyFactor100ToComposition set,
    /// the result is 100, so a stored 0.05 shows as 5. With the flag off the factor stays 1.
    /// </summary>
    private double MaterialConstraintFactorApplied100(Bestmix.Domain.DomainObjects.Formulas.Ration ration, BestmixFormulaMaterialConstraintType constraintType)
    {
        var factor = MaterialConstraintFactor(ration, constraintType);

        var application = constraintType.IsAbsOrDmConstraint();

        return ApplyFactor100(ration.ApplyFactor100ToComposition, factor, application) ?? 1;
    }

    /// <summary>
    /// This method applies the factor 100 multiplication to the value (if ApplyFactor100ToComposition configuration is set).
    /// </summary>
    private double? ApplyFactor100(bool applyFactor100ToComposition, double? visualAmount, bool apply = true)
    {
        // Multiplies only when all three conditions hold. Otherwise the amount comes back
        // unchanged, including null.
        if (apply && visualAmount != null && applyFactor100ToComposition)
        {
            visualAmount = visualAmount * 100;
        }

        return visualAmount;
    }

    private double MaterialConstraintFactor(Bestmix.Domain.DomainObjects.Formulas.Ration ration,
        BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType)
    {
        // Picks the concentrate sub-formula under the same rule as isConcentrate, so IsPercentual
        // and the display factor come from the composition being edited. Reference value
        // conversion still uses the ration itself.
        var formula =
            (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
                ? ration.IncludedSubFormulas
                    .First(x => x.IsConcentrate).Cast<Formula>()
                : ration;

        return FormulaCompositionDisplayHelper.MaterialConstraintFactor(bestmixFormulaMaterialConstraintType, (value) =>
            FormulaCompositionDisplayHelper.ConvertReferenceValueFromBase(ration, _unitConverterNutrient,
                value), () =>
            formula.IsPercentual, () =>
            FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(ration, formula),
            _unitConverterComposition);
    }

    /// <summary>
    /// Changes a constraint's type while keeping the numbers the user sees. The Visual values stay
    /// and the stored values are recomputed with the new type's factor.
    /// </summary>
    public void SetMaterialConstraintType(int rationId, NorrorelTypedId materialTypedId, string constraintTypeName)
    {
        var ration = RationsLocalCache.GetValueForKey(rationId);

        MaterialConstraint materialConstraint = null;
        // Concentrate constraints are matched by material id or CloneFromId, together with type
        // name and the concentrate flag. A material without a constraint is ignored and the ration
        // is not marked changed.
        if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
        {
            materialConstraint = ration.IncludedSubFormulas.First(x => x.IsConcentrate)
                .MaterialConstraints.FirstOrDefault(p =>
                    (p.Id == materialTypedId.Id || p.CloneFromId == materialTypedId.Id) &&
                    p.MaterialTypeName == materialTypedId.DomainTypeName && p.IsConcentrate);
        }
        else
        {
            materialConstraint = ration.MaterialConstraints.Find(materialTypedId);
        }

        if (materialConstraint == null)
        {
            return;
        }

        materialConstraint.ConstraintTypeName = constraintTypeName;

        // Example: a visual minimum of 5 under a type with factor 100 was stored as 0.05. After
        // switching to a type with factor 1, it is stored as 5.
        var factorApplied = MaterialConstraintFactorApplied100(ration, materialConstraint.ConstraintType);

        materialConstraint.Minimum = materialConstraint.VisualMinimum / factorApplied;

        materialConstraint.Maximum = materialConstraint.VisualMaximum / factorApplied;

        materialConstraint.LowerLimit = materialConstraint.VisualLowerLimit / factorApplied;

        materialConstraint.UpperLimit = materialConstraint.VisualUpperLimit / factorApplied;

        materialConstraint.RootMinimum = materialConstraint.VisualRootMinimum / factorApplied;

        materialConstraint.RootMaximum = materialConstraint.VisualRootMaximum / factorApplied;

        ChangedRations.Add(rationId);
    }

    /// <summary>
    /// Set the formula material contents. This is a simple method that doesn't update the visuals!
    /// </summary>
    public Task SetFormulaMaterialValueTask(string fieldName, List<RowCellValue> listRowCellArg)
    {
        return SetFormulaMaterialValue(fieldName, listRowCellArg);
    }

    private async Task SetFormulaMaterialValue(string fieldName, List<RowCellValue> listRowCellArg)
    {
        foreach (var rowCellArg in listRowCellArg)
        {
            var formulaId = 0;
            NorrorelTypedId materialTypedId = null;
            // All three row kinds supply FormulaId and MaterialTypedId. A row of any other kind
            // leaves id 0 and a null material.
            if (rowCellArg.CurrentRow is BatchProcessingRationChangeCompositionPerRationAndMaterialRow row)
            {
                formulaId = row.FormulaId;
                materialTypedId = row.MaterialTypedId;
            }
            else if(rowCellArg.CurrentRow is BatchProcessingRationChangeCompositionPerMaterialRow materialRow)
            {
                formulaId = materialRow.FormulaId;
                materialTypedId = materialRow.MaterialTypedId;
            }
            else if (rowCellArg.CurrentRow is BatchProcessingRationChangeCompositionPerRationRow rationRow)
            {
                formulaId = rationRow.FormulaId;
                materialTypedId = rationRow.MaterialTypedId;
            }

            var ration = RationsLocalCache.GetValueForKey(formulaId);

            MaterialConstraint materialConstraint = null;
            if (ration.FormulateAsConcentrate && IsConcentrateForConcentrateRations)
            {
                materialConstraint = ration.IncludedSubFormulas.First(x => x.IsConcentrate)
                    .MaterialConstraints.FirstOrDefault(p =>
                        (p.Id == materialTypedId.Id || p.CloneFromId == materialTypedId.Id) &&
                        p.MaterialTypeName == materialTypedId.DomainTypeName && p.IsConcentrate);
            }
            else
            {
                materialConstraint = ration.MaterialConstraints.Find(materialTypedId);
            }

            // Rows whose material has no constraint in the ration are skipped without marking the
            // ration changed.
            if (materialConstraint == null)
            {
                continue;
            }

            {
                var cellValue = rowCellArg.CellValue;
                // Example: entering 5 with factor 100 stores 0.05, and a null cell stores null in
                // both fields.
                var factorApplied = MaterialConstraintFactorApplied100(ration, materialConstraint.ConstraintType);
                switch (fieldName)
                {
                    case nameof(MaterialConstraint.VisualMinimum):
                        materialConstraint.VisualMinimum = (double?)cellValue;
                        materialConstraint.Minimum = (double?)cellValue / factorApplied;
                        break;

                    case nameof(MaterialConstraint.VisualMaximum):
                        materialConstraint.VisualMaximum = (double?)cellValue;
                        materialConstraint.Maximum = (double?)cellValue / factorApplied;
                        break;

                    case nameof(MaterialConstraint.VisualLowerLimit):
                        materialConstraint.VisualLowerLimit = (double?)cellValue;
                        materialConstraint.LowerLimit = (double?)cellValue / factorApplied;
                        break;

                    case nameof(MaterialConstraint.VisualUpperLimit):
                        materialConstraint.VisualUpperLimit = (double?)cellValue;
                        materialConstraint.UpperLimit = (double?)cellValue / factorApplied;
                        break;

                    // Use is unboxed directly, so the cell must hold a bool.
                    case nameof(MaterialConstraint.Use):
                        materialConstraint.Use = (bool)cellValue;
                        break;
                    // Reached only for a row whose constraint was found. Rows updated earlier in
                    // the list keep their new values.
                    default:
                        throw new Exception("Unsupported fieldName");
                }

                ChangedRations.Add(formulaId);
            }
        }

        // Nothing above awaits, so the returned task completes synchronously.
        await Task.CompletedTask;
    }

    /// <summary>
    /// This method saves the changes made to the rations loaded in RationsLocalCache if they have made any changes to them.
    /// </summary>
    public async Task<bool> SaveChanges(bool recalculateAnalysisValues)
    {
        // Only rations whose id is in ChangedRations are passed to the save helper, and its result
        // is returned as is.
        return await RationChangeCompositionDataHelper.SaveChanges(RationsLocalCache.Values.Where(r => ChangedRations.Contains(r.Id)).ToList(),
            _bestmixSharedBusinessServices,
            recalculateAnalysisValues);
    }
}
