/*
 * Holds one formula entry of a formula project, identified by formula id, formula type name and an
 * optional dimension, together with per-project data such as use flag, optimization status and
 * type, price, weight and sequence. The referenced list formula is looked up from type and id on
 * every read of Formula, and image, composition state, display text, sequence and automation id
 * are all derived from that lookup. Each setter compares before storing and then raises change
 * notifications for every computed property that depends on it. The collection finds entries by
 * building a temporary entry and matching its domain key.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Blobs
{
    public class FormulaProjectFormula
        : BlobValue, IHasDisplaySequence, IHasAutomationId
    {
        private int _id;
        private string _formulaTypeName;
        private int? _dimensionId;
        private bool _use;
        private string _optimizationStatusName;
        private string _optimizationTypeName;
        private double? _price;
        private double? _weight;
        private bool _isValidMainFormula;
        /// <summary>
        /// Backs ProjectSequence, a per-project order that takes priority over the formula's own
        /// sequence in DisplaySequence.
        /// </summary>
        private int? _projektSequence;
        /// <summary>
        /// When true, FormulaSequence reads _workingCopyFormulaSequence instead of the resolved
        /// formula's Sequence.
        /// </summary>
        private bool _useWorkingCopySequence;
        private int? _workingCopyFormulaSequence;

        /// <summary>
        /// The dimension is part of the key only when it has a value, so (Id 5, "Recipe", no
        /// dimension) and (Id 5, "Recipe", dimension 2) give different keys and can coexist in one
        /// collection.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => DimensionId is null
                                                ? OverwritableObject.CreateDomainKey(Id, FormulaTypeName)
                                                : OverwritableObject.CreateDomainKey(Id, FormulaTypeName, DimensionId);


        /// <summary>
        /// Newtonsoft.Json uses a public parameterless constructor when one exists and then fills
        /// the members marked with JsonProperty.
        /// </summary>
        public FormulaProjectFormula()
        {
        }

        /// <summary>
        /// Values go through the property setters, so the usual change notifications fire even
        /// while the entry is being built.
        /// </summary>
        public FormulaProjectFormula(string formulaTypeName, int id, int? dimensionId)
        {
            this.FormulaTypeName = formulaTypeName;
            this.Id = id;
            this.DimensionId = dimensionId;
        }

        /// <summary>
        /// Unpacks the typed id into its type name and numeric id.
        /// </summary>
        public FormulaProjectFormula(
            NorrorelTypedId formulaTypedId,
            int? dimensionId = null)
            : this(formulaTypedId.DomainTypeName,
                   formulaTypedId.Id,
                   dimensionId)
        {
        }


        [JsonProperty("Id")]
        [DomainKeyField(1)]
        [DatabaseField]
        [ProtectedField]
        public int Id
        {
            get => this._id;
            set
            {
                // Skipping equal values keeps repeated assignments from raising a burst of
                // notifications.
                if (this._id == value)
                {
                    return;
                }

                this._id = value;
                // Id feeds the key, the typed id and the Formula lookup, and everything derived
                // from Formula, so each dependent is told to refresh. The interface-qualified name
                // is raised separately so listeners on the explicit double? DisplaySequence also
                // update.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("FormulaTypedId");
                this.NotifyOfPropertyChange("Formula");
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("CompositionStateName");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("FormulaSequence");
                this.NotifyOfPropertyChange("DisplaySequence");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("AutomationId");
                this.NotifyOfPropertyChange("EntityId");
                this.NotifyOfPropertyChange("Id");
            }
        }

        [JsonProperty("T")]
        [DomainKeyField(2)]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_FormulaType")]
        [RequiredField]
        [EnumNameField("FormulaType")]
        public string FormulaTypeName
        {
            get => this._formulaTypeName;
            set
            {
                // Ordinal comparison makes "Recipe" and "recipe" different, so a change of case
                // counts as a change and alters the domain key.
                if (string.Equals(this._formulaTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._formulaTypeName = value;
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("FormulaType");
                this.NotifyOfPropertyChange("Formula");
                this.NotifyOfPropertyChange("Image");
                this.NotifyOfPropertyChange("CompositionStateName");
                this.NotifyOfPropertyChange("DisplayValue");
                this.NotifyOfPropertyChange("FormulaSequence");
                this.NotifyOfPropertyChange("DisplaySequence");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("AutomationId");
                this.NotifyOfPropertyChange("FormulaTypedId");
                this.NotifyOfPropertyChange("FormulaTypeName");
            }
        }

        [JsonProperty("Dim")]
        [DomainKeyField(3)]
        [DatabaseField]
        [ProtectedField]
        [FieldToken("Field_Dimension")]
        public int? DimensionId
        {
            get => this._dimensionId;
            set
            {
                // Lifted comparison: null against null is equal, while null against 0 counts as a
                // change.
                if (this._dimensionId == value)
                {
                    return;
                }

                this._dimensionId = value;
                // Only the key depends on the dimension; the Formula lookup uses type name and id
                // alone.
                this.NotifyOfPropertyChange("DomainKey");
                this.NotifyOfPropertyChange("DimensionId");
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(this.FormulaTypeName);

        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(this.FormulaTypeName, this.Id);

        /// <summary>
        /// The `as` cast yields null when no object is found or it is not an IListFormula, which is
        /// why the dependent properties use null-conditional access.
        /// </summary>
        [JsonIgnore]
        public IListFormula Formula => this.GetListObject(this.FormulaType, this.Id) as IListFormula;

        /// <summary>
        /// Only recipes get special images. A blocked recipe always shows BlockedRecipe, whatever
        /// its composition state. Otherwise a Manual state gives RecipeManual and a Fixed state
        /// gives FixedRecipe. Any other state, and any non-recipe formula, falls back to the
        /// formula's own image, which is null when no formula resolves.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => (this.Formula as ListRecipe) is { } formula
                                     ? formula.BlockedRecipe
                                           ? BestmixImage.BlockedRecipe
                                           : formula.CompositionStateName switch
                                             {
                                                 _ when formula.CompositionStateName == BestmixFormulaCompositionState.Manual.Name => BestmixImage.RecipeManual,
                                                 _ when formula.CompositionStateName == BestmixFormulaCompositionState.Fixed.Name  => BestmixImage.FixedRecipe,
                                                 _                                                                                 => this.Formula?.Image
                                             }
                                     : this.Formula?.Image;

        /// <summary>
        /// Null whenever the resolved formula is not a ListRecipe.
        /// </summary>
        [JsonIgnore]
        public string CompositionStateName => (this.Formula as ListRecipe)?.CompositionStateName;

        [JsonIgnore]
        public int EntityId => this.Id;

        [JsonProperty("U")]
        [DatabaseField]
        public bool Use
        {
            get => this._use;
            set
            {
                if (this._use == value)
                {
                    return;
                }

                this._use = value;
                this.NotifyOfPropertyChange("Use");
            }
        }

        public string OptimizationStatusName
        {
            get => this._optimizationStatusName;
            set
            {
                if (string.Equals(this._optimizationStatusName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._optimizationStatusName = value;
                // OptimizationStatus and Status are both computed from this name, so they are
                // refreshed with it.
                this.NotifyOfPropertyChange("OptimizationStatus");
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("OptimizationStatusName");
            }
        }

        [JsonIgnore]
        public BestmixFormulaOptimizationStatus OptimizationStatus
        {
            get => BestmixFormulaOptimizationStatus.GetByName(this.OptimizationStatusName);
            set
            {
                // The static Equals also treats two nulls as equal.
                if (Equals(this.OptimizationStatus, value))
                {
                    return;
                }

                // The typed property keeps no state of its own. Only the name is stored, and the
                // getter maps it back.
                this.OptimizationStatusName = value.Name;
                this.NotifyOfPropertyChange("Status");
                this.NotifyOfPropertyChange("OptimizationStatus");
            }
        }

        /// <summary>
        /// Translated text of the status token, or null when OptimizationStatus is null.
        /// </summary>
        [JsonIgnore]
        public string Status => this.OptimizationStatus?.TranslateToken.TokenTranslatedValue;

        [JsonProperty("OT")]
        [DatabaseField]
        [EnumNameField("OptimizationType")]
        public string OptimizationTypeName
        {
            get => this._optimizationTypeName;
            set
            {
                if (string.Equals(this._optimizationTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._optimizationTypeName = value;
                this.NotifyOfPropertyChange("OptimizationType");
                this.NotifyOfPropertyChange("OptimizationTypeName");
            }
        }

        [JsonIgnore]
        public BestmixMultiblendOptimizationType OptimizationType
        {
            get => BestmixMultiblendOptimizationType.GetByName(this.OptimizationTypeName);
            set
            {
                if (Equals(this.OptimizationType, value))
                {
                    return;
                }

                // Same pattern as OptimizationStatus: only the name is stored, and the getter
                // resolves it by name on each read.
                this.OptimizationTypeName = value.Name;
                this.NotifyOfPropertyChange("OptimizationType");
            }
        }

        /// <summary>
        /// Price and Weight carry no JSON or database attributes, unlike Use and
        /// OptimizationTypeName.
        /// </summary>
        public double? Price
        {
            get => this._price;
            set
            {
                if (this._price == value)
                {
                    return;
                }

                this._price = value;
                this.NotifyOfPropertyChange("Price");
            }
        }

        public double? Weight
        {
            get => this._weight;
            set
            {
                if (this._weight == value)
                {
                    return;
                }

                this._weight = value;
                this.NotifyOfPropertyChange("Weight");
            }
        }

        public bool IsValidMainFormula
        {
            get => this._isValidMainFormula;
            set
            {
                if (this._isValidMainFormula == value)
                {
                    return;
                }

                this._isValidMainFormula = value;
                this.NotifyOfPropertyChange("IsValidMainFormula");
            }
        }

        public override string DisplayValue
        {
            get
            {
                // Starts empty, so a missing formula yields an empty string rather than null.
                string displayValue = string.Empty;
                if (this.Formula is null)
                {
                    return displayValue;
                }

                // Example: code "F1", site "Main", CustomerId -1, description "Feed",
                // DisplayVersion 3 gives "F1 - Main\n Feed\n 3". A CustomerId of -1 leaves out the
                // customer segment, and a null DisplayVersion leaves out the last line.
                displayValue += $"{this.Formula.Code} - {this.Formula.Site.DescriptionOrNoDescription}";
                displayValue += this.Formula.CustomerId == -1 ? string.Empty : $" - {this.Formula.Customer?.DescriptionOrNoDescription}";
                displayValue += $"\n {this.Formula.DescriptionOrNoDescription}";
                displayValue += !this.Formula.DisplayVersion.HasValue ? string.Empty : $"\n {this.Formula.DisplayVersion}";
                return displayValue;
            }
        }

        public override string ToString()
        {
            // Returns null when no formula resolves.
            return this.Formula?.ToString();
        }

        [JsonIgnore]
        [FieldToken("Field_Sequence")]
        public int? DisplaySequence
        {
            // A project sequence wins and a null one falls back to FormulaSequence. Example:
            // ProjectSequence null and formula Sequence 7 gives 7. Setting 3 stores
            // ProjectSequence 3 and reads 3, and setting null clears the override.
            get => this.ProjectSequence ?? this.FormulaSequence;
            set
            {
                // The check compares against the effective value. Assigning 7 while the fallback
                // already reads 7 stores nothing, so the entry keeps following the formula's
                // sequence.
                if (this.DisplaySequence == value)
                {
                    return;
                }

                this.ProjectSequence = value;
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("DisplaySequence");
            }
        }

        /// <summary>
        /// Interface view of the same sequence as double?. Writes are cast to int?, which
        /// truncates: 2.7 stores 2.
        /// </summary>
        double? IHasDisplaySequence.DisplaySequence
        {
            get => this.DisplaySequence.AsNullableDouble();
            set
            {
                // The int? is lifted to double for the comparison, so a current 2 equals 2.0 and
                // the write is skipped.
                if (this.DisplaySequence == value)
                {
                    return;
                }

                this.DisplaySequence = (int?)value;
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
            }
        }

        /// <summary>
        /// This is the only sequence value marked for JSON ("FS") and the database. The
        /// working-copy flag and value have no such attributes.
        /// </summary>
        [JsonProperty("FS")]
        [DatabaseField]
        public int? ProjectSequence
        {
            get => this._projektSequence;
            set
            {
                if (this._projektSequence == value)
                {
                    return;
                }

                this._projektSequence = value;
                // DisplaySequence and its interface twin read this value first, so both are
                // refreshed.
                this.NotifyOfPropertyChange("DisplaySequence");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("ProjectSequence");
            }
        }

        /// <summary>
        /// With the flag on, the working-copy value is used even when it is null. There is no
        /// fallback to the formula's sequence, so with no project sequence the display sequence is
        /// then null.
        /// </summary>
        [JsonIgnore]
        public int? FormulaSequence => this.UseWorkingCopySequence
                                           ? this.WorkingCopyFormulaSequence
                                           : this.Formula?.Sequence;

        public bool UseWorkingCopySequence
        {
            get => this._useWorkingCopySequence;
            set
            {
                if (this._useWorkingCopySequence == value)
                {
                    return;
                }

                this._useWorkingCopySequence = value;
                // FormulaSequence, and through it both DisplaySequence views, switch source with
                // this flag.
                this.NotifyOfPropertyChange("FormulaSequence");
                this.NotifyOfPropertyChange("DisplaySequence");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("UseWorkingCopySequence");
            }
        }

        public int? WorkingCopyFormulaSequence
        {
            get => this._workingCopyFormulaSequence;
            set
            {
                if (this._workingCopyFormulaSequence == value)
                {
                    return;
                }

                this._workingCopyFormulaSequence = value;
                // Only observable through FormulaSequence while UseWorkingCopySequence is true,
                // but dependents are notified either way.
                this.NotifyOfPropertyChange("FormulaSequence");
                this.NotifyOfPropertyChange("DisplaySequence");
                this.NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                this.NotifyOfPropertyChange("WorkingCopyFormulaSequence");
            }
        }

        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(this.FormulaTypeName, this.Formula?.DomainKey);
    }


    /// <summary>
    /// Entries are stored and matched by their DomainKey.
    /// </summary>
    public class FormulaProjectFormulaCollection : BlobValueCollection<FormulaProjectFormula>
    {
        public FormulaProjectFormulaCollection()
        {
        }

        public FormulaProjectFormulaCollection(System.Collections.Generic.IEnumerable<FormulaProjectFormula> content)
        {
            this.AddRange(content);
        }

        public FormulaProjectFormula Find(NorrorelTypedId formulaTypedId,
                                          int? dimensionId)
            => this.GetByDomainKey(new FormulaProjectFormula(formulaTypedId, dimensionId).DomainKey);
    }
}
