/*
 * Holds the product conditions of a communication route: seven collections of blocking entity ids,
 * each bound to one domain type, plus an order composition name and a custom export mode flag. The
 * constructor fills every collection through its property setter, so a new instance starts with no
 * null collection, though any setter can later replace one with null. Each setter skips an
 * unchanged value and otherwise stores it and raises a change notification.
 */
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
	public class CommunicationRouteProductConditions :
		BlobObject
	{
		private BlockingEntityIdBlobCollection _sites;
		private BlockingEntityIdBlobCollection _customers;
		private BlockingEntityIdBlobCollection _recipeFolders;
		private BlockingEntityIdBlobCollection _productFolders;
		private BlockingEntityIdBlobCollection _animalTypes;
		private BlockingEntityIdBlobCollection _labelDefinitions;
		private BlockingEntityIdBlobCollection _languages;
		private string _orderCompositionName;
		private bool _customExportProductMode;

		public CommunicationRouteProductConditions()
		{
			// Assigning through the properties rather than the fields means each collection also
			// raises a change notification during construction, since each field starts as null.
			Sites = new BlockingEntityIdBlobCollection(BestmixDomainType.Site);
			Customers = new BlockingEntityIdBlobCollection(BestmixDomainType.Customer);
			// Both folder collections use the Folder domain type; recipe and product folders are
			// told apart only by the property and JSON name they live under.
			RecipeFolders = new BlockingEntityIdBlobCollection(BestmixDomainType.Folder);
			ProductFolders = new BlockingEntityIdBlobCollection(BestmixDomainType.Folder);
			AnimalTypes = new BlockingEntityIdBlobCollection(BestmixDomainType.AnimalType);
			LabelDefinitions = new BlockingEntityIdBlobCollection(BestmixDomainType.LabelDefinition);
			Languages = new BlockingEntityIdBlobCollection(BestmixDomainType.DataLanguage);
		}

        /// <summary>
        /// Sites
        /// </summary>
        [DatabaseField, JsonProperty("Sites")]
		public BlockingEntityIdBlobCollection Sites
		{
			get
			{
				return _sites;
			}
			set
			{
				// Equals(object, object) is true for the same reference or two nulls and otherwise
				// uses the collection's own Equals, so assigning the instance already held raises
				// nothing.
				if (Equals(_sites, value))
				{
					return;
				}
				_sites = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// Customers
        /// </summary>
        [DatabaseField, JsonProperty("Cust")]
		public BlockingEntityIdBlobCollection Customers
		{
			get
			{
				return _customers;
			}
			set
			{
				if (Equals(_customers, value))
				{
					return;
				}
				_customers = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// RecipeFolders
        /// </summary>
        [DatabaseField, JsonProperty("RecFol")]
		public BlockingEntityIdBlobCollection RecipeFolders
		{
			get
			{
				return _recipeFolders;
			}
			set
			{
				if (Equals(_recipeFolders, value))
				{
					return;
				}
				_recipeFolders = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// ProductFolders
        /// </summary>
        [DatabaseField, JsonProperty("ProdFol")]
		public BlockingEntityIdBlobCollection ProductFolders
		{
			get
			{
				return _productFolders;
			}
			set
			{
				if (Equals(_productFolders, value))
				{
					return;
				}
				_productFolders = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// AnimalTypes
        /// </summary>
        [DatabaseField, JsonProperty("AniType")]
		public BlockingEntityIdBlobCollection AnimalTypes
		{
			get
			{
				return _animalTypes;
			}
			set
			{
				if (Equals(_animalTypes, value))
				{
					return;
				}
				_animalTypes = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// LabelDefinitions
        /// </summary>
        [DatabaseField, JsonProperty("LabelDefinitions")]
		public BlockingEntityIdBlobCollection LabelDefinitions
		{
			get
			{
				return _labelDefinitions;
			}
			set
			{
				if (Equals(_labelDefinitions, value))
				{
					return;
				}
				_labelDefinitions = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// Languages
        /// </summary>
        [DatabaseField, JsonProperty("Languages")]
		public BlockingEntityIdBlobCollection Languages
		{
			get
			{
				return _languages;
			}
			set
			{
				if (Equals(_languages, value))
				{
					return;
				}
				_languages = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// OrderCompositionName 
        /// </summary>
        [DatabaseField, JsonProperty("OrderCompositionName")]
		public string OrderCompositionName
		{
			get
			{
				return _orderCompositionName;
			}
			set
			{
				// The comparison ignores case, so a change only in letter case is dropped: with
				// "Mix" stored, assigning "MIX" keeps "Mix" and raises no notification.
				if (String.Equals(_orderCompositionName, value, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				_orderCompositionName = value;
				NotifyOfPropertyChange();
			}
		}

        /// <summary>
        /// CustomExportProductMode 
        /// </summary>
        [DatabaseField, JsonProperty("CustomExportProductMode")]
		public bool CustomExportProductMode
		{
			get
			{
				return _customExportProductMode;
			}
			set
			{
				if (_customExportProductMode == value)
				{
					return;
				}
				_customExportProductMode = value;
				NotifyOfPropertyChange();
			}
		}
	}
}
