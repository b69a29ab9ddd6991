/*
 * Supplies the ingredient step of a data migration: an options form for a name prefix, a
 * hierarchical grid for choosing ingredient folders, and the migrator and options that the
 * DataMigrationItem<Ingredient> base asks for through its overrides. All choices are stored in the
 * shared GeneralDataMigrationSettings. For a BX3 migration the prefix is the parameter prefix; for
 * any other type it is the equation prefix. The migrator itself exists only for BX3.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class IngredientDataMigrationItem : DataMigrationItem<Ingredient>
{
    /// <summary>
    /// Both prefix properties only pass through to ImportSettings, so the form edits the stored
    /// settings directly; the attribute limits input to four characters.
    /// </summary>
    [MaxLength(4)]
    public string PrefixParameter
    {
        get => ImportSettings.PrefixIngredientParameter;
        set => ImportSettings.PrefixIngredientParameter = value;
    }

    [MaxLength(4)]
    public string PrefixIngredientEquation
    {
        get => ImportSettings.PrefixIngredientEquation;
        set => ImportSettings.PrefixIngredientEquation = value;
    }

    public GeneralDataMigrationSettings ImportSettings { get; set; }

    public NorrorelObservableCollection<FolderSelectedValueWrapper> IngredientFolderSelectedValues { get; set; } = [];



    public IngredientDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
        // Ingredients are migrated without parallel runs, while batching keeps the base setting.
        RunInParallel = false;
    }

    public override Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var context = new NorrorelFormContext<IngredientDataMigrationItem>
                          {
                              Entity = this
                          };

        // The form shows one prefix field, and CreateDataMigrationOptions later reads the prefix
        // that matches the same migration type.
        if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            context.AddFieldText(BestmixToken.UiLabel_PrefixIngredientParameter, x => x.PrefixParameter, DisplayWidth.BasicWidth_150);
        }
        else
        {
            context.AddFieldText(BestmixToken.UiLabel_PrefixIngredientEquation, x => x.PrefixIngredientEquation, DisplayWidth.BasicWidth_150);
        }

        return Task.FromResult<INorrorelFormContext>(context);
    }

    public override async Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        IngredientFolderSelectedValues.Clear();

        // Only folders whose DomainTypeName is Ingredient are offered.
        IList<ListFolder> allFolders = await viewModel.ApiClient.GetListObjects<ListFolder>(ApiFilter.ForField(nameof(ListFolder.DomainTypeName), BestmixDomainType.Ingredient.Name));
        // Default selection is made only when none is stored, so a user's earlier choice survives
        // reopening the grid.
        if (ImportSettings.IngredientSelectedFolders == null)
        {
            ImportSettings.IngredientSelectedFolders = InitializeSelectedFolders(allFolders);
        }

        NorrorelGridContext<FolderSelectedValueWrapper> ctx = new NorrorelGridContext<FolderSelectedValueWrapper>();

        foreach (ListFolder folder in allFolders)
        {
            var isSelected = ImportSettings.IngredientSelectedFolders.Contains(folder.Id);
            // Parent id and sibling position let the hierarchical grid place each folder under its
            // parent.
            var folderSelectedValue = new FolderSelectedValueWrapper(folder.ParentId, folder.SiblingPosition, folder.Id, isSelected);
            IngredientFolderSelectedValues.Add(folderSelectedValue);
        }

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayExtendedValue);

        // Ticks update ImportSettings.IngredientSelectedFolders, the same property the customer
        // overlay item passes as its SelectedFolders.
        ctx.AddFieldCheckBox(BestmixToken.Field_Select, x => x.IsSelected, true, x => SelectedChanged(x, ImportSettings.IngredientSelectedFolders))
           .WithShowHeaderCheckBox()
           .WithHeaderCheckboxChanged(x => ChangeAllSelected(x, ImportSettings.IngredientSelectedFolders, IngredientFolderSelectedValues, ctx))
           .WithIsSortable(false);

        ctx.Items = IngredientFolderSelectedValues;

        // Column layout is kept in a user setting under its own key, so it persists between
        // sessions.
        ctx.UserSettings = CommonGridContexts.UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ImportOptions_IngredientSelectedFolders_GridLayout);

        // Shows the folders as a tree instead of a flat list.
        ctx.IsHierarchical = true;

        return ctx;
    }

    protected override IDataMigrator<Ingredient> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3IngredientDataMigrator(viewModelFacade);
        }

        // Any non-BX3 migration type fails here with NotImplementedException, even though the form
        // still offers it the equation prefix field.
        throw new NotImplementedException("Migration type is not yet implemented");
    }

    protected override IDataMigrationOptions<Ingredient> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // The prefix list has exactly one entry: PrefixParameter for BX3, otherwise
        // PrefixIngredientEquation, matching the field the form showed.
        return new DataMigrationOptions<Ingredient>
                       {
                           RunInBatches = RunInBatches,
                           RunInParallel = RunInParallel,
                           SelectedFolders = ImportSettings.IngredientSelectedFolders,
                           Prefixes = new List<string> { viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name ? PrefixParameter : PrefixIngredientEquation }
                       };
    }
}
