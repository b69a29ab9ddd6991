/*
 * Defines the grid columns for the origin overview by overriding AddFields, which registers eight
 * default fields with the inherited Context: code, description, extended description and folder,
 * then the modified-by, modified-on, created-by and created-on audit fields.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewOriginGridContextBuilder : OverviewGridContextBuilderBase<OverviewOrigin>
    {
        public override void AddFields()
        {   
            // Each call adds one field to Context in sequence, so moving a call changes the order
            // in which the fields are registered.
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
