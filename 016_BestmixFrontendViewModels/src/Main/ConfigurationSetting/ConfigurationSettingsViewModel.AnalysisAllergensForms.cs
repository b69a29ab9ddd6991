/*
 * Builds the configuration-settings form contexts for composition sorting, analysis settings and
 * allergen settings, binding each field to a property of Entity.Settings. The two async methods
 * fetch their lookup lists from ApiClient, create a new NorrorelFormContext<Configuration>, add
 * fields, set ctx.Entity and then publish the context to AnalysisSettingsFormContext or
 * AllergensSettingsFormContext. The composition method creates nothing and only appends fields to
 * a context the caller supplies. Field edits flow back through SetSettingsEnum or
 * SetSettingsForeignKey, which receive the changed value and the settings property name, or
 * through FlagIsDirty for checkboxes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public sealed partial class ConfigurationSettingsViewModel : EditViewModelPartBase<Configuration>
{
    #region Functions

    /// <summary>
    /// Adds two parallel groups, material and lot. Each group has a label, a level lookup indented
    /// by 25 and an ascending checkbox indented by 50, so the checkbox sits one step deeper than
    /// its lookup.
    /// </summary>
    private void CreateCompositionFormContextForProductionOrder(NorrorelFormContext<Configuration> ctx)
    {
        ctx.AddFieldLabel(BestmixToken.UILabel_MaterialComposition);

        // The selectable options come from the production-order material list, and the change
        // callback passes the chosen option plus the settings property name to SetSettingsEnum.
        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Level, x => x.Settings.MaterialCompositionSortingMethodName,
                BestmixCompositionReportSortingMethod.GetProductionOrderMaterialCompositionSortingMethods(),
                o => SetSettingsEnum(o, nameof(Configuration.Settings.MaterialCompositionSortingMethodName)), DisplayWidth.Auto)
            .WithIndentation(25);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.IsMaterialCompositionSortingAscending, FlagIsDirty).WithIndentation(50);

        ctx.AddFieldLabel(BestmixToken.UILabel_LotComposition);

        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Level, x => x.Settings.LotCompositionSortingMethodName,
                BestmixCompositionReportSortingMethod.GetProductionOrderLotCompositionSortingMethods(),
                o => SetSettingsEnum(o, nameof(Configuration.Settings.LotCompositionSortingMethodName)), DisplayWidth.Auto)
            .WithIndentation(25);
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.IsLotCompositionSortingAscending, FlagIsDirty).WithIndentation(50);
    }

    private async Task CreateAndSetAnalysisSettingsFormContext()
    {
        // One filter and one fetched list serve every nutrient selection table lookup below, so a
        // change to the filter affects all of them.
        var nstFilter = CreateNutrientSelectionTableFilter();
        // The two list fetches are awaited one after the other, so the form is built only after
        // both have returned.
        var nsts = await ApiClient.GetListObjects<ListNutrientSelectionTable>();
       var animalTypes = await ApiClient.GetListObjects<ListAnimalType>();        
        // The image is used only as the background of the field information dialogs below.
        var backgroundImageForNutrientSelectionTableDialogs = IsOpenedFromWizard ? BestmixImage.Report : BestmixImage.Configuration;
        
        var ctx = new NorrorelFormContext<Configuration>(this);

        // Maps project types to their base type, so RecipeProject becomes Recipe and RationProject
        // becomes Ration. An ItemReportProducts composed type becomes Product, but only when
        // DomainType2 is neither project type. Every other type is kept as is.
        var assignedDomainType = Entity.DomainType2;
        if (Entity.DomainType2Name == BestmixDomainType.RecipeProject.Name) { assignedDomainType = BestmixDomainType.Recipe; } 
        else if (Entity.DomainType2Name == BestmixDomainType.RationProject.Name) { assignedDomainType = BestmixDomainType.Ration; }
        else if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ItemReportProducts.Name){ assignedDomainType = BestmixDomainType.Product; }

        // Production orders get the production-order table field, and the other types except
        // Ingredient get the formula table. The label is filled with the lowercased translated
        // name of the mapped type, so a RecipeProject shows the Recipe wording.
        if (Entity.DomainType2Name == BestmixDomainType.ProductionOrder.Name)
        {
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientSelectionTableForEntity.WithParams(assignedDomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), x => x.Settings.NutrientSelectionTableForProductionOrder,
                nsts, nstFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.NutrientSelectionTableForProductionOrderId)))
                .WithIsRequired(false)
                .WithShowFailureIndicator(true);
        } 
        else if (assignedDomainType.Name != BestmixDomainType.Ingredient.Name)
        {
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientSelectionTableForEntity.WithParams(assignedDomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), x => x.Settings.NutrientSelectionTableForFormula,
                nsts, nstFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.NutrientSelectionTableForFormulaId)))
                .WithIsRequired(false)
                .WithShowFailureIndicator(true);
        }

        // Both branches bind the same ingredient table setting. Non-ingredient types use the
        // material label, while Ingredient uses the plain label. Production orders and flash
        // reports of other types get no ingredient table field.
        if (Entity.DomainType2Name != BestmixDomainType.ProductionOrder.Name
            && Entity.DomainType2Name != BestmixDomainType.Ingredient.Name
            && Entity.ConfigurationTypeName != BestmixConfigurationType.FlashReport.Name)
        {
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientSelectionTableForMaterial, x => x.Settings.NutrientSelectionTableForIngredient,
                    nsts, nstFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.NutrientSelectionTableForIngredientId)))
                .WithIsRequired(false)
                .WithShowFailureIndicator(true);
        } else if (Entity.DomainType2Name == BestmixDomainType.Ingredient.Name)
        {
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_NutrientSelectionTable, x => x.Settings.NutrientSelectionTableForIngredient,
                    nsts, nstFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.NutrientSelectionTableForIngredientId)))
                .WithIsRequired(false)
                .WithShowFailureIndicator(true);
        }

        // The animal-type lookup has no filter. Only non-ingredient types get an information
        // dialog, and its content comes from GetMessageContent.
        if (Entity.DomainType2Name == BestmixDomainType.Ingredient.Name)
        {
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.Settings.AnimalType,
                animalTypes, null, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.AnimalTypeId)));
        }
        else
        {
            var animalTypeInformation = GetMessageContent();
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.UILabel_UseNutrientSelectionOfAnimalType, x => x.Settings.AnimalType,
                    animalTypes, null, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.AnimalTypeId)))
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(backgroundImageForNutrientSelectionTableDialogs, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnimalType), animalTypeInformation, this));
        }

        // Without the Food feature this is true for Recipe or Product. With Food it is true for
        // Product or when the entity itself is a RecipeProject. For example, with Food on, a
        // RecipeProject maps to Recipe and matches through the second clause.
        var isRecipeOrProductConfiguration = (!Permissions.HasFeature(BestmixFeature.Food) && 
                                    (assignedDomainType.Name == BestmixDomainType.Recipe.Name ||
                                        assignedDomainType.Name == BestmixDomainType.Product.Name)) ||
                                   (Permissions.HasFeature(BestmixFeature.Food) &&
                                    (assignedDomainType.Name == BestmixDomainType.Product.Name ||
                                        Entity.DomainType2Name == BestmixDomainType.RecipeProject.Name));

        // Because the recipe-or-product check below is tested first, this branch is reached only
        // for a plain Recipe with Food on, since a RecipeProject has already matched above.
        var isRecipeConfiguration = Permissions.HasFeature(BestmixFeature.Food) &&
                                    assignedDomainType.Name == BestmixDomainType.Recipe.Name;

        IEnumerable<BestmixFormulaNutrientValueType> formulaNutrientConstraints;
        // The branches are tested in order. Ingredient wins first, then recipe-or-product, then
        // recipe, then the ration and production-order types. Any other mapped type throws, and
        // the message names the unmapped DomainType2, not the mapped one.
        if (assignedDomainType.Name == BestmixDomainType.Ingredient.Name)
        {
            formulaNutrientConstraints = FormulaNutrientConstraintHelper.GetIngredientTypes(); 
        }
        else if (isRecipeOrProductConfiguration)
        {
            formulaNutrientConstraints = FormulaNutrientConstraintHelper.GetAllNonConcentrate(true); 
        }
         else if (isRecipeConfiguration)
        {
            formulaNutrientConstraints = FormulaNutrientConstraintHelper.GetAllNonConcentrateWithIngoing(true); 
        }
        else if (assignedDomainType.Name == BestmixDomainType.Ration.Name ||
                 assignedDomainType.Name == BestmixDomainType.ProductionOrder.Name ||
                 assignedDomainType.Name == BestmixDomainType.ProductionOrder.Name ||
                 assignedDomainType.Name == BestmixDomainType.ProductionOrderProject.Name ||
                 assignedDomainType.Name == BestmixDomainType.ProductionOrderProject.Name)
        {
            formulaNutrientConstraints = FormulaNutrientConstraintHelper.GetAllNonConcentrate(false);
        }                        
        else throw new NorrorelException(NorrorelExceptionCode.Enums, $"Invalid configuration subtype '{Entity.DomainType2.TranslateToken.TokenTranslatedValue}' for report settings");

        // The constraint list is still computed for flash reports, so an unsupported type throws
        // even though flash reports never show this lookup.
        if (Entity.ConfigurationTypeName != BestmixConfigurationType.FlashReport.Name)
        {
            // The choice is written through SetSettingsEnum under the AnalysisBaseName property
            // name, and the information dialog shows the item-report analysis base tooltip.
            ctx.AddFieldEnumLookup(BestmixToken.Field_AnalysisBase, x => x.Settings.AnalysisBaseName, formulaNutrientConstraints, o => SetSettingsEnum(o, nameof(Configuration.Settings.AnalysisBaseName)), DisplayWidth.Auto)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(backgroundImageForNutrientSelectionTableDialogs, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_AnalysisBase), BestmixToken.Tooltip_AnalysisBaseForItemReports, this));
        }

        // The nutrient visibility checkboxes exist only for non-ingredient types, and each
        // checkbox change only flags the view model dirty.
        if (assignedDomainType.Name != BestmixDomainType.Ingredient.Name)
        {
            ctx.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithConstraints, x => x.Settings.ShowNutrientWithConstraints, FlagIsDirty);
            ctx.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithValues, x => x.Settings.ShowNutrientWithValues, FlagIsDirty);
            // The reference-values checkbox is further left out for production orders and for
            // flash reports.
            if (assignedDomainType.Name != BestmixDomainType.ProductionOrder.Name
                && assignedDomainType.Name != BestmixDomainType.ProductionOrder.Name
                && Entity.ConfigurationTypeName != BestmixConfigurationType.FlashReport.Name)
            {
                ctx.AddFieldCheckBox(BestmixToken.Field_ShowNutrientsWithReferenceValues, x => x.Settings.ShowNutrientWithReferenceValues, FlagIsDirty);
            }
        }

        // The entity is attached only after every field has been added.
        ctx.Entity = Entity;

        // The property is assigned last, so it only ever receives a fully built context.
        AnalysisSettingsFormContext = ctx;
    }

    /// <summary>
    /// Builds a fresh allergen context. One list fetch and one filter serve both lookups, and the
    /// finished context is published last.
    /// </summary>
    private async Task CreateAndSetAllergensSettingsFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>(this);

        var allergensSelectionTables = await ApiClient.GetListObjects<ListAllergenSelectionTable>();

        var allergensSelectionTableFilter = new NorrorelFilter<ListAllergenSelectionTable>();
        // Only tables whose HasReadPermission is true are offered, and both lookups apply this
        // filter.
        allergensSelectionTableFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.IsEqualTo, true);

        // The recipe lookup binds AllergenSelectionTableRecipe but reports its change under
        // AllergenSelectionTableForRecipeId. The material lookup follows the same pattern with its
        // own property pair.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AllergenSelectionTableForRecipe, x => x.Settings.AllergenSelectionTableRecipe,
            allergensSelectionTables, allergensSelectionTableFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.AllergenSelectionTableForRecipeId)));
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AllergenSelectionTableForMaterial, x => x.Settings.AllergenSelectionTable,
            allergensSelectionTables, allergensSelectionTableFilter, additionalOnSelectItemChanged: o => SetSettingsForeignKey(o, nameof(Configuration.Settings.AllergenSelectionTableId)));

        // As in the analysis form, the entity is attached after the fields are added and before
        // the context is published.
        ctx.Entity = Entity;

        AllergensSettingsFormContext = ctx;
    }

    #endregion Functions
}
