/*
 * Lays out the production order overview grid. AddFields adds the default identity, folder and
 * type fields, then labels for the template, PO number, internal reference, product, quantities,
 * site, customer, production date and production line. Three status check boxes, a sequence field
 * and the audit fields follow. Several fields are adjusted after creation through the objects the
 * Add calls return, which sets their alignment, number format or visibility.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Domain;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Overview.Builders
{
    public class OverviewProductionOrderGridContextBuilder : OverviewGridContextBuilderBase<OverviewProductionOrder>
    {
        public override void AddFields()
        {
            Context.AddDefaultCodeField();
            Context.AddDefaultDescriptionField();
            Context.AddDefaultExtendedDescriptionField();
            Context.AddDefaultFolderField();
            Context.AddDefaultTypeField();

            var templateField = Context.AddFieldLabel(BestmixToken.Field_Template, nameof(OverviewProductionOrder.ProductionOrderTemplateDescriptionOrNoDescription));
            var poNumberUserField = Context.AddFieldLabel(BestmixToken.Field_PONumber, nameof(OverviewProductionOrder.PONumber));
            // PO number is aligned to the far side; the same setting is applied below to product
            // version, both quantities and sequence.
            poNumberUserField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;
            var internalReferenceField = Context.AddFieldLabel(BestmixToken.Field_InternalReference, nameof(OverviewProductionOrder.InternalReference));            
            var productCodeField = Context.AddFieldLabel(BestmixToken.Field_ProductCode, nameof(OverviewProductionOrder.ProductCode));
            var productDescriptionField = Context.AddFieldLabel(BestmixToken.Field_ProductDescription, nameof(OverviewProductionOrder.ProductDescription));
            
            var productVersionField = Context.AddFieldLabel(BestmixToken.Field_ProductVersion, nameof(OverviewProductionOrder.ProductVersion));            
            productVersionField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;

            var ingoingQuantityField = Context.AddFieldLabel(BestmixToken.Field_IngoingQuantity, nameof(OverviewProductionOrder.VisualIngoingQuantity));
            // N2 is the standard .NET numeric format with group separators and two decimals. A
            // value of 1234.5 shows as 1,234.50 under a culture that groups with commas and uses a
            // period for decimals.
            ingoingQuantityField.FormatSpecifier = "N2";
            ingoingQuantityField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;

            // This field binds VisualQuantity and is formatted and aligned the same way as the
            // ingoing quantity above.
            var quantityField = Context.AddFieldLabel(BestmixToken.Field_NetQuantity, nameof(OverviewProductionOrder.VisualQuantity));
            quantityField.FormatSpecifier = "N2";
            quantityField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;
            
            var productionOrderSiteUserField = Context.AddFieldLabel(BestmixToken.Field_ProductSite, nameof(OverviewProductionOrder.SiteDescriptionOrNoDescription));
            // The customer column is added with its visibility set to false, while the site column
            // beside it has no WithIsVisible call.
            var productionOrderCustomerUserField = Context.AddFieldLabel(BestmixToken.Field_ProductCustomer, nameof(OverviewProductionOrder.CustomerDescriptionOrNoDescription)).WithIsVisible(false);
            Context.AddFieldDate(BestmixToken.Field_ProductionDate, nameof(OverviewProductionOrder.ProductionDateLocal));
            Context.AddFieldLabel(BestmixToken.Field_ProductionLine, nameof(OverviewProductionOrder.ProductionLineDescriptionOrNoDescription));
            

            Context.AddDefaultOverviewCheckBox(BestmixToken.Field_Approved, nameof(OverviewProductionOrder.IsApproved));
            Context.AddDefaultOverviewCheckBox(BestmixToken.Field_Archived, nameof(OverviewProductionOrder.IsArchived));
            // Unlike the approved and archived check boxes, the exported check box passes an extra
            // false argument.
            Context.AddDefaultOverviewCheckBox(BestmixToken.Field_Exported, nameof(OverviewProductionOrder.IsExported), false);
            
            // Sequence uses NorrorelTranslateToken rather than BestmixToken, and it gets far
            // alignment like the PO number and the quantities.
            var sequenceField = Context.AddFieldLabel(NorrorelTranslateToken.Field_Sequence, nameof(OverviewProductionOrder.Sequence));
            sequenceField.HorizontalAlignment = NorrorelGridFieldAlignment.Far;

            Context.AddDefaultModifiedByField();
            Context.AddDefaultModifiedOnField();
            Context.AddDefaultCreatedByField();
            Context.AddDefaultCreatedOnField();
        }
    }
}
