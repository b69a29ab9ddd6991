/*
 * Runs a dialog that creates a production order from a template. CreateNew asks the API for a new
 * entity with its folder, template and subtype already set, copies template data into it, then
 * builds the intermediate view model, the layout and window settings, and the Save/Close buttons.
 * CreateNew must finish before Save, FieldErrors or the setting keys are used, because they read
 * Entity and ProductionOrderIntermediate. Save validates through the intermediate, sends the order
 * together with its included orders, and restores the save data that comes back. On close,
 * CanClose releases the entity on the API, and OnDeactivated deletes included orders of an
 * all-levels optimization that no successful save has marked.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    public class ProductionOrderCreateDialogViewModel : ViewModelBase,
        IEntityCreateDialogViewModel<ProductionOrder>, IHasEntity,
        ICanSaveAndClose, IHasButtonBar
    {
        /// <summary>
        /// Holds null until CreateNew assigns the result of the create call, and is replaced again
        /// by the copy that has the template data.
        /// </summary>
        private ProductionOrder entity; 
        private bool isNewlyCreatedEntity;
        private IControlUserSetting layoutUserSetting;
        private ProductionOrderIntermediateViewModel productionOrderIntermediate;
        private NorrorelMenuItemCollection buttons;
        private WindowUserSetting windowUserSetting;

        #region Properties

        IDomainObject IHasEntity.Entity => Entity;

        public ProductionOrder Entity
        {
            get { return entity; }
            set
            {
                if (Equals(entity, value))
                {
                    return;
                }
                entity = value;
                OnPropertyChanged(() => Entity);
                // HasValidationErrors and FieldErrors are both derived from Entity, so bindings to
                // them are told to re-read whenever the entity is replaced.
                OnPropertyChanged(() => HasValidationErrors);
                OnPropertyChanged(() => FieldErrors);
                OnPropertyChanged(() => Entity);
            }
        }

        public bool IsNewlyCreatedEntity
        {
            get { return isNewlyCreatedEntity; }
            set
            {
                if (isNewlyCreatedEntity == value)
                {
                    return;
                }
                isNewlyCreatedEntity = value;
                OnPropertyChanged(() => IsNewlyCreatedEntity);
            }
        }

        public override NorrorelImage Image => BestmixImage.ProductionOrder;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.MsgBox_CreateNewProductionOrderTitle;

        ProductionOrder IEntityCreateDialogViewModel<ProductionOrder>.Entity => Entity;

        public IControlUserSetting LayoutUserSetting
        {
            get { return layoutUserSetting; }
            set
            {
                if (Equals(layoutUserSetting, value))
                {
                    return;
                }
                layoutUserSetting = value;
                OnPropertyChanged(() => LayoutUserSetting);
            }
        }

        public ProductionOrderIntermediateViewModel ProductionOrderIntermediate
        {
            get { return productionOrderIntermediate; }
            set
            {
                if (Equals(productionOrderIntermediate, value))
                {
                    return;
                }
                productionOrderIntermediate = value;
                OnPropertyChanged(() => ProductionOrderIntermediate);
            }
        }

        public NorrorelMenuItemCollection Buttons
        {
            get { return buttons; }
            set
            {
                if (Equals(buttons, value))
                {
                    return;
                }
                buttons = value;
                OnPropertyChanged(() => Buttons);
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);
        
        public WindowUserSetting WindowUserSetting
        {
            get => windowUserSetting;
            set
            {
                if (Equals(windowUserSetting, value))
                {
                    return;
                }
                windowUserSetting = value;
                OnPropertyChanged(() => WindowUserSetting);
            }
        }

        #endregion

        /// <summary>
        /// Refresh announces every property as changed, so all bindings re-read the validation
        /// state, not just the validation properties.
        /// </summary>
        public override void NotifyValidation()
        {
            Refresh();
        }

        #region IHasValidity

        /// <summary>
        /// A null Entity counts as having errors, because only an explicit true from IsValid clears
        /// them.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;

        /// <summary>
        /// Reads Entity without a null check, so it can only be used once CreateNew has set the
        /// entity.
        /// </summary>
        public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

        #endregion

        #region Constructor

        public ProductionOrderCreateDialogViewModel()
        {
            // Every instance of this dialog starts out as a new entity; nothing in this class sets
            // the flag back.
            IsNewlyCreatedEntity = true;
        }

        #endregion

        #region Methods

        public async Task CreateNew(
            NorrorelDomainSubType subtype, 
            int? templateId, 
            int? currentFolderId, 
            bool isCustomerSpecific,
            bool isCustomerSelectedInFilter)
        {
            // The template id is required here because it becomes the TemplateId foreign key and
            // feeds the per-template user-setting keys.
            Ensure.NotNull(templateId,"Template id should never be null at this point");
            // A folder id of -1 is turned into null, so the FolderId foreign key is set to no
            // folder instead of to -1.
            if (currentFolderId == -1)
            {
                currentFolderId = null;
            }

            var setFolderIdFunctionArgument = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(ProductionOrder.FolderId), Int = currentFolderId });
            var setTemplateIdArgument = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument() { String = nameof(ProductionOrder.TemplateId), Int = templateId});
            var setDomainSubTypeArgument = new ApiFunctionWithArgument(NorrorelApiFunction.SetDomainSubType, new FunctionArgument() { String = subtype.Name });
            // The three functions are chained into a single argument, so the entity is created
            // with folder, template and subtype already applied.
            ApiFunctionWithArgumentCollection functions = new ApiFunctionWithArgumentCollection(setFolderIdFunctionArgument, setTemplateIdArgument, setDomainSubTypeArgument);
            Entity = await ApiClient.Create<ProductionOrder>(functions.ComposeChainedFunctionArgument());
            // The freshly created entity is sent as JSON and the returned JSON replaces Entity, so
            // every later step works on the copy that has the template data.
            var response = await ApiClient.ExecuteFunction(ApiFunction.CopyTemplateDataInNewProductionOrder, Entity, new FunctionArgument().WithJsonObject(Entity));
            Entity = response.Result.Json.FromJson<ProductionOrder>();
            
            // The intermediate is built from the copied entity and must be initialized before its
            // parameter grid visibility is checked below.
            ProductionOrderIntermediate = new ProductionOrderIntermediateViewModel(Entity, ProductionOrderHeaderFormOrigin.CreateNewView);
            await ProductionOrderIntermediate.Initialize();

            // The layout setting is loaded only when the parameter grid is visible; otherwise
            // LayoutUserSetting stays null.
            if (ProductionOrderIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
            {
                LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Create_Dialog_LayoutControl));
            }

            Buttons = CreateButtons();

            // The window setting is keyed per template id and created with the values 900 and 500
            // when it does not exist yet.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(ProductionOrderViewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrder_Create_Dialog,Entity.TemplateId),900,500);
        }
        
        private NorrorelMenuItemCollection CreateButtons()
        {
            var collection = new NorrorelMenuItemCollection();
            // Both buttons get a condition that always returns true, so they are never disabled.
            collection.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true));
            collection.Add(ButtonBuilder.CreateCloseButton(this, () => true));
            return collection;
        }

        /// <summary>
        /// Builds a per-template key in the ProductionOrder category, for example a key named Foo
        /// with TemplateId 7 becomes Foo_7; Entity must already be set.
        /// </summary>
        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder,
                $"{userSettingKey.Name}_{Entity.TemplateId}");
        }

        public async Task<bool> Save()
        {
            // Validation runs through the intermediate before the error check, so
            // HasValidationErrors sees the updated entity state.
            await ProductionOrderIntermediate.Validate();
            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity);
                return false;
            }

            try
            {
                // The included production orders are sent along with the main order so the server
                // can save them in the same call.
                var arg = new ProductionOrderSaveEntityArg(Entity,ProductionOrderIntermediate.IncludedProductionOrders);
                var response = await ExecuteFunction(ApiFunction.ProductionOrderSaveEntity, Entity, arg);
                if (response.Success)
                {
                    var jsonResult = response.Result.Json.FromJson<ProductionOrderSaveEntityResult>();

                    // The result holds save data for several entities by id, and only the entry
                    // for the main entity is restored onto Entity.
                    Entity.RestoreSaveData(jsonResult.GenericSaveDataById[jsonResult.MainEntityId]);

                    if (ProductionOrderIntermediate.IncludedProductionOrders.IsNotNullOrEmpty())
                    {
                        foreach (var included in ProductionOrderIntermediate.IncludedProductionOrders)
                        {
                            // Marking included orders with -1 keeps OnDeactivated from deleting
                            // them, since it only deletes orders whose PONumber is still 0.
                            included.PONumber = -1;
                        }
                    }
                }
                // An unsuccessful response returns false without a message box; only exceptions
                // show one.
                return response.Success;
            }
            catch (NorrorelException norrorelEx) when (norrorelEx.Code == NorrorelExceptionCode.Security)
            {
                // A security error is reported as missing create rights on the template instead of
                // showing the raw exception text.
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.SaveNoCreateRightsOnTemplate,
                    NorrorelExceptionCode.Security.TranslateToken);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception shows its message as the text and returns false, so
                // SaveAndClose keeps the dialog open.
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
        }

        public bool CanSave => true;

        /// <summary>
        /// Always releases the entity on the API and never blocks closing, whether or not it was
        /// saved.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            await ApiClient.Close(Entity);
            return true;
        }

        public async Task SaveAndClose()
        {
            // The dialog closes only when Save returns true; after a validation or server failure
            // it stays open for correction.
            if (await Save())
            {
                await TryCloseAsync(true);
            }
        }

        public override async Task OnDeactivated(bool close)
        {
            // Cleanup applies only when the dialog is really closing, the order is an all-levels
            // optimization, and it has included orders.
            if (close && 
                Entity != null && 
                Entity.DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name &&
                ProductionOrderIntermediate != null && ProductionOrderIntermediate.IncludedProductionOrders.IsNotNullOrEmpty())
            {
                // Orders still at PONumber 0 were never marked by a successful Save, so they are
                // collected by id for deletion.
                var includedOrderIdsToBeDeleted = ProductionOrderIntermediate.IncludedProductionOrders.Where(x => x.PONumber == 0)
                                                                                          .Select(x => x.Id).ToList();
                if (includedOrderIdsToBeDeleted.Any())
                {
                    await ExecuteFunction(ApiFunction.ProductionOrderDeleteIncludedProductionOrders,
                        Entity,
                        new ProductionOrderDeleteIncludedProductionOrdersArg(includedOrderIdsToBeDeleted));
                }
            }
            
            // The base deactivation runs last on every path, including when nothing was deleted.
            await base.OnDeactivated(close);
        }

        #endregion
    }
}
