/*
 * Builds the grid and menu button for the recipe's declaration settings, loads product master
 * links and declaration rows from the API, and keeps the selected product master in step with
 * those rows. LoadProductMasters is the shared refresh step. It runs after the settings dialog
 * closes and when a product master notification for this recipe arrives. Tab changes save the grid
 * settings of the tab being left and then initialize the tab being entered. The selected product
 * master sets the filter over the compendium rule rows and the display token shown for the
 * selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
    {
        /// <summary>
        /// Builds the declaration grid context once. Rows are supplied through DynamicItems, a
        /// lambda that returns the property's current value, so the new collections assigned in
        /// LoadProductMasters are seen without rebuilding the context.
        /// </summary>
        private void CreateProductMasterLabelDefinitionsContext()
        {
            var context = new NorrorelGridContext<ProductMasterLabelDefinitionRow>();

            context.AddFieldCheckBox(BestmixToken.Field_Use, x => x.Use)
                .WithShowCheckboxAutoFilterOptions();
            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description.Text);
            // The extended description column is added but starts hidden.
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription.Text)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixDomainType.ProductMaster.TranslateToken, x => x.ProductMaster.DisplayValue);
                        
            context.AddFieldLabel(BestmixDomainType.LabelDefinition.TranslateToken, x => x.LabelDefinition.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixDomainType.DeclarationSet.TranslateToken, x => x.DeclarationSet.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixDomainType.AlternativeSet.TranslateToken, x => x.AlternativeSet.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_MainLanguage, x => x.Language1.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_ExtraLanguages, x => x.ExtraLanguagesDisplayValue)
                .WithWidthInPixels(200);

            // The servings column exists only for users whose permissions include the
            // FoodOrPetFood feature, so the column set differs between users.
            if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                context.AddFieldLabel(BestmixToken.Navigation_Servings, x => x.ServingsDisplayValue)
                    .WithWidthInPixels(200);
            }

            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_DeclarationGrid);
            context.DynamicItems = () => ProductMasterLabelDefinitionRows;
            context.EmptyStatesManager.ViewSize = Norrorel.Framework.Frontend.Classes.EmptyStatesView.EEmptyStatesViewSize.Large;
            context.ShowEditorButtonsAlways = true;

            ProductMasterLabelDefinitionsContext = context;
        }

        /// <summary>
        /// Creates a menu with a single button that opens the settings dialog. Its enabled state
        /// comes from a lambda, so CanEditSelections is read each time it is evaluated rather than
        /// once here.
        /// </summary>
        private void CreateProductMasterButtons()
        {
            var productMasterButtons = new NorrorelMenuItemCollection();
            productMasterButtons.Add(
                new NorrorelMenuButton(
                    BestmixToken.Button_EditDeclarationSettings,
                    NorrorelImage.Edit,
                    CommandBuilder.CreateAsync(ShowProductMasterSelections), () => CanEditSelections));
            ProductMasterButtons = productMasterButtons;

        }

        /// <summary>
        /// Makes up to two API calls in order: the product master links, which are fetched only
        /// with compendium rules access, and then the declaration data initialization. Without that
        /// access, ProductMasters and the compendium grid settings keep whatever values they
        /// already had.
        /// </summary>
        public async Task LoadProductMasters()
        {
            RecipeInitializeDeclarationDataResult result;

            if (HasAccessCompendiumRules)
            {
                var json = (await ApiClient.ExecuteFunction(ApiFunction.GetRecipeProductMasterLinks, new ProductMaster(), new FunctionArgument()
                    .WithIntList(new List<int> {Entity.Id}))).Result.Json;

                var links = json.FromJson<List<RecipeProductMaster>>();

                // Link ids are resolved to list objects through the shared cache rather than by
                // another API call.
                ProductMasters = SharedBusinessServices.ListObjectCache.Get<ListProductMaster>(links.Select(x => x.ProductMasterId));
                // Grid column layout: three columns ("*,Auto,*") when the product masters panel is
                // shown, otherwise one star column.
                CompendiumRulesGridColumns = ShowProductMastersContext ? "*,Auto,*" : "*";
                
                CompendiumRulesGridUserSettings =
                    UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_CompendiumRulesGrid);

            }

            // The recipe is sent without its related data, with Bool set to false.
            var recipeFunctionResult =
                (await this.ExecuteFunction(ApiFunction.RecipeInitializeDeclarationData, new Recipe(), new FunctionArgument
                {
                    Json = Entity.ToJsonWithoutRelatedData(),
                    Bool = false
                })).Result.Json;
            
            result = recipeFunctionResult.FromJson<RecipeInitializeDeclarationDataResult>();

            if (result.ErrorResult == null)
            {
                // The ToJson/FromJson round trip builds fresh observable collections of the row
                // types from the result's rows, replacing the previous collections.
                ProductMasterLabelDefinitionRows = result.ProductMasterLabelDefinitionRows.ToJson().FromJson<NorrorelObservableCollection<ProductMasterLabelDefinitionRow>>();
                ProductMasterCompendiumRules = result.ProductMasterCompendiumRuleRows.ToJson().FromJson<NorrorelObservableCollection<ProductMasterCompendiumRuleRow>>();

                // Only when the server reports a linked product master are its id and the recipe's
                // new timestamp and modified info copied onto Entity.
                if (result.ProductMasterIsLinked)
                {
                    Entity.ActiveProductProductMasterId = result.ProductMasterId;

                    Entity.Ts = result.RecipeTs;
                    Entity.ModifiedOn = result.RecipeModifiedOn;
                    Entity.ModifiedBy = result.RecipeModifiedBy;
                    
                    if (_appSettings.UseRecipeVersions)
                    {
                        // The null-forgiving operator does not guard anything here: if
                        // FormulaMasterGuid is null, reading Value throws
                        // InvalidOperationException.
                        var parameter = new FormulaMasterGuidWithNewPmInfo(Entity.FormulaMasterGuid!.Value, result.ProductMasterId, Entity.Id);

                        await ExecuteFunction(ApiFunction.UpdateActiveProductProductMasterIdForAllVersions,
                            new Recipe(),
                            new FunctionArgument().WithJsonObject(new List<FormulaMasterGuidWithNewPmInfo> {parameter}));
                    }
                }
            }
            else
            {
                // On error, a message box is shown and the existing rows and entity values are
                // left unchanged.
                DialogProvider.ShowMessageBox(this, result.ErrorResult, BestmixToken.UILabel_LoadProductMasters);
            }
        }
 
        /// <summary>
        /// First saves the grid settings of the tab being left: tab 1 saves both composition grids
        /// and tab 3 saves the labels grid. It then initializes the tab being entered. For example,
        /// moving from tab 1 to tab 3 saves the two composition grids and then runs
        /// InitializeRecipeLabels. Any other index does nothing in either step.
        /// </summary>
        public async void OnSelectedTabIndexChanged()
        {
            if (PreviousSelectedTabIndex == 1)
            {
                DeclarationCompositionGridContext?.SaveUserSettings?.Invoke();
                ConsolidatedDeclarationCompositionGridContext?.SaveUserSettings?.Invoke();
            }
            else if (PreviousSelectedTabIndex == 3)
            {
                RecipeLabelsGridContext?.SaveUserSettings?.Invoke();
            }

            switch (SelectedTabIndex)
            {
                case 1:
                    await InitializeRecipeDeclaration();
                    break;
                case 2:
                    await InitializeListOfIngredients();
                    break;
                case 3:
                    await InitializeRecipeLabels();
                    break;
            }
        }

        /// <summary>
        /// After the dialog closes, the data is reloaded no matter how the dialog ended. The reset
        /// has to come after the reload so that it checks the new ProductMasters and compendium
        /// rule rows.
        /// </summary>
        private async Task ShowProductMasterSelections()
        {
            var vm = new RecipeDeclarationSettingsEditViewModel(Entity, ProductMasters, HasAccessCompendiumRules, HasAccessUpdate, IsViewMode);
            await DialogProvider.ShowDialog(vm, this);

            await LoadProductMasters();

            CleanupRecipeDeclaration();
            ResetProductMasterDisplayValue();
        }

        private void ResetProductMasterDisplayValue()
        {
            if (ProductMasters.IsNotNullOrEmpty())
            {
                // The current selection is kept only if some compendium rule row still refers to
                // it. For example, if product master 7 is selected but no row has ProductMasterId
                // 7, the first product master in the list is selected instead. The "?? 0" only
                // applies when SelectedProductMaster is null, and that case is already caught by
                // the first check.
                if (SelectedProductMaster == null || ProductMasterCompendiumRules.All(x => x.ProductMasterId != (SelectedProductMaster?.Id ?? 0)))
                {
                    SelectedProductMaster = ProductMasters.First();
                    SelectedProductMastersDisplayValue = SelectedProductMaster.DisplayToken;
                }
                else
                {
                    SelectedProductMastersDisplayValue = SelectedProductMaster.DisplayToken;
                }
            }
            else
            {
                // A null or empty list shows the "no product master selected yet" token.
                // SelectedProductMaster itself is left unchanged.
                SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
            }
        }

        /// <summary>
        /// A non-null product master replaces the filter, so that only the compendium rule rows of
        /// that product master are shown. A null product master changes only the display text; the
        /// filter and the selection keep their previous values. The method finishes synchronously
        /// and returns a completed task.
        /// </summary>
        private Task SelectedProductMasterChanged(ListProductMaster productMaster)
        {
            if (productMaster != null)
            {
                ProductMasterFilter = new NorrorelFilter<ProductMasterCompendiumRuleRow>(x => x.ProductMasterId, [productMaster.Id]);
                
                SelectedProductMaster = productMaster;
                SelectedProductMastersDisplayValue = productMaster.DisplayToken;
            }
            else
            {
                SelectedProductMastersDisplayValue = BestmixToken.UILabel_NoProductMasterSelectedYet;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The base handling always runs first. A reload is triggered only by ProductMaster
        /// notifications whose RecipeId matches this recipe's id.
        /// </summary>
        public override async Task HandleAsync(EntityNotification message, CancellationToken cancellationToken)
        {
            await base.HandleAsync(message, cancellationToken);
            
            if (message.DomainObjectType == typeof(ProductMaster).Name)
            {
                // The notification carries zipped JSON, which is unzipped before it is
                // deserialized into the list object.
                var productMaster = message.EntityJson.Unzip().FromJson<ListProductMaster>();
                
                if (productMaster.RecipeId == Entity?.Id)
                {
                    await LoadProductMasters();
                }
            }
        }
    }
}
