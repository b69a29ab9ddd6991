/*
 * Holds a flat set of thirty-four optional price figures for a formula, as a BlobObject subclass
 * whose values are read and written only through properties. The figures form seventeen pairs: a
 * value marked with DatabaseField and a Visual counterpart that has only a JSON key. Every
 * property uses the same setter: it compares the incoming value with the stored one through
 * Nullable.Equals, returns early when they match, and otherwise stores the value and passes its
 * own name to NotifyOfPropertyChange. No property reads or derives another, so nothing here keeps
 * a Visual value in step with its stored partner; callers must fill each pair themselves.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Holds storage and change notification only, with no calculation. Null stays distinct from
    /// zero throughout: the setters treat null and 0 as different values, so assigning 0 over null
    /// stores it and notifies.
    /// </summary>
    public class FormulaReferencePricesOnTop : BlobObject
    {
        /// <summary>
        /// Each backing field is read and written only by its own property below; assigning a field
        /// directly would skip both the equality check and the change notification.
        /// </summary>
        private double? referenceTotalPrice;

        private double? referenceVisualTotalPrice;

        private double? referenceBasisPrice;

        private double? referenceVisualBasisPrice;

        private double? referenceConcentratePrice;

        private double? referenceVisualConcentratePrice;

        private double? referencePricePerReferenceNutrient;

        private double? referenceVisualPricePerReferenceNutrient;

        /// <summary>
        /// This Visual field is declared ahead of its stored partner, unlike the other pairs. The
        /// order of these private fields does not affect the JSON keys, because each property names
        /// its key explicitly.
        /// </summary>
        private double? referenceVisualTotalPricePerReferenceNutrient;

        private double? referenceTotalPricePerReferenceNutrient;

        private double? referenceBasisPricePerReferenceNutrient;

        private double? referenceVisualBasisPricePerReferenceNutrient;

        private double? referenceConcentratePricePerReferenceNutrient;

        private double? referenceVisualConcentratePricePerReferenceNutrient;

        private double? referenceTotalPriceOnProduct;

        private double? referenceVisualTotalPriceOnProduct;

        private double? referenceActiveProductPrice;

        private double? referenceVisualActiveProductPrice;

        private double? referenceConcentrateActiveProductPrice;

        private double? referenceVisualConcentrateActiveProductPrice;

        private double? referenceBasisPriceOnProduct;

        private double? referenceVisualBasisPriceOnProduct;

        private double? referenceConcentratePriceOnProduct;

        private double? referenceVisualConcentratePriceOnProduct;

        private double? referenceOverlayPrice;

        private double? referenceVisualOverlayPrice;

        private double? referenceProductionCost;

        private double? referenceVisualProductionCost;

        private double? referenceMargin;

        private double? referenceVisualMargin;

        private double? referenceAddedCost;

        private double? referenceVisualAddedCost;

        private double? referenceAddedCostConcentrate;

        private double? referenceVisualAddedCostConcentrate;

        /// <summary>
        /// The short JsonProperty keys are the serialized names. If one is changed, JSON written
        /// under the old key no longer fills this property when read back, so a key must stay fixed
        /// once data using it exists.
        /// </summary>
        [JsonProperty("TP")]
        [DatabaseField]
        public double? ReferenceTotalPrice
        {
            get
            {
                return this.referenceTotalPrice;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal, null and any number as unequal, and
                // compares numbers with double.Equals. So setting 5.0 over 5.0, NaN over NaN, or
                // -0.0 over 0.0 returns here with no notification. Setting 5.0 over null, or null
                // over 5.0, goes on to store and notify.
                if (Nullable.Equals(this.referenceTotalPrice, value))
                {
                    return;
                }
                // The field is assigned before the notification, so code that reacts to it and
                // reads the property sees the new value rather than the old one.
                this.referenceTotalPrice = value;
                // The name is a plain string that the compiler does not check against the
                // property. Renaming the property without changing this text would announce a name
                // that no longer exists.
                this.NotifyOfPropertyChange("ReferenceTotalPrice");
            }
        }

        /// <summary>
        /// Visual properties have a JsonProperty key but no DatabaseField attribute, so only the
        /// stored partner of each pair carries that marker. Each Visual key is its partner's key
        /// with a leading V; here VTP pairs with TP above.
        /// </summary>
        [JsonProperty("VTP")]
        public double? ReferenceVisualTotalPrice
        {
            get
            {
                return this.referenceVisualTotalPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualTotalPrice, value))
                {
                    return;
                }
                this.referenceVisualTotalPrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualTotalPrice");
            }
        }

        /// <summary>
        /// Stored partner of VBP below and, like TP, marked as a database field.
        /// </summary>
        [JsonProperty("BP")]
        [DatabaseField]
        public double? ReferenceBasisPrice
        {
            get
            {
                return this.referenceBasisPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceBasisPrice, value))
                {
                    return;
                }
                this.referenceBasisPrice = value;
                this.NotifyOfPropertyChange("ReferenceBasisPrice");
            }
        }

        /// <summary>
        /// Visual counterpart of BP. It changes independently: setting ReferenceBasisPrice leaves
        /// this value as it was.
        /// </summary>
        [JsonProperty("VBP")]
        public double? ReferenceVisualBasisPrice
        {
            get
            {
                return this.referenceVisualBasisPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualBasisPrice, value))
                {
                    return;
                }
                this.referenceVisualBasisPrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualBasisPrice");
            }
        }

        /// <summary>
        /// Stored partner of VCP; the C-keyed group covers the concentrate figures, and the B-keyed
        /// group the basis figures.
        /// </summary>
        [JsonProperty("CP")]
        [DatabaseField]
        public double? ReferenceConcentratePrice
        {
            get
            {
                return this.referenceConcentratePrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceConcentratePrice, value))
                {
                    return;
                }
                this.referenceConcentratePrice = value;
                this.NotifyOfPropertyChange("ReferenceConcentratePrice");
            }
        }

        /// <summary>
        /// Visual counterpart of CP, with the same no-op rule for an equal value as every other
        /// setter here.
        /// </summary>
        [JsonProperty("VCP")]
        public double? ReferenceVisualConcentratePrice
        {
            get
            {
                return this.referenceVisualConcentratePrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualConcentratePrice, value))
                {
                    return;
                }
                this.referenceVisualConcentratePrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualConcentratePrice");
            }
        }

        /// <summary>
        /// TPRef belongs to the pair named PricePerReferenceNutrient, without Total in its name.
        /// The pair whose name includes Total uses TPRefW and VTPRefW further down. The keys differ
        /// only by the trailing W, so take care to match the right key to the right pair.
        /// </summary>
        [JsonProperty("TPRef")]
        [DatabaseField]
        public double? ReferencePricePerReferenceNutrient
        {
            get
            {
                return this.referencePricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referencePricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referencePricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferencePricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Visual counterpart of TPRef. Do not confuse it with VTPRefW, which belongs to the total
        /// pair.
        /// </summary>
        [JsonProperty("VTPRef")]
        public double? ReferenceVisualPricePerReferenceNutrient
        {
            get
            {
                return this.referenceVisualPricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualPricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceVisualPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceVisualPricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// VTPRefW belongs to the pair whose names include TotalPricePerReferenceNutrient. This
        /// Visual property is declared before its stored partner, but the pairing comes only from
        /// the names and keys, not from the order.
        /// </summary>
        [JsonProperty("VTPRefW")]
        public double? ReferenceVisualTotalPricePerReferenceNutrient
        {
            get
            {
                return this.referenceVisualTotalPricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualTotalPricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceVisualTotalPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceVisualTotalPricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Stored partner of VTPRefW, marked as a database field like the other non-Visual figures.
        /// </summary>
        [JsonProperty("TPRefW")]
        [DatabaseField]
        public double? ReferenceTotalPricePerReferenceNutrient
        {
            get
            {
                return this.referenceTotalPricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceTotalPricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceTotalPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceTotalPricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// The per-reference-nutrient group continues with the basis figure. This key keeps the Ref
        /// suffix without W, in the same way as BP.
        /// </summary>
        [JsonProperty("BPRef")]
        [DatabaseField]
        public double? ReferenceBasisPricePerReferenceNutrient
        {
            get
            {
                return this.referenceBasisPricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceBasisPricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceBasisPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceBasisPricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Visual counterpart of BPRef.
        /// </summary>
        [JsonProperty("VBPRef")]
        public double? ReferenceVisualBasisPricePerReferenceNutrient
        {
            get
            {
                return this.referenceVisualBasisPricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualBasisPricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceVisualBasisPricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceVisualBasisPricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Concentrate figure for the per-reference-nutrient group; its key follows the CP plus Ref
        /// pattern.
        /// </summary>
        [JsonProperty("CPRef")]
        [DatabaseField]
        public double? ReferenceConcentratePricePerReferenceNutrient
        {
            get
            {
                return this.referenceConcentratePricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceConcentratePricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceConcentratePricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceConcentratePricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Visual counterpart of CPRef. Like every Visual property, it has no DatabaseField
        /// attribute.
        /// </summary>
        [JsonProperty("VCPRef")]
        public double? ReferenceVisualConcentratePricePerReferenceNutrient
        {
            get
            {
                return this.referenceVisualConcentratePricePerReferenceNutrient;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualConcentratePricePerReferenceNutrient, value))
                {
                    return;
                }
                this.referenceVisualConcentratePricePerReferenceNutrient = value;
                this.NotifyOfPropertyChange("ReferenceVisualConcentratePricePerReferenceNutrient");
            }
        }

        /// <summary>
        /// Begins the group whose keys end in Prod. It is the per-product counterpart of the TP, BP
        /// and CP figures and follows the same stored and Visual pairing.
        /// </summary>
        [JsonProperty("TPProd")]
        [DatabaseField]
        public double? ReferenceTotalPriceOnProduct
        {
            get
            {
                return this.referenceTotalPriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceTotalPriceOnProduct, value))
                {
                    return;
                }
                this.referenceTotalPriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceTotalPriceOnProduct");
            }
        }

        /// <summary>
        /// Visual counterpart of TPProd.
        /// </summary>
        [JsonProperty("VTPProd")]
        public double? ReferenceVisualTotalPriceOnProduct
        {
            get
            {
                return this.referenceVisualTotalPriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualTotalPriceOnProduct, value))
                {
                    return;
                }
                this.referenceVisualTotalPriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceVisualTotalPriceOnProduct");
            }
        }

        /// <summary>
        /// The active-product price keys are built as AProdP, with the letter A placed before Prod,
        /// rather than ending in Prod like TPProd. A new key added to this group must follow
        /// whichever pattern the readers of the JSON expect.
        /// </summary>
        [JsonProperty("AProdP")]
        [DatabaseField]
        public double? ReferenceActiveProductPrice
        {
            get
            {
                return this.referenceActiveProductPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceActiveProductPrice, value))
                {
                    return;
                }
                this.referenceActiveProductPrice = value;
                this.NotifyOfPropertyChange("ReferenceActiveProductPrice");
            }
        }

        /// <summary>
        /// Visual counterpart of AProdP.
        /// </summary>
        [JsonProperty("VAProdP")]
        public double? ReferenceVisualActiveProductPrice
        {
            get
            {
                return this.referenceVisualActiveProductPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualActiveProductPrice, value))
                {
                    return;
                }
                this.referenceVisualActiveProductPrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualActiveProductPrice");
            }
        }

        /// <summary>
        /// Concentrate variant of the active-product price; its key adds a leading C to AProdP.
        /// </summary>
        [JsonProperty("CAProdP")]
        [DatabaseField]
        public double? ReferenceConcentrateActiveProductPrice
        {
            get
            {
                return this.referenceConcentrateActiveProductPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceConcentrateActiveProductPrice, value))
                {
                    return;
                }
                this.referenceConcentrateActiveProductPrice = value;
                this.NotifyOfPropertyChange("ReferenceConcentrateActiveProductPrice");
            }
        }

        /// <summary>
        /// Visual counterpart of CAProdP. The V comes before the C in the key, in the same way as
        /// VCP and VCPRef.
        /// </summary>
        [JsonProperty("VCAProdP")]
        public double? ReferenceVisualConcentrateActiveProductPrice
        {
            get
            {
                return this.referenceVisualConcentrateActiveProductPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualConcentrateActiveProductPrice, value))
                {
                    return;
                }
                this.referenceVisualConcentrateActiveProductPrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualConcentrateActiveProductPrice");
            }
        }

        /// <summary>
        /// Basis price per product; stored partner of VBPProd.
        /// </summary>
        [JsonProperty("BPProd")]
        [DatabaseField]
        public double? ReferenceBasisPriceOnProduct
        {
            get
            {
                return this.referenceBasisPriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceBasisPriceOnProduct, value))
                {
                    return;
                }
                this.referenceBasisPriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceBasisPriceOnProduct");
            }
        }

        /// <summary>
        /// Visual counterpart of BPProd.
        /// </summary>
        [JsonProperty("VBPProd")]
        public double? ReferenceVisualBasisPriceOnProduct
        {
            get
            {
                return this.referenceVisualBasisPriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualBasisPriceOnProduct, value))
                {
                    return;
                }
                this.referenceVisualBasisPriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceVisualBasisPriceOnProduct");
            }
        }

        /// <summary>
        /// Concentrate price per product; stored partner of VCPProd.
        /// </summary>
        [JsonProperty("CPProd")]
        [DatabaseField]
        public double? ReferenceConcentratePriceOnProduct
        {
            get
            {
                return this.referenceConcentratePriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceConcentratePriceOnProduct, value))
                {
                    return;
                }
                this.referenceConcentratePriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceConcentratePriceOnProduct");
            }
        }

        /// <summary>
        /// Visual counterpart of CPProd.
        /// </summary>
        [JsonProperty("VCPProd")]
        public double? ReferenceVisualConcentratePriceOnProduct
        {
            get
            {
                return this.referenceVisualConcentratePriceOnProduct;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualConcentratePriceOnProduct, value))
                {
                    return;
                }
                this.referenceVisualConcentratePriceOnProduct = value;
                this.NotifyOfPropertyChange("ReferenceVisualConcentratePriceOnProduct");
            }
        }

        /// <summary>
        /// Overlay price, stored under the two-letter key OP; the remaining pairs all use keys of
        /// one to three letters.
        /// </summary>
        [JsonProperty("OP")]
        [DatabaseField]
        public double? ReferenceOverlayPrice
        {
            get
            {
                return this.referenceOverlayPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceOverlayPrice, value))
                {
                    return;
                }
                this.referenceOverlayPrice = value;
                this.NotifyOfPropertyChange("ReferenceOverlayPrice");
            }
        }

        /// <summary>
        /// Visual counterpart of OP.
        /// </summary>
        [JsonProperty("VOP")]
        public double? ReferenceVisualOverlayPrice
        {
            get
            {
                return this.referenceVisualOverlayPrice;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualOverlayPrice, value))
                {
                    return;
                }
                this.referenceVisualOverlayPrice = value;
                this.NotifyOfPropertyChange("ReferenceVisualOverlayPrice");
            }
        }

        /// <summary>
        /// Production cost figure, stored under key PC and paired with VPC.
        /// </summary>
        [JsonProperty("PC")]
        [DatabaseField]
        public double? ReferenceProductionCost
        {
            get
            {
                return this.referenceProductionCost;
            }
            set
            {
                if (Nullable.Equals(this.referenceProductionCost, value))
                {
                    return;
                }
                this.referenceProductionCost = value;
                this.NotifyOfPropertyChange("ReferenceProductionCost");
            }
        }

        /// <summary>
        /// Visual counterpart of PC.
        /// </summary>
        [JsonProperty("VPC")]
        public double? ReferenceVisualProductionCost
        {
            get
            {
                return this.referenceVisualProductionCost;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualProductionCost, value))
                {
                    return;
                }
                this.referenceVisualProductionCost = value;
                this.NotifyOfPropertyChange("ReferenceVisualProductionCost");
            }
        }

        /// <summary>
        /// Margin is stored under the single-letter key M. Because the key is so short, adding
        /// another property with key M would clash with it in the JSON.
        /// </summary>
        [JsonProperty("M")]
        [DatabaseField]
        public double? ReferenceMargin
        {
            get
            {
                return this.referenceMargin;
            }
            set
            {
                if (Nullable.Equals(this.referenceMargin, value))
                {
                    return;
                }
                this.referenceMargin = value;
                this.NotifyOfPropertyChange("ReferenceMargin");
            }
        }

        /// <summary>
        /// Visual counterpart of M.
        /// </summary>
        [JsonProperty("VM")]
        public double? ReferenceVisualMargin
        {
            get
            {
                return this.referenceVisualMargin;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualMargin, value))
                {
                    return;
                }
                this.referenceVisualMargin = value;
                this.NotifyOfPropertyChange("ReferenceVisualMargin");
            }
        }

        /// <summary>
        /// Added cost, stored under key AC. The concentrate variant below has its own key, ACC,
        /// rather than sharing this one.
        /// </summary>
        [JsonProperty("AC")]
        [DatabaseField]
        public double? ReferenceAddedCost
        {
            get
            {
                return this.referenceAddedCost;
            }
            set
            {
                if (Nullable.Equals(this.referenceAddedCost, value))
                {
                    return;
                }
                this.referenceAddedCost = value;
                this.NotifyOfPropertyChange("ReferenceAddedCost");
            }
        }

        /// <summary>
        /// Visual counterpart of AC.
        /// </summary>
        [JsonProperty("VAC")]
        public double? ReferenceVisualAddedCost
        {
            get
            {
                return this.referenceVisualAddedCost;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualAddedCost, value))
                {
                    return;
                }
                this.referenceVisualAddedCost = value;
                this.NotifyOfPropertyChange("ReferenceVisualAddedCost");
            }
        }

        /// <summary>
        /// Concentrate variant of the added cost, and the last stored figure in the class.
        /// </summary>
        [JsonProperty("ACC")]
        [DatabaseField]
        public double? ReferenceAddedCostConcentrate
        {
            get
            {
                return this.referenceAddedCostConcentrate;
            }
            set
            {
                if (Nullable.Equals(this.referenceAddedCostConcentrate, value))
                {
                    return;
                }
                this.referenceAddedCostConcentrate = value;
                this.NotifyOfPropertyChange("ReferenceAddedCostConcentrate");
            }
        }

        /// <summary>
        /// Visual counterpart of ACC, which closes the seventeenth pair.
        /// </summary>
        [JsonProperty("VACC")]
        public double? ReferenceVisualAddedCostConcentrate
        {
            get
            {
                return this.referenceVisualAddedCostConcentrate;
            }
            set
            {
                if (Nullable.Equals(this.referenceVisualAddedCostConcentrate, value))
                {
                    return;
                }
                this.referenceVisualAddedCostConcentrate = value;
                this.NotifyOfPropertyChange("ReferenceVisualAddedCostConcentrate");
            }
        }

        /// <summary>
        /// The parameterless constructor sets nothing, so a new instance starts with all
        /// thirty-four values null and has raised no notification. Values arrive only through the
        /// property setters.
        /// </summary>
        public FormulaReferencePricesOnTop()
        {
        }
    }
}
