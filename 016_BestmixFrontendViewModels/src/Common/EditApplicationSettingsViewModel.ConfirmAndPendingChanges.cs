/*
 * Saves the application settings dialog. Confirm first refuses to switch off features whose data
 * still exists, then revalidates every form context and the working copy, and asks the user to
 * accept shorter audit-trail retention or audit-trail items being unchecked. Only after that does
 * it run one-off backend migrations for newly enabled features and save just the settings whose
 * JSON differs from OriginalCopy. HasPendingChanges and GetChangedValues both push blobs into the
 * settings dictionary and compare per key as JSON, so detecting a change and building the saved
 * diff use the same test. HandlePendingChanges asks whether to keep changes and, if kept, goes
 * through Confirm.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;

#endregion Using directives

namespace Bestmix.Frontend.ViewModels.Common
{
  public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
  {
    public async override Task<bool> Confirm()
    {
      // A feature may only be switched off when its data is gone: dimensions, articles and
      // approval roles need empty tables, and premix needs no premix recipes or templates (note
      // the un-negated test). Turning a feature on, or leaving it unchanged, skips the query.
      if (!WorkingCopy.UseDimensions && OriginalCopy.UseDimensions && !await IsDimensionTableEmpty())
      {
        return false;
      }
      if (!WorkingCopy.UseArticles && OriginalCopy.UseArticles && !await IsArticleTableEmpty())
      {
        return false;
      }
      if (!WorkingCopy.UsePremix && OriginalCopy.UsePremix && await AnyPremixRecipesOrTemplates())
      {
        return false;
      }
      if (!WorkingCopy.UseApprovalRoles && OriginalCopy.UseApprovalRoles && !await IsApprovalRoleTableEmpty())
      {
        return false;
      }
      // Each form context recalculates its validity, then the working copy validates against the
      // available nutrients and units and the visibility flags; any error reported through
      // HasValidationErrors stops the save before any prompt or backend write.
      GeneralFormContext.CalculateValidity(true);
      GeneralAdditionalFormContext.CalculateValidity(true);
      MaintenanceFormContext.CalculateValidity(true);
      GeneralSingleblendSolverFormContext.CalculateValidity(true);
      BaseUnitsFormContext.CalculateValidity(true);
      MyAfzConnectorFormContext.CalculateValidity(true);
      MyCvbConnectorFormContext.CalculateValidity(true);
      MyLivestockConnectorFormContext.CalculateValidity(true);
      CalveTixFormContext.CalculateValidity(true);
      AuditTrailIngredientFormContext.CalculateValidity(true);
      AuditTrailRecipeFormContext.CalculateValidity(true);
      AuditTrailProductionOrderFormContext.CalculateValidity(true);
      GlobalReportingFormContext.CalculateValidity(true);
      SustellFormContext.CalculateValidity(true);
      MyFeedPrintFormContext.CalculateValidity(true);
      OnPremiseFormContext.CalculateValidity(true);
      WorkingCopy.Validate(_nutrientsAvailable, _unitsOfTypeWeightAvailable, _unitsOfTypeVolumeAvailable, _unitsOfTypeOtherAvailable, _unitsOfTypeCurrencyAvailable, ExecuteEvaluationOptimizationWhenSavingDimensionVisible, CalveTixVisible, MyCvbVisible);
      if (HasValidationErrors)
      {
        return false;
      }
      // Applies only when a reference external constraint id was set and the working copy now has
      // none. Any answer other than Yes, including closing the box, aborts the save.
      if (_referenceExternalConstraintId.HasValue && !WorkingCopy.ReferenceExternalConstraintId.HasValue && DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveReferenceExternalSum, BestmixToken.MsgBox_RemoveReferenceExternalSumTitle, MsgBoxButton.YesNo, MsgBoxImage.Question) != true)
      {
        return false;
      }
      // A prompt appears if any retention period is shortened. GetValueOrDefault treats an empty
      // new value as 0, so clearing the field counts as a reduction: original 365, new null gives
      // 365 > 0, which prompts.
      if ((OriginalCopy.IngredientAuditTrailKeepInformationFor > WorkingCopy.IngredientAuditTrailKeepInformationFor.GetValueOrDefault() || OriginalCopy.RecipeAuditTrailKeepInformationFor > WorkingCopy.RecipeAuditTrailKeepInformationFor.GetValueOrDefault() || OriginalCopy.ProductionOrderAuditTrailKeepInformationFor > WorkingCopy.ProductionOrderAuditTrailKeepInformationFor.GetValueOrDefault()) && DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AuditTrailKeepInformationForChanged, BestmixToken.Navigation_AuditTrail, MsgBoxButton.OkCancel, MsgBoxImage.Question) != true)
      {
        return false;
      }
      // Collects the translated names of ingredient audit-trail items switched from on to off.
      // Items newly switched on are not listed. If the user unchecks analysis values and claims,
      // one OkCancel prompt shows both names joined with ", ".
      var list = new List<string>();
      if (OriginalCopy.IngredientAuditTrailAnalysisValues && !WorkingCopy.IngredientAuditTrailAnalysisValues)
      {
        list.Add(BestmixToken.Field_AnalysisValues.TokenTranslatedValue);
      }
      if (OriginalCopy.IngredientAuditTrailParameters && !WorkingCopy.IngredientAuditTrailParameters)
      {
        list.Add(BestmixToken.UiLabel_Parameters.TokenTranslatedValue);
      }
      if (OriginalCopy.IngredientAuditTrailProductionParameters && !WorkingCopy.IngredientAuditTrailProductionParameters)
      {
        list.Add(BestmixToken.UiLabel_ProductionParameters.TokenTranslatedValue);
      }
      if (OriginalCopy.IngredientAuditTrailAllergenValues && !WorkingCopy.IngredientAuditTrailAllergenValues)
      {
        list.Add(BestmixToken.Navigation_Allergens.TokenTranslatedValue);
      }
      if (OriginalCopy.IngredientAuditTrailClaimValues && !WorkingCopy.IngredientAuditTrailClaimValues)
      {
        list.Add(BestmixToken.Navigation_Claims.TokenTranslatedValue);
      }
      if (OriginalCopy.IngredientAuditTrailDeclarationValues && !WorkingCopy.IngredientAuditTrailDeclarationValues)
      {
        list.Add(BestmixToken.UiLabel_Declaration.TokenTranslatedValue);
      }
      if (list.Any() && DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AuditTrailItemForEntityUnchecked.WithParamsToLower(string.Join(", ", list), BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue), BestmixToken.Navigation_AuditTrail, MsgBoxButton.OkCancel, MsgBoxImage.Question) != true)
      {
        return false;
      }
      // Same rule for the ten recipe audit-trail items, with one prompt naming the recipe entity.
      var list2 = new List<string>();
      if (OriginalCopy.RecipeAuditTrailGeneralInformation && !WorkingCopy.RecipeAuditTrailGeneralInformation)
      {
        list2.Add(BestmixToken.UiLabel_GeneralInformation.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailMaterialConstraints && !WorkingCopy.RecipeAuditTrailMaterialConstraints)
      {
        list2.Add(BestmixToken.UILabel_MaterialConstraints.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailAnalysisValues && !WorkingCopy.RecipeAuditTrailAnalysisValues)
      {
        list2.Add(BestmixToken.UiLabel_AnalysisValues.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailNutrientConstraints && !WorkingCopy.RecipeAuditTrailNutrientConstraints)
      {
        list2.Add(BestmixToken.UILabel_NutrientConstraints.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailParameters && !WorkingCopy.RecipeAuditTrailParameters)
      {
        list2.Add(BestmixToken.UiLabel_Parameters.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailParameterSettings && !WorkingCopy.RecipeAuditTrailParameterSettings)
      {
        list2.Add(BestmixToken.UiLabel_Settings.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailDeclaration && !WorkingCopy.RecipeAuditTrailDeclaration)
      {
        list2.Add(BestmixToken.Navigation_Declaration.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailProductionParameters && !WorkingCopy.RecipeAuditTrailProductionParameters)
      {
        list2.Add(BestmixToken.UiLabel_ProductionParameters.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailAllergens && !WorkingCopy.RecipeAuditTrailAllergens)
      {
        list2.Add(BestmixToken.Field_Allergens.TokenTranslatedValue);
      }
      if (OriginalCopy.RecipeAuditTrailClaims && !WorkingCopy.RecipeAuditTrailClaims)
      {
        list2.Add(BestmixToken.Navigation_Claims.TokenTranslatedValue);
      }
      if (list2.Any() && DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_AuditTrailItemForEntityUnchecked.WithParamsToLower(string.Join(", ", list2), BestmixDomainType.Recipe.TranslateToken.TokenTranslatedValue), BestmixToken.Navigation_AuditTrail, MsgBoxButton.OkCancel, MsgBoxImage.Question) != true)
      {
        return false;
      }
      // Same rule for the two production-order audit-trail items.
      var list3 = new List<string>();
      if (OriginalCopy.ProductionOrderAuditTrailMaterialConstraints && !WorkingCopy.ProductionOrderAuditTrailMaterialConstraints)
      {
        list3.Add(BestmixToken.UILabel_MaterialConstraints.TokenTranslatedValue);
      }
      if (OriginalCopy.ProductionOrderAuditTrailNutrientConstraints && !WorkingCopy.ProductionOrderAuditTrailNutrientConstraints)
      {
        list3.Add(BestmixToken.UILabel_NutrientConstraints.TokenTranslatedValue);
      }
      if (list3.Any())
      {
        NorrorelTranslateToken messageOrToken = BestmixToken.MsgBox_AuditTrailItemForEntityUnchecked.WithParamsToLower(string.Join(", ", list3), BestmixDomainType.ProductionOrder.TranslateToken.TokenTranslatedValue);
        if (DialogProvider.ShowMessageBox(this, messageOrToken, BestmixToken.Navigation_AuditTrail, MsgBoxButton.OkCancel, MsgBoxImage.Question) != true)
        {
          return false;
        }
      }
      // The busy indicator is disposed when the using block ends, including on every early return
      // inside it.
      using (new BusyIndicator(this))
      {
        if (EnableHelpdeskReporting)
        {
          // With helpdesk reporting on, the key user email must be valid. The backend then
          // resolves it to a user id, which is stored alongside the address.
          if (!ValidationHelper.IsEmailValid(WorkingCopy.KeyUserEmailAddress))
          {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_NoKeyUserEmailAddress, BestmixToken.Navigation_Helpdesk, MsgBoxButton.Ok, MsgBoxImage.Error);
            return false;
          }
          var userResponse = await ((ViewModelBase)this).ExecuteFunction(ApiFunction.GetUserIdWithEmail, new User(), new FunctionArgument().WithString(WorkingCopy.KeyUserEmailAddress));
          WorkingCopy.KeyUserEmailAddressId = userResponse.Result.Int;
        }
        else
        {
          // With helpdesk reporting off, both the address and its id are cleared, so the diff
          // saves them as empty.
          WorkingCopy.KeyUserEmailAddress = null;
          WorkingCopy.KeyUserEmailAddressId = null;
        }

        if (WorkingCopy.UseApprovalRoles && !OriginalCopy.UseApprovalRoles)
        {
          // Once approval is enabled, set all existing Products (Inputs) to Approved
          await ((ViewModelBase)this).QueuedBackendClient.EnqueueFunction(BestmixDomainType.Product, ApiFunction.SetAllProductsToApproved, null);
        }
        // Runs only on the off-to-on transition. Both backend functions start at once and are
        // awaited together. These migrations, like the approval one above, run before the settings
        // save, so they have already happened even if the save later fails or nothing changed.
        if (WorkingCopy.UseRecipeVersions && !OriginalCopy.UseRecipeVersions)
        {
          Task<FunctionResponse> fillAllRecipeFormulaMasterGuidsTask = ((ViewModelBase)this).ExecuteFunction(ApiFunction.FillAllRecipeFormulaMasterGuids, new Recipe());
          Task<FunctionResponse> addRecipeVersionSettingsForExistingStatusesTask = ((ViewModelBase)this).ExecuteFunction(ApiFunction.AddRecipeVersionSettingsForExistingStatuses, new Status());
          await Task.WhenAll(fillAllRecipeFormulaMasterGuidsTask, addRecipeVersionSettingsForExistingStatusesTask);
        }

        FooterText = null;

        // The diff holds only keys whose JSON changed. When it is empty, the method returns true
        // without calling the save function.
        var diffPatch = GetChangedValues();

        if (!diffPatch.Any())
        {
          return true;
        }

        // The diff is sent as one JSON object keyed by setting key. On failure OriginalCopy is
        // left as it was, so HasPendingChanges still reports the edits.
        var response = await ((ViewModelBase)this).ExecuteFunction(NorrorelApiFunction.SaveApplicationSettings, new ApplicationSetting(), new FunctionArgument().WithJsonObject(diffPatch));
        if (!response.Success)
        {
          return false;
        }

        // If either the dry matter or the moisture setting changed, both are passed to the
        // permission function. The unchanged one is taken from OriginalCopy. For example, if only
        // moisture changed, the list holds the new moisture and the original dry matter.
        var systemNutrientSettings = diffPatch.Values.Where(p => p.Key == BestmixApplicationSettingKey.SystemNutrientDryMatter.Name || p.Key == BestmixApplicationSettingKey.SystemNutrientMoisture.Name).ToList();
        if (systemNutrientSettings.Any())
        {
          if (!systemNutrientSettings.Any(s => s.Key == BestmixApplicationSettingKey.SystemNutrientDryMatter.Name))
          {
            systemNutrientSettings.Add(OriginalCopy.ApplicationSettingsByKey[BestmixApplicationSettingKey.SystemNutrientDryMatter.Name]);
          }
          if (!systemNutrientSettings.Any(s => s.Key == BestmixApplicationSettingKey.SystemNutrientMoisture.Name))
          {
            systemNutrientSettings.Add(OriginalCopy.ApplicationSettingsByKey[BestmixApplicationSettingKey.SystemNutrientMoisture.Name]);
          }
          await ((ViewModelBase)this).ExecuteFunction(ApiFunction.SetSystemNutrientSystemPermissions, new SecurityRole(), new FunctionArgument().WithJsonObject(systemNutrientSettings));

          // Old system nutrients are cleared before the new ones are flagged, so a nutrient kept
          // in the same role ends up flagged true. Dry matter and moisture are flagged
          // unconditionally; density is flagged only when an id is chosen.
          if (OriginalCopy.SystemNutrientDryMatter is not null)
          {
            OriginalCopy.SystemNutrientDryMatter.IsSystemNutrient = false;
          }
          if (OriginalCopy.SystemNutrientMoisture is not null)
          {
            OriginalCopy.SystemNutrientMoisture.IsSystemNutrient = false;
          }
          if (OriginalCopy.SystemNutrientDensity is not null)
          {
            OriginalCopy.SystemNutrientDensity.IsSystemNutrient = false;
          }
          WorkingCopy.SystemNutrientDryMatter.IsSystemNutrient = true;
          WorkingCopy.SystemNutrientMoisture.IsSystemNutrient = true;
          if (WorkingCopy.SystemNutrientDensityId.HasValue)
          {
            WorkingCopy.SystemNutrientDensity.IsSystemNutrient = true;
          }
        }

        // After the save, WorkingCopy is assigned to OriginalCopy, so later HasPendingChanges
        // calls compare against the saved state.
        if (response.Success)
        {
          OriginalCopy = WorkingCopy;
        }
      }
      return true;
    }

    /// <inheritdoc />
    public async override Task<bool> HasPendingChanges()
    {
      // Blobs are pushed first so blob-backed values are part of the dictionary comparison. If the
      // base check already finds changes, the JSON comparison is skipped.
      WorkingCopy.PushBlobsToSettingsDictionary();
      return await base.HasPendingChanges() || WorkingCopy.ApplicationSettingsByKey.ToJson() != OriginalCopy.ApplicationSettingsByKey.ToJson();
    }

    /// <summary>
    /// Loops over WorkingCopy's keys and compares each value's JSON with OriginalCopy's value for
    /// that key. Differing entries are returned with their working values. Keys present only in
    /// OriginalCopy never appear in the result.
    /// </summary>
    private Dictionary<string, IApplicationSetting> GetChangedValues()
    {
      var result = new Dictionary<string, IApplicationSetting>();
      WorkingCopy.PushBlobsToSettingsDictionary();

      foreach (var kvp in WorkingCopy.ApplicationSettingsByKey)
      {
        var originalValue = OriginalCopy.ApplicationSettingsByKey.GetValueForKey(kvp.Key).ToJson();
        var nowValue = kvp.Value.ToJson();
        if (originalValue != nowValue)
        {
          result.Add(kvp.Key, kvp.Value);
        }
      }

      return result;
    }

    /// <summary>
    /// Handles pending changes, showing a message to the user if neccessary decide wether these should be saved.
    /// If <see cref="ICanConfirm.CanConfirm" /> returns <c>false</c>, a message will be shown.
    /// </summary>
    /// <param name="confirmAction">Function to be executed if the user decides to keep changes and validation is passed.</param>
    /// <param name="denyAction">Function to be executed if the user decides not to keep the changes.</param>
    /// <returns>
    /// <c>True</c> When either there are no pending changes or the pending changes are either undone or saved.<br />
    /// <c>False</c> When the user decides not to undo the pending changes.
    /// </returns>
    public async override Task<bool> HandlePendingChanges(System.Func<Task> confirmAction = null, System.Func<Task> denyAction = null)
    {
      if (!await HasPendingChanges())
      {
        return true;
      }
      // The prompt has three outcomes. Null means cancel, and the caller keeps the changes
      // pending. False means discard: denyAction runs and true is returned. True means keep, and
      // the code continues to save.
      var showKeepPendingChangesResult = this.ShowKeepPendingChangesMessage();
      if (!showKeepPendingChangesResult.HasValue)
      {
        return false;
      }
      if (showKeepPendingChangesResult == false)
      {
        if (denyAction != null)
        {
          await denyAction();
        }
        return true;
      }
      // confirmAction runs before the CanConfirm check and before Confirm. Confirm may still
      // return false through its own checks and prompts.
      if (confirmAction != null)
      {
        await confirmAction();
      }
      if (!CanConfirm)
      {
        DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SaveFailedNoValidState, NorrorelTranslateToken.MsgBox_SaveFailedTitle);
        return false;
      }
      return await Confirm();
    }
  }
}
