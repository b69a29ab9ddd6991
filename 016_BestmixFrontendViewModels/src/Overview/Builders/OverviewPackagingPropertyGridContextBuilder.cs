/*
 * Sets up the packaging property overview grid by adding, in order, the default identity and
 * folder fields, a unit label and the default audit fields to the inherited Context.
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
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewPackagingPropertyGridContextBuilder : OverviewGridContextBuilderBase<OverviewPackagingProperty>
    {
        public override void AddFields()
        {   
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            
            // Binds the unit column with a lambda instead of a nameof string. Both forms name the
            // property at compile time, so renaming it breaks the build rather than the grid.
            Context.AddFieldLabel(BestmixToken.Field_Unit, x => x.UnitDescriptionOrNoDescription);

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
