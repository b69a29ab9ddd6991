/*
 * Declares the grid fields for the product-master entries of the formula list overview by
 * registering them on Context inside AddFields. The shared fields come first. Status and article
 * fields follow only when the application settings enable them, and the audit fields close the
 * list. The settings are built once from the client context. Without application services they
 * stay default, and the null checks skip every optional field.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewFormulaListProductMasterWrapperGridContextBuilder : OverviewGridContextBuilderBase<OverviewFormulaListProductMasterWrapper>
    {
        public override void AddFields()
        {
            var applicationSettings = ViewModelBase.ApplicationServices != null ? new ApplicationSettings(ViewModelBase.ApplicationServices.ClientContext) : default;

            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultSiteField();
            Context.AddDefaultCustomerField();

            if (applicationSettings != null && applicationSettings.UseStatuses)
            {
                Context.AddDefaultStatusField();
            }

            Context.AddDefaultAnimalTypeField();

            
#pragma warning disable CS0612, CS0618

            if (applicationSettings != null && applicationSettings.UseArticles)
            {
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleCode, nameof(OverviewFormulaListProductMasterWrapper.ArticleCode)).WithIsVisible(false);
                Context.AddFieldLabel(NorrorelTranslateToken.Field_ArticleDescription, nameof(OverviewFormulaListProductMasterWrapper.ArticleDescription)).WithIsVisible(false);
            }

#pragma warning restore CS0612, CS0618

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
