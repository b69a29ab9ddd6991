/*
 * Exposes an IHasAnalysis object to analysis calculators through the context interfaces, adding
 * fixed dry matter and moisture nutrient ids plus nutrient and unit lookups given at construction.
 * Most properties read through to the wrapped object on every access, so changes made to it, for
 * example by UpdateDryMatter, show up immediately; only the ids, dictionaries and an optional
 * explicit base are fixed.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;

namespace Bestmix.Business.Calculation
{
    public class MutableAnalysisContext : IAnalysisCalculatorContext, IAnalysisCalculatorPremixContext
    {
        /// <summary>
        /// Every forwarding property reads this field, so reassigning it redirects the whole
        /// context to another object.
        /// </summary>
        internal IHasAnalysis HasAnalysis;
        private readonly int _dryMatterId;
        private readonly int _moistureId;

        public MutableAnalysisContext(IHasAnalysis hasAnalysis, int dryMatterId, int moistureId, Dictionary<int, INutrient> nutrientsById, Dictionary<int, IUnit> unitsById)
        {
            // Rejecting null here lets the forwarding properties dereference HasAnalysis without
            // checks.
            this.HasAnalysis = hasAnalysis ?? throw new ArgumentNullException(nameof(hasAnalysis));
            this._dryMatterId = dryMatterId;
            this._moistureId = moistureId;
            this.NutrientsById = nutrientsById;
            // A null unit map becomes an empty dictionary, while nutrientsById is stored as given
            // and may be null.
            this.UnitsById = unitsById ?? new Dictionary<int, IUnit>();
        }

        // sta een expliciete basis toe zonder HasAnalysis.AnalysisBase te wijzigen.
        public MutableAnalysisContext(IHasAnalysis hasAnalysis, int dryMatterId, int moistureId, Dictionary<int, INutrient> nutrientsById, Dictionary<int, IUnit> unitsById, BestmixAnalysisBase bestmixAnalysisBase)
            : this(hasAnalysis, dryMatterId, moistureId, nutrientsById, unitsById)
        {
            ProvidedAnalysisBase = bestmixAnalysisBase;
        }
        public AnalysisValueCollection Analysis => HasAnalysis.Analysis;
        /// <summary>
        /// An explicitly provided base wins; with the first constructor it stays null and the
        /// wrapped object's base is used.
        /// </summary>
        public BestmixAnalysisBase AnalysisBase => ProvidedAnalysisBase ?? HasAnalysis.AnalysisBase;
        public BestmixAnalysisBase? ProvidedAnalysisBase { get; }
        public double? AnalysisBaseValue => HasAnalysis.AnalysisBaseValue;
        public int DryMatterNutrientId => _dryMatterId;
        public int MoistureNutrientId => _moistureId;
        public Dictionary<int, INutrient> NutrientsById { get; }
        public Dictionary<int, IUnit> UnitsById { get; }
        public int? ReferenceNutrientId => HasAnalysis.ReferenceNutrientId;
        public double? ReferenceNutrientBase => HasAnalysis.ReferenceNutrientBase;
        public double? ReferenceNutrientValue => HasAnalysis.ReferenceNutrientValue;
        /// <summary>
        /// Null when HasAnalysis does not implement IHasDensity.
        /// </summary>
        public double? Density => (HasAnalysis as IHasDensity)?.Density;
        public bool PerBaseForAnalysisUnit => HasAnalysis.PerBaseForAnalysisUnit;
        public void UpdateDryMatter(int dryMatterNutrientId) => HasAnalysis.UpdateDryMatter(dryMatterNutrientId);
        /// <summary>
        /// Objects without the premix option count as not calculating on the end product.
        /// </summary>
        public bool CalculateAnalysisOnEndProduct => (HasAnalysis as IHasPremixOption)?.CalculateAnalysisOnEndProduct ?? false;
        /// <summary>
        /// Yields null when HasAnalysis is not IHasPremixOption; one that is IHasPremixOption but
        /// not IHasInclusionRate makes the explicit cast throw InvalidCastException.
        /// </summary>
        public double? InclusionRate => ((IHasInclusionRate)(HasAnalysis as IHasPremixOption))?.InclusionRate;
    }
}
