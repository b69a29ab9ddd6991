/*
 * Holds the parameter selections of a communication route as two id collections, one for
 * ingredient parameters and one for product parameters, both created in the constructor for the
 * Parameter domain type. Each setter replaces its collection only when Equals reports a
 * difference, then raises a change notification.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
	public class CommunicationRouteSelections :
		BlobObject
	{
		private EntityIdBlobCollection _ingredientParameters;
		private EntityIdBlobCollection _productParameters;

		public CommunicationRouteSelections()
		{
			// Both collections share the Parameter domain type; only the property distinguishes
			// ingredient from product selections.
			IngredientParameters = new EntityIdBlobCollection(BestmixDomainType.Parameter);
			ProductParameters = new EntityIdBlobCollection(BestmixDomainType.Parameter);
		}

        /// <summary>
        /// IngredientParameters
        /// </summary>
        [DatabaseField, JsonProperty("IngPar")]
		public EntityIdBlobCollection IngredientParameters
		{
			get
			{
				return _ingredientParameters;
			}
			set
			{
				if (Equals(_ingredientParameters, value))
				{
					return;
				}
				_ingredientParameters = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ProductParameters
        /// </summary>
        [DatabaseField, JsonProperty("ProdPar")]
		public EntityIdBlobCollection ProductParameters
		{
			get
			{
				return _productParameters;
			}
			set
			{
				if (Equals(_productParameters, value))
				{
					return;
				}
				_productParameters = value;
				NotifyOfPropertyChange();
			}
		}
	}
}
