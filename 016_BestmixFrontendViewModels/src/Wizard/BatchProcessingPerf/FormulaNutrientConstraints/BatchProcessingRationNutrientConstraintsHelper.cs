/*
 * Loads, imports and saves ration nutrient constraint rows for a batch processing wizard, doing
 * all data work through shared business service API functions. GetRationNutrientConstraintRows
 * builds the nutrient unit converter and fetches rows for the configuration's selected entity ids
 * and the chosen nutrients. ImportNutrientConstraints then overwrites the visual values of
 * matching rows from an Excel file, converting each value with that converter. SaveChanges sends
 * back only the rows flagged as changed. Import needs a completed load first, because the
 * converter field is assigned only during loading.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.SharedFunctions;
using Autofac;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import.ImportNutrientConstraintsFromExcelHelper;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    public class BatchProcessingRationNutrientConstraintsHelper
    {
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
        private readonly IFormulaChangeNutrientConstraintsSharedState<Ration, ListRation> _sharedState;
        /// <summary>
        /// Reassigned on every load and read by ConvertValueToNutrientUnit, so it is null until
        /// GetRationNutrientConstraintRows has finished once.
        /// </summary>
        private UnitConverterNutrient _unitConverterNutrient;

        public BatchProcessingRationNutrientConstraintsHelper(IFormulaChangeNutrientConstraintsSharedState<Ration, ListRation> sharedState, ISharedBusinessServices sharedBusinessServices)
        {
            _sharedState = sharedState;
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        }

        public async Task<List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>> GetRationNutrientConstraintRows()
        {
            // Built on each load, so that later imports convert with the unit setup that was
            // current at that load.
            _unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);

            // These ids from the configuration's first object collection become the integer list
            // argument of the API call.
            var outdatedConfigurationIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;

            // ToHashSet collapses duplicate nutrient selections, so each nutrient typed id is sent
            // once, together with the UseConstraintsOfNutrientId setting.
            var calcArg = new CalculateBatchProcessingChangeNutrientConstrainsRowArg(
                _sharedState.NutrientSelection.Select(s => s.NutrientTypedId).ToHashSet(),
                _sharedState.UseConstraintsOfNutrientId);

            var result = await _bestmixSharedBusinessServices.ExecuteFunction(
                ApiFunction.CalculateBatchProcessingRationNutrientConstraintsRows,
                new Configuration(),
                new FunctionArgument()
                    .WithIntList(outdatedConfigurationIds)
                    .WithJsonObject(calcArg));

            // The rows arrive as JSON in the result and are deserialized into the same generic row
            // type that import and save work on.
            return result.Result.Json.FromJson<List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>>>();
        }

        public void ImportNutrientConstraints(ViewModelBase owner, List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> rowsToUpdate)
        {
            // If the user cancels this dialog, nothing is read, no row changes and no message is
            // shown.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls|All files (*.*)|*.*";
            openFileDialog.DefaultExt = ".xlsx";
            openFileDialog.Multiselect = false;
            openFileDialog.Title = NorrorelTranslateToken.UILabel_SelectAFile;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var path = openFileDialog.FileName;

                var excelHelper = ViewModelBase.ApplicationServices.Container.Resolve<IExcelHelper>();

                var helper = new ImportNutrientConstraintsFromExcelHelper(owner, path, false, excelHelper);

                // A null result leaves every row untouched and skips the success dialog below.
                var excelNutrientDtos = helper.Read();

                if (excelNutrientDtos != null)
                {
                    foreach (var excelNutrientDto in excelNutrientDtos)
                    {
                        // A row matches only when formula id, nutrient id and constraint type name
                        // all agree. Excel entries without a match are silently ignored. If
                        // several entries match one row, the last one processed wins.
                        var rowToUpdate = rowsToUpdate.FirstOrDefault(r =>
                            r.FormulaId == excelNutrientDto.FormulaId &&
                            r.NutrientId == excelNutrientDto.NutrientId &&
                            r.ConstraintTypeName == excelNutrientDto.ConstraintTypeName);

                        if (rowToUpdate != null)
                        {
                            // Each value is applied only when its column exists in the sheet. A
                            // missing column keeps the row's current value instead of clearing it.
                            if (helper.MinimumColumnExists)
                            {
                                var convertedMinimum = ConvertValueToNutrientUnit(excelNutrientDto.Minimum, excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, rowToUpdate.PerBaseForAnalysisUnit);
                                rowToUpdate.VisualMinimum = convertedMinimum;
                            }

                            if (helper.MaximumColumnExists)
                            {
                                var convertedMaximum = ConvertValueToNutrientUnit(excelNutrientDto.Maximum, excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, rowToUpdate.PerBaseForAnalysisUnit);
                                rowToUpdate.VisualMaximum = convertedMaximum;
                            }

                            if (helper.LowerLimitColumnExists)
                            {
                                var convertedLowerLimit = ConvertValueToNutrientUnit(excelNutrientDto.LowerLimit, excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, rowToUpdate.PerBaseForAnalysisUnit);
                                rowToUpdate.VisualLowerLimit = convertedLowerLimit;
                            }

                            if (helper.UpperLimitColumnExists)
                            {
                                var convertedUpperLimit = ConvertValueToNutrientUnit(excelNutrientDto.UpperLimit, excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, rowToUpdate.PerBaseForAnalysisUnit);
                                rowToUpdate.VisualUpperLimit = convertedUpperLimit;
                            }

                            if (helper.TargetColumnExists)
                            {
                                var convertedTarget = ConvertValueToNutrientUnit(excelNutrientDto.Target, excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, rowToUpdate.PerBaseForAnalysisUnit);
                                rowToUpdate.VisualTarget = convertedTarget;
                            }
                        }
                    }

                    // Shown after the loop whenever Read returned a list, even if no entry matched
                    // a row.
                    owner.DialogProvider.ShowHideableDialog(owner, _sharedState.Configuration.DomainType.TranslateToken, BestmixToken.UiLabel_ImportSucceeded, BestmixToken.UiLabel_Import, MsgBoxButton.Ok);
                }
            }
        }

        /// <summary>
        /// Picks the conversion from the constraint type name, accepting either the enum name or
        /// the literal alternative. For example, "ValueAbsolute" uses the absolute conversion with
        /// the row's per-base flag. "ValueOnReferenceNutrient" uses the weight-base conversion with
        /// the flag forced to false, whatever the row says. Any other name uses the weight-base
        /// conversion with the row's flag.
        /// </summary>
        private double? ConvertValueToNutrientUnit(double? value, string constraintTypeName, int unitId, int nutrientId, bool perBaseForAnalysisUnit)
        {
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name || constraintTypeName == "ValueAbsolute")
            {
                return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemAbsolute(value, unitId, nutrientId, perBaseForAnalysisUnit);
            }
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name || constraintTypeName == "ValueOnReferenceNutrient")
            {
                return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemWeightBase(value, unitId, nutrientId, perBaseForAnalysisUnit: false);
            }

            return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemWeightBase(value, unitId, nutrientId, perBaseForAnalysisUnit);
        }

        public async Task<bool> SaveChanges(List<BatchProcessingFormulaChangeNutrientConstraintsRow<Ration, ListRation>> processingRows)
        {
            // Only rows reporting HasChanges are sent. If none changed, an empty list is still
            // sent to the API.
            var rowsToUpdate = processingRows.Where(r => r.HasChanges).ToList();

            var result = await _bestmixSharedBusinessServices.ExecuteFunction(
                ApiFunction.BatchProcessingRationNutrientConstraintsSaveChanges,
                new Configuration(),
                new FunctionArgument()
                    .WithJsonObject(rowsToUpdate));

            // The caller learns only whether the API call succeeded. No rows are reloaded or reset
            // here, so their HasChanges state depends on the caller.
            return result.Success;
        }
    }
}
