/*
 * Registers the stocklist overview grid's fields on the inherited Context in this sequence: code,
 * description, extended description, folder and customer, followed by modified-by, modified-on,
 * created-by and created-on.
 */
using Norrorel.Framework.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

namespace Bestmix.Frontend.ViewModels.Overview.Builders;

public class OverviewStocklistGridContextBuilder : OverviewGridContextBuilderBase<OverviewStocklist>
{
    public override void AddFields()
    {
        Context.AddDefaultCodeField();
        Context.AddDefaultDescriptionField();
        Context.AddDefaultExtendedDescriptionField();
        Context.AddDefaultFolderField();
        Context.AddDefaultCustomerField();
        Context.AddDefaultModifiedByField();
        Context.AddDefaultModifiedOnField();
        Context.AddDefaultCreatedByField();
        Context.AddDefaultCreatedOnField();
    }
}
