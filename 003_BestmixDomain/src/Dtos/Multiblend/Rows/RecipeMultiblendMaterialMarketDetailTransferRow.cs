/*
 * Holds one editable row of a material-market transfer grid, keyed by material, site and a from/to
 * dimension pair, with price, consumption, bounds and cost-window values copied from a
 * FormulaProjectMaterialMarketTransferConstraint. The site/dimension constructor fixes the
 * location part of the row, SetMaterialMarketConstraint then fills the material identity and
 * visual values, and UpdateMaterialMarketConstraint later refreshes only Use. Every setter returns
 * early on an equal value and otherwise raises change notifications for itself and for the derived
 * properties that read it, so bound views stay current. Members marked JsonIgnore are computed or
 * view-only state and are left out of JSON.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendMaterialMarketDetailTransferRow : OverwritableObjectWithListObjects, IMaterialsDetailTransferRow, IHasCustomRowColor
    {
        /// <summary>
        /// Threshold that decides whether consumption counts as zero: with 1e-6, a consumption of
        /// 0.0000005 makes Rejected true and WithConsumption false, while 0.000002 does the
        /// reverse.
        /// </summary>
        private const double _tol = 1.0e-6;

        /// <summary>
        /// Used by Json.NET when reading a row; this path leaves DimensionSequence at 0 because
        /// only the other constructor assigns it.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialMarketDetailTransferRow()
        {

        }

        /// <summary>
        /// Copies ids and display texts from the site and both dimensions; the material id, type
        /// name and visual values stay unset until SetMaterialMarketConstraint runs.
        /// </summary>
        public RecipeMultiblendMaterialMarketDetailTransferRow(ListSite site, ListDimension fromDimension, ListDimension toDimension, int dimensionSequence)
        {
            SiteId = site.Id;
            Site = site.DescriptionOrNoDescription;

            FromDimensionId = fromDimension.Id;
            FromDimension = fromDimension.DescriptionOrNoDescription;
            ToDimensionId = toDimension.Id;
            ToDimension = toDimension.DescriptionOrNoDescription;
            DimensionSequence = dimensionSequence;
        }

        public string DomainKey
        {
            get
            {
                // Joins the five key parts in the order of their DomainKeyField numbers;
                // MaterialTypedId is rebuilt on every read, so the key follows changes to
                // MaterialId or MaterialTypeName without being stored.
                return CreateDomainKey(MaterialTypedId.Id, MaterialTypedId.DomainTypeName, SiteId, FromDimensionId, ToDimensionId);
            }
        }

        private int _materialId;

        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return _materialId; }
            set
            {
                if (_materialId == value) return;
                _materialId = value;
                // MaterialTypedId and DomainKey are both built from this id, so their listeners
                // are told along with this property.
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        private string _materialTypeName;

        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                if (Equals(_materialTypeName, value)) return;
                _materialTypeName = value;
                // The type name feeds MaterialType, MaterialTypedId and DomainKey, so all three
                // are notified.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }
        
        /// <summary>
        /// Looked up from MaterialTypeName on each read rather than stored, so it can never drift
        /// from the name.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        private int _siteId;

        [DomainKeyField(3)]
        public int SiteId
        {
            get { return _siteId; }
            set
            {
                if (_siteId == value) return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Display text only; SiteId alone takes part in DomainKey, so changing this does not
        /// notify the key.
        /// </summary>
        private string _site;

        public string Site
        {
            get { return _site; }
            set
            {
                if (Equals(_site, value)) return;
                _site = value;
                NotifyOfPropertyChange();
            }
        }

        private int _fromDimensionId;

        [DomainKeyField(4)]
        public int FromDimensionId
        {
            get { return _fromDimensionId; }
            set
            {
                if (_fromDimensionId == value) return;
                _fromDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        private string _fromDimension;

        public string FromDimension
        {
            get { return _fromDimension; }
            set
            {
                if (Equals(_fromDimension, value)) return;
                _fromDimension = value;
                NotifyOfPropertyChange();
            }
        }

        private int _toDimensionId;

        [DomainKeyField(5)]
        public int ToDimensionId
        {
            get { return _toDimensionId; }
            set
            {
                if (_toDimensionId == value) return;
                _toDimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange();
            }
        }

        private string _toDimension;

        public string ToDimension
        {
            get { return _toDimension; }
            set
            {
                if (Equals(_toDimension, value)) return;
                _toDimension = value;
                NotifyOfPropertyChange();
            }
        }
        public int DimensionSequence { get; }

        /// <summary>
        /// Fills the material identity, Use and every visual value from the constraint, then
        /// returns this row so the call can follow the constructor in one expression; a null
        /// constraint throws before any property changes. The constraint's VisualCostUnit,
        /// VisualCostFrom and VisualCostTill land in VisualCostPerUnit, VisualFrom and VisualTill.
        /// </summary>
        public RecipeMultiblendMaterialMarketDetailTransferRow SetMaterialMarketConstraint(FormulaProjectMaterialMarketTransferConstraint materialConstraint)
        {
            if (materialConstraint == null)
            {
                throw new ArgumentNullException(nameof(materialConstraint));
            }
            MaterialId = materialConstraint.Id;
            MaterialTypeName = materialConstraint.MaterialTypeName;
            Use = materialConstraint.Use;

            VisualPrice = materialConstraint.VisualPrice;
            VisualConsumption = materialConstraint.VisualConsumption;
            VisualMinimum = materialConstraint.VisualMinimum;
            VisualMaximum = materialConstraint.VisualMaximum;
            VisualCostPerUnit = materialConstraint.VisualCostUnit;
            VisualFrom = materialConstraint.VisualCostFrom;
            VisualTill = materialConstraint.VisualCostTill;
            return this;
        }

        /// <summary>
        /// Refreshes only Use and leaves the key and visual values as they are; unlike
        /// SetMaterialMarketConstraint, a null constraint is ignored instead of rejected.
        /// </summary>
        public void UpdateMaterialMarketConstraint(FormulaProjectMaterialMarketTransferConstraint materialConstraint)
        {
            if (materialConstraint != null)
            {
                Use = materialConstraint.Use;
            }
        }

        private double? _visualPrice;

        public double? VisualPrice
        {
            get { return _visualPrice; }
            set
            {
                if (Nullable.Equals(_visualPrice, value)) return;
                _visualPrice = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualConsumption;

        public double? VisualConsumption
        {
            get { return _visualConsumption; }
            set
            {
                if (Nullable.Equals(_visualConsumption, value)) return;
                _visualConsumption = value;
                // WithConsumption and Rejected are both computed from consumption, so they are
                // notified with it.
                NotifyOfPropertyChange(nameof(WithConsumption));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange();
            }
        }

        private bool _use;

        public bool Use
        {
            get { return _use; }
            set
            {
                if (_use == value) return;
                _use = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMinimum;

        public double? VisualMinimum
        {
            get { return _visualMinimum; }
            set
            {
                if (Nullable.Equals(_visualMinimum, value)) return;
                _visualMinimum = value;
                // HasConstraint reads both bounds, so a change to either one must notify it.
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange();
            }
        }

        private double? _visualMaximum;

        public double? VisualMaximum
        {
            get { return _visualMaximum; }
            set
            {
                if (Nullable.Equals(_visualMaximum, value)) return;
                _visualMaximum = value;
                NotifyOfPropertyChange(nameof(HasConstraint));
                NotifyOfPropertyChange();
            }
        }

        private double? _visualCostPerUnit;

        public double? VisualCostPerUnit
        {
            get { return _visualCostPerUnit; }
            set
            {
                if (Nullable.Equals(_visualCostPerUnit, value)) return;
                _visualCostPerUnit = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualFrom;

        public double? VisualFrom
        {
            get { return _visualFrom; }
            set
            {
                if (Nullable.Equals(_visualFrom, value)) return;
                _visualFrom = value;
                NotifyOfPropertyChange();
            }
        }

        private double? _visualTill;

        public double? VisualTill
        {
            get { return _visualTill; }
            set
            {
                if (Nullable.Equals(_visualTill, value)) return;
                _visualTill = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// True only when consumption has a value whose magnitude reaches _tol: -0.5 gives true,
        /// 1e-7 gives false, and null gives false.
        /// </summary>
        [JsonIgnore]
        public bool WithConsumption => VisualConsumption.HasValue ? Math.Abs(VisualConsumption.Value) >= _tol : false;

        /// <summary>
        /// Always the opposite of WithConsumption: null, 0 or 5e-7 all count as rejected, while
        /// 0.01 does not.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => VisualConsumption.HasValue ? Math.Abs(VisualConsumption.Value) < _tol : true;

        /// <summary>
        /// True when at least one bound is set, so a row with only a maximum still counts as
        /// constrained.
        /// </summary>
        [JsonIgnore]
        public bool HasConstraint => VisualMinimum.HasValue || VisualMaximum.HasValue;

        private string _error;

        [JsonIgnore]
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                if (Equals(_error, value)) return;
                _error = value;
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Returns null for any column name, so no single column carries an error of its own; only
        /// Error does.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the token's translated text; a change notification is raised only when that
            // text differs from the current error.
            Error = message.TokenTranslatedValue;
        }

        #region Row Color IHasCustomRowColor

        private NorrorelColor _rowColor;

        /// <summary>
        /// Row colours are view state only, so both are excluded from JSON and notify on change
        /// like the data fields.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return _rowColor; }
            set
            {
                if (Equals(_rowColor, value)) return;
                _rowColor = value;
                NotifyOfPropertyChange();
            }
        }

        private NorrorelColor _alternateRowColor;

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return _alternateRowColor; }
            set
            {
                if (Equals(_alternateRowColor, value)) return;
                _alternateRowColor = value;
                NotifyOfPropertyChange();
            }
        }

        #endregion

        public override string ToString()
        {
            // Combines the typed id, site text and both dimension texts, separated by " - ",
            // giving a readable label for the row.
            return $"{MaterialTypedId} - {Site} - {FromDimension} - {ToDimension}";
        }
    }
}
