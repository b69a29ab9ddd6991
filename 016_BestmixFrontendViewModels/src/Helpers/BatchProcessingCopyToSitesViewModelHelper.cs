/*
 * Builds the form for the copy-to-sites settings of a batch configuration and handles that form's
 * callbacks. CreateCopyToSitesTypeFormContext loads customers and adds checkboxes for recipe
 * versions, for updating sub-recipes and for changing the customer, followed by a customer lookup.
 * The checkbox callbacks write into Configuration.Settings and raise change notifications, so the
 * dynamic enabled, visible and required rules are evaluated again. Customer changes are saved at
 * once through SetConfigurationSettingsBlobForeignKey, and an optional shared configuration is
 * then marked as having pending changes.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Linq;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    public class BatchProcessingCopyToSitesViewModelHelper
    {
        /// <summary>
        /// The dynamic field rules read this property each time they are evaluated, not the value
        /// captured when the form was built.
        /// </summary>
        public Configuration Configuration { get; set; }
        private readonly ViewModelBase _viewModelBase;

        public BatchProcessingCopyToSitesViewModelHelper(Configuration configuration, ViewModelBase viewModelBase)
        {
            Configuration = configuration;
            _viewModelBase = viewModelBase;
        }

        public async Task<INorrorelFormContext> CreateCopyToSitesTypeFormContext(bool customerIsRequired = false, ISharedConfiguration sharedConfiguration = null)
        {
            // The customer list is fetched with a null argument, and the default entry is then
            // taken from the returned list.
            var customers = (await _viewModelBase.ApiClient.GetListObjects<ListCustomer>(null)).ToList();

            //Find default entry in list, the ListCustomer with id = -1
            var defaultCustomer = customers.FirstOrDefault(x => x.Id == -1);
            // When the default entry is present, it gets a translated label and empty audit
            // fields. It is then moved to index 0 so it appears first in the lookup.
            if (defaultCustomer is not null)
            {
                //Mutate instance
                defaultCustomer.Code = BestmixToken.UiLabel_GeneralInBrackets.TokenTranslatedValue;
                defaultCustomer.ModifiedOn = default;
                defaultCustomer.ModifiedBy = null;
                defaultCustomer.CreatedOn = default;
                defaultCustomer.CreatedBy = null;
                customers.Remove(defaultCustomer);
                customers.Insert(0, defaultCustomer);
            }

            // The entity is assigned only after all fields have been added.
            var formContext = new NorrorelFormContext<Configuration>(null);

            var appSettings = new ApplicationSettings(_viewModelBase.ClientContext);
            // The two recipe-version checkboxes appear only when the application setting for
            // recipe versions is on.
            if (appSettings.UseRecipeVersions)
            {
                formContext.AddFieldCheckBox(BestmixToken.UILabel_CopyRecipesToNewVersion, x => x.Settings.CopyRecipesToNewVersion);
                formContext.AddFieldCheckBox(BestmixToken.UILabel_CopySubRecipesToNewVersion, x => x.Settings.CopySubRecipesToNewVersion, OnCopySubRecipesToNewVersionChanged);
            }

            // Whether this checkbox is enabled depends on IsUpdateExistingSubRecipesEnabled.
            // OnCopySubRecipesToNewVersionChanged raises the notification that makes the form
            // check it again.
            formContext.AddFieldCheckBox(BestmixToken.Field_UpdateExistingSubRecipes, x => x.Settings.ChangeSubRecipes, OnChangeSubRecipeCheckboxChanged).WithDynamicIsEnabled(() => Configuration.Settings.IsUpdateExistingSubRecipesEnabled);

            formContext.AddFieldCheckBox(BestmixToken.UiLabel_ChangeCustomer, x => x.Settings.DoChangeCustomer, async (o) => await OnDoChangeCustomer(o, sharedConfiguration));

            // Both branches add the same lookup. The required branch also makes the lookup
            // required whenever DoChangeCustomer is set. It passes sharedConfiguration, so
            // choosing a customer marks pending changes; the other branch never does.
            if (customerIsRequired)
            {
                formContext.AddFieldForeignKeyLookup(null, _viewModelBase, BestmixToken.Field_ChangeTo, x => x.Settings.ChangeCustomer, customers,
                        null, null,
                        async o => await SetConfigurationSettingsForeignKey(o?.Id, nameof(Configuration.Settings.ChangeCustomerId), sharedConfiguration))
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => Configuration.Settings.DoChangeCustomer)
                    .WithDynamicIsRequired(() => Configuration.Settings.DoChangeCustomer);
            }
            else
            {
                formContext.AddFieldForeignKeyLookup(null, _viewModelBase, BestmixToken.Field_ChangeTo, x => x.Settings.ChangeCustomer, customers,
                        null, null,
                        async o => await SetConfigurationSettingsForeignKey(o?.Id, nameof(Configuration.Settings.ChangeCustomerId)))
                    .WithIndentation(25)
                    .WithDynamicIsVisible(() => Configuration.Settings.DoChangeCustomer);
            }

            formContext.Entity = Configuration;
            return formContext;
        }

        /// <summary>
        /// If copying sub-recipes to a new version turns off the update option, ChangeSubRecipes is
        /// forced to false. Notifications go out for that flag and for its enabled state.
        /// </summary>
        private Task OnCopySubRecipesToNewVersionChanged(bool copySubRecipesToNewVersion)
        {
            Configuration.Settings.CopySubRecipesToNewVersion = copySubRecipesToNewVersion;
            if (!Configuration.Settings.IsUpdateExistingSubRecipesEnabled)
            {
                Configuration.Settings.ChangeSubRecipes = false;
            }
            Configuration.NotifyOfPropertyChange(nameof(Configuration.Settings.ChangeSubRecipes));
            _viewModelBase.NotifyOfPropertyChange(() => Configuration.Settings.IsUpdateExistingSubRecipesEnabled);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checking this box clears CopySubRecipesToNewVersion. Unchecking it leaves that setting
        /// unchanged.
        /// </summary>
        private Task OnChangeSubRecipeCheckboxChanged(bool arg)
        {
            Configuration.Settings.ChangeSubRecipes = arg;
            //CopySubRecipesToNewVersion can only be true when SubRecipes shouldn't be changed
            if (arg)
            {
                Configuration.Settings.CopySubRecipesToNewVersion = false;
            }
            Configuration.NotifyOfPropertyChange(nameof(Configuration.Settings.CopySubRecipesToNewVersion));
            return Task.CompletedTask;
        }

        private async Task OnDoChangeCustomer(bool arg, ISharedConfiguration sharedConfiguration)
        {
            Configuration.Settings.DoChangeCustomer = arg;
            // Unchecking the box clears the stored customer key on the server by sending a null
            // int. Checking it sends nothing, and the key is written only when a customer is
            // picked in the lookup.
            if(!arg)
            {
                await _viewModelBase.ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Configuration, new FunctionArgument().WithString(nameof(Configuration.Settings.ChangeCustomerId)).WithInt(null));
                if (sharedConfiguration is not null)
                {
                    sharedConfiguration.HasPendingChanges = true;
                }
            }
            
            _viewModelBase.NotifyOfPropertyChange(() => Configuration.Settings.DoChangeCustomer);
            await Task.CompletedTask;
        }

        /// <summary>
        /// The id is null when the lookup is cleared, because the caller passes o?.Id.
        /// </summary>
        private async Task SetConfigurationSettingsForeignKey(int? id, string propertyName, ISharedConfiguration sharedConfiguration = null)
        {
            await _viewModelBase.ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Configuration, new FunctionArgument().WithString(propertyName).WithInt(id));
            if (sharedConfiguration is not null)
            {
                sharedConfiguration.HasPendingChanges = true;
            }
        }
    }
}
