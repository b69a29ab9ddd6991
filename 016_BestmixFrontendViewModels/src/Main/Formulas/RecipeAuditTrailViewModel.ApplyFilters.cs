/*
 * Re-filters the dialog's full audit record list with the current filter settings and shows the
 * remaining records in the history view.
 */
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.AuditTrail;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.Ingredient;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Interfaces;
using Norrorel.Framework.Frontend.Annotations;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Dtos;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
        private void ApplyFilters()
        {
            // A null user, dimension or view selection passes null into the filter, while a
            // non-null Dimension must be a ListObject or the cast throws.
            _filteredAuditRecords = FilterAuditRecords(_auditRecords, Filters.From, Filters.Till, Filters.User?.Code, ((Norrorel.Framework.ListObjects.ListObject)Filters.Dimension)?.Id, Filters.ViewSelection?.Cast<AuditTrailRecipeSubTabs>().ToList(), Filters.Search);
            // Only the first tuple item of each filtered record reaches the history screen.
            HistoryViewModel.SetHistoryScreen(_filteredAuditRecords.Select(x => x.Item1));
        }
    }
}
