/*
 * Registers the library overview fields on Context, with folder placed before description, unlike
 * the other builders here. Type and code text fields follow, then the audit fields, and no
 * extended description is added.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewLibraryGridContextBuilder : OverviewGridContextBuilderBase<OverviewLibrary>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultFolderField();
            Context.AddDefaultDescriptionField();
            // Bound to DomainSubType, with the field renamed by WithName in the same way as in the
            // layout component builder.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, nameof(OverviewLibrary.DomainSubType)).WithName("DomainSubTypeTranslateTokenTokenTranslatedValue");
            // The code text field is bound to the library's CodeText property.
            Context.AddFieldLabel(BestmixToken.Field_ExessCodeText, nameof(OverviewLibrary.CodeText));
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
