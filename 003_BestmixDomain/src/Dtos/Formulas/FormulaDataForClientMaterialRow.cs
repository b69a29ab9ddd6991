/*
 * Client row for one material in a formula. The enzyme type is kept as a name, and the EnzymeType
 * object is looked up from that name on every read.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaDataForClientMaterialRow
    {
        /// <summary>
        /// Stays null until a value is assigned, and the EnzymeTypeName getter hides that null.
        /// </summary>
        private string enzymeTypeName = null;

        public string DomainKey { get; set; }
        public string IngredientOverlayDescription { get; set; }
        public string EnzymeTypeName
        {
            // Null is read back as "Unknown", so EnzymeType always receives a non-null name.
            get => this.enzymeTypeName != null ? this.enzymeTypeName : "Unknown";
            set => this.enzymeTypeName = value;
        }
        /// <summary>
        /// Excluded from JSON, so only EnzymeTypeName is serialized and this value is rebuilt from
        /// it.
        /// </summary>
        [JsonIgnore]
        public EnzymeType EnzymeType
        {
            get => EnzymeType.GetByName(this.EnzymeTypeName);
        }
        public EnzymeModel EnzymeModel { get; set; }
        public string ConstraintTypeName { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? RootMinimum { get; set; }
        public double? RootMaximum { get; set; }
        public bool LimitsEmpty { get; set; }
    }
}
