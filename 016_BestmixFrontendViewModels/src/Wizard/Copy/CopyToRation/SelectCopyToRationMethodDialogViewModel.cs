/*
 * This dialog lets the user copy the item selected in an overview into a ration, as a new ration,
 * a new customer-specific ration or into an existing one, with a full or selective copy. The
 * constructor checks create permissions and builds three buttons, each with an enable predicate
 * that reads those permission flags and a command that calls Copy with its own CopyMethod. Copy
 * checks the customer-specific data permission and asks for a password if the item has one. It
 * then closes the dialog, hands the work to CopyFactory and opens any resulting ration in a new
 * editor tab. The full-or-selective choice is read from a user setting in OnInitialized and
 * written back in OnDeactivated.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;
using Newtonsoft.Json;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.CopyToRation
{
    /// <summary>
    /// The view is reused from the generic copy-method dialog, so this class's public properties
    /// serve as that view's binding source.
    /// </summary>
    [UseViewFrom(typeof(SelectCopyMethodDialogViewModel<>))]
    public class SelectCopyToRationMethodDialogViewModel<TList> : 
        ButtonBarDialogViewModelBase
        where TList : class, IListObject, new()
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CopyRecipeToRation;
        
        /// <summary>
        /// Supplies the selected item to copy, the domain type for permission checks and the tab
        /// manager that hosts the resulting editor.
        /// </summary>
        private readonly OverviewViewModel<TList> _overviewViewModel;
        private bool _canCopyToNew;
        private bool _canCopyToCustomerSpecific;
        private bool _isSelectiveCopy;
        private BestmixSelectiveCopy _bestmixSelectiveCopy;
        private string _fullOrSelectiveCopyUserSettingsKey;
        
        /// <summary>
        /// Defaults to true, so OnInitialized loads the stored full-or-selective choice unless this
        /// is set to false before initialization.
        /// </summary>
        private bool _showRadioButtonsForSelectiveCopy = true;
        
        public SelectCopyToRationMethodDialogViewModel(OverviewViewModel<TList> overviewViewModel)
        {
            _overviewViewModel = overviewViewModel;
            // 400 by 200 is the default size, used when no stored window setting exists for this
            // dialog key.
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CopyMethod_Dialog, 400, 200);
            Icon = BestmixImage.CopyToRation;
            
            // Copying to new needs Create on the overview's domain type under the General
            // permission version, while customer-specific copying needs Create on Ration under the
            // Customer version.
            CanCopyToNew = Permissions.HasPermissionForGivenDomainType(DomainType, EntityPermission.Create,
                false, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name });
            
            CanCopyToCustomerSpecific = Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Ration,
                EntityPermission.Create, false, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            
            Buttons = CreateButtons();
        }
           
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            if (ShowRadioButtonsForSelectiveCopy)
            {
                // The key must be set before ApplyUserSetting, which reads the stored value
                // through it.
                FullOrSelectiveCopyUserSettingsKey = UserSettingKey.UserSettingsFormula_FullOrSelectiveCopy.Name;
                ApplyUserSetting();
            }
        }

        /// <summary>
        /// Holds null until a stored value is read or a choice is made, and is saved as JSON on
        /// deactivation.
        /// </summary>
        private bool? _fullOrSelectiveCopyUserSetting;
        
        private void ApplyUserSetting()
        {
            _fullOrSelectiveCopyUserSetting = UserSettingsService.Data.GetValueForKey(_fullOrSelectiveCopyUserSettingsKey).FromJson<bool?>();
                
            // A missing or null stored value counts as a full copy, so a stored true gives
            // Selective and a stored null or false gives Full.
            if (_fullOrSelectiveCopyUserSetting ?? false)
            {
                // Both the flag passed to the copy and the enum bound to the radio buttons are
                // set, so they agree.
                IsSelectiveCopy = true;
                BestmixSelectiveCopy = BestmixSelectiveCopy.Selective;
            }
            else
            {
                IsSelectiveCopy = false;
                BestmixSelectiveCopy = BestmixSelectiveCopy.Full;
            }
        }

        protected NorrorelMenuItemCollection CreateButtons()
        {
            var btnOverview = new NorrorelMenuItemCollection();
            
            btnOverview.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToNew, NorrorelImage.Copy,
                CommandBuilder.CreateAsync(_ => Copy(CopyMethod.CopyToNew)),
                () => CanCopyToNew));

            btnOverview.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToCustomerSpecific, BestmixImage.CopyToCustomerSpecific,
                CommandBuilder.CreateAsync(_ => Copy(CopyMethod.CopyToNewCustomerSpecific)),
                () => CanCopyToCustomerSpecific));

            // Copying to an existing ration is always enabled, since its predicate returns true.
            btnOverview.Add(new NorrorelMenuButton(NorrorelTranslateToken.UiLabel_ToExisting, NorrorelImage.CopyToExisting,
                CommandBuilder.CreateAsync(_ => Copy(CopyMethod.CopyToExisting)),
                () => true));
            
            return btnOverview;
        }

        private async Task Copy(CopyMethod copyMethod)
        {
            // The working data set supplies the current customer id, and the cached customer list
            // object is used for the permission check and the refusal message.
            var wds = new WorkingDataSet(ClientContext);
            var listCustomer = ApiClient.ListObjectCache.Get<ListCustomer>(wds.CustomerId);
            
            // Only the customer-specific method needs the extra data-permission check, and every
            // other method proceeds directly.
            if (copyMethod != CopyMethod.CopyToNewCustomerSpecific  ||
                (copyMethod == CopyMethod.CopyToNewCustomerSpecific && CanUserCreateEntityWithSpecificCustomer(wds.CustomerId, listCustomer)))
            {
                //ask for password first, before closing the overview
                string possiblePassword = null;
                var requiresPassword = false;
               // The password prompt runs only when the selected item implements ICanHavePassword
               // and reports HasPassword.
               if ((_overviewViewModel.SelectedItem as ICanHavePassword)?.HasPassword ?? false)
                {
                    requiresPassword = true;
                    var passwordHelper = new PasswordHelper(ApplicationServices);
                    possiblePassword =
                        await passwordHelper.RecursiveCheckPassword(this, _overviewViewModel.SelectedItem);
                }

                // The dialog closes in every case, and a required password that comes back null
                // then stops the copy here.
                await TryCloseAsync();

                if (requiresPassword && possiblePassword == null)
                {
                    return;
                }
                
                if (copyMethod == CopyMethod.CopyToExisting)
                {
                    // For copying to an existing ration, this dialog takes over the overview's
                    // TabManager before being passed to CopyFactory.
                    TabManager = _overviewViewModel.TabManager;
                }
                
                var copyFactory = new CopyFactory(this);
                // IsSelectiveCopy is passed as the full-or-selective choice made in the dialog.
                var copyEntity = await copyFactory.CopyRecipeToRation(this, _overviewViewModel.SelectedItem, copyMethod, IsSelectiveCopy);
                
                // An editor opens only when the copy yields a Ration. Its template is loaded from
                // the cache to build the view model, then the tab opens, then the entity loads
                // with the password obtained earlier.
                if (copyEntity is Ration ration)
                {
                    var viewModelFactory = new FormulaEditViewModelFactory();
                    var template =
                        await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<RationTemplate>(
                            ration.TemplateId);
                    var rationEditVm = viewModelFactory.CreateRationEditViewModelOpenedFromOverview(template, _overviewViewModel.TabManager);
                    await _overviewViewModel.TabManager.OpenTab(rationEditVm, rationEditVm.DomainType);
                    await rationEditVm.OpenEntity(ration.Id, possiblePassword);
                }
            }
            else
            {
                // The refusal message names the customer by code and description and is shown over
                // the overview, since this dialog is still open at this point.
                await Task.FromResult(DialogProvider.ShowMessageBox(_overviewViewModel,
                    BestmixToken.MsgBox_NoCreatePermissionsForSpecificCustomer.WithParams(new object[]{listCustomer.Code, listCustomer.DescriptionOrNoDescription}),
                    BestmixToken.MsgBox_NoPermissions));
            }
        }

        private bool CanUserCreateEntityWithSpecificCustomer(int customerId, ListCustomer listCustomer)
        {
            // A negative customer id skips the check and allows creation, while for 0 or above
            // Create permission is checked with that id as the CustomerId security key; for
            // example, -1 gives true.
            if (customerId > -1)
            {
                return Permissions.HasDataPermissionForGivenDomainTypeAndSecurityPropertyForeignKey(listCustomer, DomainType, nameof(IHasCustomerId.CustomerId), customerId.ToString(),
                    EntityPermission.Create, false, false, new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name });
            }

            return true;
        }

        /// <summary>
        /// Updates the copy flag and the value to be saved, but leaves BestmixSelectiveCopy
        /// unchanged.
        /// </summary>
        public Task SelectiveCopyChanged(BestmixSelectiveCopy copyType)
        {
            if (copyType == BestmixSelectiveCopy.Selective)
            {
                IsSelectiveCopy = true;
                _fullOrSelectiveCopyUserSetting = true;
            }
            else
            {
                IsSelectiveCopy = false;
                _fullOrSelectiveCopyUserSetting = false;
            }

            return Task.CompletedTask;
        }

        public override async Task OnDeactivated(bool close)
        {
            await base.OnDeactivated(close);
            // The choice is saved after the base deactivation, and null is written when nothing
            // was read or chosen.
            UserSettingsService.Data.SetValueForKey(_fullOrSelectiveCopyUserSettingsKey, _fullOrSelectiveCopyUserSetting.ToJson(), false);
        }

        public bool CanCopyToNew
        {
            get => _canCopyToNew;
            set
            {
                if (_canCopyToNew == value) return;
                _canCopyToNew = value;
                OnPropertyChanged();
            }
        }

        public bool CanCopyToCustomerSpecific
        {
            get => _canCopyToCustomerSpecific;
            set
            {
                if (_canCopyToCustomerSpecific == value) return;
                _canCopyToCustomerSpecific = value;
                OnPropertyChanged();
            }
        }

        public NorrorelTranslateToken FullOrSelectiveToken => BestmixToken.UILabel_HowDoYouWantToCopy;
        public string FullCopy => BestmixSelectiveCopy.Full.TranslateToken.TokenTranslatedValue;
        public string SelectiveCopy => BestmixSelectiveCopy.Selective.TranslateToken.TokenTranslatedValue;

        /// <summary>
        /// Delegated to the overview and used in the create-permission checks.
        /// </summary>
        public NorrorelDomainType DomainType => _overviewViewModel.DomainType;

        public bool IsSelectiveCopy
        {
            get => _isSelectiveCopy;
            set
            {
                if (_isSelectiveCopy == value) return;
                _isSelectiveCopy = value;
                OnPropertyChanged();
            }
        }

        public bool ShowRadioButtonsForSelectiveCopy
        {
            get => _showRadioButtonsForSelectiveCopy;
            set
            {
                if (_showRadioButtonsForSelectiveCopy == value) return;
                _showRadioButtonsForSelectiveCopy = value;
                OnPropertyChanged();
            }
        }
        
        public BestmixSelectiveCopy BestmixSelectiveCopy
        {
            get => _bestmixSelectiveCopy;
            set
            {
                // Equals is used because BestmixSelectiveCopy instances are compared as objects.
                if (Equals(_bestmixSelectiveCopy, value)) return;
                _bestmixSelectiveCopy = value;
                OnPropertyChanged();
            }
        }

        protected string FullOrSelectiveCopyUserSettingsKey
        {
            get => _fullOrSelectiveCopyUserSettingsKey;
            set
            {
                if (string.Equals(_fullOrSelectiveCopyUserSettingsKey, value, StringComparison.Ordinal)) return;
                _fullOrSelectiveCopyUserSettingsKey = value;
                OnPropertyChanged();
            }
        }
    }
}
