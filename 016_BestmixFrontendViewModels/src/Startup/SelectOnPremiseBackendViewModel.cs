/*
 * Shows a dialog where the user enters an on-premise server URL. On initialization it fills in the
 * URL and tenant guid from a cached tenant list kept in local application settings. The form's
 * single text field writes the URL back and clears the tenant guid. Confirm builds an
 * OnPremiseLoginServer and fetches its configurations. If the fetch fails, Confirm shows an error
 * and returns false. If it succeeds, Confirm stores the tenant list, guid and URL back into the
 * cache and flushes the local settings.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Startup.Authentication;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace Bestmix.Frontend.ViewModels.Startup
{
    public class SelectOnPremiseBackendViewModel : DialogViewModelBase, ICanConfirm
    {
        private readonly string _previousUserName;
        /// <summary>
        /// Passed on to the OnPremiseLoginServer that Confirm builds.
        /// </summary>
        private IConfiguration _configuration;
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_LauncherWelcome;

        private OnPremiseLoginServer onPremiseLoginServer;
        /// <summary>
        /// Only Confirm sets this property. It holds a server whose configurations were fetched,
        /// and it is reset to null after a failed fetch.
        /// </summary>
        public OnPremiseLoginServer OnPremiseLoginServer
        {
            get => onPremiseLoginServer;
            private set
            {
                if (Equals(onPremiseLoginServer, value))
                    return;

                onPremiseLoginServer = value;
                OnPropertyChanged(nameof(OnPremiseLoginServer));
            }

        }
        /// <summary>
        /// Built once in the constructor, with this view model as the bound entity.
        /// </summary>
        public NorrorelFormContext<SelectOnPremiseBackendViewModel> FormContext { get; }
        
        private List<TenantServerSettings> tenants;

        public SelectOnPremiseBackendViewModel(IConfiguration configuration, string previousUserName)
        { 
            _configuration = configuration;
            _previousUserName = previousUserName;
            UseModernStyle = false;
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(NorrorelUserSettingKey.NoSetting, 950, 450);
            IsResizable = false;
            
            FormContext = CreateFormContext();
            
        }
        /// <summary>
        /// Filled only from the cache during initialization, and written back unchanged by Confirm.
        /// </summary>
        public List<TenantServerSettings> Tenants
        {
            get => tenants;
            private set
            {
                if (Equals(tenants, value))
                    return;

                tenants = value;
                OnPropertyChanged(nameof(Tenants));
            }
        }


        private string tenantGuid;
        /// <summary>
        /// Keeps the cached last-used tenant guid only while the URL still comes from that tenant.
        /// Any edit of the URL sets it to null.
        /// </summary>
        public string TenantGuid
        {
            get => tenantGuid;
            set
            {
                if (string.Equals(tenantGuid, value, StringComparison.Ordinal))
                    return;

                tenantGuid = value;
                OnPropertyChanged(nameof(TenantGuid));
            }
        }
        private string tenantServerUrl;
        public string TenantServerUrl
        {
            get => tenantServerUrl;
            set
            {
                if (string.Equals(tenantServerUrl, value, StringComparison.Ordinal))
                    return;

                tenantServerUrl = value;
                OnPropertyChanged(nameof(TenantServerUrl));
            }
        }

        /// <summary>
        /// Example: the cache lists tenant A and LastUsedTenantGuid is A, so the guid and URL are
        /// taken from A's entry. If no entry matches, or the list is null, only
        /// LastUsedTenantServerUrl is used and the guid stays null. A missing or unreadable cache
        /// leaves every field unset.
        /// </summary>
        public override Task OnInitialized()
        {
            var tenantsCache = GetTenantsCache();
            if (tenantsCache == null)
                return Task.CompletedTask;

            // The null-conditional covers a cache that was stored without a list.
            var selectedTenant = tenantsCache.TenantServerSettingsList?.FirstOrDefault(x => x.TenantGuid == tenantsCache.LastUsedTenantGuid);

            if (selectedTenant != null)
            {
                TenantGuid = selectedTenant.TenantGuid;
                TenantServerUrl = selectedTenant.ServerUrl;
               
            }
            else
            {
                TenantServerUrl = tenantsCache.LastUsedTenantServerUrl;
            }
            // Assigned whether or not a tenant matched, so it can be null.
            Tenants = tenantsCache.TenantServerSettingsList;
            return Task.CompletedTask;
        }

        private NorrorelFormContext<SelectOnPremiseBackendViewModel> CreateFormContext()
        {
            // The token key is made from the class name and the property name, with "Server URL"
            // as the default translation.
            var lblServerUrl = NorrorelTranslateToken.GetOrCreateToken(
                                          $"{nameof(SelectOnPremiseBackendViewModel)}_{nameof(SelectOnPremiseBackendViewModel.TenantServerUrl)}",
                                            defaultTranslation: new DefaultTranslationAttribute("Server URL"));


            var formContext = new NorrorelFormContext<SelectOnPremiseBackendViewModel>(this)
            {
                Entity = this,
                LabelWidth = 150,

            };

            // The binding is two-way and the field is required. Each edit goes through
            // OnServerUrlChanged instead of setting the property directly.
            formContext
                   .AddFieldText(lblServerUrl, x => x.TenantServerUrl, DisplayWidth.W300, OnServerUrlChanged,null,null)
                   .WithIsOneWayBinding(false)
                   .WithHideClear(true)
                   .WithIsRequired(true)
                   .WithShowFailureIndicator(false);
            return formContext;
        }

  

        /// <summary>
        /// The guid is cleared first, so the cache never pairs a previous tenant's guid with a URL
        /// the user typed.
        /// </summary>
        private Task OnServerUrlChanged(string serverUrl)
        {
            TenantGuid = null;
            TenantServerUrl = serverUrl;
            return Task.CompletedTask;
        }
       

        /// <summary>
        /// Returns true only after the fetch has succeeded and the cache has been saved.
        /// </summary>
        public override async Task<bool> Confirm()
        {
            // Each confirm builds a new server object for the URL currently entered.
            OnPremiseLoginServer = new OnPremiseLoginServer(TenantServerUrl,  ApplicationServices.LoginApiClient, this.ClientContext, this.UserSettingsService, _configuration);

            try
            {
                await OnPremiseLoginServer.FetchConfigurations();
            }
            catch (Exception e)
            {
                NorrorelTracker.TrackException(e);
                DialogProvider.ShowMessageBox(null, BestmixToken.ErrMsg_UnableToConnect, null, MsgBoxButton.OK, MsgBoxImage.Error);
                // Resetting to null means a server whose fetch failed is not exposed, and
                // returning early skips writing the cache.
                OnPremiseLoginServer = null;
                return false;
            }

            
            

            // Cache
            var tenantCache = new TenantsCacheDto
            {
                TenantServerSettingsList = Tenants,
                LastUsedTenantGuid = TenantGuid,
                LastUsedTenantServerUrl = TenantServerUrl
            };

            // The cache is stored as JSON under the tenants-cache key. The flush that follows is
            // what persists it.
            UserSettingsService.LocalApplication.SetValueForKey(NorrorelUserSettingKey.ApplicationSettings_TenantsCache.Name, tenantCache.ToJson());

            LocalAppDataHelper.FlushLocalApplicationSettings(UserSettingsService);

            return true;
        }

        /// <summary>
        /// Returns null when the key is absent or the stored text cannot be read as a
        /// TenantsCacheDto. Every exception from parsing is swallowed.
        /// </summary>
        private TenantsCacheDto GetTenantsCache()
        {
            var tenantsCacheString =
                UserSettingsService.LocalApplication.GetValueForKey(NorrorelUserSettingKey.ApplicationSettings_TenantsCache.Name);

            

            try
            {
                return tenantsCacheString == null ? null : tenantsCacheString.FromJson<TenantsCacheDto>();
            }
            catch
            {
                return null;
              
            }
        }
        
    }

    /// <summary>
    /// This is the shape written to and read from the JSON cache entry in local application
    /// settings.
    /// </summary>
    public class TenantsCacheDto
    {
        public List<TenantServerSettings> TenantServerSettingsList { get; set; }
        public string LastUsedTenantGuid { get; set; }
        public string LastUsedTenantServerUrl { get; set; }
    }
}
