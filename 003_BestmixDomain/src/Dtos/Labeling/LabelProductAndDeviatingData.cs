namespace Bestmix.Domain.Dtos.Labeling
{
    /// <summary>
    /// Product and deviating data used in labels.
    /// </summary>
    public class LabelProductAndDeviatingData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LabelProductAndDeviatingData" /> class.
        /// </summary>
        public LabelProductAndDeviatingData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelProductAndDeviatingData" /> class.
        /// </summary>
        /// <param name="productData">The product data.</param>
        /// <param name="labelData">The label data.</param>
        public LabelProductAndDeviatingData(LabelProductData productData, LabelDeviatingData labelData)
        {
            // Both parts are stored as passed in, and either may be null. Through the
            // parameterless constructor both stay null.
            this.ProductData = productData;
            this.DeviatingData = labelData;
        }

        /// <summary>
        /// Gets or sets the product label data.
        /// </summary>
        /// <value>
        /// The product data.
        /// </value>
        public LabelProductData ProductData { get; set; }

        /// <summary>
        /// Gets or sets the deviating label data.
        /// </summary>
        /// <value>
        /// The label data.
        /// </value>
        public LabelDeviatingData DeviatingData { get; set; }
    }
}
