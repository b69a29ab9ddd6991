/*
 * A dialog view model that loads a customer's cross-reference table rows through an API function,
 * shows them in a grid where the relation code can be edited, and sends the whole list back on
 * save. Initialization builds the button bar, fetches the rows, stores a JSON snapshot of them and
 * then builds a grid over that same list. Unsaved changes are found by serializing the current
 * list and comparing it with the snapshot. Each save refreshes the snapshot. The save,
 * save-and-close and close buttons call Save, SaveAndClose and CloseDialog.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Frontend.Interfaces.ButtonBar;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Customers;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Customers
{
    public class ViewCustomerCrossReferenceTablesViewModel : 
        DialogViewModelBase, 
        ICanSaveAndClose,
        IHasButtonBar,
        IHasButtonBarAutomationID
    {
        /// <summary>
        /// Each instance of this dialog keeps its own row list, which it saves and compares.
        /// </summary>
        private List<CustomerCrossReferenceTableRow> _crossReferenceTablesCodeRows { get; set; } = new();

        /// <summary>
        /// The customer is passed to both API calls, and its DisplayValue fills the dialog title.
        /// </summary>
        private readonly Customer _customer;
        private readonly INorrorelViewModel _parent;

        /// <summary>
        /// The title token takes the customer's display value as its parameter.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            BestmixToken.UILabel_ViewCustomerRelationTables.WithParams(_customer.DisplayValue);

        public override NorrorelImage Image => BestmixImage.CrossReferenceTable;

        private NorrorelMenuItemCollection _buttons;
        public NorrorelMenuItemCollection Buttons
        {
            get => _buttons;
            set
            {
                // Assigning the same collection again raises no change notification.
                if (Equals(_buttons, value))
                {
                    return;
                }

                _buttons = value;
                OnPropertyChanged(nameof(Buttons));
            }
        }

        /// <summary>
        /// The automation id comes from the navigation details token, not from this dialog's own
        /// title.
        /// </summary>
        public string ButtonBarAutomationID =>
            AutomationIdHelper.GetAutomationIdForToolBar(NorrorelTranslateToken.Navigation_Details);

        private INorrorelGridContext _relationTablesGridContext;
        public INorrorelGridContext RelationTablesGridContext
        {
            get => _relationTablesGridContext;
            // Only OnInitialized assigns this, so the grid appears only after the rows have
            // loaded.
            private set
            {
                if (Equals(_relationTablesGridContext, value))
                {
                    return;
                }
                
                _relationTablesGridContext = value;
                OnPropertyChanged(nameof(RelationTablesGridContext));
            }
        }

        private string _originalCrossReferenceTableRows;
        /// <summary>
        /// The comparison is on the JSON text, so an edit that is undone restores equality. For
        /// example, changing a RelationCode from "A" to "B" makes the text differ, and changing it
        /// back to "A" clears the pending change.
        /// </summary>
        private string OriginalCrossReferenceTableRows
        {
            get => _originalCrossReferenceTableRows;
            set
            {
                if (string.Equals(_originalCrossReferenceTableRows, value))
                {
                    return;
                }

                _originalCrossReferenceTableRows = value;
                OnPropertyChanged(nameof(OriginalCrossReferenceTableRows));
            }
        }

        public ViewCustomerCrossReferenceTablesViewModel(
            Customer customer,
            INorrorelViewModel parent)
        {
            _customer = customer;
            _parent = parent;
            UseModernStyle = false;
            ReserveSpaceForBottomButtons = false;
        }

        /// <summary>
        /// Order matters: the button bar exists before the load finishes, and the grid is built
        /// only after the rows and their snapshot are set, because it reads the row list.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            CreateButtonBar();
            _crossReferenceTablesCodeRows = await GetCrossReferenceTables();
            // The snapshot is taken right after loading, so a dialog that has just opened reports
            // no pending changes.
            OriginalCrossReferenceTableRows = _crossReferenceTablesCodeRows.ToJson();
            RelationTablesGridContext = CreateCustomerCrossReferenceTablesContext();
        }

        private NorrorelGridContext<CustomerCrossReferenceTableRow> CreateCustomerCrossReferenceTablesContext()
        {
            var gridContext = new NorrorelGridContext<CustomerCrossReferenceTableRow>();
            gridContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.CrossReferenceTable.Code, isEditable: false);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.CrossReferenceTable.DescriptionText);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.CrossReferenceTable.ExtendedDescriptionText).WithIsVisible(false);
            // RelationCode is the only editable column. It is limited to 256 characters and
            // becomes read-only on any row whose cross-reference table lacks update permission.
            gridContext.AddFieldText(BestmixToken.Field_CrossReferenceCode, x => x.RelationCode, isEditable: true).WithMaxLength(256).WithDynamicIsReadonly<CustomerCrossReferenceTableRow>(x=>!x.CrossReferenceTable.HasUpdatePermission);
            // The grid's column settings are stored under a customer-specific user setting key.
            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Customer_Edit_RelationTablesGrid);
            gridContext.ShowAutoFilterRow = true;
            // The grid gets the field's list reference itself, so Save and HasPendingChanges work
            // on the rows the grid shows.
            gridContext.Items = _crossReferenceTablesCodeRows;
            return gridContext;
        }

        private async Task<List<CustomerCrossReferenceTableRow>> GetCrossReferenceTables()
        {
            var getCrossReferenceTablesResult = await ExecuteFunction(ApiFunction.GetCustomerCrossReferenceTables, _customer);
            // The result's Json payload is deserialized straight into the row list.
            return getCrossReferenceTablesResult.Result.Json.FromJson<List<CustomerCrossReferenceTableRow>>();
        }

        private async Task<bool> SaveRelationTables()
        {
            // Every row is serialized into the argument, not only the edited ones.
            var cleanAutoGenerateRelationTablesFunctionArgument =
                new FunctionArgument().WithJsonObject(_crossReferenceTablesCodeRows);
            var saveResult = await ExecuteFunction(ApiFunction.SaveCustomerCrossReferenceTables, _customer, cleanAutoGenerateRelationTablesFunctionArgument);
            var autoGenerateRelationTablesResult = saveResult.Result.Bool;
            // A false result only shows an information message, and execution then carries on as
            // if the save had succeeded.
            if (autoGenerateRelationTablesResult == false)
            {
                var messageBox = BestmixToken.ErrMsg_RelationTable_NoUpdateRightsForAutoGenerate.WithParams(string.Empty);
                DialogProvider.ShowMessageBox(
                    this,
                    messageBox,
                    NorrorelTranslateToken.NullToken,
                    MsgBoxButton.Ok,
                    MsgBoxImage.Information);
            }

            // The snapshot is refreshed and true is returned whether the result was true or false.
            // As a result, SaveAndClose closes the dialog after every save that completes.
            OriginalCrossReferenceTableRows = _crossReferenceTablesCodeRows.ToJson();
            return true;
        }

        private void CreateButtonBar()
        {
            var buttons = new NorrorelMenuItemCollection();
            // These predicates always return true, so all three buttons stay enabled.
            var saveCloseButton = ButtonBuilder.CreateSaveCloseButton(this, () => true, 10);
            var saveButton = ButtonBuilder.CreateSaveButton(this, () => true, 20);
            var closeButton = ButtonBuilder.CreateCloseButton(this, () => true, 50);
            // The close button's command is replaced so that it calls CloseDialog with the same
            // argument SaveAndClose uses.
            closeButton.Command = CommandBuilder.Create(() => CloseDialog(true));
            buttons.Add(saveCloseButton);
            buttons.Add(saveButton);
            buttons.Add(closeButton);

            Buttons = buttons;
        }

        #region ICanSave

        /// <summary>
        /// Saving is always allowed, whatever the grid contents are.
        /// </summary>
        public bool CanSave => true;

        public async Task<bool> Save()
        {
            return await SaveRelationTables();
        }

        #endregion

        #region ICanSaveAndClose

        public async Task SaveAndClose()
        {
            if (await Save())
            {
                await CloseDialog(true);
            }
        }
        #endregion

        public override async Task<bool> HasPendingChanges()
        {
            // The base class check comes first. The row snapshot is compared only when the base
            // class reports no changes.
            return await base.HasPendingChanges()
                   || OriginalCrossReferenceTableRows != _crossReferenceTablesCodeRows.ToJson();
        }

        public override Task<bool> HandlePendingChanges(Func<Task> confirmAction = null, Func<Task> denyAction = null)
        {
            // Confirming pending changes runs Save. The caller's confirm action is replaced, and
            // its deny action is not passed on to the base class.
            return base.HandlePendingChanges(confirmAction:async () => await Save());
        }
    }
}
