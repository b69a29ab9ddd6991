/*
 * Archives or unarchives the production orders chosen in a list, reusing the generic archive
 * dialog's view. Confirm collects the orders' PO numbers and sends them with the archive flag to
 * the server function, then reports whether that call succeeded.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;

namespace Bestmix.Frontend.ViewModels.Procision
{
    [UseViewFromAttribute(typeof(EntityArchiveDialogViewModel<ProductionOrder, ListProductionOrder>))]
    public class ProductionOrderArchiveDialogViewModel : EntityArchiveDialogViewModel<ProductionOrder, ListProductionOrder>
    {
        public ProductionOrderArchiveDialogViewModel(IEnumerable<ListProductionOrder> ctxItems, NorrorelTranslateToken? dialogTitle, bool setArchive, INorrorelFilter? plusButtonFilter = null)
            : base(new ProductionOrder(), ctxItems, dialogTitle, setArchive, plusButtonFilter)
        {
        }

        public async override Task<bool> Confirm()
        {
            // A set removes repeated PO numbers, so two rows with the same number send it once.
            var pONumbers = _ctxItems.Select(x => x.PONumber).ToHashSet();
            var args = new ProductionOrderSetArchiveArg(_setArchive, pONumbers);

            // A fresh empty ProductionOrder is passed as the entity; the orders to change travel
            // only in args.
            var result = await ExecuteFunction(ApiFunction.ProductionOrderSetArchive, new ProductionOrder(), args);
            return result.Success;
        }
    }
}
