/*
 * Builds the header form for editing a Lab. After the base setup, it loads the customer-type
 * cross-reference tables from the API and adds a lookup field that sets the lab's
 * CrossReferenceTable.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management;


public class LabEditViewModel : EditViewModelBase<Lab>
{
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Lab> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // The API filters on DomainSubTypeName, so only customer cross-reference tables are
        // fetched as choices.
        var crossReferenceTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(
            ApiFilter.ForField(nameof(ListCrossReferenceTable.DomainSubTypeName), BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name));

        // Only tables whose HasUpdatePermission equals true pass this filter.
        var filter = new NorrorelFilter<ListCrossReferenceTable>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true);
        
        // The fetched list and the filter both go to the lookup, which writes the chosen table to
        // x.CrossReferenceTable.
        formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_CustomerCrossReferenceTable, x => x.CrossReferenceTable, crossReferenceTables, filter);
    }
}
