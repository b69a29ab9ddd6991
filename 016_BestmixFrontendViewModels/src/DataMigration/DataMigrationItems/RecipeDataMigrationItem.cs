/*
 * Builds the recipe import options form and turns the user's choices into a migrator and an
 * options object for one recipe migration pass. The constructor fixes four switches. They decide
 * the item's description, whether it runs in parallel, and which form fields appear.
 * CreateImportOptionsContext binds lookups and text fields to this instance's properties, and the
 * prefix and period-code properties write straight into the shared GeneralDataMigrationSettings.
 * CreateDataMigrator and CreateDataMigrationOptions read those same properties and switches, so
 * values picked on the form reach the migration only through this object. Food versus feed
 * handling depends on the settings' application type name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.DataMigration;
using System.Threading.Tasks;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class RecipeDataMigrationItem : DataMigrationItem<Recipe>
{
    private bool _onlyLinkProductMaster;
    private bool _onlyLinkReferenceRecipe;
    private bool _useRecipeVersions;
    private bool _offers;

    public GeneralDataMigrationSettings ImportSettings { get; }

    /// <summary>
    /// Evaluated on every read, so it follows the current ApplicationTypeName rather than the value
    /// at construction time.
    /// </summary>
    private bool _isFood => ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name;

    /// <summary>
    /// These text properties keep no state of their own and forward to ImportSettings, so anything
    /// typed into the form changes the settings object passed to the constructor.
    /// </summary>
    [MaxLength(4)]
    public string PrefixMix
    {
        get => ImportSettings.PrefixMix;
        set => ImportSettings.PrefixMix = value;
    }
    [MaxLength(4)]
    public string PrefixMixFolder
    {
        get => ImportSettings.FolderPrefixMixFolder;
        set => ImportSettings.FolderPrefixMixFolder = value;
    }
    [MaxLength(4)]
    public string PrefixParameter
    {
        get => ImportSettings.PrefixRecipeParameter;
        set => ImportSettings.PrefixRecipeParameter = value;
    }
    [MaxLength(4)]
    public string PrefixExtraInformation
    {
        get => ImportSettings.PrefixExtraInformation;
        set => ImportSettings.PrefixExtraInformation = value;
    }
    [MaxLength(16)]
    public string PeriodCode
    {
        get => ImportSettings.PeriodCode;
        set => ImportSettings.PeriodCode = value;
    }
    [RequiredField]
    public int? SiteId { get; set; }
    [RequiredField]
    public int? AnimalTypeId { get; set; }
    [RequiredField]
    public int? IngredientPricelistId { get; set; }
    [RequiredField]
    public int? StatusId { get; set; }
    public int? ParameterId { get; set; }
    public int? PortionFolderId { get; set; }
    public int? PortionUnitId { get; set; }

    public RecipeDataMigrationItem(GeneralDataMigrationSettings importSettings, bool onlyLinkProductMaster, bool onlyLinkReferenceRecipe, bool useRecipeVersions, bool offers)
    {
        // Parallel running is turned on only for the reference-recipe linking pass; every other
        // combination of switches runs sequentially.
        RunInParallel = onlyLinkReferenceRecipe;
        ImportSettings = importSettings;
        _onlyLinkProductMaster = onlyLinkProductMaster;
        _onlyLinkReferenceRecipe = onlyLinkReferenceRecipe;
        _useRecipeVersions = useRecipeVersions;
        _offers = offers;
        // The first true switch wins, in the order product master, reference recipe, offers.
        // useRecipeVersions never affects the description, and when none of the three is set
        // Description is left untouched.
        if (_onlyLinkProductMaster)
        {
            Description = BestmixToken.UiLabel_MultilevelRecipesIncludedActiveProducts;
        }
        else if (_onlyLinkReferenceRecipe)
        {
            Description = BestmixToken.UiLabel_RecipesReferenceRecipe;
        }
        else if (_offers)
        {
            Description = BestmixToken.UiLabel_Offers;
        }
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<RecipeDataMigrationItem>() { Entity = this };
        var sites = await viewModel.ApiClient.GetListObjects<ListSite>(null);
        var siteListContext = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
        // The fixed filter hides any site whose Id is -1 or lower.
        siteListContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.GreaterThan, -1);
        // The callback stores the picked id in SiteId; Task.FromResult wraps the assigned value so
        // the lookup gets a completed task.
        context.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, siteListContext, DisplayWidth.W300,
            id => Task.FromResult(SiteId = id))
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken),
                BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));
        // The reference-recipe linking pass shows only the site field. Other passes always get
        // both prefix fields, and the period code is added only when the import is neither food
        // nor offers.
        if (!_onlyLinkReferenceRecipe)
        {
            if (!_isFood && !_offers)
            {
                context.AddFieldText(BestmixToken.UiLabel_DataMigration_PeriodCode, x => x.PeriodCode, DisplayWidth.W150);
            }
            context.AddFieldText(BestmixToken.UiLabel_PrefixRecipeParameter, x => x.PrefixParameter, DisplayWidth.W150);
            context.AddFieldText(BestmixToken.UiLabel_PrefixExtraInformation, x => x.PrefixExtraInformation, DisplayWidth.W150);
        }
        // Food imports add four lookups whose ids later go into the options' Ids list.
        if (_isFood)
        {
            var animalTypes = await viewModel.ApiClient.GetListObjects<ListAnimalType>(null);
            var animalTypeListContext = viewModel.GridContextBuilder.CreateLookupEditContext(animalTypes, null, null).WithLookupValueMember(x => x.Id);
            context.AddFieldLookupedit(BestmixToken.Field_AnimalType, x => x.AnimalTypeId, animalTypeListContext, DisplayWidth.W300,
                id => Task.FromResult(AnimalTypeId = id));
            // Production-line choices are parameters that are not report parameters and are of
            // either the text-field-list or multi-language text-field-list type; the filtering
            // happens client-side after loading all parameters.
            var parmeters = (await viewModel.ApiClient.GetListObjects<ListParameter>(null)).Where(x => !x.IsReportParameter &&
               (x.DomainSubTypeName == BestmixParameterType.TextFieldListParameter.Name || x.DomainSubTypeName == BestmixParameterType.MultiLanguageTextFieldListParameter.Name));
            var parmeterListContext = viewModel.GridContextBuilder.CreateLookupEditContext(parmeters, null, null).WithLookupValueMember(x => x.Id);
            context.AddFieldLookupedit(BestmixToken.Field_ProductionLine, x => x.ParameterId, parmeterListContext, DisplayWidth.W300,
                id => Task.FromResult(ParameterId = id));
            // portion
            var portionFolders = await viewModel.ApiClient.GetListObjects<ListFolder>(null);
            var portionFolderListContext = viewModel.GridContextBuilder.CreateTreeContext(portionFolders).WithLookupValueMember(x => x.Id);
            // nameof(Portion) yields "Portion", so only folders whose DomainTypeName starts with
            // that text are offered.
            portionFolderListContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.StartsWith, nameof(Portion));
            context.AddFieldLookupedit(BestmixToken.UiLabel_PortionFolder, x => x.PortionFolderId, portionFolderListContext, DisplayWidth.W300,
                id => Task.FromResult(PortionFolderId = id));
            var units = await viewModel.ApiClient.GetListObjects<ListUnit>(null);
            var unitListContext = viewModel.GridContextBuilder.CreateLookupEditContext(units, null, null).WithLookupValueMember(x => x.Id);
            // Only weight units can be chosen as the portion unit.
            unitListContext.FixedFilter = new NorrorelFilter<ListUnit>(x => x.DomainSubTypeName, BestmixUnitType.WeightUnit.Name);
            context.AddFieldLookupedit(BestmixToken.UiLabel_PortionUnit, x => x.PortionUnitId, unitListContext, DisplayWidth.W300,
                id => Task.FromResult(PortionUnitId = id));
        }
        if (_offers)
        {
            // Here the filter is applied on the API call, so only recipe statuses are fetched.
            var offerStates = await viewModel.ApiClient.GetListObjects<ListStatus>(ApiFilter.ForField(nameof(ListStatus.DomainSubTypeName), BestmixStatusType.RecipeStatus.Name));
            var statusListContext = viewModel.GridContextBuilder.CreateLookupEditContext(offerStates).WithLookupValueMember(x => x.Id);
            context.AddFieldLookupedit(BestmixToken.Field_Status, x => x.StatusId, statusListContext, DisplayWidth.W300,
                id => Task.FromResult(StatusId = id));
        }
        await Task.CompletedTask;
        return context;
    }

    /// <summary>
    /// Only the BX3 migration type is handled, choosing the food or feed migrator from _isFood; any
    /// other type throws NotImplementedException.
    /// </summary>
    protected override IDataMigrator<Recipe> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            if (_isFood)
            {
                return new BX3FoodRecipeDataMigrator(viewModelFacade);
            }
            else
            {
                return new BX3FeedRecipeDataMigrator(viewModelFacade);
            }
        }
        throw new NotImplementedException("Migration type is not yet implemented");
    }

    /// <summary>
    /// The options carry values in positional lists, so the order of each list is part of the
    /// contract with the migrator that reads them.
    /// </summary>
    protected override IDataMigrationOptions<Recipe> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var prefixes = new List<string>();
        // Prefixes hold [PrefixParameter, PrefixExtraInformation] only for BX3; for any other type
        // the list is empty.
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            prefixes.AddRange(new List<string>
            {
                PrefixParameter,
                PrefixExtraInformation
            });
        }
        // Ids shift with the switches: a food offer gives [StatusId, ParameterId, PortionFolderId,
        // PortionUnitId], while a food non-offer gives [ParameterId, PortionFolderId,
        // PortionUnitId], with ParameterId at index 0. Entries may be null when a lookup was left
        // empty.
        var ids = new List<int?>();
        if (_offers)
        {
            ids.Add(StatusId);
        }
        if (_isFood)
        {
            ids.Add(ParameterId);
            ids.Add(PortionFolderId);
            ids.Add(PortionUnitId);
        }
        // Codes always holds exactly one entry, PeriodCode, even when that field was hidden.
        // Switches always holds four flags in the order product master, reference recipe, offers,
        // recipe versions.
        var options = new DataMigrationOptions<Recipe>
        {
            SiteId = SiteId,
            AnimalTypeId = AnimalTypeId,
            IngredientPricelistId = IngredientPricelistId,
            Prefixes = prefixes,
            RunInParallel = RunInParallel,
            Codes = new List<string>
            {
                PeriodCode
            },
            Switches = new List<bool>
            {
                _onlyLinkProductMaster,
                _onlyLinkReferenceRecipe,
                _offers,
                _useRecipeVersions
            },
            Ids = ids
        };
        return options;
    }
}
