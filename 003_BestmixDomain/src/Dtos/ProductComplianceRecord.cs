/*
 * Extends a formula compliance record with its product and a flag for errors below this level.
 * Both properties raise change notifications only when the value changes.
 */
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.Dtos
{
    public class ProductComplianceRecord : FormulaComplianceRecord
    {
        private ListProduct _product;
        private bool _indicatesErrorOnSubLevel;


        public ListProduct Product
        {
            get => _product;
            set
            {
                // The static object.Equals handles a null on either side and defers to the
                // product's own Equals, so replacing the product with an equal one raises nothing.
                if (!Equals(_product, value))
                {
                    _product = value;
                    NotifyOfPropertyChange(nameof(Product));
                }
            }
        }


        public bool IndicatesErrorOnSubLevel
        {
            get => _indicatesErrorOnSubLevel;
            set
            {
                if (_indicatesErrorOnSubLevel != value)
                {
                    _indicatesErrorOnSubLevel = value;
                    NotifyOfPropertyChange(nameof(IndicatesErrorOnSubLevel));
                }
            }
        }
    }
}
