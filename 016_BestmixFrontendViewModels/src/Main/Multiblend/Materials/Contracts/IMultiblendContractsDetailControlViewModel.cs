/*
 * Declares the contract-detail control contract: awaitable hooks for a contract selection,
 * availability and the site filter, plus synchronous clearing and constraint-change calls.
 */
using Norrorel.Framework.Core;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Contracts;

public interface IMultiblendContractsDetailControlViewModel
{
    /// <summary>
    /// Receives the contract as a NorrorelTypedId together with the header text to show for it.
    /// </summary>
    Task SelectedContractChanged(NorrorelTypedId contractTypedId, string headerText);

    Task SolutionAvailabilityChanged(bool available);

    Task OnAfterSiteFilterSelected(int siteId);

    void OnGlobalContractConstraintValueChanged(string eventSourceName, string globalConstraintDomainKey);
        
    void Clear();

    void ClearAllSensitivity();

    void ClearPreviousSolution();
}
