/*
 * Registers the status overview grid's fields on the inherited Context in this sequence: code,
 * description, extended description, folder and type, a numeric sequence column, then the modified
 * and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewStatusGridContextBuilder : OverviewGridContextBuilderBase<OverviewStatus>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        // Sequence is read through a typed lambda, so the compiler checks the binding if the
        // property is renamed.
        Context.AddFieldNumeric(NorrorelTranslateToken.Field_Sequence, x => x.Sequence, false);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
