/*
 * Defines the overview grid columns for equations: the shared code, description, extended
 * description, folder and type fields, a hidden model column, then the modified and created audit
 * fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewEquationGridContextBuilder : OverviewGridContextBuilderBase<OverviewEquation>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultTypeField();
        // This field starts hidden. It binds through the string "Model", which the compiler does
        // not check against OverviewEquation.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Model, "Model").WithIsVisible(false);
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
