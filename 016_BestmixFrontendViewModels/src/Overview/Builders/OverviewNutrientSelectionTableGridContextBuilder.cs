/*
 * Sets up the overview grid for nutrient selection tables. It uses the shared default code,
 * description, folder and audit fields plus a Public checkbox.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewNutrientSelectionTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewNutrientSelectionTable>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();

        // The checkbox title comes from the framework's NorrorelTranslateToken, which is why
        // Norrorel.Framework.NorrorelEnums is imported, and the checkbox binds to IsPublic.
        Context.AddDefaultOverviewCheckBox(NorrorelTranslateToken.Field_Public, nameof(OverviewNutrientSelectionTable.IsPublic));

        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
