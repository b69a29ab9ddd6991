/*
 * Loads, edits, imports and saves nutrient constraint rows for a set of selected recipes. Server
 * API functions calculate the rows and store the changes. GetRecipeNutrientConstraintRows must run
 * before ImportNutrientConstraints, because only it builds the nutrient unit converter that the
 * import conversions read. Grid edits go through OnNutrientConstraintValueChanged, which can copy
 * a min/max, limits or guaranteed pair from the push-pull framework and then records on the row
 * whether that pair is overwritten. Imported Excel values are converted to each nutrient's unit
 * system and written to the rows' visual properties, and SaveChanges sends only the rows that
 * report changes.
 */
using System.Windows.Forms;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaNutrientConstraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Frontend.ViewModels.Interfaces;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;



namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints
{
    /// <summary>
    ///  Class to help with the batch processing nutrient constraints
    /// </summary>
    public class BatchProcessingRecipeNutrientConstraintsHelper
    {
        /// <summary>
        /// Held by reference, so the selection, flags and configuration are read at call time
        /// rather than copied at construction.
        /// </summary>
        private readonly IFormulaChangeNutrientConstraintsSharedState<Recipe, ListRecipe> _sharedState;
        
        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

        /// <summary>
        /// Null until GetRecipeNutrientConstraintRows has run, and rebuilt on every call to it;
        /// ConvertValueToNutrientUnit dereferences it without a check.
        /// </summary>
        private UnitConverterNutrient? _unitConverterNutrient;

        /// <summary>
        /// Passed to the push-pull view model helper to look up framework constraints while a cell
        /// edit is handled.
        /// </summary>
        private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
        
        public BatchProcessingRecipeNutrientConstraintsHelper(IFormulaChangeNutrientConstraintsSharedState<Recipe, ListRecipe> sharedState, Norrorel.Framework.SharedFunctions.ISharedBusinessServices sharedBusinessServices)
        {
            _sharedState = sharedState;
            // Both helpers wrap the same shared business services instance supplied by the caller.
            _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
            _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(sharedBusinessServices);
        }
        
        public async Task<List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>>
            GetRecipeNutrientConstraintRows()
        {
            // Built here rather than in the constructor because construction is asynchronous;
            // later imports reuse this instance.
            _unitConverterNutrient =
                await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);
            
            var selectedRecipeIds = _sharedState.Configuration.Selections.ObjectCollection1.EntityIds;
            
            // ToHashSet collapses duplicate nutrient ids, so a nutrient selected twice is sent
            // only once.
            var arg = new CalculateBatchProcessingChangeNutrientConstrainsRowArg(
                _sharedState.NutrientSelection.Select(s => s.NutrientTypedId).ToHashSet(),
                _sharedState.UseConstraintsOfNutrientId,
                _sharedState.ShowValuesOnEndProduct);
            
            // The recipe ids go in as an int list and the options as JSON; the empty Configuration
            // carries no extra settings.
            var functionResult = await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.CalculateBatchProcessingRecipeNutrientConstraintsRows,
                    new Configuration(),
                    new FunctionArgument().WithIntList(selectedRecipeIds).WithJsonObject(arg));

            // The result JSON is deserialized straight into grid rows of the same generic row type
            // the rest of this class uses.
            return functionResult.Result.Json.FromJson<List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>>>();
        }
        
        public async Task OnNutrientConstraintValueChanged(ViewModelBase owner, string fieldName, List<Norrorel.Framework.Frontend.Classes.Grid.RowCellValue> listRowCellArg)
        {
            // The edited field name decides which constraint pair is involved: Target, Min_Max,
            // RestoreLimits or RestoreMinMaxGuaranteed.
            var pushPullRestoreMode = fieldName.DetermineRestoreMode();

            // This first pass reads the overwritten flags as they were before this edit, since the
            // loop below rewrites them afterwards.
            var componentsToOperateContributeFor = listRowCellArg.Select(x =>
            {
                // The soft cast leaves row null for foreign row types, and each flag then falls
                // back to false instead of throwing.
                var row = x.CurrentRow as BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>;
                bool isOverwritten;
                switch (pushPullRestoreMode)
                {
                    case FormulaPushPullRestoreMode.RestoreLimits:
                        isOverwritten = row?.IsLimitsFrameworkValueOverwritten ?? false;
                        break;
                    case FormulaPushPullRestoreMode.Min_Max:
                        isOverwritten = row?.IsMinMaxFrameworkValueOverwritten ?? false;
                        break;
                    case FormulaPushPullRestoreMode.RestoreMinMaxGuaranteed:
                        isOverwritten = row?.IsMinMaxGuaranteedFrameworkValueOverwritten ?? false;
                        break;
                    case FormulaPushPullRestoreMode.Target:
                        isOverwritten = false;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
                }
                        
                // Each tuple holds the cell, the row as the push-pull interface, its current
                // overwritten flag and whether a framework override applies in this mode.
                return (x, (IHasPushPullFrameworkVisualNutrientConstraint?)row, isOverwritten,
                    FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row, true, pushPullRestoreMode));
            }).ToList();

            // When the clearing helper returns false, the method stops before any row is touched,
            // so a batch edit is applied either to all cells or to none.
            if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForAnalysis(owner, componentsToOperateContributeFor, fieldName))
            {
                return;
            }
            
            foreach (var rowCellValue in listRowCellArg)
            {
                // This hard cast throws for any row that is not a recipe constraint row, unlike
                // the soft cast above.
                var row = (BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>)rowCellValue.CurrentRow;

                var isPushPullOverrideApplicable =  FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row, true, pushPullRestoreMode);
                
                (var frameworkNutrientConstraint, var isOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForAnalysis(
                    row, _formulaPushPullFrameworkCacheHelper, isPushPullOverrideApplicable, rowCellValue.CellValue, pushPullRestoreMode);

                // A null framework constraint leaves the row's values as they are, but the
                // overwritten flag below is still updated.
                if (frameworkNutrientConstraint != null)
                {
                    switch (pushPullRestoreMode)
                    {
                        // Target has no framework pair to restore, so no value is copied in that
                        // mode.
                        case FormulaPushPullRestoreMode.Target:
                            break;
                        case FormulaPushPullRestoreMode.Min_Max:
                            row.Minimum = frameworkNutrientConstraint.Minimum;
                            row.Maximum = frameworkNutrientConstraint.Maximum;
                            break;
                        case FormulaPushPullRestoreMode.RestoreLimits:
                            row.LowerLimit = frameworkNutrientConstraint.LowerLimit;
                            row.UpperLimit = frameworkNutrientConstraint.UpperLimit;
                            break;
                        case FormulaPushPullRestoreMode.RestoreMinMaxGuaranteed:
                            row.MinimumGuaranteed = frameworkNutrientConstraint.MinimumGuaranteed;
                            row.MaximumGuaranteed = frameworkNutrientConstraint.MaximumGuaranteed;
                            break;
                    }
                }

                // Each mode writes only its own flag; Target keeps no overwritten flag at all.
                switch (pushPullRestoreMode)
                {
                    case FormulaPushPullRestoreMode.RestoreLimits:
                        row.IsLimitsFrameworkValueOverwritten = isOverwritten;
                        break;
                    case FormulaPushPullRestoreMode.Min_Max:
                        row.IsMinMaxFrameworkValueOverwritten = isOverwritten;
                        break;
                    case FormulaPushPullRestoreMode.RestoreMinMaxGuaranteed:
                        row.IsMinMaxGuaranteedFrameworkValueOverwritten = isOverwritten;
                        break;
                    case FormulaPushPullRestoreMode.Target:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
                }
            }
        }
        
        /// <summary>
        /// Shows a file dialog and applies the chosen Excel file to the matching rows; rowsToUpdate
        /// is changed in place.
        /// </summary>
        public void ImportNutrientConstraints(ViewModelBase owner, List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> rowsToUpdate)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls|All files (*.*)|*.*",
                DefaultExt = ".xlsx",
                Multiselect = false,
                Title = NorrorelTranslateToken.UILabel_SelectAFile
            };
                
            var dialogResult = openFileDialog.ShowDialog();
                
            // Cancelling the dialog returns without reading a file or showing the success dialog.
            if (dialogResult == DialogResult.OK)
            {
                var path = openFileDialog.FileName;

                // The Excel helper comes from the application's Autofac container rather than from
                // this class's constructor.
                var norrorelSimpleApiClientHelper = Autofac.ResolutionExtensions.Resolve<IExcelHelper>(ViewModelBase.ApplicationServices.Container);
                    
                var importFromExcelNutrientsHelper = new ImportNutrientConstraintsFromExcelHelper(owner, path, true, norrorelSimpleApiClientHelper);
                var excelNutrientDtoList = importFromExcelNutrientsHelper.Read();

                // A null read result skips both the updates and the success message.
                if (excelNutrientDtoList != null)
                {
                    foreach (var excelNutrientDto in excelNutrientDtoList)
                    {
                        //Look for matching nutrient by FormulaId and Nutrient Id
                        var nutrientToUpdate = rowsToUpdate.FirstOrDefault(r =>
                            r.FormulaId == excelNutrientDto.FormulaId &&
                            r.NutrientId == excelNutrientDto.NutrientId &&
                            r.ConstraintTypeName == excelNutrientDto.ConstraintTypeName);
                        
                        // Excel rows with no matching grid row are skipped silently; if several
                        // grid rows match, only the first is updated.
                        if (nutrientToUpdate != null)
                        {
                            // Each value is applied only when its column exists in the file, so a
                            // file holding just a Minimum column leaves Maximum, limits and target
                            // unchanged.
                            if (importFromExcelNutrientsHelper.MinimumColumnExists)
                            {
                                var minimum = ConvertValueToNutrientUnit(excelNutrientDto.Minimum,
                                    excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, nutrientToUpdate.PerBaseForAnalysisUnit);
                                nutrientToUpdate.VisualMinimum = minimum;
                            }

                            if (importFromExcelNutrientsHelper.MaximumColumnExists)
                            {
                                var maximum = ConvertValueToNutrientUnit(excelNutrientDto.Maximum,
                                    excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, nutrientToUpdate.PerBaseForAnalysisUnit);
                                nutrientToUpdate.VisualMaximum = maximum;
                            }

                            if (importFromExcelNutrientsHelper.LowerLimitColumnExists)
                            {
                                var lowerLimit = ConvertValueToNutrientUnit(excelNutrientDto.LowerLimit,
                                    excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, nutrientToUpdate.PerBaseForAnalysisUnit);
                                nutrientToUpdate.VisualLowerLimit = lowerLimit;
                            }

                            if (importFromExcelNutrientsHelper.UpperLimitColumnExists)
                            {
                                var upperLimit = ConvertValueToNutrientUnit(excelNutrientDto.UpperLimit,
                                    excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, nutrientToUpdate.PerBaseForAnalysisUnit);
                                nutrientToUpdate.VisualUpperLimit = upperLimit;
                            }

                            if (importFromExcelNutrientsHelper.TargetColumnExists)
                            {
                                var target = ConvertValueToNutrientUnit(excelNutrientDto.Target,
                                    excelNutrientDto.ConstraintTypeName, excelNutrientDto.UnitId, excelNutrientDto.NutrientId, nutrientToUpdate.PerBaseForAnalysisUnit);
                                nutrientToUpdate.VisualTarget = target;
                            }
                        }
                    }

                    // Shown whenever the file was read, even if no Excel row matched a grid row.
                    owner.DialogProvider.ShowHideableDialog(owner, _sharedState.Configuration.DomainType.TranslateToken,
                        BestmixToken.UiLabel_ImportSucceeded, BestmixToken.UiLabel_Import);
                }
            }
        }

        /// <summary>
        /// Picks the conversion from the constraint type name, accepting either the enum name or
        /// the longer text spelling of the same type.
        /// </summary>
        private double? ConvertValueToNutrientUnit(double? value, string constraintTypeName, int unitId, int nutrientId, bool perBaseForAnalysisUnit)
        {
            // Absolute values use the absolute conversion together with the row's
            // per-base-for-analysis flag.
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ||
                constraintTypeName == "ValueAbsolute")
            {
                return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemAbsolute(value,
                    unitId, nutrientId, perBaseForAnalysisUnit);
            }

            // Values on a reference nutrient always convert with the per-base flag set to false,
            // whatever the row says; for example, a row whose PerBaseForAnalysisUnit is true still
            // passes false here.
            if (constraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name ||
                constraintTypeName == "ValueOnReferenceNutrient")
            {
                return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemWeightBase(value,
                    unitId, nutrientId, false);
            }
                
            // Any other type name falls through to the weight-base conversion with the row's own
            // per-base flag.
            return _unitConverterNutrient.ConvertValueFromUnitToNutrientUnitSystemWeightBase(value,
                unitId, nutrientId, perBaseForAnalysisUnit);
        }
        

        /// <summary>
        /// Returns only the success flag of the save call; any message from the server is not
        /// passed back to the caller.
        /// </summary>
        public async Task<bool> SaveChanges(
            List<BatchProcessingFormulaChangeNutrientConstraintsRow<Recipe, ListRecipe>> processingRows, string reasonForChange)
        {
            //Filter only modified rows
            var rowsWithChanges = processingRows.Where(r => r.HasChanges).ToList();

            // The changed rows go as JSON and the reason for the change as a string argument.
            var functionResult = await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchProcessingRecipeNutrientConstraintsSaveChanges,
                    new Configuration(),
                    new FunctionArgument().WithJsonObject(rowsWithChanges).WithString(reasonForChange));

            return functionResult.Success;
        }
    }
}
