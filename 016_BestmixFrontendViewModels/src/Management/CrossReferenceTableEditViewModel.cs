/*
 * Backs the edit screen of a cross-reference table, which has a general tab with header form
 * fields and a selections tab with a grid of mapping values, each pairing an entity with a
 * relation code. The starting tab is chosen in OnInitialized. The auto-generate flags and the
 * selections grid are set up in OnAfterEntityOpened, because both read Entity. The grid's plus
 * button opens a flyout whose list source depends on the entity's domain type, and it sends the
 * chosen ids to AddIdsToCrossReferenceTableSelections. The grid's Delete menu item asks for
 * confirmation and then sends domain keys to RemoveIdsFromCrossReferenceTableSelections.
 * IsAutoGenerateCode decides whether the prefix, starting number and last-number fields are
 * visible.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Automation;
using System.Windows.Input;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using static Bestmix.Domain.TranslateTokens.BestmixToken;
using Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// Presentaton model for <see cref="CrossReferenceTable" />
    /// </summary>
    public class CrossReferenceTableEditViewModel : EditViewModelBase<CrossReferenceTable>, IHasTabIndexValidation
    {
        #region Private Fields

        /// <summary>
        /// Index of the general tab, used as the starting tab for new entities and as the only tab
        /// GetFieldsOnTab reports fields for.
        /// </summary>
        private const int TabIndexGeneral = 0;
        /// <summary>
        /// Index of the selections tab, chosen at start for existing entities when the user may see
        /// it.
        /// </summary>
        private const int TabIndexSelections = 1;

        private int _tabIndexXRefSelections;
        /// <summary>
        /// Backing field for ShowAutoGenerateCode, which OnAfterEntityOpened sets to true only for
        /// the Customer domain type.
        /// </summary>
        private bool _showAutoGenerateCode;
        /// <summary>
        /// Backing field for IsAutoGenerateCode. It is kept apart from Entity.AutoGenerateCode so
        /// the header form's dynamic visibility lambdas have a flag that is forced to false for
        /// non-customer tables.
        /// </summary>
        private bool _isAutoGenerateCode;

        private NorrorelMenuItemCollection _selectionButtons;
        private INorrorelGridContext _selectionsGridContext;

        #endregion

        #region Constructors

        public CrossReferenceTableEditViewModel()
        {

        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Raises a change notification only when the index really changes, so setting the same tab
        /// again does nothing.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _tabIndexXRefSelections; set
            {
                if (_tabIndexXRefSelections == value)
                {
                    return;
                }

                _tabIndexXRefSelections = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
        /// <summary>
        /// Re-read from the function permissions on every access, with no caching.
        /// </summary>
        public bool IsSelectionsVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.RelationTableEdit_Tab_CrossReferences);

        public bool ShowAutoGenerateCode
        {
            get => _showAutoGenerateCode; set
            {
                if (_showAutoGenerateCode == value)
                {
                    return;
                }

                _showAutoGenerateCode = value;
                OnPropertyChanged(nameof(ShowAutoGenerateCode));
            }
        }

        /// <summary>
        /// Set in OnAfterEntityOpened and by CheckboxAutoGenerateChanged. The three indented header
        /// fields read it through WithDynamicIsVisible.
        /// </summary>
        public bool IsAutoGenerateCode
        {
            get => _isAutoGenerateCode; set
            {
                if (_isAutoGenerateCode == value)
                {
                    return;
                }

                _isAutoGenerateCode = value;
                OnPropertyChanged(nameof(IsAutoGenerateCode));
            }
        }



        /// <summary>
        /// Collection of buttons for the selections grid.
        /// </summary>
        public NorrorelMenuItemCollection SelectionButtons
        {
            get => _selectionButtons;
            set
            {
                // Equals on the two collections skips the notification when the same instance is
                // assigned again.
                if (Equals(_selectionButtons, value))
                {
                    return;
                }

                _selectionButtons = value;
                OnPropertyChanged(nameof(SelectionButtons));
            }
        }
        /// <summary>
        /// Holds the grid context for the selections
        /// </summary>
        public INorrorelGridContext SelectionsGridContext
        {
            get => _selectionsGridContext;
            // Only CreateSelectionContext assigns this, replacing the whole context each time an
            // entity is opened.
            private set
            {
                if (Equals(_selectionsGridContext, value))
                {
                    return;
                }

                _selectionsGridContext = value;
                OnPropertyChanged(nameof(SelectionsGridContext));
            }
        }

        /// <summary>
        /// DeclarationCategory is the one domain type that uses its plural translate token and the
        /// _IrregularPlural message variants. When Entity is null the comparison yields false.
        /// </summary>
        private bool IsPluralNameOfTheDomainTypeIrregular => Entity?.DomainType == BestmixDomainType.DeclarationCategory;

        #endregion

        #region Methods

        /// <summary>	
        /// Initialize the view model with the give state.	
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // A new entity, or a user without the selections tab permission, starts on the general
            // tab. An existing entity viewed with permission starts on tab 1.
            SelectedTabIndex = IsNewlyCreatedEntity || !IsSelectionsVisible
                ? TabIndexGeneral
                : TabIndexSelections;
        }
        /// <summary>
        /// When an entity has been opened and the properties have been set, this can influence the behavior
        /// of the view models or form elements.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();

            // Only customer tables offer the auto-generate option at all.
            ShowAutoGenerateCode = Entity.DomainType == BestmixDomainType.Customer;
            // A true flag on the entity still yields false for any non-customer type, so the
            // prefix and number fields stay hidden there.
            IsAutoGenerateCode = ShowAutoGenerateCode && Entity.AutoGenerateCode;

            // Built here rather than in the constructor, because the grid columns, items and
            // button texts all depend on Entity.DomainType.
            CreateSelectionContext();
        }
        /// <summary>	
        /// Allow derived classes to add or change fields to the header form context	
        /// </summary>	
        /// <param name="formContext"></param>	
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<CrossReferenceTable> formContext)
        {
            await  base.CustomizeHeaderFormContext(formContext);

            // Shows the sub type as text that cannot be edited. With one-way binding nothing is
            // written back to the entity.
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, r => r.DomainSubType.DisplayValue, DisplayWidth.W300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);

            // The callback copies the checkbox value into IsAutoGenerateCode, which shows or hides
            // the three indented fields below.
            formContext.AddFieldCheckBox(Field_AutoGenerateCode, x => x.AutoGenerateCode, CheckboxAutoGenerateChanged)
                .WithDynamicIsVisible(()=>ShowAutoGenerateCode);

            // Editing the prefix runs PrefixChanged, which resets LastAssignedNumber.
            formContext.AddFieldText(Field_Prefix, x => x.Prefix, DisplayWidth.W150, PrefixChanged)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsAutoGenerateCode);

            formContext.AddFieldNumericInt(Field_StartingNumber, x => x.StartingNumber, DisplayWidth.W150)
                .WithIndentation(25)
                .WithDynamicIsVisible(() => IsAutoGenerateCode);

            // Read-only here. It changes only through PrefixChanged, which sets it to 0.
            formContext.AddFieldNumericInt(Field_LastAssignedNumber, x => x.LastAssignedNumber, DisplayWidth.W150)
                .WithIndentation(25)
                .WithIsReadOnly(true)
                .WithDynamicIsVisible(() => IsAutoGenerateCode);
        }

        /// <summary>
        /// Unticking the checkbox clears StartingNumber to 0. Ticking it leaves the current value
        /// and just shows the fields.
        /// </summary>
        private Task CheckboxAutoGenerateChanged(bool arg)
        {
            IsAutoGenerateCode = arg;

            if (!IsAutoGenerateCode)
            {
                Entity.StartingNumber = 0;
            }

            return Task.CompletedTask;
        }

        private Task PrefixChanged(string arg)
        {
            // A new prefix starts a new numbering run, so the last assigned number goes back to 0.
            Entity.LastAssignedNumber = 0;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Create DataGrid Selection
        /// </summary>
        private void CreateSelectionContext()
        {
            // The grid toolbar holds a single item, the plus flyout button.
            SelectionButtons = new NorrorelMenuItemCollection
            {
                CreatePlusButton()
            };

            NorrorelGridContext<CrossReferenceTableMappingValue> gridcontext = new NorrorelGridContext<CrossReferenceTableMappingValue>();
            // Adds the entity lookup column. Its list object type follows the table's domain type,
            // so one grid layout serves every type of table.
            gridcontext.AddSubEntityLookupWithoutUnitFields<CrossReferenceTableMappingValue, IListObject>(mappingValue => mappingValue.Entity, Entity.DomainType.ListObjectType);
            // The relation code column is editable and limited to 256 characters.
            gridcontext.AddFieldText(Field_CrossReferenceCode, x => x.RelationCode, true).WithMaxLength(256);
            // Column layout and filters are stored under one settings key shared by all
            // cross-reference tables.
            gridcontext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.RelationTable_Edit_MappingsGrid);
            // A lambda rather than a copy, so each time the grid reads it, it gets the entity's
            // current RelationMappings.
            gridcontext.DynamicItems = () => Entity.RelationMappings;
            gridcontext.ShowAutoFilterRow = true;
            gridcontext.HideEntitiesBlockedBySecurity = true;
            // Delete context item, also bound to the Delete key. It passes the grid's current
            // selection to RemoveEntityFromSelection and is gated by HasAccessRead.
            gridcontext.ContextMenuItems = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(SetRemoveMessage(), NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveEntityFromSelection(gridcontext.SelectedItems), key: Key.Delete), ()=>HasAccessRead)
                {
                    // Uses the plural token for the irregular type and the singular token
                    // otherwise, matching the label chosen in SetRemoveMessage.
                    AutomationTokenParams = new List<NorrorelTranslateToken>() {IsPluralNameOfTheDomainTypeIrregular
                               ? Entity?.DomainType.TranslateTokenPlural 
                               : Entity?.DomainType.TranslateToken}
                }
            };

            // Uses the default empty-state setup and lets DetermineCurrentEmptyStateCallBack
            // choose which state applies.
            gridcontext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallBack));

            // Store it
            SelectionsGridContext = gridcontext;
        }

        /// <summary>
        /// Picks the state in priority order Blocked, then NoResults, then Empty. For example, a
        /// user who may read the domain type and has an active filter gets NoResults. When the
        /// manager holds its current state, nothing is changed, although the permission is still
        /// checked first.
        /// </summary>
        private void DetermineCurrentEmptyStateCallBack(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            bool hasPermission = Permissions.HasPermissionForGivenDomainType(Entity.DomainType, Norrorel.Framework.Enums.EntityPermission.Read);

            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!hasPermission)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
            }
            else if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
            }
            else
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
            }
        }

        /// <summary>
        /// Builds the remove label with the lowercased type name, using the irregular-plural token
        /// and message for DeclarationCategory.
        /// </summary>
        private NorrorelTranslateToken SetRemoveMessage()
        {
            return IsPluralNameOfTheDomainTypeIrregular
                ? Button_RemoveEntities_IrregularPlural.WithParams(Entity?.DomainType.TranslateTokenPlural.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization())
                : Button_RemoveEntities.WithParams(Entity?.DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
        }
        /// <summary>
        /// Starts from the generic flyout for the domain type, then replaces it for Sample, Recipe,
        /// Ration, Product and Customer with loaders that sort or filter their lists. A second,
        /// separate check adds filters for Site and Ingredient.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            var toolTip = UILabel_Add.WithParams(Entity?.DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            ISelectModelsFromSearchableFlyoutViewModel searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(Entity?.DomainType);

            if (Entity?.DomainTypeName == BestmixDomainType.Sample.Name)
            {
                searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListSample>(async () => await GetSamplesList());
            }
            else if(Entity?.DomainTypeName == BestmixDomainType.Recipe.Name)
            {
                searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRecipe>(async () => await GetList<ListRecipe>());
            }
            else if (Entity?.DomainTypeName == BestmixDomainType.Ration.Name)
            {
                searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListRation>(async () => await GetList<ListRation>());
            }
            else if (Entity?.DomainTypeName == BestmixDomainType.Product.Name)
            {
                searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListProduct>(async () => await GetList<ListProduct>());
            }
            else if (Entity?.DomainTypeName == BestmixDomainType.Customer.Name)
            {
                searchableFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(GetCustomersList);
            }

            if (Entity?.DomainTypeName == BestmixDomainType.Site.Name)
            {
                // Leaves out sites whose Id is -1.
                searchableFlyout.Filter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqual, -1);
            }
            else if (Entity?.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                searchableFlyout.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
                // Ingredients get site filters and also react to async notifications.
                searchableFlyout.ActOnAsyncNotification = true;
            }

            // Ids of the picked entities go to the server function, which adds them to this
            // table's selections.
            searchableFlyout.EntitiesSelected += async (sender, args) =>
            {
                await ExecuteFunction(ApiFunction.AddIdsToCrossReferenceTableSelections, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };

            return NorrorelPlusButtonBuilder.Create(toolTip, searchableFlyout);
        }

        /// <summary>
        /// Descending on a bool puts entries with a real customer (CustomerId not -1) first. Within
        /// each group the list is sorted by customer description, then site description, then code.
        /// </summary>
        private async Task<List<TList>> GetList<TList>() where TList : class, IListFormula
        {
            var items = await ApiClient.GetListObjects<TList>();

            return items
                .OrderByDescending(x => x.CustomerId != -1)
                .ThenBy(x => x.Customer.DescriptionOrNoDescription)
                .ThenBy(x => x.Site.DescriptionOrNoDescription)
                .ThenBy(x => x.Code)
                .ToList();
            
        }
        /// <summary>
        /// Drops the customer whose Id is -1 from the choices.
        /// </summary>
        private async Task<IEnumerable<ListCustomer>> GetCustomersList()
        {
            var items = await ApiClient.GetListObjects<ListCustomer>();
            return items.Where(x => x.Id != -1);
        }
        /// <summary>
        /// A null CustomerId counts as 0, so those samples sort with the real-customer group.
        /// Within a customer, samples that have a lab come before those with a null LabId, and are
        /// then sorted by lab description and code.
        /// </summary>
        private async Task<List<ListSample>> GetSamplesList()
        {
            var items = await ApiClient.GetListObjects<ListSample>();

            return items
                .OrderByDescending(x => (x.CustomerId ?? 0) != -1)
                .ThenBy(x => x.Customer.DescriptionOrNoDescription)
                .ThenBy(x => x.LabId == null)
                .ThenBy(x => x.LabDescription)
                .ThenBy(x => x.Code)
                .ToList();
        }

        /// <summary>
        /// A null or empty selection returns before any dialog opens. Otherwise the domain keys of
        /// the selected rows are collected for the remove call.
        /// </summary>
        private async Task RemoveEntityFromSelection(IEnumerable<CrossReferenceTableMappingValue>? entitiesToRemove)
        {
            if (entitiesToRemove == null || !entitiesToRemove.Any())
            {
                return;
            }

            List<string> selections = entitiesToRemove.Select(x => x.DomainKey).ToList();
            // A null dialog result counts as No. The grid selection is cleared only after a
            // confirmed removal.
            if (ShouldEntitiesBeRemoved().GetValueOrDefault())
            {
                await ExecuteFunction(ApiFunction.RemoveIdsFromCrossReferenceTableSelections, Entity, new FunctionArgument().WithDomainKeyList(selections));
                SelectionsGridContext.SelectedItems.Clear();
            }
        }
        /// <summary>
        /// Shows a Yes/No box with the singular or irregular-plural wording, chosen by the same
        /// rule as the button label.
        /// </summary>
        private bool? ShouldEntitiesBeRemoved()
        {
            if (!IsPluralNameOfTheDomainTypeIrregular)
            {
                 return DialogProvider.ShowMessageBox(this, MsgBox_RemoveSelectedEntities.WithParams(Entity?.DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), MsgBox_RemoveSelectedEntitiesTitle.WithParams(Entity?.DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Edit);
            }
            else
            {
                return DialogProvider.ShowMessageBox(this, MsgBox_RemoveSelectedEntities_IrregularPlural.WithParams(Entity?.DomainType.TranslateTokenPlural.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), MsgBox_RemoveSelectedEntitiesTitle_IrregularPlural.WithParams(Entity?.DomainType.TranslateTokenPlural.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), Norrorel.Framework.Frontend.Enums.MsgBoxButton.YesNo, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Edit);
            };
        }
    
        #endregion

        #region Hightlighting errors in the tabs
        /// <summary>
        /// Feeds tab error highlighting: only the header form's bound fields count, so errors are
        /// only ever mapped to the general tab.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            //Tab validation only applies to the first tab. 
            //Foreach tab other than the first one, we consider every value as valid; however, we don't need special handling nor highlighting whatsoever.

            if (tabIndex == TabIndexGeneral)
            {
                return TabValidator.GetBoundFields(HeaderFormContext);
            }

            return new List<string>();
        }
        public bool[] TabErrors { get; } = new bool[10];   //10 tabs. All errors are initialized as false
        #endregion
    }
}
