/*
 * Builds the two grid layouts used on the product communication screen. The first is a bare,
 * hierarchical, single-column list of communication routes used for navigation. The second is a
 * grid of product communication rows whose columns come mostly from the product, plus the row's
 * own status, sent and modified details. The status column is added only when the application
 * settings enable statuses.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main.ProductCommunications;

public static class ProductCommunicationHelper
{
    public static NorrorelGridContext<ListCommunicationRoute> CreateCommunicationRouteContext()
    {
        NorrorelGridContext<ListCommunicationRoute> grid = new();

        // One column with a null header token takes the whole width at one star.
        grid.AddFieldLabel(NorrorelTranslateToken.NullToken, x => x.NavigationDisplayValue).WidthInStars = 1;

        grid.ShowAutoFilterRow = false;
        grid.ShowColumnHeaders = false;
        grid.ShowGridLines = false;
        grid.IsMultiSelect = false;
        grid.AlternateRowColor = NorrorelColor.None;
        grid.AllowSearchPanel = false;
        // Lookups show the DisplayValue member, and no value member is set.
        grid.LookupDisplayMember = "DisplayValue";
        grid.LookupValueMember = null;
        grid.ShowFooter = false;
        grid.HideTreeLines = true;
        // Rows nest as a tree, but the connecting lines are not drawn.
        grid.IsHierarchical = true;

        return grid;
    }

    public static NorrorelGridContext<ProductCommunicationRow> CreateProductCommunicationRowContext(ApplicationSettings appSettings, bool addSelected = false)
    {
        NorrorelGridContext<ProductCommunicationRow> grid = new();

        // Columns appear in the order they are added. Those ending in WithIsVisible(false) are
        // defined but start hidden.
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Product.Code);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Product.DescriptionText);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Product.ExtendedDescriptionText).WithIsVisible(false);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Product.Folder.DisplayValue);
        grid.AddFieldLabel(BestmixToken.Field_Site, x => x.Product.Site.DescriptionOrNoDescription);
        grid.AddFieldLabel(BestmixToken.Field_Customer, x => x.Product.Customer.DescriptionOrNoDescription);
        // With statuses disabled the Status column is left out of the grid entirely, not just
        // hidden.
        if (appSettings.UseStatuses)
            grid.AddFieldLabel(BestmixToken.Field_Status, x => x.Product.Status.DescriptionOrNoDescription).WithIsVisible(false);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Product.DomainSubType.DisplayValue);
        grid.AddFieldNumeric(NorrorelTranslateToken.Field_Version, x => x.Product.Version, false, 0);
        grid.AddFieldLabel(BestmixToken.Field_AnimalType, x => x.Product.AnimalType.DescriptionOrNoDescription);
        grid.AddFieldLabel(BestmixToken.Field_Template, x => x.Product.ProductMasterTemplate.DescriptionOrNoDescription);
        grid.AddFieldLabel(BestmixToken.Field_ReportCustomer, x => x.Product.ReportCustomer.DescriptionOrNoDescription);
        grid.AddFieldCheckBox(BestmixToken.Field_Active, x => x.Product.ActiveVersion, false);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_VersionInformation, x => x.Product.VersionInformationText);
        grid.AddFieldDate(BestmixToken.Field_ValidFrom, x => x.Product.ValidFromLocal);
        grid.AddFieldDate(BestmixToken.Field_ValidTill, x => x.Product.ValidTillLocal);
        // Modified-on and modified-by come from the communication row itself, while created-on and
        // created-by come from the product.
        grid.AddFieldDate(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOnLocalTime);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
        grid.AddFieldDate(NorrorelTranslateToken.Field_CreatedOn, x => x.Product.CreatedOnLocalTime).WithIsVisible(false);
        grid.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.Product.CreatedBy).WithIsVisible(false);
        grid.AddFieldLabel(BestmixToken.Field_ApprovalRoleStatus, x => x.Product.ApprovalStatus.DisplayValue);
        // The last three columns show the communication state: the route status plus when and by
        // whom the row was sent.
        grid.AddFieldLabel(BestmixToken.Field_CommunicationRouteStatus, x => x.Status.DisplayValue);
        grid.AddFieldDate(BestmixToken.Field_SentOn, x => x.SentOnLocalTime);
        grid.AddFieldLabel(BestmixToken.Field_SentBy, x => x.SentByUserName);

        return grid;
    }

}
