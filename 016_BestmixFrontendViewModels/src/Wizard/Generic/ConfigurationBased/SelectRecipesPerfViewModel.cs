/*
 * Shows a recipe list together with a form holding a numeric field for the number of product
 * versions, both backed by an ISharedProductsConfiguration shared with the product page. Changing
 * the version count or the recipe selection sets RefreshProducts, which makes the product page
 * fetch its products again when it is evaluated or activated.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

public class SelectRecipesPerfViewModel : SelectWithListControlPerfViewModel<ListRecipe>
{
    private readonly ISharedProductsConfiguration _sharedState;
    /// <summary>
    /// Built in OnInitialized; SetProperty notifies the view when it is replaced.
    /// </summary>
    public NorrorelFormContext<ISharedProductsConfiguration> FormContext { get; set => this.SetProperty(ref field, value); }

    #region ctor

    public SelectRecipesPerfViewModel(ISharedConfiguration sharedState, ConfigurationObjectIndex objectIndex,
        EntityPermission configurationEntitiesDataPermission, IEnumerable<ListRecipe>? entities = null,
        NorrorelFilter<ListRecipe>? filter = null, INorrorelGridContext<ListRecipe>? overrideContext = null,
        NorrorelTranslateToken? domainTypeDisplayTokenOverwrite = null, bool mandatory = true,
        bool initializeOnEmptyList = false, EntityLockHelper? entityLockHelper = null,
        Func<Configuration, NorrorelFilter<ListRecipe>>? getFilterAfterConfigurationSelected = null,
        bool ignoreConfigurationSelections = false) : base(sharedState,
            objectIndex,
            configurationEntitiesDataPermission,
            true,
            entities,
            filter,
            overrideContext,
            domainTypeDisplayTokenOverwrite,
            mandatory,
            initializeOnEmptyList,
            entityLockHelper,
            getFilterAfterConfigurationSelected,
            ignoreConfigurationSelections)
    {
        // sharedState must implement ISharedProductsConfiguration; otherwise the field stays null
        // and later accesses throw.
        _sharedState = (sharedState as ISharedProductsConfiguration)!;
    }

    #endregion

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The form is created only after base initialization has completed.
        FormContext = await CreateFormContext();
    }
    
    public Task<NorrorelFormContext<ISharedProductsConfiguration>> CreateFormContext()
    {
        var minNumberOfVersion = 1;
        
        var formContext = new NorrorelFormContext<ISharedProductsConfiguration>();
        // The field is bound to NumberOfVersions, its minimum is 1, and SetChanged is passed as
        // its callback.
        formContext.AddFieldNumericSpin(BestmixToken.Field_NumberOfProductVersions, x => x.NumberOfVersions,
            DisplayWidth.W150, minNumberOfVersion, null, 1, true, null, SetChanged);
        
        // The form reads and writes the shared object, so the chosen count is what the product
        // page sends with its fetch.
        formContext.DynamicEntity = () => _sharedState;

        return Task.FromResult(formContext);
    }

    /// <summary>
    /// A changed number of versions makes the product page fetch products again.
    /// </summary>
    private Task SetChanged(double? numberOfVersions)
    {
        // The new value is not used; the product page reads NumberOfVersions from the shared state
        // when it fetches.
        _sharedState.RefreshProducts = true;
        return Task.CompletedTask;
    }

    public override async Task EntitySelectionUpdated()
    {
        await base.EntitySelectionUpdated();
        // Set after the base update, so any selection change requests a new product fetch.
        _sharedState.RefreshProducts = true;
    }
}
