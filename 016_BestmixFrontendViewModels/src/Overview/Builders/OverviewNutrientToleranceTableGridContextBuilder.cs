/*
 * Sets up the overview grid for nutrient tolerance tables by adding the shared default code,
 * description, extended description and folder fields, followed by the modified and created audit
 * fields.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;

using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewNutrientToleranceTableGridContextBuilder : OverviewGridContextBuilderBase<OverviewNutrientToleranceTable>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
