/*
 * Holds one nutrient's entry for a formula analysis comparison: a nutrient id, a constraint type
 * name and an optional value, all fixed at construction, plus a supply value that can be set
 * later. Assigning SupplyValue also marks the supply as coming from an equation. Because this is a
 * struct, an instance read from a list or array is a copy, so setting SupplyValue on it does not
 * change the stored element unless the copy is written back.
 */
namespace Bestmix.Domain.Dtos.Multiblend.CompareAnalysis
{
    public struct CompareFormulaAnalysis
    {
        private readonly int nutrientId;
        private readonly string nutrientConstraintTypeName;

        private readonly double? value;
        private double? supplyValue;
        private bool supplyFromEquation;

        public CompareFormulaAnalysis(int nutrientId, string nutrientConstraintTypeName, double? value = null)
        {
            // A struct constructor has to assign every field, so the two mutable fields get
            // explicit starting values: no supply, not from an equation.
            supplyValue = null;
            supplyFromEquation = false;

            this.nutrientId = nutrientId;
            this.nutrientConstraintTypeName = nutrientConstraintTypeName;
            this.value = value;
        }

        public readonly int NutrientId
        {
            get
            {
                return nutrientId;
            }
        }

        public readonly string NutrientConstraintTypeName
        {
            get
            {
                return nutrientConstraintTypeName;
            }
        }

        public readonly double? Value
        {
            get
            {
                return value;
            }
        }

        public double? SupplyValue
        {
            get
            {
                return supplyValue;
            }
            set
            {
                // The flag is set to true on every assignment, including null, and this setter
                // never clears it; only the SupplyFromEquation setter can reset it to false.
                SupplyFromEquation = true;
                supplyValue = value;
            }
        }

        public bool SupplyFromEquation
        {
            // The readonly getter can be called on readonly fields or in parameters without the
            // compiler making a defensive copy of the struct.
            readonly get
            {
                return supplyFromEquation;
            }
            set
            {
                supplyFromEquation = value;
            }
        }
    }
}
