/*
 * Holds one row of production order details for batch processing: the order id, production date,
 * production line and ingredient pricelist. It also has a NoUpdateRights flag that drives a status
 * label and icon. A row can be built from a ProductionOrder domain object, copying those four
 * values through the property setters. Change detection combines an explicit IsRowChanged flag
 * with a comparison of the row's current JSON against a stored snapshot. Lookups such as
 * ProductionOrder and ProductionLine are recomputed from ids on read and excluded from JSON.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public sealed class BatchProcessingProductionOrderDetailRow : BatchProcessingRowBase
    {
        public BatchProcessingProductionOrderDetailRow()
        {
        }

        /// <summary>
        /// The values go through the setters, so notifications are raised while the row is built.
        /// Passing hasChanges true marks the row as changed from the start.
        /// </summary>
        public BatchProcessingProductionOrderDetailRow(ProductionOrder po, bool hasChanges = false)
        {
            ProductionOrderId       = po.Id;
            ProductionDate          = po.ProductionDate;
            ProductionLineId        = po.ProductionLineId;
            IngredientPricelistId   = po.IngredientPricelistId;
            IsRowChanged            = hasChanges;
        }

        /// <summary>
        /// Reads and writes the _isChanged field that HasChanges also checks, so setting this to
        /// true makes HasChanges true whatever the snapshot holds.
        /// </summary>
        public bool IsRowChanged
        {
            get => _isChanged;
            set
            {
                if (IsRowChanged == value)
                    return;
                _isChanged = value;
                NotifyOfPropertyChange(nameof(IsRowChanged));
            }
        }

        /// <summary>
        /// With no snapshot, only the flag counts. Otherwise the row counts as changed when the
        /// snapshot string differs from ToJson of its current state. Editing a value and then
        /// restoring it therefore reports no change unless the flag is set.
        /// </summary>
        [JsonIgnore]
        public override bool HasChanges => _isChanged || (_originalSnapshot != null && _originalSnapshot != this.ToJson());

        private int productionOrderId;
        public int ProductionOrderId
        {
            get => productionOrderId;
            set
            {
                if (productionOrderId == value)
                    return;
                productionOrderId = value;
                // Id is the order id as text, so it is notified along with the lookup.
                NotifyOfPropertyChange(nameof(Id));
                NotifyOfPropertyChange(nameof(ProductionOrder));
                NotifyOfPropertyChange(nameof(ProductionOrderId));
            }
        }

        [JsonIgnore]
        public override string Id => ProductionOrderId.ToString();

        [JsonIgnore]
        public ListProductionOrder ProductionOrder => GetListObject<ListProductionOrder>(ProductionOrderId, true);

        private DateTime? productionDate;
        public DateTime? ProductionDate
        {
            get => productionDate;
            set
            {
                if (productionDate == value)
                    return;
                productionDate = value;
                NotifyOfPropertyChange(nameof(ProductionDateLocal));
                NotifyOfPropertyChange(nameof(ProductionDate));
            }
        }

        public DateTime? ProductionDateLocal
        {
            // Reads the stored value as UTC and shows it in local time. At UTC+1, a stored 06:00
            // reads as 07:00.
            get => ProductionDate?.ToLocalTime();
            set
            {
                if (ProductionDateLocal == value)
                    return;
                // Writing through ProductionDate runs its equality check and notifies both the UTC
                // and local forms.
                ProductionDate = value?.ToUniversalTime();
                NotifyOfPropertyChange(nameof(ProductionDateLocal));
            }
        }

        private int? productionLineId;
        public int? ProductionLineId
        {
            get => productionLineId;
            set
            {
                if (productionLineId == value)
                    return;
                productionLineId = value;
                NotifyOfPropertyChange(nameof(ProductionLine));
                NotifyOfPropertyChange(nameof(ProductionLineId));
            }
        }
        /// <summary>
        /// A null ProductionLineId is passed to the lookup as it is.
        /// </summary>
        [JsonIgnore]
        public ListProductionLine ProductionLine => GetListObject<ListProductionLine>(ProductionLineId, true);

        private int? ingredientPricelistId;
        public int? IngredientPricelistId
        {
            get => ingredientPricelistId;
            set
            {
                if (ingredientPricelistId == value)
                    return;
                ingredientPricelistId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelist));
                NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }

        /// <summary>
        /// Recomputed from IngredientPricelistId on every read, which is why that setter notifies
        /// this property.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist =>
            GetListObject<ListIngredientPricelist>(IngredientPricelistId, true);

        /// <summary>
        /// Set only when update rights are missing. StatusImage depends on it.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusToken => NoUpdateRights
            ? BestmixToken.UILabel_NoUpdateRights
            : null;

        private bool noUpdateRights;
        public bool NoUpdateRights
        {
            get => noUpdateRights;
            set
            {
                if (noUpdateRights == value)
                    return;
                noUpdateRights = value;
                NotifyOfPropertyChange(nameof(StatusToken));
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(NoUpdateRights));
            }
        }

        /// <summary>
        /// Shows Ok when no label applies, and Cancel otherwise.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => StatusToken == null
            ? NorrorelImage.Ok
            : NorrorelImage.Cancel;
    }
}
