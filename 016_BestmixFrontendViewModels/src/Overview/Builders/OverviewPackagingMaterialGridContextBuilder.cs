/*
 * Builds the packaging material overview grid. Unlike the plain builders, AddFields reads
 * application settings first, so a status field is added only when statuses are enabled. It then
 * adds the identity and folder fields, the optional status field, a template label and the audit
 * fields to the inherited Context.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Grid;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewPackagingMaterialGridContextBuilder : OverviewGridContextBuilderBase<OverviewPackagingMaterial>
    {
        public override void AddFields()
        {
            // Stays null when no ApplicationServices are available; the status check below then
            // short-circuits and the status field is left out.
            ApplicationSettings? applicationSettings = null;

            if (ViewModelBase.ApplicationServices != null)
            {
                // The null-forgiving operator only silences the compiler's nullable warning, so
                // ClientContext reaches the constructor unchecked.
                applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext!);
            }

            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField(); 
            Context.AddDefaultFolderField();

            if (applicationSettings != null && applicationSettings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }

            var packagingMaterialTemplateField = Context.AddFieldLabel(BestmixToken.Field_Template, nameof(OverviewPackagingMaterial.PackagingMaterialTemplateDescriptionOrNoDescription));
            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
