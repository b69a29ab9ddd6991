/*
 * Builds two parts of the application settings dialog: an evaluation optimization grid, where each
 * optimization option can be linked to a price parameter, and an ingredient audit trail form. Grid
 * rows are rebuilt in WorkingCopy.EvaluationOptimizationSettings.SettingValues before the grid is
 * bound to that same list, so the grid, the rebuild and the edit handler all share one collection.
 * In the form, six checkboxes decide whether the keep-information months field is required. Each
 * change recomputes that state and clears the field's stored error once a value is present or the
 * field is no longer required.
 */
using System.Linq.Expressions;
using System.Windows;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Rows must be rebuilt before the context is created, because the grid reads the rebuilt
        /// list through DynamicItems.
        /// </summary>
        private async Task CreateEvaluationOptimizationSettingsGridContext()
        {
            // initialize the dictionary with all seetings on the local item, because if new settings are introduced they must appear here first, so that the user can set the values.
            await InitializeEvaluationOptimizationGridContextRows();

            //create the grid context
            NorrorelGridContext<EvaluationOptimizationSettingValue> context = new();

            context.AddFieldText(
                BestmixToken.Field_EvaluationOptimizationOptimization,
                x => x.OptimizationDisplay);

            // Only parameters whose data type is Price are offered in the lookup.
            IList<ListParameter> parameters = await ApiClient.GetListObjects<ListParameter>(filter: ApiFilter.ForField("DataTypeName", NorrorelDataType.Price.Name));

            NorrorelGridContext<ListParameter> parameterContext = GridContextBuilder.CreateLookupEditContext<ListParameter>(parameters);
            // Null input plus the clear button lets the user unlink a parameter; the edit handler
            // then receives a null cell value and stores a null ParameterId.
            context.AddFieldLookup<ListParameter>(
                NorrorelTranslateToken.Field_Parameter, 
                x => x.Parameter,
                parameterContext,
                true,
                OnEvaluationOptimizationParameterEdited).WithAllowNullInput(true).ShowClearButton = true;

            // A lambda rather than a fixed list, so the grid always reads the current contents of
            // the settings collection.
            context.DynamicItems = () => WorkingCopy.EvaluationOptimizationSettings.SettingValues;

            context.AllowColumnFiltering = false;
                context.AllowBandMultiRow = false;
            
                // The grid layout is saved per user under its own key, separate from the other
                // grids in this dialog.
                context.UserSettings =
                UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey
                    .EditAppSettings_EvaluationOptimization_GridLayout);
                EvaluationOptimizationSettingsGridContext = context;
        }

        private async Task InitializeEvaluationOptimizationGridContextRows()
        {
            // The fixed options carry no limit type; the null second element becomes LimitTypeId.
            List<(NorrorelApplicationSettingKey, int?)> options = [
                (BestmixApplicationSettingKey.EvaluationOptimization_Singleblend, null),
                (BestmixApplicationSettingKey.EvaluationOptimization_Multiblend, null),
                (BestmixApplicationSettingKey.EvaluationOptimization_WithoutOverlays, null),
                (BestmixApplicationSettingKey.EvaluationOptimization_WithoutIntConstraints, null),
                (BestmixApplicationSettingKey.EvaluationOptimization_WithoutSwing, null),
                (BestmixApplicationSettingKey.EvaluationOptimization_WithoutMinMax, null)
            ];
            // The cost constraint row exists only when the feature is licensed. Without it, a
            // saved value for that key is dropped in the rebuild below.
            if (Permissions.HasFeature(BestmixFeature.CostConstraintOptimization))
            {
                options.Add((BestmixApplicationSettingKey.EvaluationOptimization_CostConstraintOptimization, null));
            }
            IList<ListLimitType> limitTypes = await ApiClient.GetListObjects<ListLimitType>();
            // ToDictionary throws if two limit types share a DomainKey. Only the Ids are used
            // afterwards, giving one WithoutLimitType row per limit type; for example, three limit
            // types yield six fixed rows, plus the optional cost row, plus three.
            var (baseKey, domainKeyMap) = (BestmixApplicationSettingKey.EvaluationOptimization_WithoutLimitType, limitTypes.ToDictionary(x => x.DomainKey, x => x.Id));
            foreach (var limit in domainKeyMap)
            {
                options.Add((baseKey, limit.Value));
            }

            var values = WorkingCopy.EvaluationOptimizationSettings.SettingValues;
            // Entries without a parameter carry no information, so they are discarded and
            // recreated blank from the option list. ToList copies the matches first so the
            // collection is not changed while it is being enumerated.
            foreach (var item in values.Where(x => x.ParameterId is null).ToList())
            {
                values.Remove(item);
            }
            // Keyed by DomainKey so saved entries can be matched to options; duplicate keys among
            // the remaining entries would throw here.
            var exitingValues = values.ToDictionary(x => x.DomainKey);
            // After clearing, only keys in the option list come back, so a saved entry whose
            // option no longer applies is dropped.
            values.Clear();
            foreach (var option in options)
            {
                EvaluationOptimizationSettingValue settingValue = new()
                {
                    OptimizationKeyName = option.Item1.Name,
                    LimitTypeId = option.Item2,
                    ParameterId = null
                };
                // Reuses the saved entry and its parameter when one matches; otherwise the blank
                // one is used. For example, if Multiblend was saved with parameter 5, that object
                // is kept, while Singleblend gets a new entry with a null ParameterId.
                settingValue = exitingValues.GetValueForKey(settingValue.DomainKey) ?? settingValue;
                values.Add(settingValue);
            }
        }

        /// <summary>
        /// Writes the chosen parameter's Id onto the edited row and makes sure the settings
        /// collection holds an entry for that DomainKey.
        /// </summary>
        private Task OnEvaluationOptimizationParameterEdited(RowCellValue cell)
        {
            EvaluationOptimizationSettingValue optimization = (EvaluationOptimizationSettingValue)cell.CurrentRow;
            // The as cast yields null when the cell was cleared, so ParameterId becomes null.
            ListParameter value = cell.CellValue as ListParameter;
            optimization.ParameterId = value?.Id;

            // The grid row is normally an element of this collection, so the lookup usually finds
            // the same object. The else branch adds the row only when no entry with its key
            // exists.
            var updateOptimization = WorkingCopy.EvaluationOptimizationSettings.SettingValues.GetByDomainKey(optimization.DomainKey);
            if (updateOptimization is not null)
            {
                updateOptimization.ParameterId = optimization.ParameterId;
            }
            else
            {
                WorkingCopy.EvaluationOptimizationSettings.SettingValues.Add(optimization);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The mandatory flag is computed first so the required state matches the loaded values
        /// before any field is built.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> CreateAuditTrailIngredientSettingsFormContext()
        {
            SetIngredientAuditTrailKeepInformationForIsMandatory();
            NorrorelFormContext<ApplicationSettings> context = new(null);
            context.AddFieldTitle(BestmixToken.Field_Ingredient);
            
            context.AddFieldNumericInt(BestmixToken.Field_KeepAuditTrailInformationFor,
                x=>x.IngredientAuditTrailKeepInformationFor,
                DisplayWidth.Narrower,
                async x=>
                {
                    // A cleared input maps to null; any other value is cast to int. Removing the
                    // validator error right after lets a newly entered value clear a stale error.
                    WorkingCopy.IngredientAuditTrailKeepInformationFor = x is null ? null : (int)x;
                    RemoveIngredientAuditTrailKeepInformationForIsValidator();
                    await Task.FromResult(true);
                }).WithDynamicIsRequired(() => IngredientAuditTrailKeepInformationForIsMandatory)
                .WithPostfixToken(BestmixToken.Field_Months);
            
            // This checkbox has no callback and does not count toward making the months field
            // required.
            context.AddFieldCheckBox(BestmixToken.Field_AuditTrailAskReasonForChange, x => x.IngredientAuditTrailAskReasonForChange)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.AuditTrail,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AuditTrailAskReasonForChange),
                    BestmixToken.Field_AuditTrailAskReasonForChangeInformationToken,
                    this));
            // Each of the following six checkboxes writes its flag and then recomputes whether the
            // months field is required.
            context.AddFieldCheckBox(BestmixToken.Field_AnalysisValues, x => x.IngredientAuditTrailAnalysisValues, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailAnalysisValues = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.AddFieldCheckBox(BestmixToken.UiLabel_Parameters, x => x.IngredientAuditTrailParameters, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailParameters = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.AddFieldCheckBox(BestmixToken.Field_Allergens, x => x.IngredientAuditTrailAllergenValues, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailAllergenValues = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.AddFieldCheckBox(BestmixToken.Navigation_Claims, x => x.IngredientAuditTrailClaimValues, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailClaimValues = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.AddFieldCheckBox(BestmixToken.UiLabel_Declaration, x => x.IngredientAuditTrailDeclarationValues, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailDeclarationValues = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.AddFieldCheckBox(BestmixToken.UiLabel_ProductionParameters, x => x.IngredientAuditTrailProductionParameters, 
                async x =>
                {
                    WorkingCopy.IngredientAuditTrailProductionParameters = x;
                    SetIngredientAuditTrailKeepInformationForIsMandatory();
                    await Task.FromResult(true);
                });
            context.Entity = WorkingCopy;
            return context;
        }

        /// <summary>
        /// The months field is required when any of the six audit trail categories is enabled. For
        /// example, if only Allergens is checked, the result is true; with all six unchecked, it is
        /// false.
        /// </summary>
        private void SetIngredientAuditTrailKeepInformationForIsMandatory()
        {
            IngredientAuditTrailKeepInformationForIsMandatory =
                WorkingCopy.IngredientAuditTrailAnalysisValues ||
                WorkingCopy.IngredientAuditTrailParameters ||
                WorkingCopy.IngredientAuditTrailAllergenValues ||
                WorkingCopy.IngredientAuditTrailProductionParameters ||
                WorkingCopy.IngredientAuditTrailClaimValues ||
                WorkingCopy.IngredientAuditTrailDeclarationValues;
            // If the field has become optional, any leftover required error is removed straight
            // away.
            RemoveIngredientAuditTrailKeepInformationForIsValidator();
        }

        /// <summary>
        /// Only removes the stored error, either when a value exists or when the field is optional.
        /// It never adds one, so a missing required value keeps whatever error is already there.
        /// </summary>
        private void RemoveIngredientAuditTrailKeepInformationForIsValidator()
        {
            if ((WorkingCopy.IngredientAuditTrailKeepInformationFor is not null) ||
                !IngredientAuditTrailKeepInformationForIsMandatory)
            {
                WorkingCopy.FieldErrors.RemoveError(nameof(ApplicationSettings
                    .IngredientAuditTrailKeepInformationFor));
            }
        }
    }
}
