/*
 * Registers the task definition overview grid's fields on the inherited Context: code,
 * descriptions and folder, a public-flag checkbox, then the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewTaskDefinitionGridContextBuilder : OverviewGridContextBuilderBase<OverviewTaskDefinition>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        // The checkbox binds to IsPublic through nameof, so renaming that property keeps the
        // binding in step.
        Context.AddDefaultOverviewCheckBox(NorrorelTranslateToken.Field_Public, nameof(OverviewTaskDefinition.IsPublic), true);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
