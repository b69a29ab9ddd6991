/*
 * Builds the product overview grid, the most settings-dependent of these builders. AddFields first
 * creates ApplicationSettings when ApplicationServices exist, then adds default and
 * product-specific fields to the inherited Context. The status, approval status and article fields
 * depend on the UseStatuses, UseApprovalRoles and UseArticles flags of that one settings object.
 * When ApplicationServices is null, all three optional groups are left out.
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
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductGridContextBuilder : OverviewGridContextBuilderBase<OverviewProduct>
    {
        public override void AddFields()
        {
            // This one instance is shared by the three settings checks below; if it stays null,
            // none of the optional fields are added.
            ApplicationSettings? applicationSettings = null;

            if (ViewModelBase.ApplicationServices != null)
            {
                // The null-forgiving operator only suppresses the nullable warning, so
                // ClientContext is handed to the constructor without a check.
                applicationSettings = new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext!);
            }

            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();
            // The type column uses NorrorelTranslateToken rather than BestmixToken and binds
            // DomainSubTypeShort directly instead of going through a default type field.
            Context.AddFieldLabel(NorrorelTranslateToken.Field_Type, nameof(OverviewProduct.DomainSubTypeShort));
            Context.AddDefaultVersionField();
            Context.AddDefaultAnimalTypeField();

            if (applicationSettings != null && applicationSettings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }

            Context.AddDefaultRecipeField();

            var masterTemplateField = Context.AddFieldLabel(BestmixToken.Field_Template, nameof(OverviewProduct.ProductMasterTemplateDescriptionOrNoDescription));

            Context.AddDefaultReportCustomerField();
            Context.AddDefaultOverviewCheckBox(BestmixToken.UiLabel_Active, nameof(OverviewProduct.ActiveVersion));

            // The column binds VersionInformation while its name comes from the WithName string.
            var versionInformationField = Context.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, nameof(OverviewProduct.VersionInformation)).WithName("VersionInformationText");
            Context.AddFieldDate(BestmixToken.Field_ValidFrom, nameof(OverviewProduct.ValidFromLocal));
            Context.AddFieldDate(BestmixToken.Field_ValidTill, nameof(OverviewProduct.ValidTillLocal));

            if (applicationSettings != null && applicationSettings.UseApprovalRoles)
            {
                Context.AddFieldLabel(BestmixToken.Navigation_ApprovalStatus, nameof(OverviewProduct.ApprovalStatus));
            }

            Context.AddFieldLabel(BestmixToken.Navigation_CommunicationStatus, nameof(OverviewProduct.CommunicationStatus)).WithName("CommunicationStatusTranslateTokenTokenTranslatedValue");            
            
            // The numeric field binds InclusionRateForOverview through a lambda, and its alignment
            // is set to far after the field is created.
            var inclusionRateField = Context.AddFieldNumeric(BestmixToken.Field_InclusionRate, x => x.InclusionRateForOverview, false, 2);
            inclusionRateField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();

            // This check comes last, so when articles are enabled the two article fields follow
            // the audit fields. Both are added with their visibility set to false.
            if (applicationSettings != null && applicationSettings.UseArticles)
            {
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, nameof(OverviewProduct.ArticleCode)).WithIsVisible(false);
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, nameof(OverviewProduct.ArticleDescription)).WithIsVisible(false);
            }
        }
    }
}
