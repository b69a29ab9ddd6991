/*
 * Loads application settings and the current customer from the API so other code can read them
 * from properties. A constructed instance must have Initialize awaited before BestmixSettings or
 * CurrentCustomer hold fetched data. The two requests run one after the other, settings first.
 * CurrentUserSettings is not filled by this code.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels
{
    public class BestmixSettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// Overwritten by each constructor call, so it refers to the most recently built provider.
        /// </summary>
        private static BestmixSettingsProvider instance;

        private readonly IApiClient apiClient;

        public BestmixSettings BestmixSettings { get; set; }
        public CurrentUserSettings CurrentUserSettings { get; set; }
        public Customer CurrentCustomer { get; set; }
        public BestmixSettingsProvider(IApiClient apiClient)
        {
            instance = this;
            this.apiClient = apiClient;
        }

        public async Task Initialize()
        {
            {
                var response = await this.apiClient.ExecuteFunction(FunctionArgument.CreateNew(NorrorelApiFunction.GetBestmixSettings));

                // If a response carries no JSON, the property keeps its previous value, which is
                // null on a fresh instance, and the customer request still runs.
                if (response.Result?.Json is not null)
                {
                    this.BestmixSettings = response.Result.Json.FromJson<BestmixSettings>();
                }
            } 

            {
                var currentCustomerResponse =
                    await this.apiClient.ExecuteFunction(FunctionArgument.CreateNew(NorrorelApiFunction.GetCurrentCustomer));

                if (currentCustomerResponse.Result?.Json is not null)
                {
                    this.CurrentCustomer = currentCustomerResponse.Result.Json.FromJson<Customer>();
                }
            }
        }
    }
}
