/*
 * Shows one customer's animal groups that belong to a single model animal group, and a grid of
 * their parameter values with one row per template parameter and one column per animal group.
 * OnInitialized builds the groups grid, the add form and the parameter grid, then runs
 * CalculateAnimalGroupParameterValuesContext. Adding a group, removing one or editing a parameter
 * cell calls a server function on Entity and then runs that reconciliation again. The
 * reconciliation adds columns for groups that lack one, drops columns whose group has no parameter
 * values left, and drops rows whose parameter left the template. Grid setting keys are read from
 * the parent collection viewmodel, so Parent must be set before OnInitialized runs.
 */
#nullable enable
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Classes;
using System.Collections.Concurrent;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Customers
{
    /// <summary>
    /// Viewmodel for animal groups of a customer
    /// </summary>
    public class CustomerModelAnimalGroupViewModel : ViewModelBase
    {
        // Controls
        private IControlUserSetting? _animalGroupLayoutControlUserSettings;

        // Add form contexts
        private INorrorelFormContext? _addAnimalGroupFormContext;

        // Animal groups
        private NorrorelGridContext<CustomerAnimalGroupsValue>? _animalGroupValuesContext;
        /// <summary>
        /// Rows of the parameter grid; each row maps an animal group code to that group's value for
        /// the row's parameter. It stays null until the first reconciliation builds it, and that
        /// null state is what triggers the rebuild.
        /// </summary>
        private NorrorelObservableCollection<ParameterValuePerBlobValueRow>? _parameterValuesForAnimalGroups;
        /// <summary>
        /// Its variable columns are named by animal group code, and the reconciliation compares
        /// against those names.
        /// </summary>
        private NorrorelGridContext<ParameterValuePerBlobValueRow>? _parameterValuesContextForAnimalGroups;

        // TranslateToken, Image and NorrorelEnum
        private BestmixModelAnimalGroup _modelAnimalGroup;
        /// <summary>
        /// Taken from the model group, so the ModelAnimalGroup setter also raises a change for
        /// DisplayToken.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => ModelAnimalGroup.DisplayToken;
        public override NorrorelImage Image => NorrorelImage.None;

        // Context when in individual context
        private Customer? _entity;
        /// <summary>
        /// Supplies ModelAnimalGroupsParameterValues, which decide which parameters get a row;
        /// without it the reconciliation does nothing.
        /// </summary>
        private CustomerTemplate? _customerTemplate;

        #region public properties

        /// <summary>
        /// Control user settings for animal group layout
        /// </summary>
        public IControlUserSetting? AnimalGroupLayoutControlUserSettings
        {
            get { return _animalGroupLayoutControlUserSettings; }
            set
            {
                // Equal values return early, so bindings get no redundant change notification.
                if (Equals(_animalGroupLayoutControlUserSettings, value)) return;
                _animalGroupLayoutControlUserSettings = value;
                OnPropertyChanged(() => AnimalGroupLayoutControlUserSettings);
            }
        }

        /// <summary>
        /// Form to add new animal group
        /// </summary>
        public INorrorelFormContext? AddAnimalGroupFormContext
        {
            get { return _addAnimalGroupFormContext; }
            set
            {
                if (Equals(_addAnimalGroupFormContext, value)) return;
                _addAnimalGroupFormContext = value;
                OnPropertyChanged(() => AddAnimalGroupFormContext);
            }
        }

        /// <summary>
        /// Context for animal group values
        /// </summary>
        /// <returns></returns>
        public NorrorelGridContext<CustomerAnimalGroupsValue> AnimalGroupValuesContext
        {
            get => _animalGroupValuesContext;
            set
            {
                if (Equals(_animalGroupValuesContext, value)) return;
                _animalGroupValuesContext = value;
                OnPropertyChanged(() => AnimalGroupValuesContext);
            }
        }

        /// <summary>
        /// Parameter values for animal groups
        /// </summary>
        public NorrorelObservableCollection<ParameterValuePerBlobValueRow>? ParameterValuesForAnimalGroups
        {
            get { return _parameterValuesForAnimalGroups; }
            set
            {
                if (Equals(_parameterValuesForAnimalGroups, value)) return;
                _parameterValuesForAnimalGroups = value;
                OnPropertyChanged(() => ParameterValuesForAnimalGroups);
            }
        }

        /// <summary>
        /// Context for animal group values
        /// </summary>
        /// <returns></returns>
        public NorrorelGridContext<ParameterValuePerBlobValueRow>? ParameterValuesContextForAnimalGroups
        {
            get => _parameterValuesContextForAnimalGroups;
            private set
            {
                if (Equals(_parameterValuesContextForAnimalGroups, value)) return;
                _parameterValuesContextForAnimalGroups = value;
                OnPropertyChanged(() => ParameterValuesContextForAnimalGroups);
            }
        }

        /// <summary>
        /// Model animal group
        /// </summary>
        /// <returns></returns>
        public BestmixModelAnimalGroup ModelAnimalGroup
        {
            get { return _modelAnimalGroup; }
            set
            {
                // DisplayToken is raised as well because it is derived from this value.
                if (Equals(_modelAnimalGroup, value)) return;
                _modelAnimalGroup = value;
                OnPropertyChanged(() => DisplayToken);
                OnPropertyChanged(() => ModelAnimalGroup);
            }
        }

        /// <summary>
        /// When viewing from an individual customer
        /// </summary>
        public Customer? Entity
        {
            get { return _entity; }
            set
            {
                // HasAccessRead depends on Entity, so its change is raised before Entity's own.
                if (Equals(_entity, value)) return;
                _entity = value;
                OnPropertyChanged(() => HasAccessRead);
                OnPropertyChanged(() => Entity);
            }
        }

        /// <summary>
        /// When viewing from an individual customer
        /// </summary>
        public CustomerTemplate? CustomerTemplate
        {
            get { return _customerTemplate; }
            set
            {
                if (Equals(_customerTemplate, value)) return;
                _customerTemplate = value;
                OnPropertyChanged(() => CustomerTemplate);
            }
        }

        #endregion

          #region public readonly properties

        /// <summary>
        /// Checked again on every read, without throwing; it gates the remove menu button.
        /// </summary>
        public bool HasAccessRead => Permissions.HasDataPermission(Entity, EntityPermission.Read, throwExceptionIfNoPermission: false, permissionVersionName: null, filterIHasIsPrivate: true);
        /// <summary>
        /// Null unless Parent is the matching collection viewmodel; OnInitialized and both grid
        /// builders read setting keys through it.
        /// </summary>
        public CustomerModelAnimalGroupCollectionViewModel? CollectionViewModel => Parent as CustomerModelAnimalGroupCollectionViewModel;

        #endregion
      
        #region Constructors and OnInitialized

        /// <summary>
        /// Only stores the inputs; grids and forms are built in OnInitialized, once Parent is
        /// available.
        /// </summary>
        public CustomerModelAnimalGroupViewModel(BestmixModelAnimalGroup modelAnimalGroup, Customer customer, CustomerTemplate customerTemplate)
        {
            ModelAnimalGroup = modelAnimalGroup;
            Entity = customer;
            CustomerTemplate = customerTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The layout setting key comes from the parent collection viewmodel.
            AnimalGroupLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CollectionViewModel.AnimalGroupLayoutControlSettingKey);

            // Animal groups
            AnimalGroupValuesContext = CreateAnimalGroupContext();
            // Builds the add form whose submit handler is AddNewAnimalGroupToCustomer.
            LoadAnimalGroupAddFormContext();

            // Parameter values
            ParameterValuesContextForAnimalGroups = CreateParameterValuesContextForAnimalGroups();
            // On this first run the row collection is still null, so the reconciliation recreates
            // the parameter grid context and fills its rows before adding columns.
            await CalculateAnimalGroupParameterValuesContext();
            await ApiClient.GetListObjects<ListParameter>();
        }

        #endregion

        #region Animal Groups Context

        /// <summary>
        /// Creates context for animal groups
        /// </summary>
        /// <returns></returns>
        private NorrorelGridContext<CustomerAnimalGroupsValue> CreateAnimalGroupContext()
        {
            // Single selection, because the remove action works on SelectedItem only.
            NorrorelGridContext<CustomerAnimalGroupsValue> context = new NorrorelGridContext<CustomerAnimalGroupsValue>();
            context.IsMultiSelect = false;
            context.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code, false);
            // After a description edit, DisplayToken change is raised on the edited row so
            // displays bound to that token refresh; the callback always reports success.
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, true, null, (RowCellValue r) => { (r.CurrentRow as CustomerAnimalGroupsValue)?.NotifyOfPropertyChange(nameof(CustomerAnimalGroupsValue.DisplayToken)); return Task.FromResult(true); });
            context.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription, true).WithIsVisible(false);

            // Items are read from Entity each time the grid asks, so groups added or removed on
            // the server show without replacing the context.
            context.DynamicItems = () => Entity.AnimalGroups;
            // ModelAnimalGroup.Name is read once here, so the filter keeps the name that was
            // current when the context was built.
            NorrorelFilter<CustomerAnimalGroupsValue> modelAnimalGroupFilter = new NorrorelFilter<CustomerAnimalGroupsValue>(x => x.ModelAnimalGroupName, ModelAnimalGroup.Name);
            context.DynamicFixedFilter = () => modelAnimalGroupFilter;

            // The delete button runs on the Delete key with no modifier. It acts on the selected
            // item at run time and is gated by the HasAccessRead predicate.
            context.ContextMenuItems = new NorrorelMenuItemCollection ( new NorrorelMenuItem[] { new NorrorelMenuButton(BestmixToken.Button_RemoveAnimalGroup, NorrorelImage.Delete, CommandBuilder.CreateAsync(async o => await RemoveAnimalGroupFromCustomer(context.SelectedItem), canExecute: null, Key.Delete, ModifierKeys.None), () => HasAccessRead) });
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CollectionViewModel.AnimalGroupsGridSettingKey);

            return context;
        }

        /// <summary>
        /// Add new animal group
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private async Task AddNewAnimalGroupToCustomer(string s)
        {
            // This task is already complete, so the method runs synchronously up to the first
            // ExecuteFunction.
            await Task.FromResult(true);
            // Null or empty input returns without any server call.
            if (string.IsNullOrEmpty(s) || s.Length == 0)
            {
                return;
            }

            // The argument carries the entered text and the model animal group, so the new group
            // is created under this viewmodel's model group.
            FunctionArgument customerCode = new FunctionArgument().WithString(s).WithEnum(ModelAnimalGroup);
            await ExecuteFunction(ApiFunction.AddNewAnimalGroupToCustomer, Entity, customerCode);
            
            // Adds a grid column for the new group if Entity now holds it together with its
            // parameter values.
            await CalculateAnimalGroupParameterValuesContext();
            // A new form context is assigned, raising AddAnimalGroupFormContext, so the view binds
            // to a fresh form after each add.
            LoadAnimalGroupAddFormContext();
        }

        /// <summary>
        /// Load Animal group context
        /// </summary>
        private void LoadAnimalGroupAddFormContext()
        {
            // The form is created for Customer, and AddNewAnimalGroupToCustomer is its submit
            // callback.
            AddAnimalGroupFormContext = CommonFormContexts.CreateFormContextForAddToBlob<Customer>(BestmixToken.UiLabel_AddAnimalGroup, AddNewAnimalGroupToCustomer);
        }

        /// <summary>
        /// Remove animal group from customer
        /// </summary>
        /// <param name="animalGroupToDelete"></param>
        /// <returns></returns>
        private async Task RemoveAnimalGroupFromCustomer(BlobValueWithCodeDesc animalGroupToDelete)
        {
            // Called with a null SelectedItem when the key or button fires with nothing selected.
            if (animalGroupToDelete is null)
            {
                return;
            }

            // The remove function takes a list of domain keys, so the single key is wrapped in a
            // one-item list.
            string animalGroupDomainKey = animalGroupToDelete.DomainKey;
            List<string> domainKeys = new List<string>();
            domainKeys.Add(animalGroupDomainKey);

            // The confirmation text includes the group's DisplayValue.
            bool? messageBoxResult = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CustomerRemoveAnimalGroup.WithParams(animalGroupToDelete.DisplayValue), BestmixToken.MsgBox_CustomerRemoveAnimalGroupTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark);
            // Both No and a null result, such as a dismissed dialog, cancel the removal.
            if (messageBoxResult != true)
            {
                return;
            }

            // The busy state covers only the server call and ends before the selection is cleared
            // and the grids are reconciled.
            using (new BusyIndicator(this, AnimalGroupValuesContext))
            {
                FunctionArgument customerCode = new FunctionArgument().WithDomainKeyList(domainKeys);
                await ExecuteFunction(ApiFunction.RemoveAnimalGroupFromCustomer, Entity, customerCode);
            }

            // The removed group is no longer in the grid, so its selection is cleared.
            AnimalGroupValuesContext.SelectedItems.Clear();
            // The removed group's column is dropped if Entity no longer has parameter values under
            // its domain key.
            await CalculateAnimalGroupParameterValuesContext();
        }

        #endregion

        #region Parameter Value Grid context for Animal groups

        /// <summary>
        /// Creates context for animal groups
        /// </summary>
        /// <returns></returns>
        private NorrorelGridContext<ParameterValuePerBlobValueRow> CreateParameterValuesContextForAnimalGroups()
        {
            NorrorelGridContext<ParameterValuePerBlobValueRow> context = new NorrorelGridContext<ParameterValuePerBlobValueRow>();
            // Adds the fixed columns describing each row's Parameter; per-group columns are added
            // later by the reconciliation.
            context.AddSubEntityLookupEditFields(pmValue => pmValue.Parameter, null, true);
            // Rows are read through the property, so replacing the collection needs no rebinding.
            context.DynamicItems = () => ParameterValuesForAnimalGroups;
            // Sorting is turned off only for the fields present now; dynamic columns turn it off
            // one by one when they are added.
            context.GridFields.ForEach(field => { field.IsSortable = false; });
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(CollectionViewModel.AnimalGroupParametersGridSettingKey);
            return context;
        }

        /// <summary>
        /// Calculate parameter values context for customer
        /// </summary>
        /// <returns></returns>
        private async Task CalculateAnimalGroupParameterValuesContext()
        {
            // Without a customer or a template the grid is left unchanged.
            if (Entity != null && CustomerTemplate != null)
            {
                // Step 1 - Gather Values
                Dictionary<int, ParameterValue> availableParameterValues = CustomerTemplate.ModelAnimalGroupsParameterValues.OrderBy(x => x.Sequence).Where(x => x.ModelAnimalGroupPropertyName == ModelAnimalGroup.Name).ToDictionary(x => x.ParameterId, x => x.ParameterValue);
                // A full rebuild happens only when no rows exist yet. Later calls keep the rows
                // and only reconcile columns and remove rows.
                if (ParameterValuesForAnimalGroups == null)
                {
                    // The context is recreated here, so the first build starts without any
                    // per-group columns.
                    ParameterValuesContextForAnimalGroups = CreateParameterValuesContextForAnimalGroups();
                    ParameterValuesForAnimalGroups = new NorrorelObservableCollection<ParameterValuePerBlobValueRow>();
                    // ToDictionary throws if the template lists a ParameterId twice for this model
                    // group. Each group's ParameterValues map is keyed by the parameter id as
                    // text, so id 12 reads key "12" and stores it under the group code, for
                    // example "G1".
                    foreach (int parameterId in availableParameterValues.Keys)
                    {
                        ParameterValuesForAnimalGroups.Add(new ParameterValuePerBlobValueRow
                        {
                            Parameter = availableParameterValues[parameterId].Parameter,
                            ParameterValues = Entity.AnimalGroupsParameterValues.Where(x => x.ModelAnimalGroupName == ModelAnimalGroup.Name).ToDictionary(x => x.Code, x => x.ParameterValues[$"{parameterId}"])
                        });
                    }
                }

                // Step 2 - Update context for available columns
                HashSet<string> currentAnimalGroupFieldsMap = new HashSet<string>(ParameterValuesContextForAnimalGroups.GridFields.Where(x => x.FieldType == NorrorelGridFieldType.Variable).Select(x => x.HeaderTokenName));

                // Both settings are fetched once and passed to every column added in this run.
                var availableParameterValuesUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
                var availableParameterValuesLookupUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

                // Only parameter value sets of this model animal group are considered.
                foreach (CustomerAnimalGroupsParameterValues animalGroupParameterValues in Entity.AnimalGroupsParameterValues.Where(x => x.ModelAnimalGroupName == ModelAnimalGroup.Name))
                {
                    // Add missing columns
                    string animalGroupCode = animalGroupParameterValues.Code;
                    // Only Code and ModelAnimalGroupName are set, so the domain key is built from
                    // those two values.
                    CustomerAnimalGroupsValue idDummy = new CustomerAnimalGroupsValue { Code = animalGroupCode, ModelAnimalGroupName = animalGroupParameterValues.ModelAnimalGroupName };
                    string animalGroupDomainKey = new NorrorelDomainKey(idDummy).ToString();
              
                    // A column is added only for groups that are also present in
                    // Entity.AnimalGroups.
                    if (Entity.AnimalGroups.GetByDomainKey(animalGroupDomainKey) != null)
                    {
                        // Add new data to existing columns

                        if (!currentAnimalGroupFieldsMap.Contains(animalGroupCode))
                        {

                            // Existing rows receive this group's values first, so the new column's
                            // value getter finds its key in every row.
                            foreach (ParameterValuePerBlobValueRow row in ParameterValuesForAnimalGroups)
                            {
                                // The value is looked up by the row's parameter id as text, the
                                // same way as in the initial build.
                                row.ParameterValues[animalGroupCode] = animalGroupParameterValues.ParameterValues[$"{row.Parameter.Id}"];
                            }

                            // Cells show VisualValue, and data type, list values and decimals are
                            // taken from the row's parameter. Edits go to
                            // OnGridCellUserEditedForAnimalgroup with this column's code, and the
                            // header reads the group's DisplayToken from Entity.
                            NorrorelGridField field = ParameterValuesContextForAnimalGroups.AddFieldVariableType(animalGroupCode, NorrorelTranslateToken.FromText(animalGroupCode), x => x.ParameterValues[animalGroupCode].VisualValue, x => x.Parameter.DataType, x => x.Parameter.ListValues, x => x.Parameter.NumberOfDecimals, 2000, true, rowcell => OnGridCellUserEditedForAnimalgroup(rowcell, animalGroupCode), null, () => Entity.AnimalGroups[animalGroupDomainKey].DisplayToken, availableParameterValuesUserSettings, availableParameterValuesLookupUserSettings).
                                    WithIsDynamic(true);
                            // Cells turn read-only on rows where BlockedBySecurity is true.
                            field.WithDynamicIsReadonly<ParameterValuePerBlobValueRow>(x => x.BlockedBySecurity);
                            field.IsSortable = false;
                        }
                    }
                }

                // Remove unavailable columns
                foreach (string animalGroupColumn in currentAnimalGroupFieldsMap)
                {
                    CustomerAnimalGroupsValue idDummy = new CustomerAnimalGroupsValue { Code = animalGroupColumn, ModelAnimalGroupName = ModelAnimalGroup.Name };
                    NorrorelDomainKey animalGroupDomainKey = new NorrorelDomainKey(idDummy);
                    // Columns are checked against AnimalGroupsParameterValues, not AnimalGroups.
                    // The set was filled before columns were added, so only columns that existed
                    // at the start of this call can be removed.
                    if (Entity.AnimalGroupsParameterValues.GetByDomainKey((string)animalGroupDomainKey) == null)
                    {
                        // Columns are matched by HeaderTokenName, the same name the set was built
                        // from.
                        NorrorelGridField? fieldToRemove = ParameterValuesContextForAnimalGroups.GridFields.SingleOrDefault(x => x.HeaderTokenName == animalGroupColumn);
                        ParameterValuesContextForAnimalGroups.GridFields.Remove(fieldToRemove);
                    }
                }

                #region Step 3 - Update Parameter lines

                // When the template has no parameters for this model group, no rows are removed.
                if (availableParameterValues.Any())
                {
                    // Remove
                    List<ParameterValuePerBlobValueRow> toRemove = new List<ParameterValuePerBlobValueRow>();
                    // Rows are only removed here; rows for parameters added to the template later
                    // are not created, because the rows are built only when the collection is
                    // null.
                    foreach (var parameterValue in ParameterValuesForAnimalGroups)
                    {
                        if (!availableParameterValues.ContainsKey(parameterValue.Parameter.Id))
                        {
                            toRemove.Add(parameterValue);
                        }
                    }
                    // Rows are collected first and removed afterwards, so the collection is not
                    // changed while it is being enumerated.
                    ParameterValuesForAnimalGroups.RemoveRange(toRemove);
                }

                #endregion

                // Already complete, so the whole reconciliation runs synchronously.
                await Task.FromResult(true);
            }
        }

        /// <summary>
        /// Define what should happen when the grid context cell gets changed
        /// </summary>
        /// <param name="rowcell"></param>
        /// <param name="animalGroupCode"></param>
        /// <returns></returns>
        private async Task OnGridCellUserEditedForAnimalgroup(RowCellValue rowcell, string animalGroupCode)
        {
            // Each row of this grid is a ParameterValuePerBlobValueRow, so the cast matches the
            // grid's item type.
            ParameterValuePerBlobValueRow parameterRow = (ParameterValuePerBlobValueRow)rowcell.CurrentRow;
            // The server receives the parameter id, then the group code and model group name as a
            // list, then the cell value as JSON and the parameter's data type.
            await ExecuteFunction(ApiFunction.SetCustomerAnimalgroupParameterValue, Entity, new FunctionArgument().WithInt(parameterRow.Parameter.Id).WithStringList(new List<string> { animalGroupCode, ModelAnimalGroup.Name }).WithJsonObject(rowcell.CellValue).WithEnum(parameterRow.Parameter.DataType));
            // After the server call the columns and rows are reconciled again against Entity.
            await CalculateAnimalGroupParameterValuesContext();
        }

        #endregion
    }
}
