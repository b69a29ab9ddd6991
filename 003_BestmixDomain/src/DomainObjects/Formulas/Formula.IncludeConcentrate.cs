using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Values a main formula takes over from its included concentrate (FormulaHelper.SetDataFromConcentrate) and the
    /// basis unit its included products take over from it (FormulaHelper.CalculateAnalysis).
    /// </summary>
    public abstract partial class Formula
    {
        private int? _basisUnitId;
        private bool _useMaximumDosingForConcentrate;
        private bool _maximumDosingByConcentrate;
        private double? _calculationWeight;
        private bool _analysisAbsolute;
        private MoreContentsForConstraints _moreContentsForConstraints = new();
        private FormulaItemCollection _formulaItems;

        /// <summary>
        /// The unit the formula's basis figures are expressed in.
        /// </summary>
        public int? BasisUnitId
        {
            get => _basisUnitId;
            set
            {
                if (_basisUnitId == value) return;
                _basisUnitId = value;
                NotifyOfPropertyChange(nameof(BasisUnitId));
            }
        }

        /// <summary>
        /// Whether the maximum dosing of this formula's concentrate is to be used.
        /// </summary>
        public bool UseMaximumDosingForConcentrate
        {
            get => _useMaximumDosingForConcentrate;
            set
            {
                if (_useMaximumDosingForConcentrate == value) return;
                _useMaximumDosingForConcentrate = value;
                NotifyOfPropertyChange(nameof(UseMaximumDosingForConcentrate));
            }
        }

        /// <summary>
        /// Whether the maximum dosing is taken from the included concentrate.
        /// </summary>
        public bool MaximumDosingByConcentrate
        {
            get => _maximumDosingByConcentrate;
            set
            {
                if (_maximumDosingByConcentrate == value) return;
                _maximumDosingByConcentrate = value;
                NotifyOfPropertyChange(nameof(MaximumDosingByConcentrate));
            }
        }

        public double? CalculationWeight
        {
            get => _calculationWeight;
            set
            {
                if (Nullable.Equals(_calculationWeight, value)) return;
                _calculationWeight = value;
                NotifyOfPropertyChange(nameof(CalculationWeight));
            }
        }

        /// <summary>
        /// Whether the analysis is given in absolute amounts rather than per base.
        /// </summary>
        public bool AnalysisAbsolute
        {
            get => _analysisAbsolute;
            set
            {
                if (_analysisAbsolute == value) return;
                _analysisAbsolute = value;
                NotifyOfPropertyChange(nameof(AnalysisAbsolute));
            }
        }

        /// <summary>
        /// Further compositions (e.g. the concentrate's) that constraints are set on besides the main composition.
        /// </summary>
        public MoreContentsForConstraints MoreContentsForConstraints
        {
            get => _moreContentsForConstraints;
            set
            {
                if (ReferenceEquals(_moreContentsForConstraints, value)) return;
                _moreContentsForConstraints = value;
                NotifyOfPropertyChange(nameof(MoreContentsForConstraints));
            }
        }

        /// <summary>
        /// The items (ingredients, included recipes and products) listed for the formula; null when it has none.
        /// </summary>
        public FormulaItemCollection FormulaItems
        {
            get => _formulaItems;
            set
            {
                if (ReferenceEquals(_formulaItems, value)) return;
                _formulaItems = value;
                NotifyOfPropertyChange(nameof(FormulaItems));
            }
        }
    }
}
