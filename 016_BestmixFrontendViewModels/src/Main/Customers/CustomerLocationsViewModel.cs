/*
 * Backs the locations tab of a customer edit screen with three parts: a grid of the customer's
 * locations, a form for adding one, and a second grid whose rows are the template's location
 * parameters and whose columns are location codes. Adding a location, removing one and editing a
 * cell each run an API function against Entity and then call
 * CalculateLocationParameterValuesContext. That method adds columns for new locations, drops
 * columns whose code has no parameter-value entry any more, and drops rows for parameters the
 * template no longer lists. Rows are built only when ParameterValuesForLocations is null, so
 * initialisation and entity refresh null it first to force a full rebuild.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Customers
{
    public class CustomerLocationsViewModel : EditViewModelPartBase<Customer>
    {
        private NorrorelGridContext<BlobValueWithCodeDesc> locationValuesContext;
        private INorrorelFormContext addLocationFormContext;
        /// <summary>
        /// Rows of the parameter grid, one per template parameter. Null means the next calculation
        /// rebuilds the rows and the grid context from scratch.
        /// </summary>
        private NorrorelObservableCollection<ParameterValuePerBlobValueRow> parameterValuesForLocations;
        private NorrorelGridContext<ParameterValuePerBlobValueRow> parameterValuesContextForLocations;
        private IControlUserSetting locationLayoutControlUserSetting;

        public CustomerTemplate CustomerTemplate { get; }

        public NorrorelGridContext<BlobValueWithCodeDesc> LocationValuesContext
        {
            get => locationValuesContext;
            set
            {
                // Skips assignment and change notification when the same instance is set again.
                // The other properties here follow the same pattern.
                if (Equals(locationValuesContext, value))
                    return;
                locationValuesContext = value;
                OnPropertyChanged(nameof(LocationValuesContext));
            }
        }

        public INorrorelFormContext AddLocationFormContext
        {
            get => addLocationFormContext;
            set
            {
                if (Equals(addLocationFormContext, value))
                    return;
                addLocationFormContext = value;
                OnPropertyChanged(nameof(AddLocationFormContext));
            }
        }

        public NorrorelObservableCollection<ParameterValuePerBlobValueRow> ParameterValuesForLocations
        {
            get => parameterValuesForLocations;
            set
            {
                if (Equals(parameterValuesForLocations, value))
                    return;
                parameterValuesForLocations = value;
                OnPropertyChanged(nameof(ParameterValuesForLocations));
            }
        }

        public NorrorelGridContext<ParameterValuePerBlobValueRow> ParameterValuesContextForLocations
        {
            get => parameterValuesContextForLocations;
            private set
            {
                if (Equals(parameterValuesContextForLocations, value))
                    return;
                parameterValuesContextForLocations = value;
                OnPropertyChanged(nameof(ParameterValuesContextForLocations));
            }
        }

        /// <summary>
        /// Null when Parent is some other type. In that case reading the setting-key properties
        /// below throws NullReferenceException.
        /// </summary>
        public CustomerEditViewModel CustomerEditViewModel => Parent as CustomerEditViewModel;

        public NorrorelUserSettingKey LocationLayoutControlSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_LocationLayoutControl);

        public IControlUserSetting LocationLayoutControlUserSettings
        {
            get => locationLayoutControlUserSetting;
            set
            {
                if (Equals(locationLayoutControlUserSetting, value))
                    return;
                locationLayoutControlUserSetting = value;
                OnPropertyChanged(nameof(LocationLayoutControlUserSettings));
            }
        }

        public NorrorelUserSettingKey LocationsGridSettingKey =>
            CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_LocationsGrid);

        public NorrorelUserSettingKey LocationParametersGridSettingKey =>
            CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_LocationParametersGrid);

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Locations;

        public CustomerLocationsViewModel(CustomerTemplate customerTemplate)
        {
            CustomerTemplate = customerTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // The grid contexts created next read their setting keys through
            // CustomerEditViewModel, so Parent must be a CustomerEditViewModel by this point.
            LocationLayoutControlUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LocationLayoutControlSettingKey);
            LocationValuesContext = CreateLocationContext();
            LoadLocationAddFormContext();
            ParameterValuesContextForLocations = CreateParameterValuesContextForLocations();
            // Nulling the rows makes the following calculation rebuild the parameter grid context
            // and all rows from CustomerTemplate and Entity.
            ParameterValuesForLocations = null;
            await CalculateLocationParameterValuesContext();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            // The calculation adds parameter rows only when the collection is null, so the rows
            // are dropped here to pick up any change in the template's parameters.
            ParameterValuesForLocations = null;
            await CalculateLocationParameterValuesContext();
        }

        private NorrorelGridContext<BlobValueWithCodeDesc> CreateLocationContext()
        {
            var ctx = new NorrorelGridContext<BlobValueWithCodeDesc>
            {
                IsMultiSelect = false
            };

            ctx.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Code);
            // When a description is edited, the row is told that DisplayToken changed. The double
            // cast yields null for rows that are not OverwritableObject, and the notification is
            // then skipped. The callback always returns true.
            ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, x => x.Description, true, null,
                    r =>
                    {
                        ((r.CurrentRow as BlobValueWithCodeDesc) as OverwritableObject)?.NotifyOfPropertyChange(nameof(BlobValue.DisplayToken));
                        return Task.FromResult(true);
                    });
            ctx.AddFieldMultiLanguage(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);

            // Evaluated on each read, so the grid follows Entity.Locations even after Entity is
            // replaced.
            ctx.DynamicItems = () => Entity.Locations;

            // One remove action, bound to the Delete key and gated on HasAccessUpdate. It acts on
            // SelectedItem, since multi-select is off.
            ctx.ContextMenuItems = new NorrorelMenuItemCollection(new NorrorelMenuItem[]
            {
                new NorrorelMenuButton(BestmixToken.Button_RemoveLocation, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => { await RemoveLocation(ctx.SelectedItem); }, key: Key.Delete), () => HasAccessUpdate)
            });

            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LocationsGridSettingKey);
            return ctx;
        }

        private async Task AddNewLocationToCustomer(string s)
        {
            // The form's string goes to the API as the argument for the new location.
            // Recalculation then adds a column for it once its code appears in both
            // Entity.Locations and Entity.LocationsParameterValues.
            await ExecuteFunction(ApiFunction.AddNewLocationToCustomer, Entity, new FunctionArgument().WithString(s));
            await CalculateLocationParameterValuesContext();
            // A new form context replaces the one just used for this entry.
            LoadLocationAddFormContext();
        }

        private void LoadLocationAddFormContext()
        {
            // AddNewLocationToCustomer is the form's submit callback, so each add rebuilds this
            // context through it.
            AddLocationFormContext = CommonFormContexts.CreateFormContextForAddToBlob<Customer>(BestmixToken.UiLabel_AddLocation, AddNewLocationToCustomer);
        }

        private async Task RemoveLocation(BlobValueWithCodeDesc locationToDelete)
        {
            if (locationToDelete == null)
                return;

            // The API takes a list of keys, so the single code is wrapped in a one-element list.
            var code = locationToDelete.DomainKey;
            List<string> keys = [code];

            var answer = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CustomerRemoveLocation.WithParams(locationToDelete.DisplayValue),
                BestmixToken.MsgBox_CustomerRemoveLocationTitle, MsgBoxButton.OKCancel, MsgBoxImage.Question);

            // Only an explicit true goes on to remove the location.
            if (answer != true)
                return;

            // The locations grid shows as busy only while the API call runs.
            using (new BusyIndicator(this, LocationValuesContext))
            {
                await ExecuteFunction(ApiFunction.RemoveLocationsFromCustomer, Entity, new FunctionArgument().WithStringList(keys));
            }
            // Clearing the selection means no removed row stays selected. Recalculation then drops
            // the location's parameter column if Entity.LocationsParameterValues no longer has
            // that code.
            LocationValuesContext.SelectedItems.Clear();
            await CalculateLocationParameterValuesContext();
        }

        private NorrorelGridContext<ParameterValuePerBlobValueRow> CreateParameterValuesContextForLocations()
        {
            var ctx = new NorrorelGridContext<ParameterValuePerBlobValueRow>();

            // Fixed columns for the row's Parameter. Location columns are appended later by
            // CalculateLocationParameterValuesContext.
            ctx.AddSubEntityLookupEditFields(pv => pv.Parameter);
            ctx.DynamicItems = () => ParameterValuesForLocations;
            // Only covers the fields present now. Each location column added later turns sorting
            // off on its own.
            ctx.GridFields.ForEach(field => field.IsSortable = false);

            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(LocationParametersGridSettingKey);
            return ctx;
        }

        public async Task CalculateLocationParameterValuesContext()
        {
            // Nothing is built until both the entity and the template are present.
            if (Entity == null || CustomerTemplate == null)
                return;

            // One entry per template parameter, keyed by ParameterId and inserted in Sequence
            // order. ToDictionary throws ArgumentException if two entries share a ParameterId.
            var parameterValueDictForLocationsOrdered = CustomerTemplate.LocationsParameterValues.OrderBy(x => x.Sequence)
                .ToDictionary(x => x.ParameterId, x => x);

            if (ParameterValuesForLocations == null)
            {
                // A fresh context has no location columns, so every location counts as new in the
                // loop below.
                ParameterValuesContextForLocations = CreateParameterValuesContextForLocations();
                ParameterValuesForLocations = [];

                foreach (var parameterId in parameterValueDictForLocationsOrdered.Keys)
                {
                    // Each row maps a location code to that location's value for the parameter,
                    // looked up by the parameter id as a string. For parameter 7 and locations A
                    // and B, the row holds the entries stored under key "7" in A's and B's value
                    // lists.
                    ParameterValuesForLocations.Add(
                        new ParameterValuePerBlobValueRow
                        {
                            Parameter = parameterValueDictForLocationsOrdered[parameterId].Parameter,
                            ParameterValues = Entity.LocationsParameterValues.ToDictionary(x => x.Code,
                                x => x.ParameterValues[$"{parameterId}"])
                        });
                }
            }

            // Despite its name, this set holds the codes of location columns already in the grid.
            // It is used to skip re-adding those columns and, later, as the candidates for
            // removal.
            var locationsToRemove = new HashSet<string>(
                ParameterValuesContextForLocations.GridFields
                    .Where(x => x.FieldType == NorrorelGridFieldType.ParameterValue)
                    .Select(x => x.HeaderTokenName));

            var setting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_GridLayout);
            var lookupSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ParameterListValueSelection_Lookup);

            foreach (var locationParameterValueList in Entity.LocationsParameterValues)
            {
                var locationCode = locationParameterValueList.Code;

                // A column is added only for a code that is also a current location and has no
                // column yet. Each row's value for that code is written first, so the new column's
                // selector finds an entry.
                if (Entity.Locations.GetByDomainKey(locationCode) != null && !locationsToRemove.Contains(locationCode))
                {
                    foreach (var row in ParameterValuesForLocations)
                    {
                        row.ParameterValues[locationCode] =
                            locationParameterValueList.ParameterValues[$"{row.Parameter.Id}"];
                    }

                    // The header token is read through a lambda from Entity.Locations, so it
                    // follows the location's current data. Cell edits go to
                    // OnGridCellUserEditedForLocation with this column's code.
                    var field = ParameterValuesContextForLocations
                        .AddFieldVariableType(locationCode, NorrorelTranslateToken.FromText(locationCode),
                            x => x.ParameterValues[locationCode].VisualValue, x => x.Parameter.DataType,
                            x => x.Parameter.ListValues, x => x.Parameter.NumberOfDecimals, 2000, true,
                            rowcell => OnGridCellUserEditedForLocation(rowcell, locationCode), null,
                            () => Entity.Locations[locationCode].DisplayToken, setting, lookupSetting);
                    // Cells are read-only on rows blocked by security.
                    field.WithDynamicIsReadonly<ParameterValuePerBlobValueRow>(x => x.BlockedBySecurity);
                    field.IsSortable = false;
                }
            }

            foreach (var locationColumn in locationsToRemove)
            {
                // An existing column stays as long as its code still has a parameter-value entry,
                // even if the location is gone from Entity.Locations.
                if (Entity.LocationsParameterValues.GetByDomainKey(locationColumn) == null)
                {
                    var field = ParameterValuesContextForLocations.GridFields.SingleOrDefault(x => x.HeaderTokenName == locationColumn);
                    ParameterValuesContextForLocations.GridFields.Remove(field);
                }
            }

            //parameters to be removed
            if (parameterValueDictForLocationsOrdered.Any())
            {
                // With an empty template no row is removed. Otherwise, rows whose parameter the
                // template no longer lists are collected first and removed together, so the
                // collection is not changed while it is being enumerated.
                var removeParameters = new List<ParameterValuePerBlobValueRow>();
                foreach (var pv in ParameterValuesForLocations)
                {
                    if (!parameterValueDictForLocationsOrdered.ContainsKey(pv.Parameter.Id))
                    {
                        removeParameters.Add(pv);
                    }
                }
                ParameterValuesForLocations.RemoveRange(removeParameters);
            }

            await Task.FromResult(true);
        }


        private async Task OnGridCellUserEditedForLocation(RowCellValue rowcell, string locationCode)
        {
            // This handler is attached only to location columns of the parameter grid, so
            // CurrentRow is one of its rows.
            var row = (ParameterValuePerBlobValueRow)rowcell.CurrentRow;

            // Sends the parameter id, the location code, the edited cell value as JSON and the
            // parameter's data type. The grid is then recalculated.
            await ExecuteFunction(ApiFunction.SetCustomerLocationParameterValue, Entity, new FunctionArgument().WithInt(row.Parameter.Id)
                .WithString(locationCode)
                .WithJsonObject(rowcell.CellValue).WithEnum(row.Parameter.DataType));

            await CalculateLocationParameterValuesContext();
        }
    }
}
