/*
 * Report settings step that reuses the generic settings view and, on first init and on any
 * activation with pending changes, tries to preset a report customer. If none is set yet and every
 * selected entity at the given index has the same customer, it stores a customer id in the
 * configuration's settings through an API call. It prefers the first entity's report customer when
 * that is set and readable, and otherwise uses the shared customer. With pending changes it also
 * rebinds and reinitialises the settings sub view model, then clears the flag.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using System.Linq;
using Bestmix.Domain.Dtos;
using Norrorel.Framework.UserSettings.Controls;
using DevExpress.Data;


namespace Bestmix.Frontend.ViewModels.Wizard.Report
{
    [UseViewFrom(typeof(SettingsViewModel))]
    public sealed class ReportSettingsViewModel : SettingsViewModel
    {
        /// <summary>
        /// Chooses which entity selection of the configuration is checked for a shared customer.
        /// </summary>
        private readonly ConfigurationObjectIndex _index;

        public ReportSettingsViewModel(ISharedConfiguration sharedState, NorrorelTranslateToken headerToken,
            ConfigurationObjectIndex index) : base(sharedState, headerToken)
        {
            _index = index;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            await ApplyDefaultReportCustomer();
        }

        public override async Task OnActivated()
        {
            // Without pending changes activation does nothing here; with them, the customer is set
            // before the sub view model is rebound so it reads the updated configuration.
            if(HasPendingChanges) 
            {
                await ApplyDefaultReportCustomer();
                ConfigurationSettingsViewModel.Entity = SharedState.Configuration;
                await ConfigurationSettingsViewModel.OnInitialized();
                HasPendingChanges = false;
            }
        }

        private async Task ApplyDefaultReportCustomer()
        {
            // An existing report customer is never overwritten.
            if (SharedState.Configuration.Settings.ReportCustomerId != null) return;
            var entities = SharedState.Configuration.GetEntityIdCollection(_index)
                .ListObjects.ToList();

            // The first entity sets the candidate customer; an empty selection or a first entity
            // without IHasCustomer leaves the settings unchanged, and -1 stops the search.
            if (entities.FirstOrDefault() is IHasCustomer entity)
            {
                var customerId = entity.CustomerId;
                if (customerId == -1) return;

                // Any entity without IHasCustomer, or with another customer, aborts; e.g.
                // customers 4, 4, 9 set nothing.
                foreach (var selectedEntity in entities)
                {
                    if (selectedEntity is not IHasCustomer customerSelection ||
                        customerSelection.CustomerId != customerId)
                    {
                        return;
                    }
                }

                // The id is written under the settings key "ReportCustomerId" by the API function;
                // the local Settings object is not changed here.
                if (entity is IHasReportCustomer { ReportCustomerId: not null } substrateRecipe 
                         && substrateRecipe.ReportCustomer.HasReadPermission)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey,
                        SharedState.Configuration,
                        new FunctionArgument()
                            .WithInt(substrateRecipe.ReportCustomerId)
                            .WithString("ReportCustomerId"));
                    return;
                }


                // Falls back to the shared customer, but only if the user may read it.
                if (entity.Customer.HasReadPermission)
                {
                    await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey,
                        SharedState.Configuration,
                        new FunctionArgument()
                            .WithInt(customerId)
                            .WithString("ReportCustomerId"));
                }
            }
        }
    }
}
