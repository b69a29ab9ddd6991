/*
 * Result of comparing a price with and without an enzyme. Profit is derived as the difference
 * between them, and both Profit and the Infeasible text are left out of JSON.
 */
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaEnzymeEvaluationResult
    {
        public FormulaEnzymeEvaluationResult() { }

        public FormulaEnzymeEvaluationResult(double? priceWithEnzyme, double? priceWithoutEnzyme, bool runEvaluationEquation)
        {
            this.PriceWithEnzyme = priceWithEnzyme;
            this.PriceWithoutEnzyme = priceWithoutEnzyme;
            this.RunEvaluationEquation = runEvaluationEquation;
        }

        public double? PriceWithEnzyme { get; set; }
        public double? PriceWithoutEnzyme { get; set; }
        public bool RunEvaluationEquation { get; set; }
        [JsonIgnore]
        public double? Profit
        {
            // Lifted subtraction, so it is null if either price is null. For example, 100 without
            // the enzyme and 95 with it gives 5.
            get => this.PriceWithoutEnzyme - this.PriceWithEnzyme;
        }
        [JsonIgnore]
        public string Infeasible
        {
            // Read from the translation token each time the property is accessed, not stored.
            get => BestmixToken.Field_Infeasible.TokenTranslatedValue;
        }
    }
}
