/*
 * Builds the general-tab form fields for a lot-import configuration: a create-new checkbox, folder
 * and template lookups shown only while creating new lots, a unit-system lookup shown for the XML
 * layout, an ingredient-equation lookup and archive/unarchive checkboxes. Each lookup writes its
 * selection back through SetSettingsForeignKey, naming the matching Settings id property. The
 * lookup lists are fetched from ApiClient before their fields are added.
 */
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Concurrent;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Frozen;
using Caliburn.Micro;

#pragma warning disable CS1998

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{

    #region "Building"

    private async Task AddFieldsToGeneralTabForImportLotsConfiguration(NorrorelFormContext<Configuration> ctx)
    {
        var allFolders = await ApiClient.GetListObjects<ListFolder>();
        // Keeps only folders whose domain type is Lot; the lookup below adds its own
        // DomainTypeName filter on top of this list.
        allFolders = allFolders.Where(x => x.DomainTypeName == BestmixDomainType.Lot.Name).ToList();

        // Not awaited here, so the template request runs while folders are filtered and is awaited
        // where the templates are permission-filtered.
        var allLotTemplates = ApiClient.GetListObjects<ListLotTemplate>();

        var filterFolderToLot = new NorrorelFilter<ListFolder>(x=>x.DomainTypeName, NorrorelFilterOperator.Equal, "Lot");

        // CreateNewChanged is the change handler; the folder and template lookups below read
        // CreateNew for their visibility.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_CreateNewLot, x => x.Settings.ImportCreateNew, CreateNewChanged);

        // Narrows the folders to those the user may use when creating a Lot, checked through the
        // FolderId property with Create permission.
        var newFolders = Permissions.FilterForGivenDomainTypeSecurityProperty<ListFolder>(allFolders,
            BestmixDomainType.Lot, nameof(IHasFolderId.FolderId), EntityPermission.Create);

        // Required state follows FieldIsRequired, and the field is visible only while CreateNew is
        // true.
        ctx.AddFieldForeignKeyLookup<Configuration, ListFolder>(null, this,
                BestmixToken.UiLabel_FolderForNewLots,
                x => x.Settings.ImportNewLotFolder,
                newFolders,
                filterFolderToLot,
                null,
                o => SetSettingsForeignKey(o, nameof(Settings.ImportNewLotFolderId)))
            .WithDynamicIsRequired(()=>FieldIsRequired)
            .WithDynamicIsVisible(()=>CreateNew)
            .WithIndentation()
            ;

        // Same Create-permission filtering as for folders, but checked through the TemplateId
        // property.
        var newLotTemplates = Permissions.FilterForGivenDomainTypeSecurityProperty(
            await allLotTemplates, 
            BestmixDomainType.Lot, 
            nameof(Bestmix.Domain.DomainObjectInterfaces.IHasTemplate.TemplateId),
            EntityPermission.Create);

        // Splits templates by lot subtype; a template of any other subtype appears in neither
        // lookup. Both Where results are lazy and are enumerated only when read.
        var lotTemplatesForIngredientLots = newLotTemplates.Where(x=>x.DomainSubTypeName == BestmixLotSubType.IngredientLot.Name);
        var lotTemplatesForProductLots = newLotTemplates.Where(x=>x.DomainSubTypeName == BestmixLotSubType.ProductLot.Name);

        ctx.AddFieldForeignKeyLookup<Configuration, ListLotTemplate>(null, this,
                BestmixToken.UiLabel_TemplateForNewLotsTypeIngredient,
                x => x.Settings.ImportNewLotTemplate,
                lotTemplatesForIngredientLots,
                null,
                null,
                o => SetSettingsForeignKey(o, nameof(Settings.ImportNewLotTemplateId)))
            .WithDynamicIsRequired(()=>FieldIsRequired)
            .WithDynamicIsVisible(()=>CreateNew)
            .WithIndentation()
            ;

        // Unlike the ingredient-template lookup, this one has no dynamic required rule, so only
        // its visibility depends on CreateNew.
        ctx.AddFieldForeignKeyLookup<Configuration, ListLotTemplate>(null, this,
                BestmixToken.UiLabel_TemplateForNewLotsTypeProduct,
                x => x.Settings.ImportNewLotProductTemplate,
                lotTemplatesForProductLots,
                null,
                null,
                o => SetSettingsForeignKey(o, nameof(Settings.ImportNewLotProductTemplateId)))
            .WithDynamicIsVisible(()=>CreateNew)
            .WithIndentation()
            ;

        var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
        // Limits the lookup to unit systems with read permission; the field is shown only for the
        // XML layout and offers no clear action.
        var unitSystemFilter = new NorrorelFilter<ListUnitSystem>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            ctx.AddFieldForeignKeyLookup<Configuration, ListUnitSystem>(null, this,
                    BestmixToken.Field_UnitSystem,
                    x => x.Settings.UnitSystem,
                    unitSystems,
                    unitSystemFilter,
                    null,
                    o => SetSettingsForeignKey(o, nameof(Settings.UnitSystemId)))
                .WithDynamicIsRequired(()=>FieldIsRequired)
                .WithDynamicIsVisible(()=>IsXmlLayout)
                .WithHideClear()
                ;

        ctx.AddFieldCheckBox(BestmixToken.UiLabel_DeleteAnalysisValuesBeforeUpdate, x => x.Settings.DeleteAnalysisValuesBeforeUpdate);

        var allIngredientEquations = await ApiClient.GetListObjects<ListEquation>();
        // Restricts the choice to equations whose target domain type is Ingredient; with no
        // visibility or required rule, this field is always shown.
        var ingredientEquationFilter = new NorrorelFilter<ListEquation>(x => x.ForDomainType.Name, NorrorelFilterOperator.Equal, BestmixDomainType.Ingredient.Name);
        ctx.AddFieldForeignKeyLookup<Configuration, ListEquation>(null, this,
                BestmixToken.Field_ExecuteIngredientEquationWhenSavingValues,
                x => x.Settings.IngredientEquation,
                allIngredientEquations,
                ingredientEquationFilter,
                null,
                o => SetSettingsForeignKey(o, nameof(Settings.IngredientEquationId)));

        // These two checkboxes are plain bindings to Settings, with no change handler or dynamic
        // rule.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_ArchiveLotsNotPresentImportFile, x => x.Settings.ArchiveLotsNotPresentImportFile);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_UnarchiveLotsPresentImportFile, x => x.Settings.UnarchiveLotsPresentImportFile);

    }
    #endregion "Building"
}
