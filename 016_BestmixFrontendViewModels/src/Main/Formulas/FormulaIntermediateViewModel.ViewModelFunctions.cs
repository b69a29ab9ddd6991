/*
 * Prepares and updates the intermediate step of a formula editor for a recipe, ration or product.
 * Load runs first: it stores how the view was opened, loads the template, and computes the allowed
 * folders, sites and animal types. It may also preset the site, then builds FormContext, the
 * parameter grid and the validator, and reads the automatic-equation settings. Run takes a
 * customer and writes it into the entity. It then rebuilds the customer-based pricelist,
 * ingredient and product master filters and clears form fields whose value does not fit that
 * customer. Run reads FormContext and _copyArg, so it relies on Load having set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaIntermediateViewModel<TFormula>
{
    #region ViewModelFunctions

    public async Task Load(bool isCalledFromProject, bool isCalledFromCopy, CopyRecipeArgument copyArg,
        bool isCalledFromManageSubRecipe, bool isCopyToExisting)
    {
        // && binds tighter than ||, so each entity type is paired only with its own show-prices
        // permission. Any other formula type yields false.
        _hasFunctionShowPrices = Entity is Bestmix.Domain.DomainObjects.Formulas.Recipe &&
                                 Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices)
                                 ||
                                 Entity is Bestmix.Domain.DomainObjects.Formulas.Ration &&
                                 Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices)
                                 ||
                                 Entity is Bestmix.Domain.DomainObjects.Formulas.Product &&
                                 Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices);
        _isCalledFromProject = isCalledFromProject;
        _isCalledFromCopy = isCalledFromCopy;
        _copyArg = copyArg;
        _isCalledFromManageSubRecipe = isCalledFromManageSubRecipe;
        // The template is loaded before the parameter grid below reads FormulaTemplate.
        await LoadTemplate();

        SetVisualValues();

        await SetAllowedFolders(isCopyToExisting);
        await SetAllowedSites(isCopyToExisting);
        await SetAllowedAnimalTypes(isCopyToExisting);

        // A SiteId of -2 is treated like 0, so no site is preset. For example, -2 becomes 0 and
        // the block below is skipped. Otherwise the site key is set only when not copying, the
        // site is readable and the user may create this domain type with that SiteId.
        var siteId = _wds.SiteId == -2 ? 0 : _wds.SiteId;
        var site = _wds.Site;
        if (!isCalledFromCopy && siteId != 0 &&
            Permissions.HasDataPermission(site, EntityPermission.Read) &&
            Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey<ListSite>(
                site,
                DomainType, "SiteId", siteId.ToString(),
                EntityPermission.Create, false, false, new HashSet<string> { PermissionVersionName }))
            await ExecuteSharedFunction<TFormula>(SharedFunction.SetForeignKey, Entity, new FunctionArgument
            {
                String = "SiteId",
                Int = siteId
            });

        // FormContext is assigned here and is later read by SetReferenceNutrientAndApplyFormatting
        // and by Run.
        FormContext = await ConfigureFormContext();

        try
        {
            // If the grid constructor throws InvalidOperationException, the exception is only
            // tracked and loading continues without the new grid.
            IntermediateParameterGridViewModel = new IntermediateParameterGridViewModel<TFormula>(Entity, FormulaTemplate,
                GetOrCreateUserTemplateKey(UserSettingKey.Formula_Intermediate_InputParametersGrid),
                _isCustomerSpecific, BestmixToken.Button_Formula_LoadCustomerParameterValues_Tooltip);
        }
        catch (InvalidOperationException e)
        {
            NorrorelTracker.TrackException(e);
        }

        // Recipes read the recipe setting and every other entity type reads the ration setting. A
        // missing or null stored value defaults to true.
        AutomaticRunFinancialEquation = ViewModel.UserSettingsService.Data
            .GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name
                : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name)
            .FromJson<bool?>().GetValueOrDefault(true);
        AutomaticRunEvaluationEquation = UserSettingsService.Data
            .GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name
                : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name)
            .FromJson<bool?>().GetValueOrDefault(true);
        
        // The validator is subscribed only after the site and other preset values have been
        // written to the entity.
        _validator = CreateValidator();
        _validator.Subscribe(Entity);
        
        // No read permission -> no data nor style -> remove value
        if (Entity.As<Formula>().ReferenceNutrient?.HasReadPermission == false)
        {
            await SetReferenceNutrientAndApplyFormatting(null, FormContext);
        }

        // Copying into an existing recipe detaches it from its push-pull framework by nulling the
        // id and emptying the id list.
        if (isCopyToExisting && Entity is Recipe recipe)
        {
            recipe.PushPullFrameworkId = null;
            recipe.PushPullFrameworkRecipes?.EntityIds.Clear();
        }
    }

    public async Task Run(ListCustomer customer)
    {
        // A null customer passes a null id to the shared function.
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.FormulaSetCustomer, Entity,
            new FunctionArgument().WithInt(customer?.Id));

        // Version numbering runs after the customer is set, using the copy argument stored by
        // Load.
        if (Entity is Bestmix.Domain.DomainObjects.Formulas.Recipe recipeAdded && recipeAdded.IsCopyToNewVersion)
            await CopyToNewVersionHelper.SetNextRecipeVersion(this, recipeAdded, _copyArg);

        var animalGroupFormField =
            FormContext.GetField(x => x.AnimalGroupCode);
        var locationFormField = FormContext.GetField(x => x.LocationCode);

        // Animal group and location are cleared on every run, whatever the customer.
        animalGroupFormField?.Clear?.Invoke();
        locationFormField?.Clear?.Invoke();

        CustomerPricelistFilter =
            CommonFilters.CreateBaseAndSpecificCustomerFilter<IngredientPricelist>(Entity, true);
        CustomerMaterialPricelistFilter =
            CommonFilters.CreateBaseAndSpecificCustomerFilter<MaterialPriceList>(Entity, true);
        SaveAsIngredientFilter =
            CommonFilters.CreateCustomerFilter<ListIngredient>(Entity, true);
        ProductMastersFilter = CommonFilters.CreateBaseAndSpecificCustomerFilter<ListProductMaster>(Entity, true);

        // An Id of -1 counts as no specific customer, the same as null.
        var isCustomerSpecific = customer != null && customer.Id != -1;
        if (isCustomerSpecific)
        {
            var saveAsIngredientField = FormContext.GetField(x => x.SaveAsIngredient);
            if (saveAsIngredientField?.FieldValue is ListIngredient ingredient &&
                ingredient.CustomerId != customer.Id)
            {
                saveAsIngredientField.Clear?.Invoke();
            }
        }

        if (Entity is Bestmix.Domain.DomainObjects.Formulas.Ration)
        {
            var rationFormContext = FormContext as NorrorelFormContext<Bestmix.Domain.DomainObjects.Formulas.Ration>;
            var livestockStageField = rationFormContext
                .GetField(x => x.LivestockStage);

            if (isCustomerSpecific)
            {
                await FetchAllowedLivestockStages();

                // The current stage is cleared when the fetched allowed list is empty or does not
                // contain it.
                if (livestockStageField != null &&
                    livestockStageField.FieldValue is ListLivestockStage livestockStage &&
                    (AllowedLivestockStages?.Count == 0 || !AllowedLivestockStages.Contains(livestockStage)))
                {
                    livestockStageField?.Clear?.Invoke();
                }
            }
            else
            {
                // Without a specific customer, the allowed stages are emptied and the stage field
                // is always cleared.
                AllowedLivestockStages.Clear();
                livestockStageField?.Clear?.Invoke();
            }
        }

        var productMasterField =
            FormContext.GetField(x => x.ActiveProductProductMaster);

        // A product master is kept when it is generic (CustomerId -1) or belongs to this customer.
        // For example, CustomerId 5 with customer 7 is cleared, and CustomerId 5 with a null
        // customer is also cleared because 5 != null.
        if (productMasterField?.FieldValue is ListProductMaster productMasterSpecific &&
            (productMasterSpecific is { CustomerId: not -1 } &&
             productMasterSpecific.CustomerId != customer?.Id))
        {
            productMasterField.Clear?.Invoke();
        }
    }

    #endregion
}
