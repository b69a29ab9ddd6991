/*
 * Carries one ingredient's evaluation input as immutable values: its id, whether it is a
 * concentrate, a constraint type given by name, and the optional visual minimum, maximum, price
 * and storage loss, any of which may be null.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class IngredientEvaluationInputRow
    {
        public IngredientEvaluationInputRow(
            int id,
            bool isConcentrate,
            string constraintTypeName,
            double? visualMinimum,
            double? visualMaximum,
            double? visualPrice,
            double? visualStorageLoss)
        {
            Id = id;
            IsConcentrate = isConcentrate;
            ConstraintTypeName = constraintTypeName;
            VisualMinimum = visualMinimum;
            VisualMaximum = visualMaximum;
            VisualPrice = visualPrice;
            VisualStorageLoss = visualStorageLoss;
        }

        public int Id { get; }

        public bool IsConcentrate { get; }

        public string ConstraintTypeName { get; }

        public double? VisualMinimum { get; }

        public double? VisualMaximum { get; }

        public double? VisualPrice { get; }

        public double? VisualStorageLoss { get; }
    }
}
