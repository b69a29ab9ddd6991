/*
 * Builds one child view model for each selected model animal group in the customer template that
 * has at least one parameter value, then activates the first child. The list is filled after
 * initialization and rebuilt whenever the edited entity is refreshed. Each child gets the group's
 * property, the edited customer and the shared template.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Caliburn.Micro;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Customers
{
    /// <summary>
    /// Viewmodel for a collection of model animalgroups. Holds a list of modelanimalgroups.
    /// </summary>
    public class CustomerModelAnimalGroupCollectionViewModel : EditViewModelPartBase<Customer>
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_AnimalGroups;

        protected CustomerTemplate CustomerTemplate { get; }

        public CustomerEditViewModel CustomerEditViewModel => Parent as CustomerEditViewModel;

        /// <summary>
        /// Requires the parent to be a CustomerEditViewModel, because the as-cast gives null for
        /// any other parent.
        /// </summary>
        public NorrorelUserSettingKey AnimalGroupsGridSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_AnimalGroupsGrid);

        public NorrorelUserSettingKey AnimalGroupParametersGridSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_AnimalGroupParametersGrid);

        public NorrorelUserSettingKey AnimalGroupLayoutControlSettingKey => CustomerEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.Customer_Edit_AnimalGroupLayoutControl);

        public CustomerModelAnimalGroupCollectionViewModel(
            CustomerTemplate customerTemplate)
        {
            CustomerTemplate = customerTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            await AddCustomerModelAnimalGroups();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            // Clearing first stops the rebuild from adding duplicates of the groups already
            // listed.
            Items?.Clear();
            await AddCustomerModelAnimalGroups();
        }

        private async Task AddCustomerModelAnimalGroups()
        {
            // Groups the parameter values by property name, so each selected group can be checked
            // without rescanning all values.
            var modelParameterValueLookup = CustomerTemplate.ModelAnimalGroupsParameterValues.ToLookup(v => v.ModelAnimalGroupPropertyName);

            foreach (var item in
                CustomerTemplate.ModelAnimalGroups.Where(mg => mg.Selected).ToList())
            {
                // A missing name yields an empty sequence, so the group is skipped. For example,
                // with values only for A and selected groups A and B, only A gets a child.
                if (modelParameterValueLookup[item.ModelAnimalGroupPropertyName].Any())
                {
                    Items.Add(new CustomerModelAnimalGroupViewModel(item.ModelAnimalGroupProperty, Entity, CustomerTemplate));
                }
            }

            // When no child was added, nothing is activated.
            var first = Items.FirstOrDefault();

            if (first != null)
            {
                await ActivateItemAsync(first, CancellationToken.None);
            }
        }
    }
}
