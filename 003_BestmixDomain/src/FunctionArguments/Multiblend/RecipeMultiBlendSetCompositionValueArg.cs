using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    /// <summary>
    /// Sets one composition value of a material (second id) in a formula (first id); the property
    /// name picks the value that is set.
    /// </summary>
    public class RecipeMultiBlendSetCompositionValueArg : CustomFunctionArgument
    {
        public NorrorelTypedId FirstFormulaId { get; set; }
        public NorrorelTypedId SecondFormulaId { get; set; }
        public string PropertyName { get; set; }
        public double? Value { get; set; }
        public bool KeepNutrientValues { get; set; }
    }
}
