/*
 * Exposes figures of the underlying Formula for a concentrate report. Each figure is read live
 * from Material on every access rather than stored.
 */
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Figures for a concentrate recipe; each one is null when the material is not a
    /// Formula.
    /// </summary>
    public class ReportRecipeForConcentrate : ReportMaterial
    {
        [JsonIgnore]
        public double? VisualMargin => (Material as Formula)?.VisualMargin;

        [JsonIgnore]
        public double? VisualProductionCost
        {
            get {
                // Production cost and added cost also return null when the current permission set
                // hides prices. That permission is checked at each read.
                return !PermissionSet.Current.ShowPrices ? null : (Material as Formula)?.VisualProductionCost; 
            }
        }
        
        [JsonIgnore]
        public double? VisualAddedCost
        {
            get {
                return !PermissionSet.Current.ShowPrices ? null : (Material as Formula)?.VisualAddedCost; 
            }
        }
        
        /// <summary>
        /// Margin and evaporation are not gated by the price permission.
        /// </summary>
        [JsonIgnore]
        public double? VisualEvaporation => (Material as Formula)?.VisualEvaporation;
    }
}
