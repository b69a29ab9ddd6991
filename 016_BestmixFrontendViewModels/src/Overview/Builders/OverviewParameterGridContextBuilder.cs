/*
 * Configures the parameter overview grid. After the default identity, folder and type fields,
 * AddFields adds a field-list check box, a unit type label, an expressions check box and an
 * analysis method label, and then the audit fields. Two of these fields are adjusted after
 * creation through the object the Add call returns.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewParameterGridContextBuilder : OverviewGridContextBuilderBase<OverviewParameter>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();
            Context.AddDefaultOverviewCheckBox(BestmixToken.Field_FieldList, nameof(OverviewParameter.IsFieldList));

            // The column binds UnitType through nameof but takes its name from the WithName
            // string, so the name and the binding are set separately.
            Context.AddFieldLabel(BestmixToken.Field_UnitType, nameof(OverviewParameter.UnitType)).WithName("UnitTypeTranslateTokenTokenTranslatedValue");

            // The positional false and null arguments are passed through as given. The returned
            // field is kept so that its checkbox auto-filter options can be switched on in the
            // next step.
            var expressionsField = Context.AddFieldCheckBox(BestmixToken.Field_Expressions, nameof(OverviewParameter.UserExpressionStoredHasExpression), false, null, false, null, BestmixImage.Equation);
            expressionsField.ShowCheckboxAutoFilterOptions = true;

            Context.AddFieldLabel(BestmixToken.Field_AnalysisMethod, nameof(OverviewParameter.AnalysisMethodDescription));

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
