/*
 * Lists the columns of the portion overview grid. AddFields adds the default code, description,
 * extended description and folder fields to the inherited Context, followed by the modified-by,
 * modified-on, created-by and created-on fields.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewPortionGridContextBuilder : OverviewGridContextBuilderBase<OverviewPortion>
    {
        public override void AddFields()
        {
            // No settings or conditions apply, so the same columns are added on every call.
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
}
