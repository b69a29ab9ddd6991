/*
 * Fills the configuration form when it opens. Each stored folder and template id on the entity is
 * matched against repository lists and turned into a display item, or an empty filter when the id
 * is null or nothing matches. The combo box sources for folders, templates, sites, animal types,
 * statuses and unit systems are then loaded, and the image position is set. Every repository call
 * is awaited in turn, and folders and templates are each fetched twice: once for matching and once
 * for the combo items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Extensions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Business;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Domain.DomainObjects.Configuration>
{    
    /// <summary>
    /// Reads the stored ids from ctx.Entity, so the entity must already be loaded on the context.
    /// </summary>
    public override async Task InitializeAsync(NorrorelFormContext<Domain.DomainObjects.Configuration> ctx)
    {
        // The null check sits before Guid.Parse in each predicate, so a null id never parses any
        // folder's Id. For a non-null id, Guid.Parse throws if a folder Id is not a valid GUID
        // string. For example, a null FamilyRecipeDefaultFolderId makes the predicate false for
        // every folder, FirstOrDefault returns null, and ?? supplies a new empty filter.
        var folders = await Repository.GetAllRecipeFoldersAsync();
        FamilyRecipeDefaultFolder = folders.FirstOrDefault(m => ctx.Entity.FamilyRecipeDefaultFolderId != null && Guid.Parse(m.Id) == ctx.Entity.FamilyRecipeDefaultFolderId)?.ToDescription() ?? new NorrorelFilter<ListFolder>();
        CommonRecipeDefaultFolder = folders.FirstOrDefault(m => ctx.Entity.CommonRecipeDefaultFolderId != null && Guid.Parse(m.Id) == ctx.Entity.CommonRecipeDefaultFolderId)?.ToDescription() ?? new NorrorelFilter<ListFolder>();
        PrivateRecipeDefaultFolder = folders.FirstOrDefault(m => ctx.Entity.PrivateRecipeDefaultFolderId != null && Guid.Parse(m.Id) == ctx.Entity.PrivateRecipeDefaultFolderId)?.ToDescription() ?? new NorrorelFilter<ListFolder>();        
        
        // One template list serves eight lookups, and each lookup scans it separately. When two
        // templates share an id, the first one in the list wins.
        var recipeTemplates = await Repository.GetAllRecipeTemplatesAsync();
        FamilyRecipeDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.FamilyRecipeDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.FamilyRecipeDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        CommonRecipeDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.CommonRecipeDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.CommonRecipeDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        PrivateRecipeDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.PrivateRecipeDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.PrivateRecipeDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        FeedCostInfoDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.FeedCostInfoDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.FeedCostInfoDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        CostOfBatchSizeDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.CostOfBatchSizeDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.CostOfBatchSizeDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        CostOfTubSizeDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.CostOfTubSizeDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.CostOfTubSizeDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        RecipeGroupDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.RecipeGroupDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.RecipeGroupDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        NrOfIngredientsDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.NrOfIngredientsDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.NrOfIngredientsDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();
        NutrientContributionDefaultTemplate = recipeTemplates.FirstOrDefault(m => ctx.Entity.NutrientContributionDefaultTemplateId != null && Guid.Parse(m.Id) == ctx.Entity.NutrientContributionDefaultTemplateId)?.ToDescription() ?? new NorrorelFilter<ListRecipeTemplate>();

        // Populate ComboBoxes
        var folderCB = (await Repository.GetAllRecipeFoldersAsync()).ToComboItem();
        // The combo items come from a second repository call, not from the folders list above, so
        // the two lists can differ if the data changes between calls.
        FolderComboBox.ItemsSource = folderCB;
        var recipeTemplatesCB = (await Repository.GetAllRecipeTemplatesAsync()).ToComboItem();
        RecipeTemplateComboBox.ItemsSource = recipeTemplatesCB;
        SiteComboBoxValues = (await Repository.GetAllSitesAsync()).ToComboItem();
        AnimalTypeComboBoxValues = (await Repository.GetAllAnimalTypesAsync()).ToComboItem();
        StatusComboBoxValues = (await Repository.GetAllConfigurationStates()).ToComboItem();
        UnitSystemComboBoxValues = (await Repository.GetAllUnitSystems()).ToComboItem();
        // Assigned only after every await has finished, so it stays unset if any repository call
        // throws.
        ImagePosition = NorrorelImage.Left;
    }
}
