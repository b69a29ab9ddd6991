using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.IngredientPricelists
{
	public class IngredientPriceValueDto : IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag, ISecurityItem,
		ICanBeBlockedBySecurity, INotifyPropertyChanged
	{
		public static explicit operator IngredientPriceValueDto(IngredientPriceValue blobValue)
		{
			return new IngredientPriceValueDto
			{
				DomainKey = blobValue.DomainKey,
				IngCode = blobValue.Ingredient?.Code,
				IngDescription = blobValue.IngredientDescription,
				IngExtDescription = blobValue.Ingredient?.ExtendedDescriptionText,
				IngFolder = blobValue.Ingredient?.Folder?.DisplayValue,
				IngCustomer = blobValue.Ingredient?.CustomerDescription,
				IngReportCustomer = blobValue.Ingredient?.ReportCustomer?.DescriptionOrNoDescription,
				IngTemplate = blobValue.Ingredient?.IngredientTemplate?.DescriptionOrNoDescription,
				IngArticleCode = blobValue.Ingredient?.ArticleCode,
				IngArticleDescription = blobValue.Ingredient?.ArticleDescription,
				IngPriceBase = blobValue.Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue,
				Unit = blobValue.DisplayUnit,
				Price = blobValue.VisualValue.Value,
				Minimum = blobValue.VisualMinimum,
				Maximum = blobValue.VisualMaximum,
				IsAvailableForSelectedSite = blobValue.IsAvailableForSelectedSite,
				IsAssignedToSelectedSite = blobValue.IsAssignedToSelectedSite,
				IngId = blobValue.IngredientId,
				IngFolderId = blobValue.Ingredient?.FolderId ?? 0,
				IngStatus = blobValue.Ingredient?.Status?.DescriptionOrNoDescription,
				IngCustomerId = blobValue.Ingredient?.CustomerId ?? 0,
				BlockedBySecurity = blobValue.BlockedBySecurity,
				Permission = blobValue.Permission,
				HasReadPermission = blobValue.HasReadPermission,
				HasUpdatePermission = blobValue.HasUpdatePermission,
				HasDeletePermission = blobValue.HasDeletePermission
			};
		}
		public string DomainKey
		{
			get => domainKey;
			set
			{
				if (string.Equals(domainKey, value, StringComparison.Ordinal))
					return;
				domainKey = value;
				OnPropertyChanged(PropertyChangedArgs.DomainKey);
			}
		}
		public string IngCode
		{
			get => ingCode;
			set
			{
				if (string.Equals(ingCode, value, StringComparison.Ordinal))
					return;
				ingCode = value;
				OnPropertyChanged(PropertyChangedArgs.IngCode);
			}
		}
		public string IngDescription
		{
			get => ingDescription;
			set
			{
				if (string.Equals(ingDescription, value, StringComparison.Ordinal))
					return;
				ingDescription = value;
				OnPropertyChanged(PropertyChangedArgs.IngDescription);
			}
		}
		public string IngExtDescription
		{
			get => ingExtDescription;
			set
			{
				if (string.Equals(ingExtDescription, value, StringComparison.Ordinal))
					return;
				ingExtDescription = value;
				OnPropertyChanged(PropertyChangedArgs.IngExtDescription);
			}
		}
		public string IngFolder
		{
			get => ingFolder;
			set
			{
				if (string.Equals(ingFolder, value, StringComparison.Ordinal))
					return;
				ingFolder = value;
				OnPropertyChanged(PropertyChangedArgs.IngFolder);
			}
		}
		public string IngStatus
		{
			get => ingStatus;
			set
			{
				if (string.Equals(ingStatus, value, StringComparison.Ordinal))
					return;
				ingStatus = value;
				OnPropertyChanged(PropertyChangedArgs.IngStatus);
			}
		}
		public string IngCustomer
		{
			get => ingCustomer;
			set
			{
				if (string.Equals(ingCustomer, value, StringComparison.Ordinal))
					return;
				ingCustomer = value;
				OnPropertyChanged(PropertyChangedArgs.IngCustomer);
			}
		}
		public string IngReportCustomer
		{
			get => ingReportCustomer;
			set
			{
				if (string.Equals(ingReportCustomer, value, StringComparison.Ordinal))
					return;
				ingReportCustomer = value;
				OnPropertyChanged(PropertyChangedArgs.IngReportCustomer);
			}
		}
		public string IngTemplate
		{
			get => ingTemplate;
			set
			{
				if (string.Equals(ingTemplate, value, StringComparison.Ordinal))
					return;
				ingTemplate = value;
				OnPropertyChanged(PropertyChangedArgs.IngTemplate);
			}
		}
		public string IngArticleCode
		{
			get => ingArticleCode;
			set
			{
				if (string.Equals(ingArticleCode, value, StringComparison.Ordinal))
					return;
				ingArticleCode = value;
				OnPropertyChanged(PropertyChangedArgs.IngArticleCode);
			}
		}
		public string IngArticleDescription
		{
			get => ingArticleDescription;
			set
			{
				if (string.Equals(ingArticleDescription, value, StringComparison.Ordinal))
					return;
				ingArticleDescription = value;
				OnPropertyChanged(PropertyChangedArgs.IngArticleDescription);
			}
		}
		public string IngPriceBase
		{
			get => ingPriceBase;
			set
			{
				if (string.Equals(ingPriceBase, value, StringComparison.Ordinal))
					return;
				ingPriceBase = value;
				OnPropertyChanged(PropertyChangedArgs.IngPriceBase);
			}
		}
		public string Unit
		{
			get => unit;
			set
			{
				if (string.Equals(unit, value, StringComparison.Ordinal))
					return;
				unit = value;
				OnPropertyChanged(PropertyChangedArgs.Unit);
			}
		}
		public double? Price
		{
			get => price;
			set
			{
				if (Nullable.Equals(price, value))
					return;
				price = value;
				OnPropertyChanged(PropertyChangedArgs.HasPrice);
				OnPropertyChanged(PropertyChangedArgs.HasValue);
				OnPropertyChanged(PropertyChangedArgs.Price);
			}
		}
		public double? Minimum
		{
			get => minimum;
			set
			{
				if (Nullable.Equals(minimum, value))
					return;
				minimum = value;
				OnPropertyChanged(PropertyChangedArgs.HasValue);
				OnPropertyChanged(PropertyChangedArgs.Minimum);
			}
		}
		public double? Maximum
		{
			get => maximum;
			set
			{
				if (Nullable.Equals(maximum, value))
					return;
				maximum = value;
				OnPropertyChanged(PropertyChangedArgs.HasValue);
				OnPropertyChanged(PropertyChangedArgs.Maximum);
			}
		}
		public bool IsAvailableForSelectedSite
		{
			get => isAvailableForSelectedSite;
			set
			{
				if (isAvailableForSelectedSite == value)
					return;
				isAvailableForSelectedSite = value;
				OnPropertyChanged(PropertyChangedArgs.IsAvailableForSelectedSite);
			}
		}
		public bool IsAssignedToSelectedSite
		{
			get => isAssignedToSelectedSite;
			set
			{
				if (isAssignedToSelectedSite == value)
					return;
				isAssignedToSelectedSite = value;
				OnPropertyChanged(PropertyChangedArgs.IsAssignedToSelectedSite);
			}
		}
		public int IngId
		{
			get => ingId;
			set
			{
				if (ingId == value)
					return;
				ingId = value;
				OnPropertyChanged(PropertyChangedArgs.IngId);
			}
		}
		public int IngFolderId
		{
			get => ingFolderId;
			set
			{
				if (ingFolderId == value)
					return;
				ingFolderId = value;
				OnPropertyChanged(PropertyChangedArgs.IngFolderId);
			}
		}
		public int IngCustomerId
		{
			get => ingCustomerId;
			set
			{
				if (ingCustomerId == value)
					return;
				ingCustomerId = value;
				OnPropertyChanged(PropertyChangedArgs.IngCustomerId);
			}
		}
		public bool HasPrice => Price.HasValue;
		public bool HasValue => HasPrice || Minimum.HasValue || Maximum.HasValue;
		public bool BlockedBySecurity
		{
			get => blockedBySecurity;
			set
			{
				if (blockedBySecurity == value)
					return;
				blockedBySecurity = value;
				OnPropertyChanged(PropertyChangedArgs.BlockedBySecurity);
			}
		}
		public EntityPermission Permission
		{
			get => permission;
			set
			{
				if (permission == value)
					return;
				permission = value;
				OnPropertyChanged(PropertyChangedArgs.Permission);
			}
		}
		public bool HasReadPermission
		{
			get => hasReadPermission;
			set
			{
				if (hasReadPermission == value)
					return;
				hasReadPermission = value;
				OnPropertyChanged(PropertyChangedArgs.HasReadPermission);
			}
		}
		public bool HasUpdatePermission
		{
			get => hasUpdatePermission;
			set
			{
				if (hasUpdatePermission == value)
					return;
				hasUpdatePermission = value;
				OnPropertyChanged(PropertyChangedArgs.HasUpdatePermission);
			}
		}
		public bool HasDeletePermission
		{
			get => hasDeletePermission;
			set
			{
				if (hasDeletePermission == value)
					return;
				hasDeletePermission = value;
				OnPropertyChanged(PropertyChangedArgs.HasDeletePermission);
			}
		}
		[GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		[GeneratedCode("PropertyChanged.Fody", "4.1.0.0"), DebuggerNonUserCode]
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
		private string domainKey;
		private string ingCode;
		private string ingDescription;
		private string ingExtDescription;
		private string ingFolder;
		private string ingStatus;
		private string ingCustomer;
		private string ingReportCustomer;
		private string ingTemplate;
		private string ingArticleCode;
		private string ingArticleDescription;
		private string ingPriceBase;
		private string unit;
		private double? price;
		private double? minimum;
		private double? maximum;
		private bool isAvailableForSelectedSite;
		private bool isAssignedToSelectedSite;
		private int ingId;
		private int ingFolderId;
		private int ingCustomerId;
		private bool blockedBySecurity;
		private EntityPermission permission;
		private bool hasReadPermission;
		private bool hasUpdatePermission;
		private bool hasDeletePermission;
		private static class PropertyChangedArgs
		{
			public static readonly PropertyChangedEventArgs DomainKey = new PropertyChangedEventArgs("DomainKey");
			public static readonly PropertyChangedEventArgs IngCode = new PropertyChangedEventArgs("IngCode");
			public static readonly PropertyChangedEventArgs IngDescription = new PropertyChangedEventArgs("IngDescription");
			public static readonly PropertyChangedEventArgs IngExtDescription = new PropertyChangedEventArgs("IngExtDescription");
			public static readonly PropertyChangedEventArgs IngFolder = new PropertyChangedEventArgs("IngFolder");
			public static readonly PropertyChangedEventArgs IngStatus = new PropertyChangedEventArgs("IngStatus");
			public static readonly PropertyChangedEventArgs IngCustomer = new PropertyChangedEventArgs("IngCustomer");
			public static readonly PropertyChangedEventArgs IngReportCustomer = new PropertyChangedEventArgs("IngReportCustomer");
			public static readonly PropertyChangedEventArgs IngTemplate = new PropertyChangedEventArgs("IngTemplate");
			public static readonly PropertyChangedEventArgs IngArticleCode = new PropertyChangedEventArgs("IngArticleCode");
			public static readonly PropertyChangedEventArgs IngArticleDescription = new PropertyChangedEventArgs("IngArticleDescription");
			public static readonly PropertyChangedEventArgs IngPriceBase = new PropertyChangedEventArgs("IngPriceBase");
			public static readonly PropertyChangedEventArgs Unit = new PropertyChangedEventArgs("Unit");
			public static readonly PropertyChangedEventArgs HasPrice = new PropertyChangedEventArgs("HasPrice");
			public static readonly PropertyChangedEventArgs HasValue = new PropertyChangedEventArgs("HasValue");
			public static readonly PropertyChangedEventArgs Price = new PropertyChangedEventArgs("Price");
			public static readonly PropertyChangedEventArgs Minimum = new PropertyChangedEventArgs("Minimum");
			public static readonly PropertyChangedEventArgs Maximum = new PropertyChangedEventArgs("Maximum");
			public static readonly PropertyChangedEventArgs IsAvailableForSelectedSite = new PropertyChangedEventArgs("IsAvailableForSelectedSite");
			public static readonly PropertyChangedEventArgs IsAssignedToSelectedSite = new PropertyChangedEventArgs("IsAssignedToSelectedSite");
			public static readonly PropertyChangedEventArgs IngId = new PropertyChangedEventArgs("IngId");
			public static readonly PropertyChangedEventArgs IngFolderId = new PropertyChangedEventArgs("IngFolderId");
			public static readonly PropertyChangedEventArgs IngCustomerId = new PropertyChangedEventArgs("IngCustomerId");
			public static readonly PropertyChangedEventArgs BlockedBySecurity = new PropertyChangedEventArgs("BlockedBySecurity");
			public static readonly PropertyChangedEventArgs Permission = new PropertyChangedEventArgs("Permission");
			public static readonly PropertyChangedEventArgs HasReadPermission = new PropertyChangedEventArgs("HasReadPermission");
			public static readonly PropertyChangedEventArgs HasUpdatePermission = new PropertyChangedEventArgs("HasUpdatePermission");
			public static readonly PropertyChangedEventArgs HasDeletePermission = new PropertyChangedEventArgs("HasDeletePermission");
		}
	}
}
