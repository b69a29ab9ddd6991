/*
 * Combines spreadsheet and query definition state with field errors, adding a spreadsheet
 * definition list object and a result type; both bases share one pending-changes flag.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Wizard.Query
{
    public interface ISpreadsheetQueryDefinition : ISpreadsheetState, ISharedQueryDefinition, IHasFieldErrors
    {
        ListSpreadsheetDefinition ListSpreadsheetDefinition { get; set; }

        BestmixQueryDefinitionResultType ResultType { get; set; }
    }
}
