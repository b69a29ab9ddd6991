/*
 * Loads the selected coefficient sets and coefficients and turns them into two grid row layouts:
 * one row per set with a value per coefficient, and one row per set-and-coefficient pair. Values
 * are stored in base units and shown in the unit system, so the unit converter built during
 * loading is held in a field and reused when saving. SaveCoefficientValues therefore needs
 * GetCoefficientValuesRows to have run first on the same instance. Saving reloads each set,
 * converts edited values back to base units and saves the whole set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.CoefficientSet;

public class BatchProcessingCoefficientSetHelper
{
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
    private readonly int _numberOfDecimals;
    /// <summary>
    /// Built in GetCoefficientValuesRows and read by both recalculation and saving; it stays null
    /// until loading has run.
    /// </summary>
    private UnitConverterCoefficient? _unitCalculator;
    private List<Bestmix.Domain.DomainObjects.CoefficientSet> _coefficientSets = new();
    private readonly ViewModelBase _viewModelBase;

    /// <summary>
    /// The framework services are wrapped in the Bestmix variant so that the Bestmix functions and
    /// the unit converter factory can use them.
    /// </summary>
    public BatchProcessingCoefficientSetHelper(ViewModelBase viewModelBase, ISharedBusinessServices sharedBusinessServices, int numberOfDecimals)
    {
        _viewModelBase = viewModelBase;
        _sharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _numberOfDecimals = numberOfDecimals;
    }

    /// <summary>
    /// The ids of the sets come from ObjectCollection1 and the ids of the coefficients from
    /// ObjectCollection2. With 2 sets and 3 coefficients, this returns 2 set rows of 3 values each
    /// and 6 coefficient rows, grouped by coefficient.
    /// </summary>
    public async Task<(List<CoefficientValuesPerCoefficientSetRow> rowsPerCoefficientSet, List<CoefficientValuesPerCoefficientRow> rowsPerCoefficient)> GetCoefficientValuesRows(Configuration configuration)
    {
        _unitCalculator = await UnitConverterFactory.BuildUnitCoefficientConverter(_sharedBusinessServices);

        var coefficientSetIds = configuration.Selections.ObjectCollection1.EntityIds;
        var functionArgument = new FunctionArgument().WithIntList(coefficientSetIds);
        var functionResult = await _sharedBusinessServices.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Bestmix.Domain.DomainObjects.CoefficientSet(), functionArgument);
        _coefficientSets = functionResult.Result.Json.FromJson<List<Bestmix.Domain.DomainObjects.CoefficientSet>>();

        var coefficientIds = configuration.Selections.ObjectCollection2.EntityIds;
        functionArgument = new FunctionArgument().WithIntList(coefficientIds);
        functionResult = await _sharedBusinessServices.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Bestmix.Domain.DomainObjects.Coefficient(), functionArgument);
        var coefficients = functionResult.Result.Json.FromJson<List<Bestmix.Domain.DomainObjects.Coefficient>>();


        var rowsPerCoefficientSet = new List<CoefficientValuesPerCoefficientSetRow>();
        var rowsPerCoefficient = new List<CoefficientValuesPerCoefficientRow>();

        var folders = await _viewModelBase.ApiClient.GetListObjects<ListFolder>();
        // ToDictionary throws if two folders share an id; a set whose folder is not found gets an
        // empty folder text.
        Dictionary<int, ListFolder> foldersDictionary = folders.ToDictionary(x => x.Id);

        // The inner dictionaries hold the same value objects that RecalculateCoefficientValues
        // updates, so VisualValue read through them reflects the conversion. A duplicate set id,
        // or a coefficient listed twice in one set, makes this throw.
        var coefficientSetCoefficientValuesDictionary = _coefficientSets.ToDictionary(cs => cs.Id, cs => cs.CoefficientValues.ToDictionary(cv => cv.CoefficientId));
        foreach (var coefficientSet in _coefficientSets)
        {
            // Must run before the inner loop reads VisualValue; the second loop below also relies
            // on this having run for every set.
            RecalculateCoefficientValues(coefficientSet);
            var rowPerCoefficientSet = new CoefficientValuesPerCoefficientSetRow
            {
                CoefficientSetId = coefficientSet.Id,
                CoefficientSetCode = coefficientSet.Code,
                CoefficientSetDescription = coefficientSet.DescriptionOrNoDescription,
                CoefficientSetExtendedDescription = coefficientSet.ExtendedDescriptionText,
                CoefficientSetFolderDisplayValue = foldersDictionary.GetValueOrDefault(coefficientSet.FolderId)?.DisplayValue ?? "",
            };
            foreach (var coefficient in coefficients)
            {
                // A coefficient with no value in this set gives null here, so the cell gets a null
                // VisualValue and shows as empty.
                var coefficientValue = coefficientSetCoefficientValuesDictionary[coefficientSet.Id].GetValueOrDefault(coefficient.Id);
                var coefficientDisplayValue = new CoefficientValuesPerCoefficientSetRow.CoefficientDisplayValue
                {
                    CoefficientId = coefficient.Id,
                    VisualValue = coefficientValue?.VisualValue,
                    NumberOfDecimals = _numberOfDecimals
                };
                rowPerCoefficientSet.ValuesByCoefficient.Add(coefficient.Id, coefficientDisplayValue);
            }
            
            rowsPerCoefficientSet.Add(rowPerCoefficientSet);
        }

        // The loops are nested in the opposite order to the first pass, so the rows for each
        // coefficient stay together across all sets.
        foreach (var coefficient in coefficients)
        {
            foreach (var coefficientSet in _coefficientSets)
            {
                var coefficientValue = coefficientSetCoefficientValuesDictionary[coefficientSet.Id].GetValueOrDefault(coefficient.Id);
                var rowPerCoefficient = new CoefficientValuesPerCoefficientRow
                {
                    CoefficientSetId = coefficientSet.Id,
                    CoefficientId = coefficient.Id,
                    VisualValue = coefficientValue?.VisualValue,
                    NumberOfDecimals = _numberOfDecimals,

                    CoefficientSetCode = coefficientSet.Code,
                    CoefficientSetDescription = coefficientSet.DescriptionOrNoDescription,
                    CoefficientSetExtendedDescription = coefficientSet.ExtendedDescriptionText,
                    CoefficientSetFolderDisplayValue = foldersDictionary.GetValueOrDefault(coefficientSet.FolderId)?.DisplayValue ?? "",
                };
                rowsPerCoefficient.Add(rowPerCoefficient);
            }
        }
        return (rowsPerCoefficientSet, rowsPerCoefficient);
    }

    /// <summary>
    /// Overwrites VisualValue on each value of the entity in place, converting the stored base
    /// value into the unit system for that coefficient.
    /// </summary>
    private void RecalculateCoefficientValues(Bestmix.Domain.DomainObjects.CoefficientSet entity)
    {
        foreach (var coefficientValue in entity.CoefficientValues)
        {
            coefficientValue.VisualValue = _unitCalculator.ConvertValueFromBaseToUnitSystem(coefficientValue.Value, coefficientValue.CoefficientId, true);
        }
    }

    /// <summary>
    /// Each row becomes its own fetch and save, and a row is saved even when none of its values
    /// changed.
    /// </summary>
    public async Task SaveCoefficientValues(List<CoefficientValuesPerCoefficientSetRow> rowsToSave)
    {
        foreach (var row in rowsToSave)
        {
            var functionResult = await _sharedBusinessServices.ExecuteFunction(NorrorelApiFunction.GetById, new Bestmix.Domain.DomainObjects.CoefficientSet(), new FunctionArgument().WithInt(row.CoefficientSetId));
            var coefficientSet = functionResult.Result.Json.FromJson<Bestmix.Domain.DomainObjects.CoefficientSet>();
            foreach (var update in row.ValuesByCoefficient.Values)
            {
                var value = update.VisualValue;
                // A cleared cell is skipped, so the stored value stays as it was.
                if (!value.HasValue)
                    continue;

                // Looks up the value by the coefficient id as a string key; the set is the freshly
                // fetched copy, not the one shown in the grid.
                var coefficientValue = coefficientSet.CoefficientValues.GetByDomainKey(update.CoefficientId.ToString());

                var originalValue = coefficientValue.Value;

                // An entered value equal to the VisualValue on the fetched entity is not
                // converted.
                if (value == coefficientValue.VisualValue)
                    continue;
                
                coefficientValue.Value = _unitCalculator.ConvertValueFromUnitSystemToBase(value, update.CoefficientId);

                // The change is registered only when the converted base value really differs, and
                // the registration carries the old base value.
                if (coefficientValue.Value != originalValue)
                    coefficientValue.RegisterChangedInPropertyBag(originalValue);
            }

            
            await _viewModelBase.ApiClient.Save(coefficientSet);
        }
    }
}
