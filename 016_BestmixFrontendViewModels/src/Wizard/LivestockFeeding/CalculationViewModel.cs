/*
 * Computes livestock feeding results, either per animal or averaged per livestock stage, for one
 * wizard step. It sends the wizard's rations, animals and nutrient selections to a shared server
 * function and shapes the returned rows for an editable grid. On activation, UpdateData
 * recalculates only when the shared state reports pending changes or changed animal data. Each
 * calculate method fills BalanceMaterials and CalculationResult before CreateResultGridContext
 * builds columns that bind by position into every row's material and nutrient lists. Edited
 * material amounts are marked per row, and RecalculateNutrients sends only those rows back and
 * writes the returned nutrient values in place. The result is handed to SharedState on evaluate or
 * fast finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding
{
    public class CalculationViewModel : WizardExPageViewModelBase
    {
        /// <summary>
        /// Shared with the other wizard steps: it supplies rations, animals, stages and
        /// configuration, and it receives CalculationResult plus the HasPendingChanges,
        /// AnimalsDataChanged and CalculationResultChanged flags.
        /// </summary>
        public ISharedLivestockFeeding SharedState { get; }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CalculatedResult;

        /// <summary>
        /// Replaced as a whole after every calculation, because its columns depend on the current
        /// BalanceMaterials and on the first result row.
        /// </summary>
        private NorrorelGridContext<IndividualAnimalFeedingResultRow> resultGridContext;
        public NorrorelGridContext<IndividualAnimalFeedingResultRow> ResultGridContext 
        { 
            get => resultGridContext; 
            set 
            { 
                if (Equals(resultGridContext, value)) 
                    return; 
                resultGridContext = value; 
                OnPropertyChanged(nameof(ResultGridContext)); 
            }
        }

        /// <summary>
        /// Holds one row per animal in individual mode and one row per livestock stage in average
        /// mode. It starts empty, so UpdateWarnings and the grid's FirstOrDefault calls work before
        /// any calculation.
        /// </summary>
        private List<IndividualAnimalFeedingResultRow> calculationResult = new List<IndividualAnimalFeedingResultRow>();
        public List<IndividualAnimalFeedingResultRow> CalculationResult 
        { 
            get => calculationResult; 
            set 
            { 
                if (Equals(calculationResult, value)) 
                    return; 
                calculationResult = value; 
                OnPropertyChanged(nameof(CalculationResult)); 
            }
        }

        /// <summary>
        /// The distinct materials over all result rows. Their order defines the material column
        /// order, and after padding, each row's MaterialRows[i] belongs to BalanceMaterials[i].
        /// </summary>
        private List<IMaterial> balanceMaterials = new List<IMaterial>();
        public List<IMaterial> BalanceMaterials 
        { 
            get => balanceMaterials; 
            set 
            { 
                if (Equals(balanceMaterials, value)) 
                    return; 
                balanceMaterials = value; 
                OnPropertyChanged(nameof(BalanceMaterials)); 
            }
        }

        /// <summary>
        /// Holds a single lookup field bound to CalculationResultTypeName.
        /// </summary>
        private NorrorelFormContext2<CalculationViewModel> optionsForm;
        public NorrorelFormContext2<CalculationViewModel> OptionsForm 
        { 
            get => optionsForm; 
            set 
            { 
                if (Equals(optionsForm, value)) 
                    return; 
                optionsForm = value; 
                OnPropertyChanged(nameof(OptionsForm)); 
            }
        }

        /// <summary>
        /// Holds the name of a BestmixFeedingLivestockCalculationResultType value and is compared
        /// ordinally. Its change handler does nothing, so choosing another value only updates this
        /// property.
        /// </summary>
        private string calculationResultTypeName;
        public string CalculationResultTypeName 
        { 
            get => calculationResultTypeName; 
            set 
            { 
                if (string.Equals(calculationResultTypeName, value, StringComparison.Ordinal)) 
                    return; 
                calculationResultTypeName = value; 
                OnPropertyChanged(nameof(CalculationResultTypeName)); 
            }
        }

        private ICommand recalculateNutrientsCommand;
        public ICommand RecalculateNutrientsCommand 
        { 
            get => recalculateNutrientsCommand; 
            set 
            { 
                if (Equals(recalculateNutrientsCommand, value)) 
                    return; 
                recalculateNutrientsCommand = value; 
                OnPropertyChanged(nameof(RecalculateNutrientsCommand)); 
            }
        }

        /// <summary>
        /// Sets the decimals shown in the editable material amount columns; it is read once in the
        /// constructor.
        /// </summary>
        public int RationCompositionDecimals { get; }

        /// <summary>
        /// Evaluated against Permissions on every read and never cached.
        /// </summary>
        public bool HasFunctionRecalculateNutrients => Permissions.HasFunctionPermission(Bestmix.Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RationFunction_LivestockFeeding_RecalculateNutrients);

        public CalculationViewModel(ISharedLivestockFeeding sharedState)
        {
            SharedState = sharedState;        

            // Before the user picks anything, the option form shows the balanced materials and
            // nutrients result type.
            CalculationResultTypeName = BestmixFeedingLivestockCalculationResultType.BalancedMaterialsNutrients.Name;
            
            // The user setting is stored as JSON. For example, a stored value "2" gives 2
            // decimals, and a missing key (null) falls back to 4.
            var settingString = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
            RationCompositionDecimals = settingString is null ? 4 : settingString.FromJson<int>();
            
            // The form binds to this instance, so it is created after CalculationResultTypeName
            // has its default.
            CreateOptionsForm();

            RecalculateNutrientsCommand = CommandBuilder.CreateAsync(RecalculateNutrients);
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Any calculation type other than Individual is treated as an average per stage, here
            // and in every other mode check in this class.
            Header = SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name
                ? BestmixToken.UiLabel_CalculatedResultPerAnimal
                : BestmixToken.UiLabel_CalculatedResultAveragePerStage;

            // This may do nothing when no inputs changed since the last visit, which keeps the
            // current grid and any edited amounts.
            await UpdateData();
        }

        /// <summary>
        /// Runs a full calculation only when another step changed inputs. Warnings are refreshed
        /// only after such a calculation.
        /// </summary>
        private async Task UpdateData()
        {
            if (SharedState.HasPendingChanges || SharedState.AnimalsDataChanged)
            {
                // Both flags are reset before calculating, so coming back to the page without new
                // changes does not call the server again.
                SharedState.HasPendingChanges = SharedState.AnimalsDataChanged = false;

                if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name)
                {
                    await CalculateIndividualLivestockFeeding();
                }
                else
                {
                    await CalculateAverageLivestockFeeding();
                }

                await UpdateWarnings();
            }
        }

        /// <summary>
        /// Resends only the rows whose material amounts were edited, grouped by ration, to
        /// RationIndividualAnimalCalculateAnalysis. It then copies the returned nutrient values
        /// into the existing rows instead of rebuilding the grid, so BalanceMaterials and the
        /// columns stay unchanged.
        /// </summary>
        private async Task RecalculateNutrients()
        {
            // Without rations there is nothing to group by, and the First() call used as the
            // function target below would throw.
            if (SharedState.InitializedRations.IsNullOrEmpty())
            {
                return;
            }

            var rows = new List<RationIndividualAnimalCalculateAnalysisRationRow>();

            // The per-material HasPendingChanges flags set in AbsoluteWeightEdited feed this
            // row-level check. The rows are materialized before grouping by RationId.
            var rationGroup = CalculationResult.Where(r => r.HasPendingChangesForMaterialAmounts).ToList().GroupBy(r => r.RationId);
            // ToDictionary throws if two initialized rations share an Id, and the indexer below
            // throws if a row refers to a ration that is not in this set.
            var rations = SharedState.InitializedRations.ToDictionary(r => r.Id);

            foreach (var group in rationGroup)
            {
                var ration = rations[group.Key];
                
                var queryRows = new List<RationIndividualAnimalCalculateAnalysisRow>();

                foreach (var row in group)
                {
                    // Each edited row sends its animal, stage and weight basis, every material
                    // amount in the padded column order, placeholders included, and its current
                    // nutrient rows.
                    queryRows.Add(new RationIndividualAnimalCalculateAnalysisRow(
                        row.AnimalCode,
                        row.CurrentLivestockStageId,
                        row.TotalWeightBasis,
                        row.MaterialRows.Select(x => new RationIndividualAnimalCalculateAnalysisBalanceMaterialRow(
                            x.MaterialTypeName,
                            x.Id,
                            x.VisualAmountAbsolute)).ToList(),
                        row.NutrientRows.Select(x => new RationIndividualAnimalCalculateAnalysisBalanceNutrientRow(
                            x.NutrientId,
                            x.OnProduct,
                            x.OnDryMatter,
                            x.OnReference)).ToList()));
                }

                rows.Add(new RationIndividualAnimalCalculateAnalysisRationRow(ration, queryRows));
            }

            var functionArgument = new FunctionArgument()
                .WithPassThroughObject(new RationIndividualAnimalCalculateAnalysisPassThroughObject(rows));

            // The first initialized ration is only the object the shared function runs on. All
            // affected rations travel inside the pass-through object.
            var result = (await ExecuteSharedFunction(
                SharedFunction.RationIndividualAnimalCalculateAnalysis, 
                SharedState.InitializedRations.First(), 
                functionArgument))
                .Result.Json.FromJson<List<IndividualAnimalCalculateAnalysisResultRow>>();

            // The server rows are matched back to grid rows differently per mode: by animal code
            // plus ration in individual mode, and by stage in average mode.
            if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name)
            {
                foreach (var resultRow in result)
                {
                    var collectionValue = new IndividualAnimalFeedingResultRow()
                    {
                        AnimalCode = resultRow.AnimalCode, 
                        RationId = resultRow.RationId
                    }.DomainKey;

                    // First throws if the server returns an animal and ration pair that has no
                    // grid row.
                    var feedingRow = CalculationResult.First(r => r.DomainKey == collectionValue);

                    // Once the new nutrients arrive, the material edits count as applied, so the
                    // next recalculation will not resend this row unless it is edited again.
                    feedingRow.MaterialRows.ForEach(r => r.HasPendingChanges = false);

                    foreach (var nutrientRow in feedingRow.NutrientRows)
                    {
                        // First throws if the server result lacks a nutrient that the grid row
                        // shows.
                        nutrientRow.Value = resultRow.NutrientRows.First(n => n.NutrientId == nutrientRow.NutrientId).Value;
                    }
                }
            }
            else
            {
                foreach (var resultRow in result)
                {
                    // Single relies on average mode building exactly one row per stage in
                    // CalculateAverageLivestockFeeding. It throws if none or several rows match.
                    var feedingRow = CalculationResult.Single(r => r.CurrentLivestockStageId == resultRow.LivestockStageId);

                    feedingRow.MaterialRows.ForEach(r => r.HasPendingChanges = false);

                    foreach (var nutrientRow in feedingRow.NutrientRows)
                    {
                        nutrientRow.Value = resultRow.NutrientRows.First(n => n.NutrientId == nutrientRow.NutrientId).Value;
                    }
                }
            }

            // Tells the other steps that the result they hold is outdated.
            SharedState.CalculationResultChanged = true;
            
            await UpdateWarnings();
        }

        /// <summary>
        /// Fast finish can skip this page's activation, so the calculation is brought up to date
        /// before the result is handed over. It always allows finishing.
        /// </summary>
        public override async Task<bool> OnBeforeTryFinishFast()
        {
            await UpdateData();
            SharedState.CalculationResult = CalculationResult;
            return true;
        }

        /// <summary>
        /// This only refreshes warnings and publishes the current rows; it never recalculates.
        /// Errors produce a warning but do not block the step.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            await UpdateWarnings();
            SharedState.CalculationResult = CalculationResult;
            return true;
        }

        /// <summary>
        /// This is the grid's edit callback for a material amount cell. The column's typed id is
        /// captured when the column is created. Every row is padded with all BalanceMaterials, so
        /// First finds the material in any row.
        /// </summary>
        private Task AbsoluteWeightEdited(RowCellValue arg, NorrorelTypedId materialTypedId)
        {
            ((IndividualAnimalFeedingResultRow)arg.CurrentRow).MaterialRows
                .First(r => r.MaterialTypedId == materialTypedId).HasPendingChanges = true;

            // Raised before recalculation as well, because the edited amounts are part of the
            // result that other steps read.
            SharedState.CalculationResultChanged = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The warning list is rebuilt from scratch each time. A single warning, worded per mode,
        /// is shown when any row has errors; otherwise warnings stay hidden.
        /// </summary>
        private async Task UpdateWarnings()
        {
            await Wizard.HideWarnings();
            Warnings.Clear();

            if (CalculationResult.Any(r => r.HasErrors))
            {
                var warning = SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name
                    ? BestmixToken.UiLabel_IndividualFeedingWarning
                    : BestmixToken.UiLabel_AverageFeedingWarning;

                Warnings.Add(warning);
                await Wizard.ShowWarnings();
            }
        }

        private void CreateOptionsForm()
        {
            var context = new NorrorelFormContext2<CalculationViewModel>(this);
            // The lookup offers every calculation result type and writes the choice straight into
            // CalculationResultTypeName.
            context.AddFieldEnumLookup(NorrorelTranslateToken.Field_Show, x => x.CalculationResultTypeName,
                BestmixFeedingLivestockCalculationResultType.GetAll(),
                CalculationResultTypeChanged,
                DisplayWidth.MaxWidth);
            context.LabelWidth = null;

            OptionsForm = context;
        }
        
        /// <summary>
        /// Intentionally returns a completed task; the bound property has already been set by the
        /// form.
        /// </summary>
        private Task CalculationResultTypeChanged(string arg)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds the grid in four bands: fixed identity columns, visible parameters, balanced
        /// materials and nutrients. It reads BalanceMaterials and the first CalculationResult row,
        /// so both must be set before it runs.
        /// </summary>
        private async Task CreateResultGridContext()
        {
            // Returns customer-specific descriptions keyed by ingredient id. They are used below
            // to caption ingredient material columns.
            var lookup = (await ExecuteFunction(
                    ApiFunction.GetIngredientOverlayDescriptionsForCustomer,
                    new Ingredient(),
                    new FunctionArgument().WithInt(SharedState.Customer.Id)))
                .Result.Json.FromJson<Dictionary<int, string>>();

            // The old grid is dropped, with a change notification, before the new context is built
            // and assigned at the end.
            ResultGridContext = null;

            var context = new NorrorelGridContext<IndividualAnimalFeedingResultRow>();

            var fixedBand = new NorrorelGridBand(NorrorelTranslateToken.Empty).WithIsFixed();

            context.AddFieldImage(NorrorelTranslateToken.Field_Result, x => x.StatusImage, x => x.StatusToken).WithBand(fixedBand);

            // Individual mode identifies rows by animal and current stage. Average mode identifies
            // them by stage code and description, with a hidden extended description. Each mode
            // keeps its own saved grid layout.
            if (SharedState.Configuration.Settings.FeedingLivestockCalculationTypeName == BestmixFeedingLivestockCalculationType.Individual.Name)
            {
                context.AddFieldLabel(BestmixToken.UiLabel_Animal, x => x.AnimalCode).WithBand(fixedBand);
                context.AddFieldLabel(BestmixToken.UiLabel_CurrentStage, x => x.CurrentLivestockStage.DescriptionText).WithBand(fixedBand);
                context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_IndividualCalculation_Grid_v2);
            }
            else
            {
                context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.CurrentLivestockStage.Code).WithBand(fixedBand);
                context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CurrentLivestockStage.DescriptionText).WithBand(fixedBand);
                context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CurrentLivestockStage.ExtendedDescriptionText)
                    .WithIsVisible(false).WithBand(fixedBand);
                context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LivestockFeeding_AverageCalculation_Grid_v2);
            }

            // The weight basis always shows 4 decimals, independent of RationCompositionDecimals.
            context.AddFieldNumeric(BestmixToken.Field_TotalWeightBasis, x => x.TotalWeightBasis, false, 4).WithBand(fixedBand);

            context.GridBands.Add(fixedBand);

            var parameters = SharedState.Configuration.Selections.FeedingLivestockParametersCollection
                .Where(p => p.ShowInCalculatedResult)
                .Select(s => s.Parameter)
                .ToList();

            var parameterBand = new NorrorelGridBand(BestmixToken.Navigation_Parameters).WithIsDynamic();

            // Columns follow the order of the configuration's parameter collection, limited to
            // parameters marked for the calculated result.
            for (var i = 0; i < parameters.Count; i++)
            {
                var index = i;
                var parameter = parameters[index];
                var parameterName = parameter.DescriptionOrNoDescription;
                // For example, description "Age" and unit "days" give the caption "Age - days".
                // Without a unit, the plain description is used.
                if(parameter.Unit is not null)
                    parameterName = $"{parameterName} - {parameter.Unit.DescriptionOrNoDescription}";
                
                var parameterNameToken = NorrorelTranslateToken.FromText(parameterName);

                // Cells look up the parameter by this key rather than by position. This works
                // because both calculate methods add exactly one entry per visible parameter id to
                // every row.
                var parameterIndex = new ParameterValue(parameter.Id).DomainKey;

                // The field name includes the parameter id, so each dynamic column gets a distinct
                // name.
                context.AddFieldVariableType(
                        $"paramVisualValue {parameter.Id}",
                        parameterNameToken,
                        x => x.ParameterValues[parameterIndex].VisualValue,
                        x => x.ParameterValues[parameterIndex].DataType,
                        x => x.ParameterValues[parameterIndex].ListValues,
                        x => x.ParameterValues[parameterIndex].NumberOfDecimals)
                    .WithBand(parameterBand).WithIsDynamic();
            }

            context.GridBands.Add(parameterBand);

            var materialBand = new NorrorelGridBand(BestmixToken.Field_BalancedMaterials).WithIsDynamic();

            for (var i = 0; i < BalanceMaterials.Count; i++)
            {
                // The loop variable is copied because the lambdas below capture it. Capturing i
                // directly would leave every column bound to the final value of i.
                var index = i;
                var material = BalanceMaterials[index];

                var typedId = NorrorelTypedId.Create(material.MaterialTypeName, material.Id);
                var materialDescription = material.DescriptionOrNoDescription;

                // Only ingredient materials get the customer overlay description, and only when
                // the lookup has an entry; other materials keep their own description.
                if (typedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
                {
                    materialDescription = lookup.GetValueForKey(typedId.Id) ?? materialDescription;
                }

                var token = NorrorelTranslateToken.FromText(materialDescription ?? "");

                // Column index binds to MaterialRows[index], which matches BalanceMaterials[index]
                // after padding. Cells are editable with the user's decimal setting, except
                // placeholder cells for materials that a row's ration does not contain.
                context
                    .AddFieldNumeric(token, x => x.MaterialRows[index].VisualAmountAbsolute,
                        true, RationCompositionDecimals,
                        arg => AbsoluteWeightEdited(arg, typedId))
                    .WithDynamicIsReadonly<IndividualAnimalFeedingResultRow>(x => x.MaterialRows[index].IsPlaceHolder)
                    .WithBand(materialBand).WithIsDynamic();
            }

            context.GridBands.Add(materialBand);

            var nutrientBand = new NorrorelGridBand(BestmixToken.Navigation_Nutrients).WithIsDynamic();
            // Nutrients without an optimization type sort as if they were TargetPriority1.
            var nutrientsToShow = SharedState.Configuration.Selections.FeedingLivestockNutrientsCollection
                .Where(s => s.ShowInCalculatedResult)
                .OrderBy(s => s.FeedingLivestockOptimizationType?.DisplaySequence ?? BestmixFeedingSheetNutrientConstraint.TargetPriority1.DisplaySequence)
                .ToList();

            var nutrientsToShowUiCopy = SharedState.Configuration.Selections.FeedingLivestockNutrientsCollection
                .Where(s => s.FeedingLivestockOptimizationTypeName != BestmixFeedingSheetNutrientConstraint.MinimumMaximum.Name && s.ShowInCalculatedResult)
                .OrderBy(s => s.FeedingLivestockOptimizationType?.DisplaySequence ?? BestmixFeedingSheetNutrientConstraint.TargetPriority1.DisplaySequence)
                .ToList();

            for (var i = 0; i < nutrientsToShowUiCopy.Count; i++)
            {
                var index = i;
                // Target columns are shown only for the visible nutrients that are not
                // MinimumMaximum.
                var nutrient = nutrientsToShowUiCopy[index];
                // Unit text and binding position come from the first result row. The column reads
                // each row's NutrientRows at that same index, so every row must list the nutrients
                // in the same order, which both calculate methods ensure by sorting the same way.
                var calculationFirst = CalculationResult.FirstOrDefault();
                var nutrientRow = calculationFirst?.NutrientRows.FirstOrDefault(r => r.NutrientId == nutrient.NutrientId);
                var unitText = nutrientRow?.NutrientUnit?.DescriptionOrNoDescription;
                // For example, nutrient "Protein" with unit "g" gives "Target Protein - g". When
                // the first row lacks the nutrient, the unit part stays empty.
                var tokenTarget = NorrorelTranslateToken.FromText($"{BestmixToken.Field_Target.TokenTranslatedValue} {nutrient.Nutrient.DescriptionOrNoDescription} - {unitText}");
                var indexForBinding = calculationFirst?.NutrientRows?.IndexOf(nutrientRow) ?? 0;
                // Decimals are taken per row from the bound nutrient row, not per column.
                context.AddFieldNumeric(tokenTarget, x => x.NutrientRows[indexForBinding].Target, false, r => r.NutrientRows[indexForBinding].NutrientDecimals)
                    .WithBand(nutrientBand).WithIsDynamic().WithAllowMoving(false);
            }

            // Result columns cover all visible nutrients, MinimumMaximum included, and come after
            // all target columns.
            for (var i = 0; i < nutrientsToShow.Count; i++)
            {
                var index = i;
                var nutrient = nutrientsToShow[index];
                var calculationFirst = CalculationResult.FirstOrDefault();
                var nutrientRow = calculationFirst?.NutrientRows.FirstOrDefault(r => r.NutrientId == nutrient.NutrientId);
                var unitText = nutrientRow?.NutrientUnit?.DescriptionOrNoDescription;
                var tokenResult = NorrorelTranslateToken.FromText($"{NorrorelTranslateToken.Field_Result.TokenTranslatedValue} {nutrient.Nutrient.DescriptionOrNoDescription} - {unitText}");
                // The binding index is looked up rather than taken from the loop, because the
                // column order here follows the optimization type while row order follows the
                // feeding sheet constraint.
                var indexForBinding = calculationFirst?.NutrientRows?.IndexOf(nutrientRow) ?? 0;
                context.AddFieldNumeric(tokenResult, x => x.NutrientRows[indexForBinding].Value, false, r => r.NutrientRows[indexForBinding].NutrientDecimals)
                    .WithBand(nutrientBand).WithIsDynamic().WithAllowMoving(false);
            }

            context.GridBands.Add(nutrientBand);

            // The grid pulls its rows through this delegate, so it always sees the current
            // CalculationResult list.
            context.DynamicItems = () => CalculationResult;

            ResultGridContext = context;
        }
        
        /// <summary>
        /// Sends every initialized ration, together with the animals whose current stage maps to
        /// it, to RationIndividualAnimalFeeding. It then adds visible parameter values to each
        /// returned animal row, pads material rows to a common column set and sorts nutrient rows.
        /// </summary>
        private async Task CalculateIndividualLivestockFeeding()
        {
            // Only the id, the show flag and the optimization type name are copied into the
            // argument.
            var nutrientsCopy = new List<FeedingLivestockNutrient>();

            foreach (var nutrient in SharedState.Configuration.Selections.FeedingLivestockNutrientsCollection)
            {
                nutrientsCopy.Add(new FeedingLivestockNutrient()
                {
                    NutrientId = nutrient.NutrientId,
                    ShowInCalculatedResult =
                        nutrient.ShowInCalculatedResult, FeedingLivestockOptimizationTypeName = nutrient.FeedingLivestockOptimizationTypeName
                });
            }

            var rationRows = new List<Bestmix.Domain.FunctionArguments.Formulas.RationIndividualAnimalFeedingRationRow>();

            foreach (var ration in SharedState.InitializedRations)
            {
                var rationIndividualAnimalFeedingRows = new List<RationIndividualAnimalFeedingRow>();

                // An animal belongs to a ration through its current stage, as mapped in
                // LivestockStageWithRation.
                foreach (var value in SharedState.LivestockAnimalParameterValues.Where(v => SharedState.LivestockStageWithRation[v.CurrentLivestockStageId] == ration.Id))
                {
                    rationIndividualAnimalFeedingRows.Add(new RationIndividualAnimalFeedingRow(
                        value.AnimalCode, value.AnimalIdentifier, value.CurrentLivestockStageId, value.ParameterValues));
                }

                rationRows.Add(new Bestmix.Domain.FunctionArguments.Formulas.RationIndividualAnimalFeedingRationRow(ration, rationIndividualAnimalFeedingRows));
            }

            var functionArgument = new FunctionArgument()
                .WithPassThroughObject(new RationIndividualAnimalFeedingPassThroughObject(SharedState.Configuration.Settings.FeedingLivestockEquationId.Value, rationRows, nutrientsCopy));

            // This requires at least one initialized ration, since First throws on an empty list.
            var functionResult = await ExecuteSharedFunction(SharedFunction.RationIndividualAnimalFeeding, SharedState.InitializedRations.First(), functionArgument);
            var result = functionResult.Result.Json.FromJson<List<IndividualAnimalFeedingResultRow>>();

            var visibleParameterIds = new HashSet<int>(SharedState.Configuration.Selections.FeedingLivestockParametersCollection.Where(p => p.ShowInCalculatedResult).Select(p => p.Parameter.Id));

            var wizardValues = new LivestockAnimalParameterValueCollection(SharedState.LivestockAnimalParameterValues);
            var customerValues = SharedState.Customer.LivestockData.AnimalParameterValues;
            var rationLookup = SharedState.InitializedRations.ToDictionary(r => r.Id);

            foreach (var row in result)
            {
                var ration = rationLookup[row.RationId];
                var domainKey = new LivestockAnimalParameterValue(row.AnimalCode, row.AnimalIdentifier).DomainKey;

                // Fallback order per parameter: the wizard's value for the animal, then the
                // customer's stored value, then the ration's value, else an empty ParameterValue.
                // For example, a weight entered in the wizard wins over one stored on the
                // customer. Every visible id ends up with exactly one entry, which the grid lookup
                // depends on.
                foreach (var id in visibleParameterIds)
                {
                    var param = wizardValues.GetByDomainKey(domainKey)?.ParameterValues.GetParameterValue(id);
                    if (param is { VisualValue: not null })
                    {
                        row.ParameterValues.Add(param);
                        continue;
                    }

                    var param2 = customerValues.GetByDomainKey(domainKey)?.ParameterValues.GetParameterValue(id);
                    if (param2 is { VisualValue: not null })
                    {
                        row.ParameterValues.Add(param2);
                        continue;
                    }

                    var param3 = ration.ParameterValues?.GetParameterValue(id);
                    if (param3 is { VisualValue: not null })
                    {
                        row.ParameterValues.Add(param3);
                        continue;
                    }

                    row.ParameterValues.Add(new ParameterValue(id));
                }
            }

            // add all materials in grid easier UI
            var allMaterials = result.SelectMany(r => r.MaterialRows).ToList();

            var uniqueMaterials = new List<IMaterial>();
            // Materials with a sequence come first in sequence order, followed by those without,
            // with ties broken by display value and then id. For sequences 2, none and 1 the order
            // is 1, 2, none. Only the first occurrence of each material is kept.
            allMaterials
                .OrderBy(x => !x.Sequence.HasValue)
                .ThenBy(x => x.Sequence)
                .ThenBy(x => x.Material.DisplayValueAsRelation)
                .ThenBy(x => x.Id)
                .Select(x => (IMaterial)x.Material)
                .ForEach(m =>
                {
                    if (!uniqueMaterials.Contains(m))
                    {
                        uniqueMaterials.Add(m);
                    }
                });

            BalanceMaterials = uniqueMaterials.ToList();

            foreach (var individualAnimalFeedingResultRow in result)
            {
                // Row materials are keyed by typed id, so a duplicate material within one row
                // would make ToDictionary throw.
                var materialRows =
                    individualAnimalFeedingResultRow.MaterialRows.ToDictionary(i => i.MaterialTypedId);
                // Each row is rebuilt in BalanceMaterials order. Materials missing from the
                // animal's ration get a placeholder row, which the grid shows read-only.
                individualAnimalFeedingResultRow.MaterialRows.Clear();

                foreach (var materialRow in BalanceMaterials)
                {
                    var typedId =
                        NorrorelTypedId.Create(materialRow.MaterialTypeName, materialRow.Id);

                    if (materialRows.ContainsKey(typedId))
                    {
                        individualAnimalFeedingResultRow.MaterialRows.Add(materialRows[typedId]);
                        continue;
                    }

                    individualAnimalFeedingResultRow.MaterialRows.Add(new()
                    {
                        Id = typedId.Id,
                        MaterialTypeName = typedId.DomainTypeName,
                        IsPlaceHolder = true,
                    });
                }

                var nutrientRows = individualAnimalFeedingResultRow.NutrientRows.ToList();
                individualAnimalFeedingResultRow.NutrientRows.Clear();
                // Nutrient rows are sorted by their feeding sheet constraint, with a missing
                // sequence treated as TargetPriority1. This gives every row the same order that
                // the nutrient column binding relies on.
                individualAnimalFeedingResultRow.NutrientRows.AddRange(nutrientRows.OrderBy(n => n.BestmixFeedingSheetNutrientConstraint.DisplaySequence ?? BestmixFeedingSheetNutrientConstraint.TargetPriority1.DisplaySequence));
            }

            // This is assigned before the grid is built, because the nutrient columns read the
            // first row for units and binding positions.
            CalculationResult = result;

            await CreateResultGridContext();

            SharedState.CalculationResultChanged = true;
        }

        /// <summary>
        /// Runs the same server calculation as individual mode, then collapses the animal rows into
        /// one row per livestock stage. Weight basis, nutrient targets and values, and material
        /// amounts are averaged over the animals that have a value.
        /// </summary>
        private async Task CalculateAverageLivestockFeeding()
        {
            var nutrientsCopy = new List<FeedingLivestockNutrient>();

            foreach (var nutrient in SharedState.Configuration.Selections.FeedingLivestockNutrientsCollection)
            {
                nutrientsCopy.Add(new FeedingLivestockNutrient()
                {
                    NutrientId = nutrient.NutrientId,
                    ShowInCalculatedResult =
                        nutrient.ShowInCalculatedResult, FeedingLivestockOptimizationTypeName = nutrient.FeedingLivestockOptimizationTypeName
                });
            }

            var rationRows = new List<Bestmix.Domain.FunctionArguments.Formulas.RationIndividualAnimalFeedingRationRow>();

            foreach (var ration in SharedState.InitializedRations)
            {
                var rationIndividualAnimalFeedingRows = new List<RationIndividualAnimalFeedingRow>();

                foreach (var value in SharedState.LivestockAnimalParameterValues.Where(v => SharedState.LivestockStageWithRation[v.CurrentLivestockStageId] == ration.Id))
                {
                    // Each stage record expands into one request row per animal it lists, and all
                    // of them share the record's stage and parameter values.
                    foreach (var data in value.AnimalValuesForLiveStock)
                    {
                        rationIndividualAnimalFeedingRows.Add(new RationIndividualAnimalFeedingRow(
                            data.AnimalCode,
                            data.AnimalIdentifier, value.CurrentLivestockStageId, value.ParameterValues));
                    }
                }

                rationRows.Add(new Bestmix.Domain.FunctionArguments.Formulas.RationIndividualAnimalFeedingRationRow(ration, rationIndividualAnimalFeedingRows));
            }

            var functionArgument = new FunctionArgument()
                .WithPassThroughObject(new RationIndividualAnimalFeedingPassThroughObject(SharedState.Configuration.Settings.FeedingLivestockEquationId.Value, rationRows, nutrientsCopy));

            var functionResult = await ExecuteSharedFunction(SharedFunction.RationIndividualAnimalFeeding, SharedState.InitializedRations.First(), functionArgument);
            var result = functionResult.Result.Json.FromJson<List<IndividualAnimalFeedingResultRow>>();
            
            // add all materials in grid easier UI
            var allMaterials = result.SelectMany(r => r.MaterialRows.Select(m => (IMaterial)m.Material)).ToList();

            var uniqueMaterials = new List<IMaterial>();
            allMaterials.ForEach(m =>
            {
                if (!uniqueMaterials.Contains(m))
                {
                    uniqueMaterials.Add(m);
                }
            });

            // Duplicates are removed in first-seen order, then the list is sorted by Id alone,
            // unlike the sequence-based order used in individual mode.
            BalanceMaterials = uniqueMaterials.OrderBy(m => m.Id).ToList();

            // Padding here gives every animal row every material, so each stage's material groups
            // below cover all of BalanceMaterials.
            foreach (var individualAnimalFeedingResultRow in result)
            {
                var materialRows =
                    individualAnimalFeedingResultRow.MaterialRows.ToDictionary(i => i.MaterialTypedId);
                individualAnimalFeedingResultRow.MaterialRows.Clear();

                foreach (var materialRow in BalanceMaterials)
                {
                    var typedId =
                        NorrorelTypedId.Create(materialRow.MaterialTypeName, materialRow.Id);

                    if (materialRows.ContainsKey(typedId))
                    {
                        individualAnimalFeedingResultRow.MaterialRows.Add(materialRows[typedId]);
                        continue;
                    }

                    individualAnimalFeedingResultRow.MaterialRows.Add(new()
                    {
                        Id = typedId.Id,
                        MaterialTypeName = typedId.DomainTypeName,
                        IsPlaceHolder = true,
                    });
                }
            }
            
            var visibleParameterIds = new HashSet<int>(SharedState.Configuration.Selections.FeedingLivestockParametersCollection.Where(p => p.ShowInCalculatedResult).Select(p => p.Parameter.Id));

            var wizardValues = new LivestockAnimalParameterValueCollection(SharedState.LivestockAnimalParameterValues);

            // The server computes average parameter values per stage from the configuration. These
            // are used when the wizard holds no value for a stage.
            var result2 = await ExecuteFunction(ApiFunction.CalculateLivestockAnimalAverageResultParameterValues, SharedState.Configuration);
            var averageValues = result2.Result.Json.FromJson<List<LivestockAnimalParameterValue>>();
            
            var result3 = new List<IndividualAnimalFeedingResultRow>();
            // Each group holds all animal rows of one livestock stage.
            foreach(var ration in result.GroupBy(r => r.CurrentLivestockStageId))
            {
                var livestockStageWithRationIndex = SharedState.LivestockStageWithRation[ration.Key];
                // The key is built from the stage id alone; the temporary result row only passes
                // the same stage id through.
                var domainKey = new LivestockAnimalParameterValue()
                {
                    CurrentLivestockStageId = new IndividualAnimalFeedingResultRow()
                    {
                        CurrentLivestockStageId = ration.Key, 
                        RationId = livestockStageWithRationIndex
                    }.CurrentLivestockStageId
                }.DomainKeyForLivestock;

                var row = new IndividualAnimalFeedingResultRow() 
                { 
                    CurrentLivestockStageId = ration.Key, 
                    RationId = livestockStageWithRationIndex,  
                    TotalWeightBasis = ration.Where(r => r.TotalWeightBasis.HasValue).Sum(r => r.TotalWeightBasis) / (double)ration.Count(r => r.TotalWeightBasis.HasValue),
                };

                if (row.TotalWeightBasis.HasValue && row.TotalWeightBasis.Value.IsNaNOrInfinity())
                    row.TotalWeightBasis = null;

                foreach (var id in visibleParameterIds)
                {
                    // Fallback order per parameter: the wizard's value for the stage, then the
                    // server average, else an empty ParameterValue, so every visible id has one
                    // entry.
                    var param = wizardValues.FirstOrDefault(w => w.DomainKeyForLivestock == domainKey)?.ParameterValues.GetParameterValue(id);
                    if (param is { VisualValue: not null })
                    {
                        row.ParameterValues.Add(param);
                        continue;
                    }

                    var param2 = averageValues.FirstOrDefault(w => w.DomainKeyForLivestock == domainKey)?.ParameterValues.GetParameterValue(id);
                    if (param2 is { VisualValue: not null })
                    {
                        row.ParameterValues.Add(param2);
                        continue;
                    }

                    row.ParameterValues.Add(new ParameterValue(id));
                }

                var averageNutrientRows = ration
                    .SelectMany(g => g.NutrientRows)
                    .GroupBy(r => r.NutrientId)
                    .ToList();

                var nutrientRows = new List<IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultNutrientRow>();
                foreach(var nutrientGroup in averageNutrientRows)
                {
                    var filteredRows = nutrientGroup.Where(x => x.Target.HasValue).ToList();
                    // The first animal's nutrient row is reused and overwritten as the stage
                    // average, so the returned animal rows themselves are changed.
                    var firstRow = nutrientGroup.First();

                    // Targets are averaged over the rows that have one. For example, 10, 14 and
                    // none give 12. When no row has a target the result is 0 / 0 = NaN, which is
                    // cleared below.
                    firstRow.Target = filteredRows.Sum(g => g.Target) / (double)filteredRows.Count;

                    filteredRows = nutrientGroup.Where(x => x.Value.HasValue).ToList();

                    firstRow.Value = filteredRows.Sum(g => g.Value) / (double)filteredRows.Count;

                    if (firstRow.Target.HasValue && firstRow.Target.Value.IsNaNOrInfinity())
                        firstRow.Target = null;

                    if (firstRow.Value.HasValue && firstRow.Value.Value.IsNaNOrInfinity())
                        firstRow.Value = null;

                    nutrientRows.Add(firstRow);
                }

                // The same sort as in individual mode keeps the nutrient order consistent across
                // rows for position-based binding.
                row.NutrientRows.AddRange(nutrientRows.OrderBy(n => n.BestmixFeedingSheetNutrientConstraint.DisplaySequence ?? BestmixFeedingSheetNutrientConstraint.TargetPriority1.DisplaySequence));

                var allMaterialRows = ration.SelectMany(r => r.MaterialRows).ToList();

                var materialGroup = allMaterialRows.GroupBy(m => m.MaterialTypedId);

                var materialRows = new List<IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultMaterialRow>();
                foreach (var group in materialGroup)
                {
                    // Placeholders and empty amounts are left out of the average. For example,
                    // 2.0, 3.0 and a placeholder give 2.5. A material that is only a placeholder
                    // in this stage keeps a placeholder row whose amount becomes null through 0 /
                    // 0.
                    var filteredRows = group.Where(x => !x.IsPlaceHolder && x.VisualAmountAbsolute.HasValue).ToList();
                    var firstRow = group.FirstOrDefault(x => !x.IsPlaceHolder) ?? group.First();
                    
                    firstRow.VisualAmountAbsolute = filteredRows.Sum(g => g.VisualAmountAbsolute) / (double) filteredRows.Count;
                    
                    if (firstRow.VisualAmountAbsolute.HasValue && firstRow.VisualAmountAbsolute.Value.IsNaNOrInfinity())
                        firstRow.VisualAmountAbsolute = null;

                    materialRows.Add(firstRow);
                }
                               
                // Material rows follow BalanceMaterials order, so each column index matches the
                // material it was created for.
                row.MaterialRows.AddRange(materialRows.OrderBy(r => BalanceMaterials.IndexOf((IMaterial)r.Material)));

                // An equation error from any animal in the stage takes priority. Otherwise, the
                // stage is marked in error when it has no real balancing material.
                if (ration.Any(g => g.Error?.Token == BestmixToken.UiLabel_EquationExecutionError.Name))
                {
                    row.HasErrors = true;
                    row.Error = new TokenWithParameters(BestmixToken.UiLabel_EquationExecutionError);
                }

                else if (!row.MaterialRows.Any() || row.MaterialRows.All(r => r.IsPlaceHolder))
                {
                    row.HasErrors = true;
                    row.Error = new TokenWithParameters(BestmixToken.UiLabel_NoBalancingMaterialsInRation);
                }

                result3.Add(row);
            }   
            
            // As in individual mode, the rows are assigned before the grid is built from them.
            CalculationResult = result3;

            await CreateResultGridContext();

            SharedState.CalculationResultChanged = true;
        }
    }
}
