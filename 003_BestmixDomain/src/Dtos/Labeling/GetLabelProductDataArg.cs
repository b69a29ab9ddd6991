/*
 * Describes how product data for a label is to be fetched. Each constructor sets FetchMode and
 * fills only the fields that mode reads: a product id, a master id plus version, or an in-memory
 * main product with sub-products. Fields that belong to other modes stay at their defaults, so
 * readers should branch on FetchMode before using them. The master-id and in-memory constructors
 * also switch on CreateRawData. UseDefaultDeclaration can only be set through the product-id
 * constructor.
 */
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Labeling
{
    public class GetLabelProductDataArg
    {
        public enum ProductFetchMode
        {
            ByProductId,
            ByProductInMemoryData,
            ByProductMasterIdAndVersion

        }

            /// <summary>
            /// Leaves FetchMode at ByProductId, the enum's first value, with every other member
            /// null, zero or false.
            /// </summary>
            public GetLabelProductDataArg() { }

        public GetLabelProductDataArg(
            int? productId,
            LabelPrintSettings printSettings,
            LabelDeclaration declaration,
            int? labelDefinitionId = null,
            int? equationId = null,
            bool useDefaultDeclaration = false )
        {
            // Set explicitly, so this path does not depend on the enum's default value.
            FetchMode = ProductFetchMode.ByProductId;
            ProductId = productId;
            PrintSettings = printSettings;
            Declaration = declaration;
            LabelDefinitionId = labelDefinitionId;
            EquationId = equationId;
            UseDefaultDeclaration = useDefaultDeclaration;
        }

        public GetLabelProductDataArg(
            int productMasterId,
            int productVersion,
            LabelPrintSettings printSettings,
            LabelDeclaration declaration,
            Label label,
            int? labelDefinitionId = null)
        {
            FetchMode = ProductFetchMode.ByProductMasterIdAndVersion;
            ProductMasterId = productMasterId;
            Version = productVersion;
            PrintSettings = printSettings;
            Declaration = declaration;
            Label = label;
            LabelDefinitionId = labelDefinitionId;
            // Only the master-id and in-memory paths request raw data; the product-id constructor
            // leaves this false.
            CreateRawData = true;
        }

        public GetLabelProductDataArg(
                Product mainProduct,
            IEnumerable<Product> subProducts,
            LabelPrintSettings printSettings,
            LabelDeclaration declaration,
            Label label,
            int? labelDefinitionId = null,
            int? equationId = null)
        {
            FetchMode = ProductFetchMode.ByProductInMemoryData;
            MainProduct = mainProduct;
            // ToList copies the sequence into a new list, so later changes to the caller's
            // sequence are not seen here; a null sequence stays null.
            SubProducts = subProducts?.ToList() ?? null;
            PrintSettings = printSettings;
            Declaration = declaration;
            Label = label;
            LabelDefinitionId = labelDefinitionId;
            EquationId = equationId;
            CreateRawData = true;
        }
        public ProductFetchMode FetchMode { get; set; }
        public LabelPrintSettings PrintSettings { get; set; }
        public LabelDeclaration Declaration { get; set; }
        public int? ProductId { get; set; }
        public int ProductMasterId { get; set; }
        public int Version { get; set; }
        public int? LabelDefinitionId { get; set; }
        public bool CreateRawData { get; set; }
        public Product MainProduct { get; set; }
        public List<Product> SubProducts { get; set; }
        public int? EquationId { get; set; }
        /// <summary>
        /// Get-only, so it can be assigned only inside a constructor and stays false for the other
        /// two constructors.
        /// </summary>
        public bool UseDefaultDeclaration { get; }
        public Label Label { get; set; }
    }
}
