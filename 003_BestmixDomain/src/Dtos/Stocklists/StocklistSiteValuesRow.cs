/*
 * Builds one display row per ingredient for a stocklist, with a stock value per site. The
 * constructor copies ingredient fields from a StockValue into change-notifying properties.
 * Ingredient is looked up by IngredientId on every read, and the availability, assignment,
 * security and permission members are forwarded from it. For that reason, changing IngredientId
 * raises notifications for all of those members. The collection class wraps the rows in an
 * observable list.
 */
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Bestmix.Domain.Dtos.Stocklists
{
	public class StocklistSiteValuesRow : OverwritableObjectWithListObjects, IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag, ISecurityItem, ICanBeBlockedBySecurity
	{

		/// <summary>
		/// Used when deserializing. VisualStockValuesBySiteId stays null unless the JSON supplies
		/// it.
		/// </summary>
		[JsonConstructor]
		public StocklistSiteValuesRow() { }

		/// <summary>
		/// A null stockValue throws before any field is read. A new row starts with an empty
		/// per-site value map.
		/// </summary>
		public StocklistSiteValuesRow(StockValue stockValue)
		{
			if (stockValue == null)
				throw new NullReferenceException(nameof(stockValue));
			
			SetStockValue(stockValue);

			VisualStockValuesBySiteId = new Dictionary<int, double?>();
		}

		/// <summary>
		/// These values are assigned once, so later changes to stockValue do not reach the row.
		/// Folder, customer, report customer and template become null when the related object is
		/// absent.
		/// </summary>
		private void SetStockValue(StockValue stockValue)
		{
			IngredientId = stockValue.IngredientId;
			IngredientFolderId = stockValue.Ingredient.FolderId;
			IngredientCustomerId = stockValue.Ingredient.CustomerId;
			Code = stockValue.Ingredient.Code;
			Description = stockValue.IngredientDescription;
			ExtendedDescription = stockValue.Ingredient.ExtendedDescriptionText;
			Folder = stockValue.Ingredient.Folder?.DisplayValue;
			StatusDescription = stockValue.Ingredient?.Status?.DescriptionOrNoDescription;
			Customer = stockValue.Ingredient.Customer?.DescriptionOrNoDescription;
			CustomerInfoForReport = stockValue.Ingredient.ReportCustomer?.DescriptionOrNoDescription;
			Template = stockValue.Ingredient.IngredientTemplate?.DescriptionOrNoDescription;
			DisplayUnit = stockValue.DisplayUnit;
		}

		private int _ingredientId;
		/// <summary>
		/// An unchanged id returns with no events. Otherwise every property computed from
		/// Ingredient is notified, because none of them store a value of their own.
		/// </summary>
		public int IngredientId
		{
			get => _ingredientId;
			set
			{
				if (_ingredientId == value) return;
				_ingredientId = value;
				NotifyOfPropertyChange(nameof(Ingredient));
				NotifyOfPropertyChange(nameof(IsAvailableForSelectedSite));
				NotifyOfPropertyChange(nameof(IsAssignedToSelectedSite));
				NotifyOfPropertyChange(nameof(BlockedBySecurity));
				NotifyOfPropertyChange(nameof(Permission));
				NotifyOfPropertyChange(nameof(HasReadPermission));
				NotifyOfPropertyChange(nameof(HasUpdatePermission));
				NotifyOfPropertyChange(nameof(HasDeletePermission));
				NotifyOfPropertyChange(nameof(IngredientId));
			}
		}

		private int _ingredientFolderId;
		public int IngredientFolderId
		{
			get => _ingredientFolderId;
			set
			{
				if (_ingredientFolderId == value) return;
				_ingredientFolderId = value;
				NotifyOfPropertyChange(nameof(IngredientFolderId));
			}
		}

		private int _ingredientCustomerId;
		public int IngredientCustomerId
		{
			get => _ingredientCustomerId;
			set
			{
				if (_ingredientCustomerId == value) return;
				_ingredientCustomerId = value;
				NotifyOfPropertyChange(nameof(IngredientCustomerId));
			}
		}

		private string _code;
		public string Code
		{
			get => _code;
			set
			{
				if (_code == value) return;
				_code = value;
				NotifyOfPropertyChange(nameof(Code));
			}
		}

		private string _description;
		public string Description
		{
			get => _description;
			set
			{
				if (_description == value) return;
				_description = value;
				NotifyOfPropertyChange(nameof(Description));
			}
		}

		private string _extendedDescription;
		public string ExtendedDescription
		{
			get => _extendedDescription;
			set
			{
				if (_extendedDescription == value) return;
				_extendedDescription = value;
				NotifyOfPropertyChange(nameof(ExtendedDescription));
			}
		}

		private string _folder;
		public string Folder
		{
			get => _folder;
			set
			{
				if (_folder == value) return;
				_folder = value;
				NotifyOfPropertyChange(nameof(Folder));
			}
		}

		private string _statusDescription;
		public string StatusDescription
		{
			get => _statusDescription;
			set
			{
				if (_statusDescription == value) return;
				_statusDescription = value;
				NotifyOfPropertyChange(nameof(StatusDescription));
			}
		}

		private string _customer;
		public string Customer
		{
			get => _customer;
			set
			{
				if (_customer == value) return;
				_customer = value;
				NotifyOfPropertyChange(nameof(Customer));
			}
		}

		private string _customerInfoForReport;
		public string CustomerInfoForReport
		{
			get => _customerInfoForReport;
			set
			{
				if (_customerInfoForReport == value) return;
				_customerInfoForReport = value;
				NotifyOfPropertyChange(nameof(CustomerInfoForReport));
			}
		}

		private string _template;
		public string Template
		{
			get => _template;
			set
			{
				if (_template == value) return;
				_template = value;
				NotifyOfPropertyChange(nameof(Template));
			}
		}

		private string _displayUnit;
		public string DisplayUnit
		{
			get => _displayUnit;
			set
			{
				if (_displayUnit == value) return;
				_displayUnit = value;
				NotifyOfPropertyChange(nameof(DisplayUnit));
			}
		}

		private Dictionary<int, double?> _visualStockValuesBySiteId;
		/// <summary>
		/// Equals compares the dictionaries by reference. Adding or changing entries in the same
		/// dictionary raises no notification; only assigning a different dictionary notifies
		/// HasValue.
		/// </summary>
		public Dictionary<int, double?> VisualStockValuesBySiteId
		{
			get => _visualStockValuesBySiteId;
			set
			{
				if (Equals(_visualStockValuesBySiteId, value)) return;
				_visualStockValuesBySiteId = value;
				NotifyOfPropertyChange(nameof(HasValue));
				NotifyOfPropertyChange(nameof(VisualStockValuesBySiteId));
			}
		}

		/// <summary>
		/// This is true when at least one site has a non-null value. For example, {1: null, 2: 5.0}
		/// gives true, while an empty map or {1: null} gives false.
		/// </summary>
		public bool HasValue => VisualStockValuesBySiteId.Values.Any(v => v != null); //VSVBSI ist Teilmenge: Alle Werte sind für die angezeigten Sites

		/// <summary>
		/// The lookup by IngredientId runs on each read and nothing is cached on the row.
		/// </summary>
		public ListIngredient Ingredient => GetListObject<ListIngredient>(IngredientId);

		[JsonIgnore]
		public bool IsAvailableForSelectedSite => Ingredient?.IsAvailableForSelectedSite ?? false;
		[JsonIgnore]
		public bool IsAssignedToSelectedSite => Ingredient?.IsAssignedToSelectedSite ?? false;

		#region IHasSecurityScope
		/// <summary>
		/// The value comes directly from Ingredient. The setter accepts only the current value and
		/// throws NotSupportedException for any other.
		/// </summary>
		[JsonIgnore]
		public bool BlockedBySecurity
		{
			get => Ingredient.BlockedBySecurity;
			set
			{
				if (BlockedBySecurity == value) return;
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Like BlockedBySecurity, this is read-only in practice: a differing value makes the
		/// setter throw.
		/// </summary>
		[JsonIgnore]
		public EntityPermission Permission
		{
			get => Ingredient.Permission;
			set
			{
				if (Permission == value) return;
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The three permission flags are forwarded from Ingredient on each read.
		/// </summary>
		[JsonIgnore]
		public bool HasReadPermission => Ingredient.HasReadPermission;

		[JsonIgnore]
		public bool HasUpdatePermission => Ingredient.HasUpdatePermission;

		[JsonIgnore]
		public bool HasDeletePermission => Ingredient.HasDeletePermission;
		#endregion
	}

	public class StocklistSiteValuesRowCollection : NorrorelObservableCollection<StocklistSiteValuesRow>
	{
		public StocklistSiteValuesRowCollection() { }
		/// <summary>
		/// The given rows are added through AddRange in their enumeration order.
		/// </summary>
		public StocklistSiteValuesRowCollection(IEnumerable<StocklistSiteValuesRow> items) => AddRange(items);
	}
}
