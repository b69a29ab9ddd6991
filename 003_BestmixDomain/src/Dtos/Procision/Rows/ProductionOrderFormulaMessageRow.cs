/*
 * A bindable row that pairs a message with identifying details of the production order it
 * concerns. The details are copied once from a ProductionOrder at construction, and later edits to
 * that order do not reach the row. Each setter ignores a value equal to the current one and
 * otherwise stores it and raises a change notification. String comparisons are case-insensitive,
 * so assigning "AB" over "ab" keeps "ab" and raises nothing.
 */
namespace Bestmix.Domain.Dtos.Procision.Rows
{
	using Norrorel.Framework.Core;
	using Bestmix.Domain.DomainObjects.Procision;

	public class ProductionOrderFormulaMessageRow : OverwritableObjectWithListObjects
	{
		private int productionOrderId;

		private string productionOrderCode;
		private string productionOrderDescription;

		private int productId;

		private string productCode;
		private string productDescription;
		private string productSite;
		private string productCustomer;
		private string productionLine;

		private string message;

		public ProductionOrderFormulaMessageRow()
        {
        }

		/// <summary>
		/// productionOrder and its ProductMaster must be non-null because both are dereferenced
		/// directly. A missing ProductionLine only leaves the line code null.
		/// </summary>
		public ProductionOrderFormulaMessageRow(ProductionOrder productionOrder, string message)
		{
			ProductionOrderId = productionOrder.Id;
			// An include order shows its product code in place of its own order code.
			ProductionOrderCode = productionOrder.IsInclude ? productionOrder.ProductCode : productionOrder.Code;
			ProductionOrderDescription = productionOrder.DescriptionOrNoDescription;

			ProductId = productionOrder.ProductId;
			ProductCode = productionOrder.ProductCode;
			// The product description comes from the product master, while site and customer are
			// taken from the order's own descriptions.
			ProductDescription = productionOrder.ProductMaster.DescriptionOrNoDescription;
			ProductSite = productionOrder.SiteDescription;
			ProductCustomer = productionOrder.CustomerDescription;
			ProductionLine = productionOrder.ProductionLine?.Code;

			Message = message;
		}

		public int ProductionOrderId
		{
			get
			{
				return productionOrderId;
			}

			set
			{
				// Ids compare exactly; only the string properties ignore letter case.
				if (productionOrderId == value)
				{
					return;
				}

				productionOrderId = value;
				NotifyOfPropertyChange(nameof(ProductionOrderId));
			}
		}

		public string ProductionOrderCode
		{
			get
			{
				return productionOrderCode;
			}

			set
			{
				// Because the check ignores case, a correction that only changes capitalization of
				// a code is silently dropped.
				if (string.Equals(productionOrderCode, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productionOrderCode = value;
				NotifyOfPropertyChange(nameof(ProductionOrderCode));
			}
		}

		public string ProductionOrderDescription
		{
			get
			{
				return productionOrderDescription;
			}

			set
			{
				if (string.Equals(productionOrderDescription, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productionOrderDescription = value;
				NotifyOfPropertyChange(nameof(ProductionOrderDescription));
			}
		}

		public int ProductId
		{
			get
			{
				return productId;
			}

			set
			{
				if (productId == value)
				{
					return;
				}

				productId = value;
				NotifyOfPropertyChange(nameof(ProductId));
			}
		}

		public string ProductCode
		{
			get
			{
				return productCode;
			}

			set
			{
				if (string.Equals(productCode, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productCode = value;
				NotifyOfPropertyChange(nameof(ProductCode));
			}
		}

		public string ProductDescription
		{
			get
			{
				return productDescription;
			}

			set
			{
				if (string.Equals(productDescription, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productDescription = value;
				NotifyOfPropertyChange(nameof(ProductDescription));
			}
		}

		public string ProductSite
		{
			get
			{
				return productSite;
			}
			set
			{
				if (string.Equals(productSite, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productSite = value;
				NotifyOfPropertyChange(nameof(ProductSite));
			}
		}

		public string ProductCustomer
		{
			get
			{
				return productCustomer;
			}

			set
			{
				if (string.Equals(productCustomer, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productCustomer = value;
				NotifyOfPropertyChange(nameof(ProductCustomer));
			}
		}

		public string ProductionLine
		{
			get
			{
				return productionLine;
			}

			set
			{
				if (string.Equals(productionLine, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				productionLine = value;
				NotifyOfPropertyChange(nameof(ProductionLine));
			}
		}

		public string Message
		{
			get
			{
				return message;
			}

			set
			{
				if (string.Equals(message, value, System.StringComparison.OrdinalIgnoreCase))
				{
					return;
				}

				message = value;
				NotifyOfPropertyChange(nameof(Message));
			}
		}
	}
}
