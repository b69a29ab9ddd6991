/*
 * Blob value referring to one production order by id, carrying whether it is used, whether the
 * combination constraint applies, and an optional price and quantity. ProductionOrder is resolved
 * from Id on each read, and Image and DisplayValue derive from it. For that reason the Id setter
 * announces all of them together with DomainKey.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Procision;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{

	public class ProductionOrderProjectPO : BlobValue
	{
		#region POLA PRYWATNE

		private int id;
		private bool applyCombinationConstraint;
		private bool use;
		private double? price;
		private double? quantity;

		#endregion

		#region WŁASNOŚCI PUBLICZNE

		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Id);

		[DatabaseField]
		[DomainKeyField(1)]
		[ProtectedField]
		[RequiredField]
		[JsonProperty("Id")]
		public int Id { get => id; set { if (id == value) return; id = value; NotifyOfPropertyChange(nameof(DomainKey)); NotifyOfPropertyChange(nameof(ProductionOrder)); NotifyOfPropertyChange(nameof(Image)); NotifyOfPropertyChange(nameof(DisplayValue)); NotifyOfPropertyChange(nameof(Id)); } }

		[DatabaseField]
		[RequiredField]
		[JsonProperty("ACC")]
		public bool ApplyCombinationConstraint
        {
			get => applyCombinationConstraint;
			set { if (applyCombinationConstraint == value) return; applyCombinationConstraint = value; NotifyOfPropertyChange(nameof(ApplyCombinationConstraint)); } 
		}

		[DatabaseField]
		[RequiredField]
		[JsonProperty("U")]
		public bool Use { get => use; set { if (use == value) return; use = value; NotifyOfPropertyChange(nameof(Use)); } }

		[JsonIgnore]
		public ListProductionOrder ProductionOrder => GetListObject<ListProductionOrder>(Id, true);



		/// <summary>
		/// The null-conditional access yields null when the production order cannot be resolved.
		/// </summary>
		[JsonIgnore]
		public NorrorelImage Image => ProductionOrder?.Image;

		/// <summary>
		/// Price and Quantity carry no DatabaseField or JsonProperty attribute, unlike the
		/// properties above.
		/// </summary>
		public double? Price { get => price; set { if (Nullable.Equals(price, value)) return; price = value; NotifyOfPropertyChange(nameof(Price)); } }

		public double? Quantity { get => quantity; set { if (Nullable.Equals(quantity, value)) return; quantity = value; NotifyOfPropertyChange(nameof(Quantity)); } }


		#endregion

		#region KONSTRUKTORY

		public ProductionOrderProjectPO()
		{ }

		public ProductionOrderProjectPO(int id)
		{
			Id = id;
		}

		/// <summary>
		/// Only the Id of the typed id is used.
		/// </summary>
		public ProductionOrderProjectPO(NorrorelTypedId productionOrderTypedId)
			: this(productionOrderTypedId.Id)
		{ }

		#endregion

		#region WŁASNOŚCI PUBLICZNE - przykryte

		/// <summary>
		/// Builds "code - site", adds " (customer)" only when the product master exists and its
		/// CustomerId is not -1, then puts the order description on a new line. For example, code
		/// P1, site S, customer C and description D give "P1 - S (C)\nD", and a missing product
		/// master gives "P1 - S\nD".
		/// </summary>
		public override string DisplayValue => $"{ProductionOrder.Code} - {ProductionOrder.Site.DescriptionOrNoDescription}{ ((ProductionOrder.ProductMaster?.CustomerId ?? -1) == -1 ? "" : $" ({ ProductionOrder.ProductMaster?.Customer?.DescriptionOrNoDescription})")}\n{ProductionOrder.DescriptionOrNoDescription}";

		#endregion

		#region METODY PRZESŁONIĘTE

		/// <summary>
		/// Returns null when the production order cannot be resolved.
		/// </summary>
		public override string ToString() => ProductionOrder?.ToString();

		#endregion
	}
}
