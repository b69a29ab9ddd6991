/*
 * Holds the analysis values of one ingredient, or of one lot of it, for one customer and site, and
 * lets evaluation code find the right set through the Match overloads. Identity is fixed at
 * construction: the ingredient, lot, customer and site ids, plus a typed id that names the lot
 * when one is given and the ingredient otherwise. The analysis collection can arrive from the
 * database; CloneAnalysisIfNeeded swaps in a clone once and clears the flag, so later calls do
 * nothing. Equality uses only the four ids, not the analysis or density values.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Immutable;

using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;

using Newtonsoft.Json;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class IngredientAnalysisValues : IHasAnalysis, IHasReferenceNutrient, IHasDensity, IEquatable<IngredientAnalysisValues>, IMaterialAnalysisValues
    {
        #region Fields

        /// <summary>
        /// True while Analysis is still the collection passed in with analysisFromDatabase set and
        /// has not yet been replaced by a clone.
        /// </summary>
        private bool _analysisFromDatabase;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves every id at its default and the database flag false, so CloneAnalysisIfNeeded
        /// returns false without cloning.
        /// </summary>
        public IngredientAnalysisValues()
        {

        }

        public IngredientAnalysisValues(
            int ingredientId,
            int? lotId,
            int customerId,
            int siteId,
            string analysisBaseName,
            AnalysisValueCollection analysis,
            double? dryMatterValue,
            bool evaporate,
            bool analysisFromDatabase)
        {
            IngredientId = ingredientId;
            LotId = lotId;
            // Example: ingredient 12 with lot 40 gives a Lot id of 40, while ingredient 12 with a
            // null lot gives an Ingredient id of 12.
            MaterialTypedId = LotId is null ?
                NorrorelTypedId.Create(BestmixDomainType.Ingredient, IngredientId) :
                NorrorelTypedId.Create(BestmixDomainType.Lot, LotId);
            CustomerId = customerId;
            SiteId = siteId;
            AnalysisBaseName = analysisBaseName;
            Analysis = analysis;
            DryMatterValue = dryMatterValue;
            Evaporate = evaporate;
            _analysisFromDatabase = analysisFromDatabase;
        }

        #endregion Constructors

        #region Matching

        public bool Match(int ingredientId, int customerId, int siteId)
        {
            // Checks the ingredient, customer and site; LotId plays no part here, unlike the
            // overload taking an entity.
            return ingredientId == IngredientId && Match(customerId, siteId);
        }

        public bool Match(int customerId, int siteId)
        {
            return customerId == CustomerId && siteId == SiteId;
        }

        //For matching lot with order/ingredient when draw from lot is used in evaluation
        public bool Match(int ingredientId, IHasCustomerIdAndSiteId entity)
        {
            return ingredientId == IngredientId && Match(entity);
        }

        //For matching lot with order/ingredient when draw from lot is used in evaluation
        public bool Match(IHasCustomerIdAndSiteId entity)
        {
            // The site is compared only when there is no lot, so a lot matches any site of the
            // same customer: lot 40 of customer 3 at site 1 matches an entity of customer 3 at
            // site 9.
            return entity.CustomerId == CustomerId && (LotId is not null || entity.SiteId == SiteId);
        }

        #endregion Matching

        #region IMaterialAnalysisValues

        public int IngredientId { get; }

        public int? LotId { get; }

        public NorrorelTypedId MaterialTypedId { get; }

        public string AnalysisBaseName { get; }

        public int CustomerId { get; }

        public int SiteId { get; }

        public bool CloneAnalysisIfNeeded() //Should be done just before important change, handled if part of another clone.
        {
            // Returns true only when a clone was made; a second call finds the flag cleared and
            // returns false.
            if (!_analysisFromDatabase)
            {
                return false;
            }

            Analysis = NorrorelCloner.Clone(Analysis);
            _analysisFromDatabase = false;
            return true;
        }

        #endregion IMaterialAnalysisValues

        #region IHasAnalysis

        public AnalysisValueCollection Analysis { get; set; }

        /// <summary>
        /// Not serialized; resolved from AnalysisBaseName on every read.
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase { get => BestmixAnalysisBase.GetByName(AnalysisBaseName); }

        public bool PerBaseForAnalysisUnit => true;

        public double? DryMatterValue { get; set; }

        public string VisualDryMatterValue { get; set; }

        public string VisualDryMatterValuePercentage { get; set; }

        public bool Evaporate { get; set; }

        #endregion IHasAnalysis

        #region IHasReferenceNutrient

        public double? AnalysisBaseValue { get; set; }

        public double? ReferenceNutrientBase { get; set; }

        /// <summary>
        /// The reference nutrient of ReferenceNutrientId (IHasReferenceNutrient), looked up in the list object cache on read.
        /// </summary>
        [JsonIgnore]
        public ListNutrient? ReferenceNutrient => ReferenceNutrientId == null ? null : NorrorelApplication.CurrentApplication.GetListObjectCache().Get(typeof(ListNutrient), ReferenceNutrientId.Value, true) as ListNutrient;

        /// <summary>
        /// Only this id is kept; ReferenceNutrient resolves it through the cache on each read and
        /// is null when the id is null or the cached object is not a ListNutrient.
        /// </summary>
        public int? ReferenceNutrientId { get; set; }

        public double? ReferenceNutrientValue { get; set; }

        public double? VisualReferenceNutrientValue { get; set; }

        #endregion IHasReferenceNutrient

        #region IHasDensity

        public double? Density { get; set; }

        public double? VisualDensity { get; set; }

        #endregion IHasDensity

        #region IEquatable<IngredientAnalysisValues>

        public override int GetHashCode()
        {
            // One value for every instance stays consistent with Equals, so hashed collections
            // decide by Equals alone.
            return 0;
        }

        public override bool Equals(object obj)
        {
            return obj is IngredientAnalysisValues analysisValues && Equals(analysisValues);
        }

        public bool Equals(IngredientAnalysisValues other)
        {
            // Two sets are equal when ingredient, lot, customer and site agree, including both
            // lots being null; Analysis, dry matter and density are ignored.
            return other is not null &&
                   IngredientId == other.IngredientId &&
                   LotId == other.LotId &&
                   CustomerId == other.CustomerId &&
                   SiteId == other.SiteId;
        }

        #endregion IEquatable<IngredientAnalysisValues>
    }
}
