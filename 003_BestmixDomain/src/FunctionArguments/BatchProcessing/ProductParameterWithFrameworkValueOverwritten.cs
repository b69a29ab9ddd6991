/*
 * Pairs a parameter id with a product id and a flag telling whether the framework value was
 * overwritten. The flag defaults to false and is fixed after construction, while both ids stay
 * settable.
 */
namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ProductParameterWithFrameworkValueOverwritten
    {
        public ProductParameterWithFrameworkValueOverwritten(int parameterId, int productId, bool isFrameworkValueOverwritten = false)
        {
            ParameterId = parameterId;
            ProductId = productId;
            IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
        }

        public int ParameterId { get; set; }
        public int ProductId { get; set; }
        public bool IsFrameworkValueOverwritten { get; private set; }
    }
}
