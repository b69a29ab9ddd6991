/*
 * Edits a deep-copied set of application settings in a dialog, then saves only the entries whose
 * JSON differs from a second copy that the tabs leave alone. A navigation list switches visibility
 * flags between a general settings form and seven hierarchical folder grids. Each grid pairs the
 * folders of one domain type with a default template. OnInitialized must run before any tab is
 * used: it clones the settings twice, builds the form and every grid against WorkingCopy, and
 * attaches one shared "set all" button to all the grids. Grid edits go through
 * DefaultTemplateForFolderChangedProcedural, and form edits go through the lookup callbacks; both
 * write into WorkingCopy. Confirm and HandlePendingChanges then send the differing entries to the
 * SaveApplicationSettings API function.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.SyncSettings;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.SyncSettings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common
{
    /// <summary>
    /// Dialog view model that also implements ICanConfirm and ICanCancel, and overrides the
    /// confirm, cancel and pending-change members below. State is split in two. WorkingCopy is
    /// written to by every tab. OriginalCopy is read only as the comparison baseline for deciding
    /// what has changed.
    /// </summary>
    public class EditSynchronisationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Set once in the constructor. It is read only when the general form is built, where it
        /// decides whether the Dimension lookup field is added at all.
        /// </summary>
        private readonly bool _isDimensionLookupVisible;
        #region Properties

        /// <summary>
        /// Fetched once in the constructor. The folder grids do not use it: each grid gets its own
        /// layout setting under a separate key in its Create method.
        /// </summary>
        private IUserSetting _gridLayoutUserSettings;
        public IUserSetting GridLayoutUserSettings
        {
            get => _gridLayoutUserSettings;
            set
            {
                // Like every setter in this class, this returns early on an equal value, so bound
                // views get no change notification when nothing changed.
                if (Equals(_gridLayoutUserSettings, value)) return;
                _gridLayoutUserSettings = value;
                OnPropertyChanged(nameof(GridLayoutUserSettings));
            }
        }

        public override NorrorelImage Image => BestmixImage.SyncSettings;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.UILabel_IntegrationSettings;

        /// <summary>
        /// Deep copy of the client's application settings that all tabs edit in place. The general
        /// form's entity and every folder grid's edit callbacks point into objects held by this
        /// copy.
        /// </summary>
        private ApplicationSettings _workingCopy;
        public ApplicationSettings WorkingCopy
        {
            get => _workingCopy;
            set
            {
                if (Equals(_workingCopy, value)) return;
                _workingCopy = value;
                OnPropertyChanged(nameof(WorkingCopy));
            }
        }

        /// <summary>
        /// Second, independent deep copy taken at initialisation. The tabs never touch it;
        /// GetChangedValues and HasPendingChanges compare against it by JSON. After a successful
        /// save, Confirm assigns WorkingCopy to it, so from then on both properties refer to the
        /// same instance.
        /// </summary>
        private ApplicationSettings _originalCopy;
        public ApplicationSettings OriginalCopy
        {
            get => _originalCopy;
            set
            {
                if (Equals(_originalCopy, value)) return;
                _originalCopy = value;
                OnPropertyChanged(nameof(OriginalCopy));
            }
        }

        /// <summary>
        /// Holds the single button collection built in OnInitialized. The same instance is handed
        /// to every folder grid as its context menu.
        /// </summary>
        private NorrorelMenuItemCollection _buttons;
        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                if (Equals(_buttons, value)) return;
                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// Built in the constructor, so it exists before OnInitialized runs. Every item in it calls
        /// NavSelected when chosen.
        /// </summary>
        private NorrorelNavigationItemCollection _navigationItems;
        public NorrorelNavigationItemCollection NavigationItems
        {
            get => _navigationItems;
            set
            {
                if (Equals(_navigationItems, value)) return;
                _navigationItems = value;
                OnPropertyChanged(nameof(NavigationItems));
            }
        }

        /// <summary>
        /// The eight visibility flags below have private setters and are changed only by
        /// NavSelected. They start false, so no tab is flagged visible until a navigation item has
        /// been selected.
        /// </summary>
        private bool _generalVisible;
        public bool GeneralVisible
        {
            get => _generalVisible;
            private set
            {
                if (_generalVisible == value) return;
                _generalVisible = value;
                OnPropertyChanged(nameof(GeneralVisible));
            }
        }

        private bool _recipeVisible;
        public bool RecipeVisible
        {
            get => _recipeVisible;
            private set
            {
                if (_recipeVisible == value) return;
                _recipeVisible = value;
                OnPropertyChanged(nameof(RecipeVisible));
            }
        }

        private bool _rationVisible;
        public bool RationVisible
        {
            get => _rationVisible;
            private set
            {
                if (_rationVisible == value) return;
                _rationVisible = value;
                OnPropertyChanged(nameof(RationVisible));
            }
        }

        private bool _recipeProjectVisible;
        public bool RecipeProjectVisible
        {
            get => _recipeProjectVisible;
            private set
            {
                if(_recipeProjectVisible == value) return;
                _recipeProjectVisible = value;
                OnPropertyChanged(nameof(RecipeProjectVisible));
            }
        }

        private bool _rationProjectVisible;
        public bool RationProjectVisible
        {
            get => _rationProjectVisible;
            private set
            {
                if (_rationProjectVisible == value) return;
                _rationProjectVisible = value;
                OnPropertyChanged(nameof(RationProjectVisible));
            }
        }

        private bool _customerVisible;
        public bool CustomerVisible
        {
            get => _customerVisible;
            private set
            {
                if (_customerVisible == value) return;
                _customerVisible = value;
                OnPropertyChanged(nameof(CustomerVisible));
            }
        }

        private bool _ingredientVisible;
        public bool IngredientVisible
        {
            get => _ingredientVisible;
            private set
            {
                if (_ingredientVisible == value) return;
                _ingredientVisible = value;
                OnPropertyChanged(nameof(IngredientVisible));
            }
        }

        private bool _productMasterVisible;
        public bool ProductMasterVisible
        {
            get => _productMasterVisible;
            private set
            {
                if (_productMasterVisible == value) return;
                _productMasterVisible = value;
                OnPropertyChanged(nameof(ProductMasterVisible));
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// The constructor prepares only user settings and navigation. No settings are cloned and
        /// no grid or form exists until OnInitialized runs, so nothing that touches WorkingCopy may
        /// be called before then.
        /// </summary>
        public EditSynchronisationSettingsViewModel(bool isDimensionLookupVisible)
        {
            _isDimensionLookupVisible = isDimensionLookupVisible;
            UseModernStyle = false;
            // The confirm button is relabelled with the Save token.
            ConfirmOverrideToken = NorrorelTranslateToken.Button_Save;
            // Resolved under the dialog's grid layout key.
            GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_GridLayout);

            // Passes 1000 and 600 as the size values for the dialog's window setting.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.EditSynchronizationSettings_Dialog, 1000, 600);
            // Created here rather than in OnInitialized; it needs only permissions, not the cloned
            // settings.
            NavigationItems = CreateNavigationItems();
        }
        #endregion

        #region Navigation 
        /// <summary>
        /// Builds one list in display order: General, Recipe, an optional Ration, Customer,
        /// Ingredient, Product master, Recipe project and an optional Ration project. NavSelected
        /// tells the items apart only by their token. Adding a tab therefore needs both an item
        /// here and a matching flag comparison there.
        /// </summary>
        public NorrorelNavigationItemCollection CreateNavigationItems()
        {
            NorrorelNavigationItemCollection navigationItemCollection = new NorrorelNavigationItemCollection();
            NorrorelNavigationItemList navigationItemList = new NorrorelNavigationItemList(BestmixToken.UILabel_IntegrationSettings, NorrorelImage.None);
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(NorrorelTranslateToken.Navigation_General, NorrorelImage.General, NavSelected));
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Recipe, BestmixImage.Recipe, NavSelected));
            // The Ration item, and the Ration project item below, are added only when the Feed
            // feature is permitted. Their grids are still built in OnInitialized either way;
            // without the items they simply cannot be reached through navigation.
            if (Permissions.HasFeature(BestmixFeature.Feed))
                navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ration, BestmixImage.Ration, NavSelected));
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Customer, BestmixImage.Customer, NavSelected));
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_Ingredient, BestmixImage.Ingredient, NavSelected));
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_ProductMaster, BestmixImage.ProductMaster, NavSelected));
            navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_RecipeProject, BestmixImage.RecipeProject, NavSelected));
            if (Permissions.HasFeature(BestmixFeature.Feed))
                navigationItemList.NavItems.Add(new NorrorelNavigationItem(BestmixToken.Navigation_RationProject, BestmixImage.RationProject, NavSelected));
            // The list header is hidden, so only the items themselves are shown.
            navigationItemList.HeaderVisible = false;
            navigationItemCollection.Add(navigationItemList);
            return navigationItemCollection;
        }

        /// <summary>
        /// Every flag is compared against the selected item's token in one pass. Selecting an item
        /// switches its own flag on and all the others off, and a token that matches none of them
        /// leaves all eight false. The completed task that is awaited at the end lets this run
        /// synchronously while still matching the Task-returning delegate it is passed as.
        /// </summary>
        private async Task NavSelected(NorrorelNavigationItemBase arg)
        {
            GeneralVisible = arg.Token == NorrorelTranslateToken.Navigation_General;
            RecipeVisible = arg.Token == BestmixToken.Navigation_Recipe;
            RationVisible = arg.Token == BestmixToken.Navigation_Ration;
            RecipeProjectVisible = arg.Token == BestmixToken.Navigation_RecipeProject;
            RationProjectVisible = arg.Token == BestmixToken.Navigation_RationProject;
            CustomerVisible = arg.Token == BestmixToken.Navigation_Customer;
            IngredientVisible = arg.Token == BestmixToken.Navigation_Ingredient;
            ProductMasterVisible = arg.Token == BestmixToken.Navigation_ProductMaster;
            await Task.FromResult(true);
        }

        #endregion

        #region Standard Methods
        /// <summary>
        /// Order matters here. WorkingCopy must be assigned before any Create method runs, because
        /// each one reads saved defaults from it and wires its edit callbacks to it. All seven grid
        /// contexts must also exist before SetContextMenuItemsForAllGridContext dereferences them.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Cloning twice, rather than assigning one clone to both properties, keeps
            // OriginalCopy independent, so edits in WorkingCopy show up as JSON differences.
            WorkingCopy = CloneApplicationSettingsFromContext();
            OriginalCopy = CloneApplicationSettingsFromContext();
            // Each context awaits its own API calls in sequence. An exception in any of them
            // propagates out of OnInitialized and leaves the later contexts, the form and the
            // buttons unassigned.
            RecipeFolderDefaultTemplateValuesContext = await CreateRecipeFolderDefaultTemplatesContext();
            RationFolderDefaultTemplateValuesContext = await CreateRationFolderDefaultTemplatesContext();
            RecipeProjectFolderDefaultTemplateValuesContext = await CreateRecipeProjectFolderDefaultTemplatesContext();
            RationProjectFolderDefaultTemplateValuesContext = await CreateRationProjectFolderDefaultTemplatesContext();
            CustomerFolderDefaultTemplateValuesContext = await CreateCustomerFolderDefaultTemplatesContext();
            IngredientFolderDefaultTemplateValuesContext = await CreateIngredientFolderDefaultTemplateValuesContext();
            ProductMasterFolderDefaultTemplateValuesContext = await CreateProductMasterFolderDefaultTemplateValuesContext();
            // Built after the grids but still before the buttons; it binds to
            // WorkingCopy.GeneralSyncSettings.
            GeneralSettingsFormContext = await CreateGeneralSettingsFormContext();
            Buttons = CreateButtonCollection();
            // Must come after every grid context is assigned, otherwise the first unassigned
            // context would cause a NullReferenceException.
            SetContextMenuItemsForAllGridContext(Buttons);
        }
        
        #endregion

        #region Universal Context Menus
        /// <summary>
        /// Groups are ordered by priority and then joined into one flat collection. With the single
        /// group built below, the result holds just the Set all button.
        /// </summary>
        private NorrorelMenuItemCollection CreateButtonCollection()
        {
            return CreateGroupedButtons().OrderGroupsByPriority().GetJoinedGroupCollections();
        }

        private NorrorelMenuItemGroupCollection CreateGroupedButtons()
        {
            NorrorelMenuItemGroupCollection buttons = new NorrorelMenuItemGroupCollection();

            // One group holding one button whose enabled check always returns true. The command
            // hands its sender object to the dispatcher below.
            buttons.Add(new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, CommandBuilder.Create(SetTemplateFromSelectedItemOnVisibleItems), () => true)
            });

            return buttons;
        }

        /// <summary>
        /// Assigns one collection instance to all seven grids. The button therefore appears on
        /// every folder tab, and its handler must work out from the sender which grid invoked it.
        /// </summary>
        private void SetContextMenuItemsForAllGridContext(NorrorelMenuItemCollection buttons)
        {
            RecipeFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            RationFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            CustomerFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            IngredientFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            RecipeProjectFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            RationProjectFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
            ProductMasterFolderDefaultTemplateValuesContext.ContextMenuItems = buttons;
        }

        /// <summary>
        /// Looks up the template in the selected row and sets the template for that row. Then loops through all visible rows and does the exact same. On every change to the records in view the 
        /// DefaultTemplateForFolderChangedProcedural is triggered and the relevant values are updated.
        /// </summary>
        private void SetTemplateFromSelectedItemOnVisibleItems(object sender)
        {
            // Dispatches on the runtime type of sender. Each case matches one grid's row
            // collection type and forwards that grid's rows, grid context and folder-template set
            // from WorkingCopy to the generic overload. A sender of any other type, including
            // null, matches no case and nothing changes.
            switch (sender)
            {
                case NorrorelObservableCollection<RecipeFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<RecipeFolderDefaultTemplateValueWrapper, ListRecipeTemplate>(RecipeFolderDefaultTemplateValues, RecipeFolderDefaultTemplateValuesContext, WorkingCopy.RecipeFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<RationFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<RationFolderDefaultTemplateValueWrapper, ListRationTemplate>(RationFolderDefaultTemplateValues, RationFolderDefaultTemplateValuesContext, WorkingCopy.RationFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<CustomerFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<CustomerFolderDefaultTemplateValueWrapper, ListCustomerTemplate>(CustomerFolderDefaultTemplateValues, CustomerFolderDefaultTemplateValuesContext, WorkingCopy.CustomerFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<IngredientFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<IngredientFolderDefaultTemplateValueWrapper, ListIngredientTemplate>(IngredientFolderDefaultTemplateValues, IngredientFolderDefaultTemplateValuesContext, WorkingCopy.IngredientFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<RecipeProjectFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<RecipeProjectFolderDefaultTemplateValueWrapper, ListRecipeProjectTemplate>(RecipeProjectFolderDefaultTemplateValues, RecipeProjectFolderDefaultTemplateValuesContext, WorkingCopy.RecipeProjectFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<RationProjectFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<RationProjectFolderDefaultTemplateValueWrapper, ListRationProjectTemplate>(RationProjectFolderDefaultTemplateValues, RationProjectFolderDefaultTemplateValuesContext, WorkingCopy.RationProjectFolderDefaultTemplates);
                    break;
                case NorrorelObservableCollection<ProductMasterFolderDefaultTemplateValueWrapper> _:
                    SetTemplateFromSelectedItemOnVisibleItems<ProductMasterFolderDefaultTemplateValueWrapper, ListProductMasterTemplate>(ProductMasterFolderDefaultTemplateValues, ProductMasterFolderDefaultTemplateValuesContext, WorkingCopy.ProductMasterFolderDefaultTemplates);
                    break;
            }
        }

        /// <summary>
        /// Chains three steps: filter the rows to those visible in the grid, read the template id
        /// of the selected row, then apply that id to each filtered row. Example: rows A, B and C
        /// are visible, D is filtered out, and the selected row B holds template 7. A, B and C then
        /// end up with template 7 and with their WorkingCopy entries set to 7, created where
        /// missing; D is untouched.
        /// </summary>
        private void SetTemplateFromSelectedItemOnVisibleItems<T, TTemplate>(NorrorelObservableCollection<T> values, NorrorelGridContext<T> gridContext, FolderDefaultTemplates workingCopy) where T : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            // Arguments are evaluated left to right, but the visibility filter is lazy. It
            // therefore runs only while the final step iterates, after the selected template id
            // has already been read.
            SetTemplatesForTemplateValueWrapperCollection<T, TTemplate>(GetValuesOfVisibleItemOnGrid<T, TTemplate>(values, gridContext), GetTemplateFromSelectedItem<T, TTemplate>(gridContext), workingCopy);
        }

        private IEnumerable<T> GetValuesOfVisibleItemOnGrid<T, TTemplate>(NorrorelObservableCollection<T> values, NorrorelGridContext<T> gridContext) where T : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            // Keeps the order of values rather than the grid's display order. VisibleItems is
            // called again for every element tested, so the visible set is re-read on each row
            // while enumerating.
            return values.Where(v => gridContext.VisibleItems().Contains(v));
        }

        /// <summary>
        /// Returns null when no row is selected. That null is applied as is, so Set all with no
        /// selection clears the template on every visible row instead of leaving the rows
        /// unchanged.
        /// </summary>
        private int? GetTemplateFromSelectedItem<T, TTemplate>(NorrorelGridContext<T> gridContext) where T : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            // If SelectedItem held an object that is not a wrapper of this template type, the
            // explicit cast would throw InvalidCastException.
            FolderDefaultTemplateValueWrapper<TTemplate> row = (FolderDefaultTemplateValueWrapper<TTemplate>)gridContext.SelectedItem;
            return row?.TemplateId;
        }

        /// <summary>
        /// Resolves the domain type from TTemplate and routes every row through the same procedural
        /// handler the grid lookups use. Set all and a single-cell edit therefore update the row
        /// and the working copy in the same way. ForEach is what enumerates the lazy filter.
        /// </summary>
        private void SetTemplatesForTemplateValueWrapperCollection<T, TTemplate>(IEnumerable<T> values, int? templateId, FolderDefaultTemplates workingCopy) where T : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            values.ForEach(v => DefaultTemplateForFolderChangedProcedural<T, TTemplate>(v, templateId, NorrorelDomainType.GetByType<TTemplate>(), workingCopy));
        }
        #endregion

        #region Clone Application Settings From Context
        /// <summary>
        /// Each value is cloned through NorrorelCloner, so edits to the returned settings do not
        /// reach ClientContext.ApplicationSettings. Keys are copied unchanged, and Dictionary.Add
        /// would throw ArgumentException if the source yielded the same key twice.
        /// </summary>
        private ApplicationSettings CloneApplicationSettingsFromContext()
        {
            Dictionary<string, IApplicationSetting> applicationSettingsClone = new Dictionary<string, IApplicationSetting>();
            ClientContext.ApplicationSettings.ForEach(x => applicationSettingsClone.Add(x.Key, NorrorelCloner.Clone(x.Value)));
            return new ApplicationSettings(applicationSettingsClone);
        }
        #endregion

        #region Standard Methods Overrides
        /// <summary>
        /// Saving is blocked while there are validation errors or while busy; cancelling is blocked
        /// only while busy.
        /// </summary>
        public override bool CanConfirm => !HasValidationErrors && !BusyStatus.IsBusy;
        public override bool CanCancel => !BusyStatus.IsBusy;

        /// <summary>
        /// Raises the change notification for CanConfirm, so the bound save button re-evaluates
        /// whenever validation state is reported.
        /// </summary>
        public override void NotifyValidation()
        {
            NotifyOfPropertyChange(() => CanConfirm);
        }

        /// <summary>
        /// Returns true when there is nothing to save or when the save succeeds, and false when the
        /// API call reports failure. On failure OriginalCopy is kept, so the edits still count as
        /// pending. The body runs inside a BusyIndicator that the using block disposes on every
        /// return path, including the early ones.
        /// </summary>
        public override async Task<bool> Confirm()
        {
            using (new BusyIndicator(this))
            {
                // The footer text is cleared at the start of every save attempt.
                FooterText = null;

                var changedValues = GetChangedValues();

                // No differing entries means no API call at all, yet the dialog still counts as
                // confirmed.
                if (!changedValues.Any())
                {
                    return true;
                }

                // Only the changed entries, keyed by setting name, are serialised into the
                // function argument as JSON. A newly constructed ApplicationSetting is passed as
                // the function's object argument.
                if ((await ExecuteFunction(NorrorelApiFunction.SaveApplicationSettings, new ApplicationSetting(), new FunctionArgument().WithJsonObject(changedValues))).Success)
                {
                    // WorkingCopy becomes the new baseline by reference, not by clone. From here
                    // both properties point to one object, so later calls to HasPendingChanges and
                    // GetChangedValues compare that object with itself.
                    OriginalCopy = WorkingCopy;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pushes blob-held settings into the dictionary first, so edits held in blobs take part in
        /// the comparison. It then reports changes if the base class does, or if the JSON of the
        /// whole working dictionary differs from that of the original.
        /// </summary>
        public override async Task<bool> HasPendingChanges()
        {
            WorkingCopy.PushBlobsToSettingsDictionary();
            return await base.HasPendingChanges() || WorkingCopy.ApplicationSettingsByKey.ToJson() != OriginalCopy.ApplicationSettingsByKey.ToJson();
        }
        
        /// <summary>
        /// Builds the payload for Confirm. After blobs are pushed into the dictionary, each working
        /// entry is serialised and compared as a string with the original entry under the same key,
        /// and only entries whose JSON differs are kept. Example: if only the general settings
        /// changed, the result holds that one key, mapped to the working copy's own object rather
        /// than a clone.
        /// </summary>
        private Dictionary<string, IApplicationSetting> GetChangedValues()
        {
            var changedValues = new Dictionary<string, IApplicationSetting>();

            // Without this push, edits held in blob objects would not appear in
            // ApplicationSettingsByKey and would not be detected.
            WorkingCopy.PushBlobsToSettingsDictionary();

            // Only keys present in the working copy are visited, so a key that exists only in the
            // original is never reported.
            foreach (var setting in WorkingCopy.ApplicationSettingsByKey)
            {
                var orgSetting = OriginalCopy.ApplicationSettingsByKey.GetValueForKey(setting.Key).ToJson();
                var newSetting = setting.Value.ToJson();

                if (orgSetting != newSetting)
                {
                    changedValues.Add(setting.Key, setting.Value);
                }
            }


            return changedValues;
        }

        #region Pending Changes
        /// <summary>
        /// Shows no prompt when nothing is pending and returns true. Otherwise the keep-changes
        /// prompt has three outcomes: null cancels and returns false; false runs denyAction,
        /// discards nothing itself and returns true; true runs confirmAction and then tries to
        /// save.
        /// </summary>
        public override async Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
        {
            if (!await HasPendingChanges())
            {
                return true;
            }

            bool? res = ShowKeepPendingChangesMessage();

            // A null answer returns false before either action runs.
            if (res == null)
            {
                return false;
            }

            if (res == false)
            {
                if (denyAction != null)
                {
                    await denyAction();
                }

                return true;
            }

            // confirmAction runs before the validation check, so anything it changes is already
            // reflected in CanConfirm.
            if (confirmAction != null)
            {
                await confirmAction();
            }

            // A state with validation errors, or one that is still busy, gets a message box and
            // returns false without calling Confirm.
            if (!CanConfirm)
            {
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_SaveFailedNoValidState, NorrorelTranslateToken.MsgBox_SaveFailedTitle, MsgBoxButton.OK, MsgBoxImage.Exclamation, false, false, MsgBoxResult.Yes);
                return false;
            }

            // Result of the actual save; it is false when the API reports failure.
            return await Confirm();
        }
        #endregion

        #endregion

        #region General Tab
        /// <summary>
        /// Form over WorkingCopy.GeneralSyncSettings, created in OnInitialized after the grids.
        /// </summary>
        private INorrorelFormContext<GeneralSyncSettings> _generalSettingsFormContext;
        public INorrorelFormContext<GeneralSyncSettings> GeneralSettingsFormContext
        {
            get => _generalSettingsFormContext;
            set
            {
                if(Equals(_generalSettingsFormContext, value)) return;
                _generalSettingsFormContext = value;
                OnPropertyChanged(nameof(GeneralSettingsFormContext));
            }
        }

        /// <summary>
        /// Fetches each lookup list from the API in turn and adds one foreign-key field per list.
        /// Each field has a callback that copies the chosen item's Id into the matching Id property
        /// of WorkingCopy.GeneralSyncSettings. The entity is assigned last, so the form binds to
        /// the same object the callbacks write to. The result is only meaningful once WorkingCopy
        /// has been set.
        /// </summary>
        public async Task<INorrorelFormContext<GeneralSyncSettings>> CreateGeneralSettingsFormContext()
        {
            NorrorelFormContext<GeneralSyncSettings> ctx = new NorrorelFormContext<GeneralSyncSettings>();
            var lookupUnitSystems = await ApiClient.GetListObjects<ListUnitSystem>();
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_UnitSystem, e => e.UnitSystem, lookupUnitSystems, additionalOnSelectItemChanged: UnitSystemChanged);
            var lookupDataLanguage = await ApiClient.GetListObjects<ListDataLanguage>();
            // Language is the one lookup marked to allow null input.
            ctx.AddFieldForeignKeyLookup(null, this, NorrorelTranslateToken.Field_Language, e => e.Language, lookupDataLanguage, additionalOnSelectItemChanged: LanguageChanged).WithAllowNullInput();
            var lookupUnit = await ApiClient.GetListObjects<ListUnit>();
            // One unit list feeds three fields, each with its own filter on DomainSubTypeName: the
            // currency field offers currency units, and the two weight fields offer weight units.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Currency, e => e.Currency, lookupUnit, new NorrorelFilter<ListUnit>(e => e.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.CurrencyUnit.Name), additionalOnSelectItemChanged: CurrencyChanged);
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_PriceWeightUnit, e => e.PriceWeightUnit, lookupUnit, new NorrorelFilter<ListUnit>(e => e.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.WeightUnit.Name), additionalOnSelectItemChanged: PriceWeightUnitChanged);
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_CompositionWeightUnit, e => e.CompositionWeightUnit, lookupUnit, new NorrorelFilter<ListUnit>(e => e.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixUnitType.WeightUnit.Name), additionalOnSelectItemChanged: CompositionWeightUnitChanged);
            // The Dimension field and its API call exist only when the constructor flag is set.
            // Without the flag, this dialog never changes DimensionId.
            if(_isDimensionLookupVisible) {
                var lookupDimension = await ApiClient.GetListObjects<ListDimension>();
                ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Dimension, e => e.Dimension, lookupDimension, additionalOnSelectItemChanged: DimensionChanged);
            }
            var lookupSite = await ApiClient.GetListObjects<ListSite>();
            // Sites are filtered to those whose Id is smaller than -1, so no site with Id -1 or
            // above is offered.
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_Site, e => e.Site, lookupSite, new NorrorelFilter<ListSite>(e => e.Id, NorrorelFilterOperator.SmallerThan, -1), additionalOnSelectItemChanged: SiteChanged);
            var lookupAnimalType = await ApiClient.GetListObjects<ListAnimalType>();
            ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_AnimalType, e => e.AnimalType, lookupAnimalType, additionalOnSelectItemChanged: AnimalTypeChanged);
            // UseCDbl is bound directly as a checkbox with no callback, so its value is written
            // straight onto the entity.
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_DataMigration_UseDoubleConversion, e => e.UseCDbl);
            ctx.Entity = WorkingCopy.GeneralSyncSettings;

            return ctx;
        }

        /// <summary>
        /// Each callback below awaits an already-completed task, so it runs synchronously. It then
        /// stores the selected item's Id, or null when the selection is cleared.
        /// </summary>
        private async Task CompositionWeightUnitChanged(ListUnit arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.CompositionWeightUnitId = arg?.Id;
        }
        private async Task PriceWeightUnitChanged(ListUnit arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.PriceWeightUnitId = arg?.Id;
        }
        private async Task CurrencyChanged(ListUnit unit)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.CurrencyId = unit?.Id;
        }

        private async Task LanguageChanged(ListDataLanguage arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.LanguageId = arg?.Id;
        }

        private async Task UnitSystemChanged(ListUnitSystem arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.UnitSystemId = arg?.Id;
        }

        private async Task DimensionChanged(ListDimension arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.DimensionId = arg?.Id;
        }

        private async Task SiteChanged(ListSite arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.SiteId = arg?.Id;
        }

        private async Task AnimalTypeChanged(ListAnimalType arg)
        {
            await Task.FromResult(true);
            WorkingCopy.GeneralSyncSettings.AnimalTypeId = arg?.Id;
        }

        #endregion

        #region RecipeFolder Tab

        /// <summary>
        /// Rows of the recipe folder grid, one wrapper per folder. The same collection object is
        /// cleared and refilled by CreateRecipeFolderDefaultTemplatesContext.
        /// </summary>
        private NorrorelObservableCollection<RecipeFolderDefaultTemplateValueWrapper> _valuesRecipe = new NorrorelObservableCollection<RecipeFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<RecipeFolderDefaultTemplateValueWrapper> RecipeFolderDefaultTemplateValues
        {
            get => _valuesRecipe;
            set
            {
                if (Equals(_valuesRecipe, value)) return;
                _valuesRecipe = value;
                OnPropertyChanged(nameof(RecipeFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<RecipeFolderDefaultTemplateValueWrapper> _recipeFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<RecipeFolderDefaultTemplateValueWrapper> RecipeFolderDefaultTemplateValuesContext
        {
            get => _recipeFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_recipeFolderDefaultTemplateValuesContext, value)) return;
                _recipeFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(RecipeFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Rebuilds the rows from scratch. It fetches the folders whose DomainTypeName is Recipe
        /// and all recipe templates. Each folder is then wrapped with its parent id, its sibling
        /// position and its saved template id, which is null when WorkingCopy has no entry for it.
        /// Template edits go back through DefaultTemplateForFolderChanged into
        /// WorkingCopy.RecipeFolderDefaultTemplates.
        /// </summary>
        public async Task<NorrorelGridContext<RecipeFolderDefaultTemplateValueWrapper>> CreateRecipeFolderDefaultTemplatesContext()
        {
            // Clearing first stops a second call from appending duplicate rows.
            RecipeFolderDefaultTemplateValues.Clear();
            IList<ListFolder> recipeFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.Recipe.Name));
            IList<ListRecipeTemplate> recipeTemplates = await ApiClient.GetListObjects<ListRecipeTemplate>();
            NorrorelGridContext<RecipeFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<RecipeFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder recipeFolder in recipeFolders)
            {
                int? templateId = default;
                // Saved defaults are looked up by the folder id as a string. A folder with no
                // entry gets a null template, and no entry is created for it until it is edited.
                var value = WorkingCopy.RecipeFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(recipeFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new RecipeFolderDefaultTemplateValueWrapper(recipeFolder.ParentId, recipeFolder.SiblingPosition, recipeFolder.Id, templateId); 
                RecipeFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            // isRequired false lets a folder have no template. Clearing the cell passes a null
            // template, which becomes a null id in the handler.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, recipeTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.RecipeTemplate, WorkingCopy.RecipeFolderDefaultTemplates), isRequired: false);
            // Rows are supplied through a delegate that reads the property each time, so a
            // collection replaced through the setter is still seen by the grid.
            ctx.DynamicItems = () => RecipeFolderDefaultTemplateValues;
            // Layout is persisted under this grid's own key, separate from GridLayoutUserSettings.
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_RecipeFoldersDefaultTemplate_GridLayout);
            // The hierarchy is built from the ParentId and SiblingPosition each wrapper received.
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region RationFolder Tab

        private NorrorelObservableCollection<RationFolderDefaultTemplateValueWrapper> _valuesRation = new NorrorelObservableCollection<RationFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<RationFolderDefaultTemplateValueWrapper> RationFolderDefaultTemplateValues
        {
            get => _valuesRation;
            set
            {
                if (Equals(_valuesRation, value)) return;
                _valuesRation = value;
                OnPropertyChanged(nameof(RationFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<RationFolderDefaultTemplateValueWrapper> _rationFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<RationFolderDefaultTemplateValueWrapper> RationFolderDefaultTemplateValuesContext
        {
            get => _rationFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_rationFolderDefaultTemplateValuesContext, value)) return;
                _rationFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(RationFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Same construction as the recipe grid, for folders of the Ration domain type, except that
        /// the template lookup is restricted by a filter.
        /// </summary>
        public async Task<NorrorelGridContext<RationFolderDefaultTemplateValueWrapper>> CreateRationFolderDefaultTemplatesContext()
        {
            RationFolderDefaultTemplateValues.Clear();
            IList<ListFolder> rationFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.Ration.Name));
            IList<ListRationTemplate> rationTemplates = await ApiClient.GetListObjects<ListRationTemplate>();

            // The two conditions are joined with Or. A ration template is offered when it
            // formulates rations as concentrates, or when its sub type is AbsoluteRation; a
            // template meeting neither is hidden from the lookup.
            NorrorelFilter<ListRationTemplate> itemFilter = new NorrorelFilter<ListRationTemplate>();
            itemFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.FormulateRationsAsConcentrates, NorrorelFilterOperator.Equal, true);
            itemFilter.AddFilterField(NorrorelBooleanOperator.Or, x => x.DomainSubTypeName, NorrorelFilterOperator.Equal, BestmixRationSubType.AbsoluteRation.Name);
            NorrorelGridContext<RationFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<RationFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder rationFolder in rationFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.RationFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(rationFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new RationFolderDefaultTemplateValueWrapper(rationFolder.ParentId, rationFolder.SiblingPosition, rationFolder.Id, templateId);
                RationFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            // The filter is passed positionally, followed by null for the next argument, before
            // the change callback.
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, rationTemplates, itemFilter, null,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.RationTemplate, WorkingCopy.RationFolderDefaultTemplates), isRequired: false);
            ctx.DynamicItems = () => RationFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_RationFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region RecipeProjectFolder Tab
        private NorrorelObservableCollection<RecipeProjectFolderDefaultTemplateValueWrapper> _valuesRecipeProject = new NorrorelObservableCollection<RecipeProjectFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<RecipeProjectFolderDefaultTemplateValueWrapper> RecipeProjectFolderDefaultTemplateValues
        {
            get => _valuesRecipeProject;
            set
            {
                if (Equals(_valuesRecipeProject, value)) return;
                _valuesRecipeProject = value;
                OnPropertyChanged(nameof(RecipeProjectFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<RecipeProjectFolderDefaultTemplateValueWrapper> _recipeProjectFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<RecipeProjectFolderDefaultTemplateValueWrapper> RecipeProjectFolderDefaultTemplateValuesContext
        {
            get => _recipeProjectFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_recipeProjectFolderDefaultTemplateValuesContext, value)) return;
                _recipeProjectFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(RecipeProjectFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Mirrors the recipe grid for folders of the RecipeProject domain type. Edits are stored
        /// in WorkingCopy.RecipeProjectFolderDefaultTemplates with the RecipeProjectTemplate domain
        /// type, and the layout is kept under its own key.
        /// </summary>
        public async Task<NorrorelGridContext<RecipeProjectFolderDefaultTemplateValueWrapper>> CreateRecipeProjectFolderDefaultTemplatesContext()
        {
            RecipeProjectFolderDefaultTemplateValues.Clear();
            IList<ListFolder> recipeProjectFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.RecipeProject.Name));
            IList<ListRecipeProjectTemplate> recipeProjectTemplates = await ApiClient.GetListObjects<ListRecipeProjectTemplate>();
            NorrorelGridContext<RecipeProjectFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<RecipeProjectFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder recipeProjectFolder in recipeProjectFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.RecipeProjectFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(recipeProjectFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new RecipeProjectFolderDefaultTemplateValueWrapper(recipeProjectFolder.ParentId, recipeProjectFolder.SiblingPosition, recipeProjectFolder.Id, templateId);
                RecipeProjectFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, recipeProjectTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.RecipeProjectTemplate, WorkingCopy.RecipeProjectFolderDefaultTemplates), isRequired: false);
            ctx.DynamicItems = () => RecipeProjectFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_RecipeProjectFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region RationProjectFolder Tab
        private NorrorelObservableCollection<RationProjectFolderDefaultTemplateValueWrapper> _valuesRationProject = new NorrorelObservableCollection<RationProjectFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<RationProjectFolderDefaultTemplateValueWrapper> RationProjectFolderDefaultTemplateValues
        {
            get => _valuesRationProject;
            set
            {
                if (Equals(_valuesRationProject, value)) return;
                _valuesRationProject = value;
                OnPropertyChanged(nameof(RationProjectFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<RationProjectFolderDefaultTemplateValueWrapper> _rationProjectFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<RationProjectFolderDefaultTemplateValueWrapper> RationProjectFolderDefaultTemplateValuesContext
        {
            get => _rationProjectFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_rationProjectFolderDefaultTemplateValuesContext, value)) return;
                _rationProjectFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(RationProjectFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Mirrors the recipe grid for folders of the RationProject domain type. Edits are stored
        /// in WorkingCopy.RationProjectFolderDefaultTemplates with the RationProjectTemplate domain
        /// type. Unlike the ration grid, no template filter is applied here.
        /// </summary>
        public async Task<NorrorelGridContext<RationProjectFolderDefaultTemplateValueWrapper>> CreateRationProjectFolderDefaultTemplatesContext()
        {
            RationProjectFolderDefaultTemplateValues.Clear();

            IList<ListFolder> rationProjectFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.RationProject.Name));
            IList<ListRationProjectTemplate> rationProjectTemplates = await ApiClient.GetListObjects<ListRationProjectTemplate>();
            NorrorelGridContext<RationProjectFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<RationProjectFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder rationProjectFolder in rationProjectFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.RationProjectFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(rationProjectFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new RationProjectFolderDefaultTemplateValueWrapper(rationProjectFolder.ParentId, rationProjectFolder.SiblingPosition, rationProjectFolder.Id, templateId);
                RationProjectFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, rationProjectTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.RationProjectTemplate, WorkingCopy.RationProjectFolderDefaultTemplates),
                isRequired: false);
            ctx.DynamicItems = () => RationProjectFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_RationProjectFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region CustomerFolder Tab
        /// <summary>
        /// In this tab the grid context is declared before its row collection; the pair works as in
        /// the other tabs.
        /// </summary>
        private NorrorelGridContext<CustomerFolderDefaultTemplateValueWrapper> _customerFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<CustomerFolderDefaultTemplateValueWrapper> CustomerFolderDefaultTemplateValuesContext
        {
            get => _customerFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_customerFolderDefaultTemplateValuesContext, value)) return;
                _customerFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(CustomerFolderDefaultTemplateValuesContext));
            }
        }

        private NorrorelObservableCollection<CustomerFolderDefaultTemplateValueWrapper> _valuesCustomer = new NorrorelObservableCollection<CustomerFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<CustomerFolderDefaultTemplateValueWrapper> CustomerFolderDefaultTemplateValues
        {
            get => _valuesCustomer;
            set
            {
                if (Equals(_valuesCustomer, value)) return;
                _valuesCustomer = value;
                OnPropertyChanged(nameof(CustomerFolderDefaultTemplateValues));
            }
        }

        /// <summary>
        /// Mirrors the recipe grid for folders of the Customer domain type. Edits are stored in
        /// WorkingCopy.CustomerFolderDefaultTemplates with the CustomerTemplate domain type.
        /// </summary>
        public async Task<NorrorelGridContext<CustomerFolderDefaultTemplateValueWrapper>> CreateCustomerFolderDefaultTemplatesContext()
        {
            CustomerFolderDefaultTemplateValues.Clear();
            IList<ListFolder> customerFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.Customer.Name));
            IList<ListCustomerTemplate> customerTemplates = await ApiClient.GetListObjects<ListCustomerTemplate>();
            NorrorelGridContext<CustomerFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<CustomerFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder customerFolder in customerFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.CustomerFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(customerFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new CustomerFolderDefaultTemplateValueWrapper(customerFolder.ParentId, customerFolder.SiblingPosition, customerFolder.Id, templateId);
                CustomerFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, customerTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.CustomerTemplate, WorkingCopy.CustomerFolderDefaultTemplates), isRequired: false);
            ctx.DynamicItems = () => CustomerFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_CustomerFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region IngredientFolder Tab
        private NorrorelObservableCollection<IngredientFolderDefaultTemplateValueWrapper> _valuesIngredient = new NorrorelObservableCollection<IngredientFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<IngredientFolderDefaultTemplateValueWrapper> IngredientFolderDefaultTemplateValues
        {
            get => _valuesIngredient;
            set
            {
                if (Equals(_valuesIngredient, value)) return;
                _valuesIngredient = value;
                OnPropertyChanged(nameof(IngredientFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<IngredientFolderDefaultTemplateValueWrapper> _ingredientFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<IngredientFolderDefaultTemplateValueWrapper> IngredientFolderDefaultTemplateValuesContext
        {
            get => _ingredientFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_ingredientFolderDefaultTemplateValuesContext, value)) return;
                _ingredientFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(IngredientFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Mirrors the recipe grid for folders of the Ingredient domain type. Edits are stored in
        /// WorkingCopy.IngredientFolderDefaultTemplates with the IngredientTemplate domain type.
        /// </summary>
        public async Task<NorrorelGridContext<IngredientFolderDefaultTemplateValueWrapper>> CreateIngredientFolderDefaultTemplateValuesContext()
        {
            IngredientFolderDefaultTemplateValues.Clear();
            IList<ListFolder> ingredientFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.Ingredient.Name));
            IList<ListIngredientTemplate> ingredientTemplates = await ApiClient.GetListObjects<ListIngredientTemplate>();
            NorrorelGridContext<IngredientFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<IngredientFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder ingredientFolder in ingredientFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.IngredientFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(ingredientFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new IngredientFolderDefaultTemplateValueWrapper(ingredientFolder.ParentId, ingredientFolder.SiblingPosition, ingredientFolder.Id, templateId);
                IngredientFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, ingredientTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.IngredientTemplate, WorkingCopy.IngredientFolderDefaultTemplates), isRequired: false);
            ctx.DynamicItems = () => IngredientFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_IngredientFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region ProductMasterFolder Tab
        private NorrorelObservableCollection<ProductMasterFolderDefaultTemplateValueWrapper>
            _valuesProductMaster = new NorrorelObservableCollection<ProductMasterFolderDefaultTemplateValueWrapper>();
        public NorrorelObservableCollection<ProductMasterFolderDefaultTemplateValueWrapper> ProductMasterFolderDefaultTemplateValues
        {
            get => _valuesProductMaster;
            set
            {
                if (Equals(_valuesProductMaster, value)) return;
                _valuesProductMaster = value;
                OnPropertyChanged(nameof(ProductMasterFolderDefaultTemplateValues));
            }
        }

        private NorrorelGridContext<ProductMasterFolderDefaultTemplateValueWrapper>
            _productMasterFolderDefaultTemplateValuesContext;
        public NorrorelGridContext<ProductMasterFolderDefaultTemplateValueWrapper> ProductMasterFolderDefaultTemplateValuesContext
        {
            get => _productMasterFolderDefaultTemplateValuesContext;
            set
            {
                if (Equals(_productMasterFolderDefaultTemplateValuesContext, value)) return;
                _productMasterFolderDefaultTemplateValuesContext = value;
                OnPropertyChanged(nameof(ProductMasterFolderDefaultTemplateValuesContext));
            }
        }

        /// <summary>
        /// Mirrors the recipe grid for folders of the ProductMaster domain type. Edits are stored
        /// in WorkingCopy.ProductMasterFolderDefaultTemplates with the ProductMasterTemplate domain
        /// type.
        /// </summary>
        public async Task<NorrorelGridContext<ProductMasterFolderDefaultTemplateValueWrapper>> CreateProductMasterFolderDefaultTemplateValuesContext()
        {
            ProductMasterFolderDefaultTemplateValues.Clear();

            IList<ListFolder> productMasterFolders = await ApiClient.GetListObjects<ListFolder>(filter: ApiFilter.ForField($"{nameof(ListFolder.DomainTypeName)}", BestmixDomainType.ProductMaster.Name));
            IList<ListProductMasterTemplate> productMasterTemplates = await ApiClient.GetListObjects<ListProductMasterTemplate>();
            NorrorelGridContext<ProductMasterFolderDefaultTemplateValueWrapper> ctx = new NorrorelGridContext<ProductMasterFolderDefaultTemplateValueWrapper>();
            foreach (ListFolder productMasterFolder in productMasterFolders)
            {
                int? templateId = default;
                var value = WorkingCopy.ProductMasterFolderDefaultTemplates.DefaultTemplateValueCollection.GetByDomainKey(productMasterFolder.Id.ToString());
                if (value != null)
                    templateId = value.TemplateId;
                var wrapper = new ProductMasterFolderDefaultTemplateValueWrapper(productMasterFolder.ParentId, productMasterFolder.SiblingPosition, productMasterFolder.Id, templateId);
                ProductMasterFolderDefaultTemplateValues.Add(wrapper);
            }
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, w => w.Folder.DisplayValue);
            ctx.AddFieldForeignKeyLookup(this, BestmixToken.Field_Template, w => w.Template, productMasterTemplates,
                async (wrapper, template) => await DefaultTemplateForFolderChanged(wrapper, template, BestmixDomainType.ProductMasterTemplate, WorkingCopy.ProductMasterFolderDefaultTemplates), isRequired: false);
            ctx.DynamicItems = () => ProductMasterFolderDefaultTemplateValues;
            ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditSynchronisationSettings_ProductMasterFoldersDefaultTemplate_GridLayout);
            ctx.IsHierarchical = true;
            return ctx;
        }
        #endregion

        #region Default Template Handler
        /// <summary>
        /// Adapter used by the grid lookups. It reduces the chosen template to its Id, or to null
        /// when the cell is cleared, and forwards to the id-based overload.
        /// </summary>
        private async Task DefaultTemplateForFolderChanged<TWrapper, TTemplate>(TWrapper row, TTemplate template, NorrorelDomainType templateDomainType, FolderDefaultTemplates workingCopy)
            where TWrapper : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            await DefaultTemplateForFolderChanged<TWrapper, TTemplate>(row, template?.Id, templateDomainType, workingCopy);
        }

        /// <summary>
        /// Awaitable wrapper around the procedural handler for the lookup callbacks. Because the
        /// task it awaits is already completed, the update itself happens synchronously.
        /// </summary>
        private async Task DefaultTemplateForFolderChanged<TWrapper, TTemplate>(TWrapper row, int? newTemplateId, NorrorelDomainType templateDomainType, FolderDefaultTemplates workingCopy)
            where TWrapper : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            await Task.FromResult(true);
            DefaultTemplateForFolderChangedProcedural<TWrapper, TTemplate>(row, newTemplateId, templateDomainType, workingCopy);
        }

        /// <summary>
        /// The one place where a folder's default template changes. It sets the id on the row, then
        /// on the WorkingCopy entry found by the row's DomainKey, and adds a new entry when none is
        /// found. A null id is stored on the entry; the entry is not removed.
        /// </summary>
        private void DefaultTemplateForFolderChangedProcedural<TWrapper, TTemplate>(TWrapper row, int? newTemplateId, NorrorelDomainType templateDomainType, FolderDefaultTemplates workingCopy)
            where TWrapper : FolderDefaultTemplateValueWrapper<TTemplate> where TTemplate : IListObject
        {
            // The row is updated before the entry lookup, so the grid shows the new value
            // whichever branch follows.
            row.TemplateId = newTemplateId;
            var value = workingCopy.DefaultTemplateValueCollection.GetByDomainKey(row.DomainKey);
            if (value != null)
            {
                value.TemplateId = newTemplateId;
            }
            else
            {
                // The new entry records the folder id, the template id and the template type name
                // from templateDomainType.
                workingCopy.DefaultTemplateValueCollection.Add(new FolderDefaultTemplateValue
                {
                    FolderId = row.FolderId,
                    TemplateId = newTemplateId,
                    TemplateTypeName = templateDomainType.Name
                });
            }
        }
        #endregion
    }
}
