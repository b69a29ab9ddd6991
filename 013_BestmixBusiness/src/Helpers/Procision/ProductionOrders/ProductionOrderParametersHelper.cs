/*
 * Reorders a production order's parameter values to follow a template's parameter selections, then
 * records the template's filtered parameter ids on the order.
 */
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    public static class ProductionOrderParametersHelper
    {
        public static void ArrangeParameterValuesByTemplate(ProductionOrder entity, ProductionOrderTemplate template)
        {
            List<ParameterValue> savedParameterValues = entity.ParameterValues.ToList();
            entity.ParameterValues.Clear();
            // Each selection yields every saved value with its ParameterId, or a new value when
            // none match.
            entity.ParameterValues.AddRange(template.ParameterSelections.GroupJoin(savedParameterValues, x => x.ParameterId, y => y.ParameterId
                , (x, y) => new { ParameterSelection = x, ParameterValues = y }).SelectMany(x => x.ParameterValues.DefaultIfEmpty(), (x, y) => y ?? new ParameterValue(x.ParameterSelection.ParameterId)));
            // Saved values matching no selection are kept, appended after the template-ordered
            // ones.
            entity.ParameterValues.AddRange(savedParameterValues.Where(x => !entity.ParameterValues.Contains(x)));
            ArrangeParameterValuesByTemplateHelper.SetFilteredParameterIds(entity, template);
        }
    }
}
