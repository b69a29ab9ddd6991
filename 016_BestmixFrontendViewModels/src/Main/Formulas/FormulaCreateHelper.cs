/*
 * Builds a new, unsaved formula of type TFormula and wraps it in an intermediate view model for
 * the creation flow. The server first returns a fresh entity without a working copy. The helper
 * then fills in subtype, template, folder, customer, status, site, pricelist and values inherited
 * from a parent. Changes that need domain logic run as shared functions through the supplied view
 * model, while plain fields are set directly on the entity. Order matters: the customer is set
 * before the pricelist because the pricelist check compares against entity.CustomerId, and the
 * template is copied before parent data, so several parent values only fill fields the template
 * left empty.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;

using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

using System;
using System.Linq;
using System.Threading.Tasks;

using Norrorel.Framework.DynamicQueries;
namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class FormulaCreateHelper<TFormula> where TFormula : Formula, new()
{
    /// <summary>
    /// Supplies server calls, client context, the list-object cache and permissions; it is set once
    /// in the constructor.
    /// </summary>
    private ViewModelBase _viewModel;
    /// <summary>
    /// Forwards to the view model so every entity change below goes through the shared domain
    /// functions.
    /// </summary>
    private Task<FunctionResponse> ExecuteSharedFunction<T>(NorrorelSharedFunction function, T entity, FunctionArgument arg = null)
       => _viewModel.ExecuteSharedFunction<T>(function, entity, arg);

    public FormulaCreateHelper(ViewModelBase viewModel)
    {
        _viewModel = viewModel;
    }

    public async Task<FormulaIntermediateViewModel<TFormula>> CreateNew(NorrorelDomainSubType domainSubType,
        int? templateId,
        NorrorelFilter<ListCustomer> customerFilter,
        bool customerIsReadonly,
        bool isCustomerSpecific,
        bool pricelistIsReadOnly,
        bool isCalledFromProject = false,
        bool isCalledFromManageSubRecipe = false,
        CreateNewFormulaParentData parentData = null)
    {
        // The server creates the entity and returns it as JSON, which is deserialized into
        // TFormula.
        var response = await _viewModel.ExecuteFunction(NorrorelApiFunction.CreateWithoutWorkingCopy, new TFormula());
        var entity = response.Result.Json.FromJson<TFormula>();
        // domainSubType is dereferenced later in SetCustomerId and SetSiteId whenever a customer
        // or site id is checked, so a null subtype only works when neither is set.
        entity.DomainSubTypeName = domainSubType?.Name;

        if (templateId != null)
        {
            entity.TemplateId = templateId.Value;
        }
        
        // The pattern matches only when parentData exists and its FolderId is neither null nor -1;
        // for example, a FolderId of -1 leaves the folder the server assigned.
        if (parentData?.FolderId is not (null or -1))
        {
            entity.FolderId = parentData.FolderId.Value;
        }

        SetCustomerId(domainSubType, isCustomerSpecific, parentData, entity);

        ApplicationSettings applicationSettings = new ApplicationSettings(_viewModel.ClientContext);
        // When recipe statuses are turned off in the settings, a recipe gets StatusId -1.
        if (entity is Recipe && !applicationSettings.UseRecipeStatuses)
        {
            entity.StatusId = -1;
        }

        SetSiteId(domainSubType, parentData, entity);

        // If a template id applies, its data is copied first, and then parameter values are
        // arranged to match that template.
        if (entity.GetTemplateTypedId() != null)
        {
            CopyTemplateDataInNewFormulaArg templateArg = new CopyTemplateDataInNewFormulaArg(false);
            await ExecuteSharedFunction(SharedFunction.CopyTemplateDataInNewFormula, entity, templateArg);
            await ExecuteSharedFunction(SharedFunction.ArrangeParameterValuesByTemplate, entity);
        }

        // The returned flag matters only in the sub-recipe case below.
        bool isPricelistFromMainAvailable = await SetPricelistId(isCalledFromProject, isCalledFromManageSubRecipe, parentData, entity);

        await ApplyParentData(isCustomerSpecific, parentData, entity);

        if (isCalledFromManageSubRecipe)
        {
            // With &=, read-only stays true only if the main formula's pricelist was usable; for
            // example, if it belongs to another customer, the flag turns false so the user can
            // choose a pricelist.
            pricelistIsReadOnly &= isPricelistFromMainAvailable;
        }

        FormulaIntermediateViewModel<TFormula> formulaIntermediate = new FormulaIntermediateViewModel<TFormula>(entity, _viewModel, customerFilter, pricelistIsReadOnly, customerIsReadonly, isCustomerSpecific);
        // A freshly created formula is neither a copy nor a copy into an existing formula, so both
        // flags are false.
        await formulaIntermediate.Initialize(isCalledFromProject, isCalledFromCopy: false, isCalledFromManageSubRecipe, isCopyToExisting: false);

        return formulaIntermediate;
    }

    private async Task ApplyParentData(bool isCustomerSpecific, CreateNewFormulaParentData parentData, TFormula entity)
    {
        // An AnimalTypeId of 0 counts as unset, so the parent's animal type never overrides one
        // from the template.
        if (entity.AnimalTypeId == 0)
        {
            if (parentData?.AnimalTypeId is not null)
            {
                entity.AnimalTypeId = parentData.AnimalTypeId.Value;
            }
        }

        // The parent's batch weight is used only when the entity has none; in every other case,
        // including when there is no parent data, the default batch weight function runs.
        if (entity.BatchWeight is null && parentData?.VisualBatchWeight is not null)
        {
            double batchWeight = parentData.VisualBatchWeight.Value;
            await ExecuteSharedFunction(SharedFunction.SetBatchWeight, entity, new FunctionArgument().WithDouble(batchWeight));
        }
        else
        {
            await ExecuteSharedFunction(SharedFunction.SetDefaultBatchWeight, entity);
        }

        // Location and animal group are taken from the parent only for customer-specific formulas.
        if (isCustomerSpecific)
        {
            if (parentData?.LocationCode is not null)
            {
                await ExecuteSharedFunction(SharedFunction.SetLocation, entity, new FunctionArgument().WithString(parentData.LocationCode));
            }

            if (parentData?.AnimalGroupCode is not null)
            {
                await ExecuteSharedFunction(SharedFunction.SetAnimalGroup, entity, new FunctionArgument().WithString(parentData.AnimalGroupCode));
            }
        }

        //model
        if (entity.ModelAnimalGroupName is null)
        {
            if (parentData?.ModelAnimalGroupName is not null)
            {
                entity.ModelAnimalGroupName = parentData.ModelAnimalGroupName;
            }
        }

        // The reference nutrient and its value are each filled from the parent only when still
        // null, so template values win.
        if (entity.ReferenceNutrientId is null)
        {
            if (parentData?.ReferenceNutrientId is not null)
            {
                int referenceNutrientId = parentData.ReferenceNutrientId.Value;
                await ExecuteSharedFunction(SharedFunction.SetReferenceNutrient, entity, new FunctionArgument().WithInt(referenceNutrientId));
            }
        }
        if (entity.ReferenceNutrientValue is null)
        {
            if (parentData?.VisualReferenceNutrientValue is not null)
            {
                double referenceNutrientValue = parentData.VisualReferenceNutrientValue.Value;
                await ExecuteSharedFunction(SharedFunction.SetReferenceNutrientValue, entity, new FunctionArgument().WithDouble(referenceNutrientValue));
            }
        }

        if (parentData?.ParameterValues != null)
        {
            // Parameter values are sent only if at least one has a value, so an all-empty list
            // keeps the template arrangement.
            if (parentData.ParameterValues.Any(x => x.HasValue))
            {
                await ExecuteSharedFunction(SharedFunction.FormulaSetParameterValues, entity, new FunctionArgument().WithJsonObject(parentData.ParameterValues));
            }
        }

        // Unlike the fields above, sequence and memo overwrite whatever the entity holds when the
        // parent supplies them.
        if (parentData?.Sequence is not null)
        {
            int sequence = parentData.Sequence.Value;
            entity.Sequence = sequence;
        }
        if (parentData?.Memo is not null)
        {
            entity.Memo = parentData.Memo;
        }
    }

    private void SetCustomerId(NorrorelDomainSubType domainSubType, bool isCustomerSpecific, CreateNewFormulaParentData parentData, TFormula entity)
    {
        int? customerId = parentData?.CustomerId;

        // A recipe or ration that is not customer specific gets CustomerId -1, written
        // immediately. That -1 then also passes through the permission check below, and the entity
        // keeps -1 even if the check fails. Other formula types take the parent's customer
        // regardless of the flag.
        if (entity is Recipe || entity is Ration)
        {
            if (!isCustomerSpecific)
            {
                customerId = -1;
                entity.CustomerId = customerId.Value;
            }
        }

        if (customerId is not null)
        {
            ListCustomer listCustomer = _viewModel.ApiClient.ListObjectCache.Get<ListCustomer>(customerId.Value);
            // The customer is assigned only if its cached entry is readable and the user has
            // Create data permission on it for this domain type; otherwise the entity keeps its
            // earlier value.
            if (listCustomer.HasReadPermission &&
                _viewModel.Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer,
                    NorrorelDomainType.GetByName(domainSubType.DomainTypeName),
                    nameof(Formula.CustomerId),
                    customerId.ToString(), EntityPermission.Create))
            {
                entity.CustomerId = customerId.Value;
            }
        }
    }

    private void SetSiteId(NorrorelDomainSubType domainSubType, CreateNewFormulaParentData parentData, TFormula entity)
    {
        // The site follows the same rule as the customer: it is taken from the parent only when
        // readable and permitted for Create.
        if (parentData?.SiteId is not null)
        {
            int siteId = parentData.SiteId.Value;

            ListSite listSite = _viewModel.ApiClient.ListObjectCache.Get<ListSite>(siteId);
            if (listSite.HasReadPermission &&
                _viewModel.Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listSite,
                    NorrorelDomainType.GetByName(domainSubType.DomainTypeName),
                    nameof(Formula.SiteId), siteId.ToString(),
                    EntityPermission.Create))
            {
                entity.SiteId = siteId;
            }
        }
    }

    //Returns false only if the pricelist from the main formula belongs to another customer
    private async Task<bool> SetPricelistId(bool isCalledFromProject, bool isCalledFromManageSubRecipe, CreateNewFormulaParentData parentData, TFormula entity)
    {
        int? pricelistIdFromMAin = parentData?.PricelistId;
        // For a sub-recipe, an existing pricelist (for example from the template) is kept and
        // reported as available.
        if (isCalledFromManageSubRecipe)
        {
            int? pricelistId = entity.FormulaIngredientPricelistId;

            if (pricelistId.HasValue)
            {
                return true;
            }

            if (pricelistIdFromMAin.HasValue)
            {
                ListIngredientPricelist listPricelist = _viewModel.ApiClient.ListObjectCache.Get<ListIngredientPricelist>(pricelistIdFromMAin.Value);
                // The main pricelist is usable if it is general (-1) or belongs to the entity's
                // customer. For example, with entity customer 7, a pricelist for 7 is set, while
                // one for 9 is not set and false is returned.
                if (listPricelist.CustomerId == -1 || listPricelist.CustomerId == entity.CustomerId)
                {
                    await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, entity, new FunctionArgument().WithInt(pricelistIdFromMAin));
                }
                else
                {
                    await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, entity, new FunctionArgument());
                    return false;
                }
            }
            else
            {
                // Here the parent has no pricelist, so the call receives the absent id.
                await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, entity, new FunctionArgument().WithInt(pricelistIdFromMAin));
            }
        }
        else if (pricelistIdFromMAin.HasValue || isCalledFromProject)
        {
            await ExecuteSharedFunction(SharedFunction.FormulaSetIngredientPricelist, entity, new FunctionArgument().WithInt(pricelistIdFromMAin));
        }
        return true;
    }
}
