/*
 * Defines the user grid's fields for three views that share one common field set. The full
 * overview puts a login column bound to Code first. The single-select view leaves that column out.
 * The multi-select view starts with a selection checkbox wired to the caller's callbacks.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewUserGridContextBuilder : OverviewGridContextBuilderBase<OverviewUser>
{
    public override void AddFields()
    {
        Context.AddFieldLabel(BestmixToken.Field_Login, nameof(OverviewUser.Code));
        AddCommonFields();
    }

    public override void AddFieldsForSingleSelectView()
    {
        AddCommonFields();
    }

    /// <summary>
    /// Both callbacks go to AddSelectCheckBox before the common fields, so the selection checkbox
    /// is registered ahead of every other field in this view.
    /// </summary>
    public override void AddFieldsForMultiSelectView(
        Func<RowCellValue, Task> selectCheckBoxChanged,
        Action<bool> selectHeaderCheckBoxChanged
    )
    {
        AddSelectCheckBox(selectCheckBoxChanged, selectHeaderCheckBoxChanged);
        AddCommonFields();
    }

    /// <summary>
    /// All three field overrides call this method, so any change here alters every user grid view
    /// at once.
    /// </summary>
    private void AddCommonFields()
    {
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Name, nameof(OverviewUser.Name));
        Context.AddDefaultFolderField();
        // Organization is bound by a literal property path, not nameof, so the compiler will not
        // catch a rename.
        Context.AddFieldLabel(NorrorelTranslateToken.Field_Organization, "Organisation");
        Context.AddFieldCheckBox(BestmixToken.Field_Active, nameof(OverviewUser.Active));
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
