/*
 * Bundles the inputs for one MyFeedPrint request: the connection settings, five cross-reference
 * tables for ingredients, origins, sites, input nutrients and result nutrients, and the site with
 * its origin. It also holds the site's analysis values and a unit system. Neither constructor
 * validates anything. The parameterless one leaves every property null until it is set.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;

namespace Bestmix.Domain.Dtos.MyFeedPrint {
    public class MyFeedPrintInputData {
        public MyFeedPrintData MyFeedPrintData { get; set; }
        public CrossReferenceTable IngredientCrossReference { get; set; }
        public CrossReferenceTable OriginCrossReference { get; set; }
        public CrossReferenceTable SiteCrossReference { get; set; }
        public CrossReferenceTable InputNutrientCrossReference { get; set; }
        public CrossReferenceTable ResultNutrientCrossReference { get; set; }
        public IngredientSiteOrigin SiteOrigin { get; set; }
        public Site Site { get; set; }
        public AnalysisValueCollection SiteOvlAnalysis { get; set; }
        public UnitSystem UnitSystem { get; set; }


        public MyFeedPrintInputData() { }
        
        /// <summary>
        /// Stores each argument in the matching property exactly as given, so a null argument stays
        /// null there.
        /// </summary>
        public MyFeedPrintInputData(
            MyFeedPrintData myFeedPrintData, CrossReferenceTable ingredientCrossReference, 
            CrossReferenceTable originCrossReference, CrossReferenceTable siteCrossReference, 
            CrossReferenceTable inputNutrientCrossReference, CrossReferenceTable resultNutrientCrossReference,
            IngredientSiteOrigin siteOrigin, Site site, AnalysisValueCollection siteOvlAnalysis, UnitSystem unitSystem) {

            MyFeedPrintData = myFeedPrintData;
            IngredientCrossReference = ingredientCrossReference;
            OriginCrossReference = originCrossReference;
            SiteCrossReference = siteCrossReference;
            InputNutrientCrossReference = inputNutrientCrossReference;
            ResultNutrientCrossReference = resultNutrientCrossReference;
            SiteOrigin = siteOrigin;
            Site = site;
            SiteOvlAnalysis = siteOvlAnalysis;
            UnitSystem = unitSystem;
        }
    }
}
