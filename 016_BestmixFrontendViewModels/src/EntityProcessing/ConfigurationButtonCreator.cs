using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.FunctionArguments.Configurations;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Domain.DomainTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.IngredientPricelists;
using Bestmix.Frontend.ViewModels.Main.Products;

namespace Bestmix.Frontend.ViewModels.EntityProcessing
{
    public class ConfigurationButtonCreator
    {
        #region static

        /// <summary>
        /// Labels for batch processing configurations. The key is a tuple of main type, sub type,
        /// overlay type and custom type, with null for any part that is not used. GetToken reads
        /// this table only when the configuration type is BatchProcessing.
        /// </summary>
        internal static Dictionary<object, NorrorelTranslateToken> EntityProcessingTokens { get; set; } = new Dictionary<object, NorrorelTranslateToken>()
        {
            { 
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.UnitSystem,BestmixDomainType.Nutrient,null,null), BestmixToken.BatchProcessing_UnitSystem_Nutrient
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.UnitSystem,BestmixDomainType.Parameter,null,null), BestmixToken.BatchProcessing_UnitSystem_Parameter
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Nutrient,null,null ), BestmixToken.Batchprocessing_IngredientBaseAnalysis
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Nutrient,BestmixDomainType.Site,null ), BestmixToken.Button_BatchProcessing_Ingredient_Nutrient_SiteOverlay
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Nutrient,BestmixDomainType.Customer,null), BestmixToken.Button_BatchProcessing_Ingredient_Nutrient_CustomerOverlay
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Parameter,null,null), BestmixToken.Button_BatchProcessing_Ingredient_Parameter
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Site,null,BestmixConfigurationCustomType.ProductionProperties), BestmixToken.Button_BatchProcessing_Ingredient_ProductionProperties
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,null,null), BestmixToken.Button_BatchProcessing_IngredientPricelist_Ingredient
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,BestmixDomainType.Site,null), BestmixToken.Button_BatchProcessing_IngredientPricelist_Ingredient_SiteOverlay
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,BestmixDomainType.Customer,null), BestmixToken.Button_BatchProcessing_IngredientPricelist_Ingredient_CustomerOverlay
            }
        };

        /// <summary>
        /// Shorter labels for shortcut buttons on edit screens, keyed the same way as
        /// EntityProcessingTokens. Recipe and Product production properties appear only here, so
        /// GetToken gives them the fallback text and not a real label.
        /// </summary>
        internal static Dictionary<object, NorrorelTranslateToken> ShortcutEntityProcessingTokens { get; set; } = new Dictionary<object, NorrorelTranslateToken>()
        {
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.UnitSystem,BestmixDomainType.Nutrient,null,null), BestmixToken.ShortcutButton_UnitSystem_Nutrient
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.UnitSystem,BestmixDomainType.Parameter,null,null), BestmixToken.ShortcutButton_UnitSystem_Parameter
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Nutrient,BestmixDomainType.Site,null ), BestmixToken.BatchProcessing_IngredientSiteOverlayAnalysis
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Nutrient,BestmixDomainType.Customer,null), BestmixToken.BatchProcessing_IngredientCustomerOverlayAnalysis
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Ingredient,BestmixDomainType.Site,null,BestmixConfigurationCustomType.ProductionProperties), BestmixToken.UiLabel_ProductionParameters
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,null,null), BestmixToken.ShortcutButton_BasePrices
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,BestmixDomainType.Site,null), BestmixToken.ShortcutButton_SiteOverlayPrices
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.IngredientPricelist,BestmixDomainType.Ingredient,BestmixDomainType.Customer,null), BestmixToken.ShortcutButton_CustomerOverlayPrices
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Recipe,BestmixDomainType.Site,null,BestmixConfigurationCustomType.ProductionProperties), BestmixToken.UiLabel_ProductionParameters
            },
            {
                new Tuple<NorrorelDomainType?, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(BestmixDomainType.Product,BestmixDomainType.Site,null,BestmixConfigurationCustomType.ProductionProperties), BestmixToken.UiLabel_ProductionParameters
            }
        };

        #endregion

        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        /// <summary>
        /// Creates an immediate processing configuration for the main, sub and overlay types.
        /// Creates a button any entity is obtained from an overview list with type ids.
        /// Then shows a view that can process the entity in a batch by using as base entity the entity in the initial overview list.
        /// </summary>
        /// <typeparam name="TDomain"> The type of the main entity for with the batch processing is shown.</typeparam>
        /// <param name="viewModel"> The overview list with type ids.</param>
        /// <param name="mainType"> The entity type of the main entity.</param>
        /// <param name="mainTypeImage"> The image for the process button</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="configurationCustomType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        /// <param name="canExecute"> Permission whether the processing button is visible.</param>
        public NorrorelMenuButton CreateNewButtonForDetailSubTypeWithImmediateProcessing<TDomain>(EditViewModelBase<TDomain> viewModel, NorrorelDomainType mainType, NorrorelImage mainTypeImage, NorrorelDomainType? subType, NorrorelDomainType? overlayDomainType, NorrorelEnum configurationCustomType, Func<bool> canExecute) where TDomain : DomainObject, new()
        {
            // The main ids are all main entities the user can read, and the single sub id is the
            // open record. This is the reverse of the detail main-type variant, where the open
            // record is the main entity.
            return CreateBatchProcessingNewButtonWithImmediateProcessing(viewModel, mainType, async () =>
            {
                // The read permission filter is applied on the server, so entities the user cannot
                // read are never part of the main collection.
                var mainTypes = await ApiClient.GetListObjects(mainType.ListObjectType, new ApiFilter
                {
                    { nameof(ISecurityItem.HasReadPermission), true.ToString()  }
                }, false);
                return mainTypes.Select(x => x.Id);
            }, subType, () => Task.FromResult(viewModel.Entity.Id), overlayDomainType, async () =>
            {
                // With no overlay type, an empty list is returned. That empty list later causes
                // the overlay collection step to be left out.
                if (overlayDomainType == null)
                {
                    return new List<int>();
                }
                return await GetTypeIds(overlayDomainType);
            }, configurationCustomType, mainTypeImage, canExecute);
        }

        /// <summary>
        /// Creates an immediate processing configuration for the main, sub and overlay types.
        /// Creates a button any entity is obtained from an overview list with type ids.
        /// Then shows a view that can process the entity in a batch by using as base entity the entity in the initial overview list.
        /// </summary>
        /// <typeparam name="TDomain"> The type of the main entity for with the batch processing is shown.</typeparam>
        /// <param name="viewModel"> The overview list with type ids.</param>
        /// <param name="mainType"> The entity type of the main entity.</param>
        /// <param name="mainTypeImage"> The image for the process button</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="configurationCustomType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        /// <param name="canExecute"> Permission whether the processing button is visible.</param>
        /// <param name="getSubTypeIds">Overrule function to get the sub-type ids otherwise default is used, either in all cases including sub-types. Then provide function that returns empty for other cases. </param>
        /// <param name="overrulingButtonToken">Overrule button title other it is derived from process types.</param>
        [Obsolete("(New) entity processing should not use the generic batch processing setup anymore. Results in bad performance.")]
        public NorrorelMenuButton CreateNewButtonForDetailMainTypeWithImmediateProcessing<TDomain>(EditViewModelBase<TDomain> viewModel, NorrorelDomainType mainType, NorrorelImage mainTypeImage, NorrorelDomainType? subType, NorrorelDomainType? overlayDomainType, NorrorelEnum configurationCustomType, Func<bool> canExecute, Func<Task<IEnumerable<int>>> getSubTypeIds = null, NorrorelTranslateToken overrulingButtonToken = null) where TDomain : DomainObject, new()
        {
            // The open record is the only main id, and the sub ids default to every readable
            // entity of the sub type unless getSubTypeIds supplies them.
            return CreateBatchProcessingButtonForDetailWithImmediateProcessing(viewModel, mainType, () => Task.FromResult(viewModel.Entity.Id), subType, async () =>
            {
                // A supplied getSubTypeIds replaces the default in every case, including when a
                // sub type is set.
                if (getSubTypeIds != null)
                {
                    return await getSubTypeIds();
                }
                return await GetTypeIds(subType);
            }, overlayDomainType, async () =>
            {
                if (overlayDomainType == null)
                {
                    return new List<int>();
                }
                return await GetTypeIds(overlayDomainType);
            }, configurationCustomType, mainTypeImage, canExecute, overrulingButtonToken);
        }

        /// <summary>
        /// Creates an immediate processing configuration for the main, sub and overlay types.
        /// Creates a button any entity is obtained from an overview list with type ids.
        /// Then shows a view that can process the entity in a batch by using as base entity the entity in the initial overview list.
        /// </summary>
        /// <typeparam name="TViewModel"> The type of the overview list view model.</typeparam>
        /// <param name="viewModel"> The overview list view model.</param>
        /// <param name="mainType"> The entity type of the main entity.</param>
        /// <param name="getMainTypeId"> Function that retrieves the single main entity type id for instance ingredient id.</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity, for instance all nutrient ids.</param>
        /// <param name="getSubTypeIds"> Function to retrieves the sub entity type ids.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="getOverlayTypeIds"> Function to retrieves the customized entity type ids.</param>
        /// <param name="configurationCustomType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        /// <param name="canExecute"> Permission whether the processing button is visible.</param>
        /// <param name="overrulingButtonToken">Overrule button title other it is derived from process types.</param>
        private NorrorelMenuButton CreateBatchProcessingButtonForDetailWithImmediateProcessing<TViewModel>(TViewModel viewModel, NorrorelDomainType mainType, Func<Task<int>> getMainTypeId, NorrorelDomainType? subType, Func<Task<IEnumerable<int>>> getSubTypeIds, NorrorelDomainType? overlayDomainType, Func<Task<IEnumerable<int>>> getOverlayTypeIds, NorrorelEnum configurationCustomType, NorrorelImage image, Func<bool> canExecute, NorrorelTranslateToken overrulingButtonToken) where TViewModel : ViewModelBase, ICanEditEntity, IHasEntity, IHasAccessProperties, IEditViewModel
        {
            // An explicit button title wins over the one looked up from the shortcut table.
            var token = overrulingButtonToken ?? GetEntityProcessingShortcutToken(mainType, subType, overlayDomainType, configurationCustomType);
            // All ids are fetched when the button is clicked, not when the button is built, so
            // they reflect the data at click time.
            var button = viewModel.CommandBuilder.CreateAsync(async() =>
            {
                await CreateNewBatchProcessingConfigurationWithImmediateProcessing(viewModel, mainType, await getMainTypeId(), subType, await getSubTypeIds(), overlayDomainType, await getOverlayTypeIds(), configurationCustomType);
            }, canExecute);
            // The button is visible only while the user has read access. canExecute controls
            // whether it can be clicked.
            return new NorrorelMenuButton(token, image, button, () => viewModel.HasAccessRead) { Type = NorrorelMenuButton.ButtonType.Normal };
        }

        /// <summary>
        /// Creates an immediate processing configuration for a single main entity with the sub and overlay types.
        /// </summary>
        /// <typeparam name="TViewModel"> The type of the edit view model.</typeparam>
        /// <param name="viewModel"> The edit view model of the main entity.</param>
        /// <param name="mainType"> The entity type of the main entity, for instance Ingredient.</param>
        /// <param name="mainTypeId"> The main entity id, for instance the ingredient id.</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity, for instance a nutrient.</param>
        /// <param name="subTypeIds"> The entity sub-type ids, for instance all nutrient ids.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="overlayTypeIds"> The entity type ids of the customized values.</param>
        /// <param name="customType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        private async Task CreateNewBatchProcessingConfigurationWithImmediateProcessing<TViewModel>(TViewModel viewModel, NorrorelDomainType mainType, int mainTypeId, NorrorelDomainType? subType, IEnumerable<int> subTypeIds, NorrorelDomainType? overlayDomainType, IEnumerable<int> overlayTypeIds, NorrorelEnum customType) where TViewModel : ViewModelBase, ICanEditEntity, IHasEntity, IEditViewModel
        {
            // A new, unsaved entity has no stored id to put into the configuration, so the user is
            // told to save first and nothing is created.
            if (IsNewEntityShortcut(viewModel, BestmixConfigurationType.BatchProcessing, mainType, subType, overlayDomainType, customType))
            {
                return;
            }
            // Pending edits are resolved before the lock and customer checks below, because those
            // checks read flags from the entity that is loaded in the view model. If the user
            // cancels, nothing is created.
            if (!await HandledPendingChanges(viewModel))
            {
                return;
            }
            // The lock and compatibility checks run only for these type combinations. Every other
            // combination goes straight to creating the configuration.
            if ((mainType == BestmixDomainType.Ingredient) && (subType == BestmixDomainType.Nutrient) && (overlayDomainType == BestmixDomainType.Site))
            {
                // A locked overlay stops the shortcut only if the user also lacks the function
                // permission to ignore the lock. HasFunctionPermission gets false as its second
                // argument.
                if (((Ingredient)viewModel.Entity).LockSiteAnalysis && !viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockSiteAnalysis, false))
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_LockOverlays.WithParams(overlayDomainType.TranslateToken),
                        BestmixToken.MsgBox_LockOverlaysTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                    return;
                }
                // Overlay analyses can only be edited from an ingredient with no customer. A
                // CustomerId other than -1 means the ingredient already belongs to a customer, so
                // the message is informational and the method returns.
                if (((Ingredient)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientForSiteOverlayAnalysis_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }
            else if ((mainType == BestmixDomainType.Ingredient) && (subType == BestmixDomainType.Nutrient) && (overlayDomainType == BestmixDomainType.Customer))
            {
                if (((Ingredient)viewModel.Entity).LockCustomerAnalysis && !viewModel.Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_IgnoreLockCustomerAnalysis, false))
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_LockOverlays.WithParams(overlayDomainType.TranslateToken),
                        BestmixToken.MsgBox_LockOverlaysTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
                    return;
                }
                if (((Ingredient)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientForCustomerOverlayAnalysis_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }
            else if ((mainType == BestmixDomainType.IngredientPricelist) && (subType == BestmixDomainType.Ingredient) && (overlayDomainType == BestmixDomainType.Site))
            {
                // Same rule for price lists: site and customer overlay prices can only be reached
                // through a price list whose CustomerId is -1.
                if (((IngredientPricelist)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientPricelistForSiteOverlayPrice_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }
            else if ((mainType == BestmixDomainType.IngredientPricelist) && (subType == BestmixDomainType.Ingredient) && (overlayDomainType == BestmixDomainType.Customer))
            {
                if (((IngredientPricelist)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientPricelistForCustomerOverlayPrice_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }

            // The composed configuration type is looked up by name from the four types. GetByTypes
            // may return null, and the null-conditional then passes a null name on to the
            // argument.
            var configurationArg = new SetConfigurationComposedTypeArg(
                BestmixConfigurationComposedType.GetByTypes(BestmixConfigurationType.BatchProcessing.Name, mainType?.Name, subType?.Name, overlayDomainType?.Name, null, null, customType?.Name)?.Name,
                false,
                true);
            // The steps are chained and run in this order on one create call: set the composed
            // type, mark the configuration as a dummy so it stays temporary, then fill the main,
            // sub and overlay id collections. The collections are filled after the type is set, so
            // each id list lands in the collection that type defines.
            var createConfigurationApiFunction = new ApiFunctionWithArgumentCollection(
                new ApiFunctionWithArgument(
                    ApiFunction.SetConfigurationComposedType,
                    configurationArg),
                new ApiFunctionWithArgument(
                    NorrorelApiFunction.SetIsDummy,
                    new FunctionArgument().WithBool(true)),
                new ApiFunctionWithArgument(
                    ApiFunction.AddIdsToMainObjectCollection,
                    new FunctionArgument().WithIntList(new List<int>() {mainTypeId})),
                new ApiFunctionWithArgument(
                    ApiFunction.AddIdsToObjectCollection2,
                    new FunctionArgument().WithIntList(subTypeIds)));
            // The third collection is added only when there are overlay ids. A combination without
            // an overlay therefore sends an empty overlay list nowhere and leaves that collection
            // unset.
            if (overlayTypeIds.Any())
            {
                createConfigurationApiFunction.Add(
                    new ApiFunctionWithArgument(
                        ApiFunction.AddIdsToObjectCollection3,
                        new FunctionArgument().WithIntList(overlayTypeIds)));
            }

            var configurationArgument = createConfigurationApiFunction.ComposeChainedFunctionArgument();
            // The configuration is created on the server before the dialog opens, because
            // ProcessImmediate decides which dialog to show from the type names stored on the
            // returned entity.
            var processingConfiguration = await ApiClient.Create<Configuration>(configurationArgument);

            await ProcessImmediate(processingConfiguration, viewModel);
        }

        /// <summary>
        /// Creates an immediate processing configuration for the main, sub and overlay types.
        /// </summary>
        /// <typeparam name="TViewModel"> The type of the overview list view model.</typeparam>
        /// <param name="viewModel"> The overview list view model.</param>
        /// <param name="mainType"> The entity type of the main entity, for instance Ingredient.</param>
        /// <param name="mainTypeIds"> The main entity type ids, for instance all ingredient ids.</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity, for instance a nutrient.</param>
        /// <param name="subTypeId"> The entity sub-type id, for instance Nitrogen.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="overlayTypeIds"> The entity type ids of the customized values.</param>
        /// <param name="customType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        private async Task CreateNewBatchProcessingConfigurationWithImmediateProcessing<TViewModel>(TViewModel viewModel, NorrorelDomainType mainType, IEnumerable<int> mainTypeIds, NorrorelDomainType? subType, int subTypeId, NorrorelDomainType? overlayDomainType, IEnumerable<int> overlayTypeIds, NorrorelEnum customType) where TViewModel : ViewModelBase, IEditViewModel, IHasEntity
        {
            if (IsNewEntityShortcut(viewModel, BestmixConfigurationType.BatchProcessing, mainType, subType, overlayDomainType, customType))
            {
                return;
            }
            if (!await HandledPendingChanges(viewModel))
            {
                return;
            }
            // For unit system parameters, the open parameter must be one that the unit system
            // filter accepts. The filter is turned into a Dynamic LINQ string and run over all
            // parameter list objects. A parameter outside that set shows the not-yet-implemented
            // notice and nothing is created.
            if ((subType == BestmixDomainType.Parameter) &&
                (mainType == BestmixDomainType.UnitSystem))
            {
                var subEntityIdsSuitableForMainEntity = new HashSet<int>();
                (await ApiClient.GetListObjects<ListParameter>()).AsQueryable()
                    .Where(ParameterFilterHelper.ParameterFilterUnitSystem().ToDynamicLinqString())
                    .Select(x => x.Id).ForEach(p => subEntityIdsSuitableForMainEntity.Add(p));
                if (!subEntityIdsSuitableForMainEntity.Contains(subTypeId))
                {
                    await viewModel.NotYetImplementedAsync();
                    return;
                }
            }
            else if ((mainType == BestmixDomainType.IngredientPricelist) && (subType == BestmixDomainType.Ingredient) && (overlayDomainType == BestmixDomainType.Site))
            {
                if (((Ingredient)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientForSiteOverlayPrice_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }
            else if ((mainType == BestmixDomainType.IngredientPricelist) && (subType == BestmixDomainType.Ingredient) && (overlayDomainType == BestmixDomainType.Customer))
            {
                if (((Ingredient)viewModel.Entity).CustomerId != -1)
                {
                    viewModel.DialogProvider.ShowMessageBox(viewModel, BestmixToken.MsgBox_BatchProcessing_IncompatibleIngredientForCustomerOverlayPrice_Message,
                        BestmixToken.MsgBox_BatchProcessing_Title, MsgBoxButton.OK, MsgBoxImage.Information);
                    return;
                }
            }

            var configurationArg = new SetConfigurationComposedTypeArg(
                BestmixConfigurationComposedType.GetByTypes(BestmixConfigurationType.BatchProcessing.Name, mainType?.Name, subType?.Name, overlayDomainType?.Name, null, null, customType?.Name)?.Name,
                false,
                true);
            var createConfigurationApiFunction = new ApiFunctionWithArgumentCollection(
                new ApiFunctionWithArgument(
                    ApiFunction.SetConfigurationComposedType,
                    configurationArg),
                new ApiFunctionWithArgument(
                    NorrorelApiFunction.SetIsDummy,
                    new FunctionArgument().WithBool(true)),
                new ApiFunctionWithArgument(
                    ApiFunction.AddIdsToMainObjectCollection,
                    new FunctionArgument().WithIntList(mainTypeIds)),
                new ApiFunctionWithArgument(
                    ApiFunction.AddIdsToObjectCollection2,
                    new FunctionArgument().WithIntList(new List<int?>() {subTypeId})));
            if (overlayTypeIds.Any())
            {
                createConfigurationApiFunction.Add(
                    new ApiFunctionWithArgument(
                        ApiFunction.AddIdsToObjectCollection3,
                        new FunctionArgument().WithIntList(overlayTypeIds)));
            }

            var configurationArgument = createConfigurationApiFunction.ComposeChainedFunctionArgument();
            var processingConfiguration = await ApiClient.Create<Configuration>(configurationArgument);
                        
            await ProcessImmediate(processingConfiguration, viewModel);
            // Only this variant refreshes the view model after the dialog closes, and only when
            // the view model supports refreshing. For view models without that support the cast
            // gives null.
            await (viewModel as ICanRefreshData)?.RefreshData(true, true);
        }

        /// <summary>
        /// Creates an immediate processing configuration for the main, sub and overlay types.
        /// Creates a button any entity is obtained from an overview list with type ids.
        /// Then shows a view that can process the entity in a batch by using as base entity the entity in the initial overview list.
        /// </summary>
        /// <typeparam name="TViewModel"> The type of the overview list view model.</typeparam>
        /// <param name="viewModel"> The overview list view model.</param>
        /// <param name="mainType"> The entity type of the main entity.</param>
        /// <param name="getMainTypeIds"> Function that retrieves the main entity type ids.</param>
        /// <param name="subType"> The entity sub-type that may be processed per main entity.</param>
        /// <param name="getSubTypeId"> Function that retrieves the single sub entity type id.</param>
        /// <param name="overlayDomainType"> The entity type of the customized values.</param>
        /// <param name="getOverlayTypeIds"> Function that retrieves the customized entity type ids.</param>
        /// <param name="configurationCustomType"> Additional selection type for instance IngredientProductionProperties vs IngredientOverlayAnalysis.</param>
        /// <param name="image"> The image for the process button</param>
        /// <param name="canExecute"> Permission whether the processing button is visible.</param>
        private NorrorelMenuButton CreateBatchProcessingNewButtonWithImmediateProcessing<TViewModel>(TViewModel viewModel, NorrorelDomainType mainType, Func<Task<IEnumerable<int>>> getMainTypeIds, NorrorelDomainType? subType, Func<Task<int>> getSubTypeId, NorrorelDomainType? overlayDomainType, Func<Task<IEnumerable<int>>> getOverlayTypeIds, NorrorelEnum configurationCustomType, NorrorelImage image, Func<bool> canExecute) where TViewModel : ViewModelBase, IEditViewModel, IHasEntity, IHasAccessProperties
        {
            // This variant always uses the shortcut table for its title and has no title override.
            var token = GetEntityProcessingShortcutToken(mainType, subType, overlayDomainType, configurationCustomType);
            var button = viewModel.CommandBuilder.CreateAsync(async() =>
            {
                await CreateNewBatchProcessingConfigurationWithImmediateProcessing(viewModel, mainType, await getMainTypeIds(), subType, await getSubTypeId(), overlayDomainType, await getOverlayTypeIds(), configurationCustomType);
            }, canExecute);
            // The same command is bound to both the main button and its child "new configuration"
            // item, so either one runs the same flow.
            var configurationCurrentSite = new NorrorelMenuButton(token, image, button, () => viewModel.HasAccessRead);
            configurationCurrentSite.Items.Add(new NorrorelMenuButton(BestmixToken.Button_NewConfiguration, BestmixImage.Configuration, button, () => viewModel.HasAccessRead));
            return configurationCurrentSite;
        }

        /// <summary>
        /// Directly processes the given configuration by opening the batch processing view.
        /// </summary>
        /// <typeparam name="TViewModel">The view model type that corresponds with the base entity domain type</typeparam>
        /// <param name="entity">The batch processing configuration.</param>
        /// <param name="viewModel">The view model that opens the batch processing view.</param>
        public async Task ProcessImmediate<TViewModel>(Configuration entity, TViewModel viewModel) where TViewModel :ViewModelBase, IEditViewModel
        {
            // Dispatches on the type names stored on the configuration. Each branch casts the view
            // model to the edit view model that matches its main entity type, so a configuration
            // must be processed from that screen. Combinations without a branch show the
            // not-yet-implemented notice.
            if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && 
                entity.DomainTypeName == BestmixDomainType.IngredientPricelist.Name &&
                entity.DomainType2Name == BestmixDomainType.Ingredient.Name)
            {
                // Base prices, with no overlay type, are edited for the ingredient of the open
                // ingredient screen.
                if (entity.DomainType3Name == null)
                {
                    var ingredientEditViewModel = viewModel.Cast<EditViewModelBase<Ingredient>>();
                    var processingViewModel = new EntityProcessingIngredientPricelistPricesViewModel(entity, ingredientEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                    await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                }
                else if (viewModel is EditViewModelBase<IngredientPricelist>)
                {
                    var ingredientPricelistEditViewModel = viewModel.Cast<IngredientPricelistEditViewModel>();
                    ingredientPricelistEditViewModel.OnBeforeOverlaysBatchProcessing();
                    if (entity.DomainType3Name == BestmixDomainType.Customer.Name)
                    {
                        // Each dialog is modal and owned by the calling view model, so the await
                        // returns only when the user closes it. It inherits the caller's view-only
                        // mode.
                        var processingViewModel = new EntityProcessingIngredientPricelistOverlayPricesViewModel<ListCustomer, IngredientPricelist, ListIngredient>(entity, ingredientPricelistEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                        await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                    }
                    else if (entity.DomainType3Name == BestmixDomainType.Site.Name)
                    {
                        var processingViewModel = new EntityProcessingIngredientPricelistOverlayPricesViewModel<ListSite, IngredientPricelist, ListIngredient>(entity, ingredientPricelistEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                        await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                    }
                    await ingredientPricelistEditViewModel.OnAfterOverlaysBatchProcessing();
                }
                else
                {
                    var ingredientEditViewModel = viewModel.Cast<EditViewModelBase<Ingredient>>();
                    // From an ingredient screen both customer and site overlay prices are shown,
                    // with price lists as the varying entity.
                    if (entity.DomainType3Name == BestmixDomainType.Customer.Name)
                    {
                        var processingViewModel = new EntityProcessingIngredientPricelistOverlayPricesViewModel<ListCustomer, Ingredient, ListIngredientPricelist>(entity, ingredientEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                        await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                    }
                    else if (entity.DomainType3Name == BestmixDomainType.Site.Name)
                    {
                        var processingViewModel = new EntityProcessingIngredientPricelistOverlayPricesViewModel<ListSite, Ingredient, ListIngredientPricelist>(entity, ingredientEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                        await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                    }
                }
                
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && 
                     entity.DomainTypeName == BestmixDomainType.Ingredient.Name &&
                     entity.DomainType2Name == BestmixDomainType.Nutrient.Name)
            {
                var ingredientEditViewModel = viewModel.Cast<IngredientEditViewModel>();
                if (entity.DomainType3Name == BestmixDomainType.Customer.Name)
                {
                    // The caller's reason for change is passed into the dialog so that edits made
                    // there carry it.
                    var processingViewModel = new EntityProcessingIngredientOverlayAnalysisViewModel<ListCustomer>(entity, ingredientEditViewModel.Entity, true, ingredientEditViewModel.ReasonForChange){IsViewMode = viewModel.IsViewMode};
                    await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                }
                else if (entity.DomainType3Name == BestmixDomainType.Site.Name)
                {
                    var processingViewModel = new EntityProcessingIngredientOverlayAnalysisViewModel<ListSite>(entity, ingredientEditViewModel.Entity, true, ingredientEditViewModel.ReasonForChange){IsViewMode = viewModel.IsViewMode};
                    await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                }
                // The ingredient screen is notified after any ingredient nutrient dialog, even
                // when neither overlay branch matched.
                await ingredientEditViewModel.OnAfterNutrientBatchProcessing();
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && 
                     entity.DomainTypeName == BestmixDomainType.Ingredient.Name &&
                     entity.DomainType2Name == BestmixDomainType.Parameter.Name)
            {
                var processingViewModel = new EntityProcessingIngredientParameterViewModel(entity, true){IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
                     entity.DomainTypeName == BestmixDomainType.Ingredient.Name &&
                     entity.DomainType2Name == BestmixDomainType.Site.Name && 
                     entity.CustomTypeName == BestmixConfigurationCustomType.ProductionProperties.Name)
            {
                var ingredientEditViewModel = viewModel.Cast<IngredientEditViewModel>();
                var processingViewModel = new EntityProcessingIngredientProductionParameterViewModel(entity, ingredientEditViewModel.Entity.DisplayValue, ingredientEditViewModel.Entity.HasCustomer,  ingredientEditViewModel.ReasonForChange) {IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
                // The flag is copied from the dialog after it closes, so the ingredient screen
                // knows whether production parameters were saved.
                ingredientEditViewModel.HasUpdatedProductionParameters = processingViewModel.HasSaved;
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
                     entity.DomainTypeName == BestmixDomainType.Recipe.Name &&
                     entity.DomainType2Name == BestmixDomainType.Site.Name && 
                     entity.CustomTypeName == BestmixConfigurationCustomType.ProductionProperties.Name)
            {
                var recipeEditViewModel = viewModel.Cast<RecipeEditViewModel>();
                var processingViewModel = new EntityProcessingRecipeProductionParameterViewModel(entity, recipeEditViewModel.Entity.DisplayValue, recipeEditViewModel.ReasonForChange) {IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name &&
                     entity.DomainTypeName == BestmixDomainType.Product.Name &&
                     entity.DomainType2Name == BestmixDomainType.Site.Name && 
                     entity.CustomTypeName == BestmixConfigurationCustomType.ProductionProperties.Name)
            {
                var productEditViewModel = viewModel.Cast<ProductEditViewModel>();
                var processingViewModel = new EntityProcessingProductProductionParameterViewModel(entity, productEditViewModel.Entity.DisplayValue, productEditViewModel.ReasonForChange) {IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && 
                     entity.DomainTypeName == BestmixDomainType.UnitSystem.Name &&
                     entity.DomainType2Name == BestmixDomainType.Nutrient.Name)
            {
                var nutrientEditViewModel = viewModel.Cast<EditViewModelBase<Nutrient>>();
                var processingViewModel = new EntityProcessingUnitSystemNutrientViewModel(entity, nutrientEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
            }
            else if (entity.ConfigurationTypeName == BestmixConfigurationType.BatchProcessing.Name && 
                     entity.DomainTypeName == BestmixDomainType.UnitSystem.Name &&
                     entity.DomainType2Name == BestmixDomainType.Parameter.Name)
            {
                var parameterEditViewModel = viewModel.Cast<EditViewModelBase<Parameter>>();
                var processingViewModel = new EntityProcessingUnitSystemParameterViewModel(entity, parameterEditViewModel.Entity, true){IsViewMode = viewModel.IsViewMode};
                await viewModel.DialogProvider.ShowWindow(processingViewModel, isModal: true, owner: viewModel);
            }
            else
            {
                await viewModel.NotYetImplementedAsync();
            }
        }

        /// <summary>
        /// Gets the token that is used for buttons that provide shortcut to create configurations.
        /// </summary>
        /// <param name="mainType">For instance <see cref="BestmixDomainType.Ingredient"/></param>
        /// <param name="subType">For instance <see cref="BestmixDomainType.Nutrient"/></param>
        /// <param name="overlayType">For instance <see cref="BestmixDomainType.Site"/></param>
        /// <param name="configurationCustomType">For instance <see cref="BestmixConfigurationCustomType.ProductionProperties"/></param>
        /// <returns>An <see cref="NorrorelTranslateToken"/> that corresponds with the given configuration types.</returns>
        public static NorrorelTranslateToken GetEntityProcessingShortcutToken(NorrorelDomainType mainType, NorrorelDomainType? subType, NorrorelDomainType? overlayType, NorrorelEnum configurationCustomType)
        {
            // The lookup key is a tuple of all four values compared by value, so a null sub type,
            // overlay type or custom type must match a null in the table entry exactly.
            // Ingredient, Nutrient, Site and no custom type finds the site overlay label, while
            // the same types with a custom type set fall through to the fallback text.
            if (ShortcutEntityProcessingTokens.ContainsKey(new Tuple<NorrorelDomainType, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(mainType, subType, overlayType, configurationCustomType)))
            {
                return ShortcutEntityProcessingTokens[new Tuple<NorrorelDomainType, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(mainType, subType, overlayType, configurationCustomType)];
            }
            // When no shortcut label exists, the button still gets a visible caption: the
            // missing-token text followed by "-" and this class name, so an unmapped type
            // combination shows up on screen instead of as a blank button.
            return NorrorelTranslateToken.FromText(NorrorelTranslateToken.MissingToken.TokenTranslatedValue + "-" + typeof(ConfigurationButtonCreator).NameWithGeneric());
        }


        /// <summary>
        /// Item reports always get the report label. Batch processing uses the full label table
        /// with the same fallback text as the shortcut lookup. Any other configuration type gets an
        /// empty token.
        /// </summary>
        public static NorrorelTranslateToken GetToken(NorrorelEnum configurationType, NorrorelDomainType mainType, NorrorelDomainType? subType, NorrorelDomainType? overlayType, NorrorelEnum configurationCustomType)
        {
            if (configurationType == BestmixConfigurationType.ItemReport)
            {
                return BestmixToken.Button_Report;
            }
            if (configurationType == BestmixConfigurationType.BatchProcessing)
            {
                if (EntityProcessingTokens.ContainsKey(new Tuple<NorrorelDomainType, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(mainType, subType, overlayType, configurationCustomType)))
                {
                    return EntityProcessingTokens[new Tuple<NorrorelDomainType, NorrorelDomainType?, NorrorelDomainType?, NorrorelEnum>(mainType, subType, overlayType, configurationCustomType)];
                }
                return NorrorelTranslateToken.FromText(NorrorelTranslateToken.MissingToken.TokenTranslatedValue + "-" + typeof(ConfigurationButtonCreator).NameWithGeneric());
            }
            return NorrorelTranslateToken.Empty;
        }

        /// <summary>
        /// Id -1 entries and entities the user cannot read are excluded. The result is a deferred
        /// query that is enumerated later by whoever uses it.
        /// </summary>
        private async Task<IEnumerable<int>> GetTypeIds(NorrorelDomainType type)
        {
            var typeIds = (await ApiClient.GetListObjects(type.ListObjectType, null, false)).Where(x => x.Id != -1 && x.HasReadPermission).Select(x => x.Id);
            return typeIds;
        }

        /// <summary>
        /// Returns true when there is nothing pending or the user resolved the pending changes.
        /// Returns false when the user cancels, which stops the caller.
        /// </summary>
        private static async Task<bool> HandledPendingChanges<TViewModel>(TViewModel viewModel) where TViewModel : ViewModelBase, IEditViewModel
        {
            if (await viewModel.HasPendingChanges())
            {
                // Discarding is done by reloading the data, so the entity afterwards matches what
                // is stored.
                if (!await viewModel.HandlePendingChanges(null, async () =>
                {
                    await RevertChanges(viewModel);
                }))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reloads without the two refresh options that the post-dialog refresh uses, so the
        /// unsaved edits are simply dropped.
        /// </summary>
        private static async Task RevertChanges(ViewModelBase viewModel)
        {
            if (viewModel is IEditViewModel editViewModel)
            {
                await editViewModel.RefreshData(false, false);
            }
        }

        /// <summary>
        /// Overview screens have no single entity, so the new-entity check applies only to edit
        /// screens. The message uses the shortcut label both as its title and inside its text.
        /// </summary>
        private static bool IsNewEntityShortcut<TViewModel>(TViewModel viewModel, NorrorelEnum configurationType, NorrorelDomainType mainType, NorrorelDomainType? subType, NorrorelDomainType? overlayType, NorrorelEnum customType) where TViewModel : ViewModelBase
        {
            if (viewModel is IOverviewViewModel)
            {
                return false;
            }
            if (viewModel is IEditViewModel editViewModel && editViewModel.Entity.IsNew)
            {
                var token = GetEntityProcessingShortcutToken(mainType, subType, overlayType, customType);
                viewModel.DialogProvider.ShowMessageBox(editViewModel, BestmixToken.MsgBox_SaveItemBeforeAction_Message.WithParams(token.TokenTranslatedValue), token, MsgBoxButton.OK, MsgBoxImage.Information);
                return true;
            }
            return false;
        }
    }
}
