/*
 * Creates a new packaging material through the API client and backs the dialog that edits and
 * saves it. CreateNew must run first. It creates the entity with folder and template foreign keys
 * and copies template data when the entity has a template. It then builds and initializes the
 * intermediate view model, loads window, grid and layout user settings keyed per template, and
 * builds the buttons. Save validates through the intermediate before calling the API save, and it
 * marks the entity to be kept open so that CanClose no longer closes it on the server.
 */
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Packaging;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Frontend.ViewModels.Interfaces;
using System;
using System.IO;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Packaging
{
    public class PackagingMaterialCreateDialogViewModel : ViewModelBase, IEntityCreateDialogViewModel<PackagingMaterial>, IHasEntity, ICanSaveAndClose
    {
        /// <summary>
        /// Set by Save once validation passes, before the API save runs. It therefore stays true
        /// even if that save then fails or throws.
        /// </summary>
        private bool _keepEntityOpenAfterClose;

        private PackagingMaterial entity;
        private bool isNewlyCreatedEntity;

        IDomainObject IHasEntity.Entity => Entity;

        public PackagingMaterial Entity
        {
            get => entity;
            set
            {
                // The notifications fire only on a real change. The validation properties are
                // raised as well because both are derived from Entity.
                if (Equals(entity, value)) return;
                entity = value;
                OnPropertyChanged(nameof(Entity));
                OnPropertyChanged(nameof(HasValidationErrors));
                OnPropertyChanged(nameof(ValidationErrors));
                OnPropertyChanged(nameof(Entity));
            }
        }

        public bool IsNewlyCreatedEntity
        {
            get => isNewlyCreatedEntity;
            set
            {
                if (isNewlyCreatedEntity == value) return;
                isNewlyCreatedEntity = value;
                OnPropertyChanged(nameof(IsNewlyCreatedEntity));
            }
        }

        /// <summary>
        /// Title is the "create new" label filled with the packaging material type name, lowered
        /// according to UI language capitalization.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CreateNew.WithParams(BestmixDomainType.PackagingMaterial.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());

        public override NorrorelImage Image => BestmixImage.PackagingMaterial;

        private NorrorelMenuItemCollection buttons;
        public NorrorelMenuItemCollection Buttons
        {
            get { return buttons; }
            set
            {
                if (Equals(buttons, value)) return;
                buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        public string ButtonBarAutomationID => AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        private PackagingMaterialIntermediateViewModel packagingMaterialIntermediate;
        public PackagingMaterialIntermediateViewModel PackagingMaterialIntermediate
        {
            get => packagingMaterialIntermediate;
            set
            {
                if (Equals(packagingMaterialIntermediate, value)) return;
                packagingMaterialIntermediate = value;
                OnPropertyChanged(nameof(PackagingMaterialIntermediate));
            }
        }

        /// <summary>
        /// Delegates to Refresh so that bound validation state can be re-read after validation.
        /// </summary>
        public override void NotifyValidation()
        {
            Refresh();
        }

        /// <summary>
        /// The nullable comparison treats a missing entity as invalid. Entity null gives null !=
        /// true, which is true. IsValid false gives true.
        /// </summary>
        public override bool HasValidationErrors => Entity?.IsValid != true;
        public override NorrorelFieldErrors ValidationErrors => Entity?.FieldErrors;

        private IControlUserSetting createNewGridUserSettings;
        public IControlUserSetting CreateNewGridUserSettings
        {
            get => createNewGridUserSettings;
            set
            {
                if (Equals(createNewGridUserSettings, value)) return;
                createNewGridUserSettings = value;
                OnPropertyChanged(nameof(CreateNewGridUserSettings));
            }
        }

        private WindowUserSetting windowUserSetting;
        public WindowUserSetting WindowUserSetting
        {
            get => windowUserSetting;
            set
            {
                if (Equals(windowUserSetting, value)) return;
                windowUserSetting = value;
                OnPropertyChanged(nameof(WindowUserSetting));
            }
        }

        private IControlUserSetting layoutUserSetting;

        public IControlUserSetting LayoutUserSetting
        {
            get => layoutUserSetting;
            set
            {
                if (Equals(layoutUserSetting, value)) return;
                layoutUserSetting = value;
                OnPropertyChanged(nameof(LayoutUserSetting));
            }
        }

        public PackagingMaterialCreateDialogViewModel()
        {
            // Every dialog built by this constructor starts out flagged as newly created.
            IsNewlyCreatedEntity = true;
        }

        private NorrorelUserSettingKey GetOrCreateUserTemplateKey(NorrorelUserSettingKey userSettingKey)
        {
            // Builds one settings key per template from the base key name and the template id. For
            // example, name "X" with TemplateId 7 gives "X_7", and a null TemplateId gives "X_".
            // This needs Entity to be set, so it works only after CreateNew assigns it.
            return NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.PackagingMaterial, $"{userSettingKey.Name}_{Entity.TemplateId}");
        }

        private NorrorelMenuItemCollection CreateButtons()
        {
            var menu = new NorrorelMenuItemCollection();
            // Both buttons are enabled unconditionally because their predicates always return
            // true.
            menu.Add(ButtonBuilder.CreateSaveOpenButton(this, () => true, 10));
            menu.Add(ButtonBuilder.CreateCloseButton(this, () => true, 50));

            return menu;
        }

        public async Task CreateNew(NorrorelDomainSubType subtype, int? templateId, int? folderId, bool isCustomerSpecific, bool isCustomerSelectedInFilter)
        {
            // A folder id of -1 means no folder, so the FolderId foreign key is sent as null.
            if (folderId == -1) folderId = null;

            var folderArgument = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "FolderId", Int = folderId });
            var templateIdArgument = new ApiFunctionWithArgument(NorrorelApiFunction.SetForeignKey, new FunctionArgument { String = "TemplateId", Int = templateId });

            // Both foreign-key settings are chained into a single argument for the create call.
            var arguments = new ApiFunctionWithArgumentCollection(folderArgument, templateIdArgument);

            Entity = await ApiClient.Create<PackagingMaterial>(arguments.ComposeChainedFunctionArgument());

            // Template data is copied only when the created entity reports a template id. The copy
            // uses the templateId passed to this method.
            if (Entity.GetTemplateTypedId() != null)
            {
                await ApiClient.ExecuteFunction(ApiFunction.CopyTemplateDataInNewPackagingMaterial, Entity, new FunctionArgument().WithInt(templateId));
            }

            PackagingMaterialIntermediate = new PackagingMaterialIntermediateViewModel(Entity);
            // Initialization must finish before the parameter grid visibility check below reads
            // its state.
            await PackagingMaterialIntermediate.Initialize(false);

            // A window with no stored setting opens at 900 by 500.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Create_Dialog), defaultwidth: 900, defaultheight: 500);
            CreateNewGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Create_DialogGrid));
            // The layout setting is loaded only when the parameter grid is visible. Otherwise
            // LayoutUserSetting stays unset.
            if (PackagingMaterialIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible)
            {
                LayoutUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(GetOrCreateUserTemplateKey(UserSettingKey.PackagingMaterial_Create_Dialog_LayoutControl));
            }

            Buttons = CreateButtons();
        }

        /// <summary>
        /// Closing is never blocked. The server-side entity is closed unless Save has already set
        /// the keep-open flag.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (!_keepEntityOpenAfterClose)
            {
                await ApiClient.Close(Entity);
            }
            return true;
        }

        public async Task<bool> Save()
        {
            // Validation runs through the intermediate first so that Entity's validity reflects
            // the current input. On errors, the save-failed message is shown and the keep-open
            // flag is left unchanged.
            await PackagingMaterialIntermediate.Validate();
            if (HasValidationErrors)
            {
                ShowSaveFailedMessage(Entity, null);
                return false;
            }

            this._keepEntityOpenAfterClose = true;

            try
            {
                var result = await ApiClient.ExecuteFunction(NorrorelApiFunction.Save, Entity);
                // Reports the API result. Any exception is shown in a message box and reported as
                // false.
                return result.Success;
            }
            catch (Exception ex)
            {
                DialogProvider.ShowMessageBox(this, ex.Message.AsToken(), NorrorelTranslateToken.MsgBox_SaveFailedTitle);
                return false;
            }
        }

        public bool CanSave => true;

        public async Task SaveAndClose()
        {
            if (await Save())
            {
                // The dialog closes only after Save returns true. A failed validation or save
                // leaves it open.
                await TryCloseAsync(true);
            }
        }
    }
}
