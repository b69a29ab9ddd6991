/*
 * Builds the user settings profile overview grid as a single-select grid. Its fields are code,
 * descriptions, folder, a public-flag checkbox and the modified and created audit fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewUserSettingsProfileGridContextBuilder : OverviewGridContextBuilderBase<OverviewUserSettingsProfile>
{
    public override void BuildContext()
    {
        // IsMultiSelect is assigned after base.BuildContext returns, so the context ends up
        // single-select whatever the base assigned before.
        base.BuildContext();
        Context.IsMultiSelect = false;
    }

    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultOverviewCheckBox(NorrorelTranslateToken.Field_Public, nameof(OverviewUserSettingsProfile.Public), true);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
