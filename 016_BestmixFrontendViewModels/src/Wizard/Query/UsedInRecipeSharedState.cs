/*
 * Holds the wizard state shared by the used-in-recipe query pages: layout, spreadsheet definition,
 * result type, query definition, field errors and flags. Unlike SharedQueryDefinition,
 * HasPendingChanges starts false here because nothing sets it on construction.
 */
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Query;

public class UsedInRecipeSharedState : ISpreadsheetQueryDefinition
{
    public NorrorelFieldErrors FieldErrors { get; set; } = new();

    public UsedInRecipeSharedState()
    {
    }

    public string? Layout { get; set; }

    public bool IndividualSelectionChanged { get; set; }

    /// <summary>
    /// Derived from ListSpreadsheetDefinition; null while no spreadsheet definition is set.
    /// </summary>
    public int? SpreadsheetDefinitionId => ListSpreadsheetDefinition?.Id;
    public ListSpreadsheetDefinition? ListSpreadsheetDefinition { get; set; }
    public BestmixQueryDefinitionResultType ResultType { get; set; }
    public QueryDefinition? QueryDefinition { get; set; }

    public bool HasToRefetchResultItems { get; set; }
    public bool HasPendingChanges { get; set; }
    public bool QueryDefinitionInitialized { get; set; }
}
