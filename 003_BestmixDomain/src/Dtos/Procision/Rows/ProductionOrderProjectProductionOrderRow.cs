/*
 * Holds one production order in a project grid, copied from a ListProductionOrder at construction
 * and editable afterwards through properties that notify on change. Most fields are flat text
 * taken once from the order and its site, customer, product master and production line, so later
 * changes to those objects do not reach the row. The optimization status is stored as a name
 * string that defaults to Loaded. OptimizationStatus, VisualOptimizationStatus and Status are
 * derived from it one after another, and setting the name notifies all three. The JSON constructor
 * leaves all fields at their defaults except that status name, so a deserialized row rests only on
 * the stored JSON values.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects.Procision;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    public class ProductionOrderProjectProductionOrderRow : OverwritableObject
    {
        private int id;
        private bool use;
        private string code;
        private string description;
        private string extendedDescription;
        private string productCode;
        private string productSite;
        private string productCustomer;
        
        private int? productSiteId;
        private string productDescription;
        private string productionDateTime;
        private string productionLine;
        private bool isArchived;
        private bool isApproved;
        private int? sequence;
        private bool applyCombination;
        private bool hasCombinationConstraints;
        private double? visualIngoingQuantity;
        private double? visualQuantity;
        private double? visualPrice;
        /// <summary>
        /// Starting from the Loaded name means a freshly built or deserialized row without a status
        /// still parses to a defined status.
        /// </summary>
        private string optimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;

        [JsonConstructor]
        public ProductionOrderProjectProductionOrderRow() { }

        /// <summary>
        /// productionOrder must not be null: SetProductionOrder reads its members directly and
        /// would throw a NullReferenceException.
        /// </summary>
        public ProductionOrderProjectProductionOrderRow(ListProductionOrder productionOrder)
        {
            this.SetProductionOrder(productionOrder);
        }

        /// <summary>
        /// Assigns through the setters, so each changed value raises its notification. Use,
        /// ApplyCombination, HasCombinationConstraints, the visual quantities, the price and the
        /// status are not touched and keep their defaults.
        /// </summary>
        private void SetProductionOrder(ListProductionOrder productionOrder)
        {
            this.Id = productionOrder.Id;
            this.Code = productionOrder.Code;
            this.Description = productionOrder.DescriptionText;
            this.ExtendedDescription = productionOrder.ExtendedDescriptionText;
            this.ProductCode = productionOrder.ProductCode;
            // The null-conditional operator leaves ProductSite null when the order has no site,
            // instead of throwing. Customer, product master and production line follow the same
            // rule below.
            this.ProductSite = productionOrder.Site?.DescriptionOrNoDescription;
            this.ProductCustomer = productionOrder.Customer?.DescriptionOrNoDescription;
            
            // The site id comes from the product master, not from productionOrder.Site, so it need
            // not match the site whose description fills ProductSite.
            this.ProductSiteId = productionOrder.ProductMaster?.SiteId;
            this.ProductDescription = productionOrder.ProductMaster?.DescriptionOrNoDescription;
            // "G" is the general date with long time, formatted in the current culture. The stored
            // string therefore depends on the culture at the moment the row is built, and a
            // missing date gives null.
            this.ProductionDateTime = productionOrder.ProductionDateLocal?.ToString("G");
            this.ProductionLine = productionOrder.ProductionLine?.DescriptionOrNoDescription;
            this.IsArchived = productionOrder.IsArchived;
            this.IsApproved = productionOrder.IsApproved;
            this.Sequence = productionOrder.Sequence;
        }
        
        /// <summary>
        /// Id is not part of any key here, and only its own notification is raised.
        /// </summary>
        public int Id
        {
            get => this.id;
            set
            {
                if (this.id == value)
                    return;

                this.id = value;
                this.NotifyOfPropertyChange(nameof(this.Id));
            }
        }

        /// <summary>
        /// The constructor never sets Use, so every new row starts unselected.
        /// </summary>
        public bool Use
        {
            get => this.use;
            set
            {
                if (this.use == value)
                    return;

                this.use = value;
                this.NotifyOfPropertyChange(nameof(this.Use));
            }
        }

        public string Code
        {
            get => this.code;
            set
            {
                // Ordinal, null-tolerant comparison, so assigning an equal code raises no
                // notification. The other string setters below behave the same way.
                if (string.Equals(this.code, value))
                    return;

                this.code = value;
                this.NotifyOfPropertyChange(nameof(this.Code));
            }
        }

        public string Description
        {
            get => this.description;
            set
            {
                if (string.Equals(this.description, value))
                    return;

                this.description = value;
                this.NotifyOfPropertyChange(nameof(this.Description));
            }
        }

        public string ExtendedDescription
        {
            get => this.extendedDescription;
            set
            {
                if (string.Equals(this.extendedDescription, value))
                    return;

                this.extendedDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ExtendedDescription));
            }
        }

        public string ProductCode
        {
            get => this.productCode;
            set
            {
                if (string.Equals(this.productCode, value))
                    return;

                this.productCode = value;
                this.NotifyOfPropertyChange(nameof(this.ProductCode));
            }
        }

        public string ProductSite
        {
            get => this.productSite;
            set
            {
                if (string.Equals(this.productSite, value))
                    return;

                this.productSite = value;
                this.NotifyOfPropertyChange(nameof(this.ProductSite));
            }
        }

        public string ProductCustomer
        {
            get => this.productCustomer;
            set
            {
                if (string.Equals(this.productCustomer, value))
                    return;

                this.productCustomer = value;
                this.NotifyOfPropertyChange(nameof(this.ProductCustomer));
            }
        }

        public int? ProductSiteId
        {
            get => this.productSiteId;
            set
            {
                // Boxed nullable comparison: null over null is a no-op, and null over a value
                // notifies.
                if (Equals(this.productSiteId, value))
                    return;

                this.productSiteId = value;
                this.NotifyOfPropertyChange(nameof(this.ProductSiteId));
            }
        }

        public string ProductDescription
        {
            get => this.productDescription;
            set
            {
                if (string.Equals(this.productDescription, value))
                    return;

                this.productDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ProductDescription));
            }
        }

        public string ProductionDateTime
        {
            get => this.productionDateTime;
            set
            {
                if (string.Equals(this.productionDateTime, value))
                    return;

                this.productionDateTime = value;
                this.NotifyOfPropertyChange(nameof(this.ProductionDateTime));
            }
        }

        public string ProductionLine
        {
            get => this.productionLine;
            set
            {
                if (string.Equals(this.productionLine, value))
                    return;

                this.productionLine = value;
                this.NotifyOfPropertyChange(nameof(this.ProductionLine));
            }
        }

        public bool IsArchived
        {
            get => this.isArchived;
            set
            {
                if (this.isArchived == value)
                    return;

                this.isArchived = value;
                this.NotifyOfPropertyChange(nameof(this.IsArchived));
            }
        }

        public bool IsApproved
        {
            get => this.isApproved;
            set
            {
                if (this.isApproved == value)
                    return;

                this.isApproved = value;
                this.NotifyOfPropertyChange(nameof(this.IsApproved));
            }
        }

        /// <summary>
        /// Copied from the order and not recomputed. It stays null when the order has no sequence.
        /// </summary>
        public int? Sequence
        {
            get => this.sequence;
            set
            {
                if (Equals(this.sequence, value))
                    return;

                this.sequence = value;
                this.NotifyOfPropertyChange(nameof(this.Sequence));
            }
        }

        public bool ApplyCombination
        {
            get => this.applyCombination;
            set
            {
                if (this.applyCombination == value)
                    return;

                this.applyCombination = value;
                this.NotifyOfPropertyChange(nameof(this.ApplyCombination));
            }
        }

        /// <summary>
        /// Not filled from the production order, so its value must be set separately after
        /// construction.
        /// </summary>
        public bool HasCombinationConstraints
        {
            get => this.hasCombinationConstraints;
            set
            {
                if (this.hasCombinationConstraints == value)
                    return;

                this.hasCombinationConstraints = value;
                // IsApplyCombinationReadonly is the negation of this flag, so it is notified first
                // to keep the editability of ApplyCombination in step.
                this.NotifyOfPropertyChange(nameof(this.IsApplyCombinationReadonly));
                this.NotifyOfPropertyChange(nameof(this.HasCombinationConstraints));
            }
        }

        /// <summary>
        /// True whenever the row has no combination constraints. A row built only from a production
        /// order therefore starts with ApplyCombination read-only.
        /// </summary>
        [JsonIgnore]
        public bool IsApplyCombinationReadonly => !this.HasCombinationConstraints;
        

        public double? VisualIngoingQuantity
        {
            get => this.visualIngoingQuantity;
            set
            {
                if (Equals(this.visualIngoingQuantity, value))
                    return;

                this.visualIngoingQuantity = value;
                this.NotifyOfPropertyChange(nameof(this.VisualIngoingQuantity));
            }
        }

        public double? VisualQuantity
        {
            get => this.visualQuantity;
            set
            {
                if (Equals(this.visualQuantity, value))
                    return;

                this.visualQuantity = value;
                this.NotifyOfPropertyChange(nameof(this.VisualQuantity));
            }
        }

        public double? VisualPrice
        {
            get => this.visualPrice;
            set
            {
                if (Equals(this.visualPrice, value))
                    return;

                this.visualPrice = value;
                this.NotifyOfPropertyChange(nameof(this.VisualPrice));
            }
        }

        public string OptimizationStatusName
        {
            get => this.optimizationStatusName;
            // Persisting the name rather than the status object lets the JSON carry a plain
            // string, and the typed status is parsed from it on each read.
            set
            {
                if (string.Equals(this.optimizationStatusName, value))
                    return;

                this.optimizationStatusName = value;

                // All three derived status properties read this name, directly or through one
                // another, so each is notified before the name itself.
                this.NotifyOfPropertyChange(nameof(this.OptimizationStatus));
                this.NotifyOfPropertyChange(nameof(this.VisualOptimizationStatus));
                this.NotifyOfPropertyChange(nameof(this.Status));
                this.NotifyOfPropertyChange(nameof(this.OptimizationStatusName));
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatus => BestmixFormulaOptimizationStatus.GetByName(this.OptimizationStatusName);

        /// <summary>
        /// Goes through OptimizationStatus.Name rather than the stored name, so the two
        /// enumerations are linked only by sharing item names.
        /// </summary>
        [JsonIgnore]
        public ProductionOrderProjectVisualOptimizationStatus VisualOptimizationStatus => 
            ProductionOrderProjectVisualOptimizationStatus.GetByName(this.OptimizationStatus.Name);
        
        
        /// <summary>
        /// Null when no visual status matches the name. Otherwise it is the translated text of that
        /// status's token.
        /// </summary>
        [CanBeNull]
        [JsonIgnore]
        public string Status => this.VisualOptimizationStatus?.TranslateToken.TokenTranslatedValue;
        
        /// <summary>
        /// Every row returns the same production order image, whatever its data.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => BestmixImage.ProductionOrder.Image;

        /// <summary>
        /// Falls back to an empty string, so ToString never returns null even before Code is set.
        /// </summary>
        public override string ToString() => this.Code ?? "";

    }
}
