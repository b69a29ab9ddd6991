/*
 * Registers the serving overview grid's fields on the inherited Context in this sequence: code, a
 * portion label, folder, then the modified-by, modified-on, created-by and created-on audit
 * fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewServingGridContextBuilder : OverviewGridContextBuilderBase<OverviewServing>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        // The portion column is bound by a literal property path, not nameof, so the compiler will
        // not catch a rename of that property.
        Context.AddFieldLabel(BestmixToken.Field_Portion, "PortionDescriptionOrNoDescription");
        Context.AddDefaultFolderField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
