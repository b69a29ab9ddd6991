/*
 * Drives a dialog that approves or rejects products' approval-role entries for the current user.
 * On initialization it resolves the user and fetches the role statuses for the products passed in.
 * It filters them down to rows the user may act on and builds a grid that reads that same row
 * list. LoadProducts can replace the rows with the statuses for every role the user belongs to,
 * and Confirm sends the selected rows with the target status to the server, keeping the returned
 * rows in UpdatedProductApprovalRoleRows. _currentUser must be loaded before any filtering, and
 * GridContext before LoadProducts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.Products
{
    public class ProductApproveRejectDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Fixed in the constructor; it decides the image, the button text, which rows are filtered
        /// out, the message texts and the status sent on confirm.
        /// </summary>
        private bool _isApprove;
        private NorrorelImage _displayImage;
        /// <summary>
        /// Copy of the product ids given to the constructor, used only for the initial status
        /// fetch.
        /// </summary>
        private List<int> _defaultSelectedIds;
        private NorrorelFormContext<ProductApproveRejectDialogViewModel> _formContext;
        private NorrorelGridContext<ProductApprovalRoleStatus> _gridContext;
        /// <summary>
        /// One list instance that FilterApprovalRows clears and refills in place, so the grid's
        /// DynamicItems delegate sees new rows without the list being swapped.
        /// </summary>
        private List<ProductApprovalRoleStatus> _productApprovalRoleRows = new List<ProductApprovalRoleStatus>();
        private User _currentUser;
        /// <summary>
        /// Filled only when Confirm is answered with Yes, with the statuses returned by the server;
        /// empty until then.
        /// </summary>
        private List<ProductApprovalRoleStatus> _updatedProductApprovalRoleRows = new List<ProductApprovalRoleStatus>();
        private WindowUserSetting _windowSetting;
        private bool _canLoadProducts;

        public override NorrorelImage Image => _displayImage;
        public NorrorelFormContext<ProductApproveRejectDialogViewModel> FormContext
        {
            get => _formContext;
            set
            {
                if (Equals(_formContext, value))
                {
                    return;
                }

                _formContext = value;
                OnPropertyChanged(nameof(FormContext));
            }
        }
        public NorrorelGridContext<ProductApprovalRoleStatus> GridContext
        {
            get => _gridContext;
            set
            {
                if (Equals(_gridContext, value))
                {
                    return;
                }

                _gridContext = value;
                OnPropertyChanged(nameof(GridContext));
            }
        }
        public List<ProductApprovalRoleStatus> ProductApprovalRoleRows
        {
            get => _productApprovalRoleRows;
            set
            {
                if (Equals(_productApprovalRoleRows, value))
                {
                    return;
                }

                _productApprovalRoleRows = value;
                OnPropertyChanged(nameof(ProductApprovalRoleRows));
            }
        }
        public List<ProductApprovalRoleStatus> UpdatedProductApprovalRoleRows
        {
            get => _updatedProductApprovalRoleRows;
            private set
            {
                if (Equals(_updatedProductApprovalRoleRows, value))
                {
                    return;
                }

                _updatedProductApprovalRoleRows = value;
                OnPropertyChanged(nameof(UpdatedProductApprovalRoleRows));
            }
        }
        public WindowUserSetting WindowSetting
        {
            get => _windowSetting;
            set
            {
                if (Equals(_windowSetting, value))
                {
                    return;
                }

                _windowSetting = value;
                OnPropertyChanged(nameof(WindowSetting));
            }
        }

        /// <summary>
        /// Only stored and exposed here, taken from the constructor argument.
        /// </summary>
        public bool CanLoadProducts
        {
            get => _canLoadProducts;
            private set
            {
                if (_canLoadProducts == value)
                {
                    return;
                }

                _canLoadProducts = value;
                OnPropertyChanged(nameof(CanLoadProducts));
            }
        }

        /// <summary>
        /// The id sequence is copied with ToList, so later changes to the caller's sequence do not
        /// reach the initial fetch. Setting ConfirmOverrideToken to DisplayToken makes the confirm
        /// action read Approve or Reject to match the mode, and the window defaults to 800 by 600
        /// when no saved setting exists.
        /// </summary>
        public ProductApproveRejectDialogViewModel(bool isApprove, IEnumerable<int> selectedProductIds, bool canLoadProducts = false) : base()
        {
            UseModernStyle = false;
            _isApprove = isApprove;
            _defaultSelectedIds = selectedProductIds.ToList();
            _displayImage = _isApprove ? BestmixImage.Approve : BestmixImage.Reject;
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Product_ApproveRejectDialog, defaultwidth: 800, defaultheight: 600);
            ConfirmOverrideToken = DisplayToken;
            CanLoadProducts = canLoadProducts;
        }
        public override NorrorelTranslateToken DisplayToken
        {
            get
            {
                if (!_isApprove)
                {
                    return BestmixToken.Button_Reject;
                }

                return BestmixToken.Button_Approve;
            }
        }
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // A non-zero LoggedInAsUserId wins over LoggedInUserId; zero counts as not set, so the
            // logged-in user id is used instead.
            int userId = ClientContext.Session.LoggedInAsUserId != 0 ? ClientContext.Session.LoggedInAsUserId : ClientContext.Session.LoggedInUserId;
            _currentUser = await SharedBusinessServices.DomainObjectCache.Cache<User>(userId);

            // Order matters: filtering reads _currentUser's approval role ids, and the grid is
            // created only after the rows exist.
            await PopulateDefaultProductApprovalRows();
            GridContext = CreateGridContext();
        }
        private async Task PopulateDefaultProductApprovalRows()
        {
            FunctionArgument functionArgument = new FunctionArgument().WithIntList(_defaultSelectedIds);

            // The server answers with JSON that is deserialized into status rows, which are then
            // filtered before display.
            List<ProductApprovalRoleStatus> approvalRoleRows = (await ExecuteFunction(ApiFunction.GetApprovalRoleStatusesByProductIds, new Product(), functionArgument)).Result.Json.FromJson<List<ProductApprovalRoleStatus>>();

            FilterApprovalRows(approvalRoleRows);
        }
        /// <summary>
        /// Replaces the rows with the statuses for all approval roles of the current user, applies
        /// the same filter and refreshes the grid; _currentUser and GridContext must already be set
        /// by OnInitialized, or this throws on null.
        /// </summary>
        public async Task LoadProducts()
        {
            FunctionArgument functionArgument = new FunctionArgument().WithIntList(_currentUser.BelongsToApprovalRoleIds);

            List<ProductApprovalRoleStatus> approvalRoleRows = (await ExecuteFunction(ApiFunction.GetApprovalRoleStatusesByApprovalRoleIds, new Product(), functionArgument)).Result.Json.FromJson<List<ProductApprovalRoleStatus>>();

            FilterApprovalRows(approvalRoleRows);

            GridContext.RefreshData();
        }
        public NorrorelGridContext<ProductApprovalRoleStatus> CreateGridContext()
        {
            var gridContext = new NorrorelGridContext<ProductApprovalRoleStatus>();

            ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
            // The header checkbox sets Selected on every row through HeaderCheckBoxChanged; only
            // rows with Selected set are sent on confirm.
            gridContext.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Selected)
                .WithShowHeaderCheckBox(true)
                .WithHeaderCheckboxChanged(HeaderCheckBoxChanged)
                .WithHeaderCheckboxDefaultChecked(true);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Product.Code); 
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Product.DescriptionText);
            // The extended description column exists but starts hidden.
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Product.ExtendedDescriptionText).WithIsVisible(false);
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Product.SiteDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Product.CustomerDescription);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Product.Version);
            // The status column is added only when statuses are enabled in the application
            // settings, and even then starts hidden.
            if (applicationSettings.UseStatuses)
            {
                gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Product.Status.DescriptionOrNoDescription).WithIsVisible(false);
            }
            gridContext.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Product.AnimalType.DescriptionOrNoDescription); 
            gridContext.AddFieldLabel(BestmixToken.Field_ApprovalRoleCode, x => x.DisplayCode);
            gridContext.AddFieldLabel(BestmixToken.Field_ApprovalRoleDescription, x => x.DisplayDescription);
            gridContext.AddFieldLabel(BestmixToken.Field_ApprovalRoleStatus, x => x.DisplayApprovalStatus);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.DisplayModifiedBy);
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.DisplayModifiedOn);

            gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Product_ApproveRejectGrid);

            // A delegate rather than a snapshot: the grid reads the current contents of
            // ProductApprovalRoleRows each time it pulls data.
            gridContext.DynamicItems = () => ProductApprovalRoleRows;

            return gridContext;
        }
        /// <summary>
        /// Sets Selected on all current rows to the header state; it does not refresh the grid
        /// itself.
        /// </summary>
        private void HeaderCheckBoxChanged(bool selected)
        {
            foreach (ProductApprovalRoleStatus row in ProductApprovalRoleRows)
            {
                row.Selected = selected;
            }
        }
        /// <summary>
        /// Removes from the given list each row the user may not act on, then copies the rest into
        /// ProductApprovalRoleRows. A row stays only if the user has update data permission on its
        /// product and belongs to its approval role. The product must also not be a blocked recipe
        /// unless the user may ignore blocked recipes, and the row must not already have the target
        /// status.
        /// </summary>
        private void FilterApprovalRows(List<ProductApprovalRoleStatus> approvalRoleRows)
        {
            // Iterating a copy lets rows be removed from the original list without breaking the
            // enumeration.
            foreach (ProductApprovalRoleStatus row in approvalRoleRows.ToList())
            {
                if (!Permissions.HasDataPermission(row.Product, EntityPermission.Update))
                {
                    approvalRoleRows.Remove(row);
                }
                else if (!_currentUser.BelongsToApprovalRoleIds.Contains(row.ApprovalRoleId))
                {
                    approvalRoleRows.Remove(row);
                }
                else if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) && row.Product.BlockedRecipe)
                {
                    // Blocked recipes are dropped unless the user holds the ignore-blocked-recipe
                    // function permission.
                    approvalRoleRows.Remove(row);
                }
                else if (_isApprove && row.ApprovalStatusName == ((NorrorelEnum)BestmixApprovalStatus.Approved).Name)
                {
                    // Example: in approve mode a row whose status name is Approved is dropped,
                    // while a Rejected row stays and can be approved.
                    approvalRoleRows.Remove(row);
                }
                else if (!_isApprove && row.ApprovalStatusName == ((NorrorelEnum)BestmixApprovalStatus.Rejected).Name)
                {
                    // Reject mode mirrors this: rows already Rejected are dropped.
                    approvalRoleRows.Remove(row);
                }
            }

            // Clearing and refilling keeps the same list instance that the grid delegate reads.
            ProductApprovalRoleRows?.Clear();
            ProductApprovalRoleRows.AddRange(approvalRoleRows);
        }
        public override async Task<bool> Confirm()
        {
            var openTitle = _isApprove ? BestmixToken.MsgBox_ApproveProductsTitle : BestmixToken.MsgBox_RejectProductsTitle;
            MsgBoxImage image = MsgBoxImage.Question;

            // Only checked rows count; with none, the user sees a notice and the method returns
            // false without calling the server.
            List<ProductApprovalRoleStatus> selectedProductApprovalRows = ProductApprovalRoleRows.Where(x => x.Selected).ToList();

            if (selectedProductApprovalRows.IsNullOrEmpty())
            {
                NorrorelTranslateToken noProducts = _isApprove ? BestmixToken.MsgBox_NoProductsToApprove : BestmixToken.MsgBox_NoProductsToReject;
                DialogProvider.ShowMessageBox(this, noProducts, openTitle, MsgBoxButton.Ok, image);
                return false;
            }

            var question = _isApprove ? BestmixToken.MsgBox_ApproveProducts : BestmixToken.MsgBox_RejectProducts;
            
            // When rejecting and any selected row's product has been sent, the question becomes
            // the sent-products warning followed by the normal reject question on a new line, with
            // a warning title and icon.
            if (!_isApprove && selectedProductApprovalRows.Any(x => x.IsProductSent()))
            {
                question = NorrorelTranslateToken.FromText(BestmixToken.MsgBox_RejectSentProducts.TokenTranslatedValue + "\n" + BestmixToken.MsgBox_RejectProducts.TokenTranslatedValue);
                openTitle = BestmixToken.MsgBox_RejectSentProductsTitle;
                image = MsgBoxImage.Warning;
            }

            // A null dialog result counts as No through GetValueOrDefault. On Yes the server gets
            // the target status, the current user's code and the selected rows as JSON, and the
            // rows it returns are stored for the caller.
            if (DialogProvider.ShowMessageBox(this, question, openTitle, MsgBoxButton.YesNo, image).GetValueOrDefault())
            {
                var functionArgument = new FunctionArgument()
                    .WithEnum(_isApprove ? BestmixApprovalStatus.Approved : BestmixApprovalStatus.Rejected)
                    .WithString(_currentUser.Code)
                    .WithJsonObject(selectedProductApprovalRows);

                UpdatedProductApprovalRoleRows = (await ExecuteFunction(ApiFunction.ApplyStatusToApprovalRoleStatuses, new Product(), functionArgument)).Result.Json.FromJson<List<ProductApprovalRoleStatus>>();

                return true;
            }

            return false;
        }
    }
}
