/*
 * Wraps a recipe list row so that it can be shown in list views, overview screens and lookup
 * editors. Almost every displayed value is read through Recipe, which loads the ListRecipe for the
 * wrapper's Id on first use and then reuses it. The constructor sets the Id and the Status string.
 * Apart from the cached recipe, only the two Unblocked strings are stored. Recipe-backed values
 * such as BlockedBySecurity, CustomerId and AnimalTypeId accept only their current value and throw
 * NotSupportedException on any other. ConvertToObjectWithoutPermissions blanks the row for users
 * who lack access.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Newtonsoft.Json;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    public class FormulaListRecipeWrapper : DomainObject, IListObject, IHasCustomer, IHasAutomationId, ICanHaveOverviewObject
    {
        /// <summary>
        /// Cached recipe, null until Recipe is first read; after that it is not reloaded, even if
        /// Id changes.
        /// </summary>
        private ListRecipe _recipe;
        /// <summary>
        /// Domain key kept from before the row was blanked, because DomainKey itself stays computed
        /// from RecipeId.
        /// </summary>
        private string _unblockedDomainKey;
        private string _unblockedCode;

        public FormulaListRecipeWrapper()
        {
        }

        /// <summary>
        /// The id becomes the base Id, which drives RecipeId, DomainKey and the recipe lookup.
        /// Status is get-only, so it can be set only here.
        /// </summary>
        public FormulaListRecipeWrapper(int recipeId, string status)
        {
            Id = recipeId;
            Status = status;
        }

        [JsonIgnore]
        [DomainKeyField(1)]
        public int RecipeId => Id;

        [JsonIgnore]
        public ListRecipe Recipe => _recipe ??= GetListObject<ListRecipe>(RecipeId, true) ?? new ListRecipe();

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(RecipeId);

        public string UnblockedDomainKey
        {
            get => _unblockedDomainKey;
            set
            {
                // Ordinal comparison, so a change in case alone counts as a change. Setting the
                // current value returns early and raises no notification.
                if (string.Equals(_unblockedDomainKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                _unblockedDomainKey = value;
                NotifyOfPropertyChange(nameof(UnblockedDomainKey));
            }
        }

        public string UnblockedCode
        {
            get => _unblockedCode;
            set
            {
                if (string.Equals(_unblockedCode, value, StringComparison.Ordinal))
                {
                    return;
                }
                _unblockedCode = value;
                NotifyOfPropertyChange(nameof(UnblockedCode));
            }
        }

        [JsonIgnore]
        public override string SecurityKey => Constants.SECURITYKEYNONE;

        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get => Recipe.BlockedBySecurity;
            set
            {
                // The value comes from the recipe and cannot be written: assigning the current
                // value is a no-op, and any other value throws.
                if (BlockedBySecurity == value)
                {
                    return;
                }
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        public EntityPermission Permission
        {
            get => Recipe.Permission;
            set
            {
                if (Permission == value)
                {
                    return;
                }
                NotifyOfPropertyChange(nameof(Permission));
            }
        }

        [JsonIgnore]
        public bool HasReadPermission => Recipe.HasReadPermission;

        [JsonIgnore]
        public bool HasUpdatePermission => Recipe.HasUpdatePermission;

        [JsonIgnore]
        public bool HasDeletePermission => Recipe.HasDeletePermission;

        [JsonIgnore]
        public string DisplayValueAsRelation => Recipe.DisplayValueAsRelation;

        [JsonIgnore]
        public override string DisplayValue => Recipe.DisplayValue;

        [JsonIgnore]
        public string ListViewDisplayValue
        {
            get
            {
                // The four parts are joined with no separator. For example, code "R1", description
                // "Mix", display version 2, site "North" and customer "Farm" give "R1 - Mix -
                // {abbrev}2 | North (Farm)". Without a display version the version part is empty.
                // CustomerId -1 drops the customer part. A null Site still leaves " | ", because
                // concatenating null adds nothing.
                var emptyString = string.Empty;
                return string.Join(emptyString,
                [
                    Code + " - " + DescriptionOrNoDescription,
                    DisplayVersion.HasValue ? $" - {BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}" : string.Empty,
                    " | " + Site?.DescriptionOrNoDescription,
                    CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")"
                ]);
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Code))]
        [OverviewField(1)]
        [LookupEditField(1)]
        [ListviewField(1)]
        public string Code => Recipe.Code;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Description))]
        [OverviewField(2)]
        [LookupEditField(2)]
        public string Description => Recipe.DescriptionText;

        [JsonIgnore]
        public virtual string DescriptionOrNoDescription => Description.DescriptionOrNoDescription();

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ExtendedDescription))]
        [OverviewField(3)]
        [LookupEditField(3)]
        public string ExtendedDescription => Recipe.ExtendedDescriptionText;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        public int FolderId
        {
            get => Recipe.FolderId;
            set
            {
                if (FolderId == value)
                {
                    return;
                }
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Folder))]
        [OverviewField(4, nameof(ListFolder.DisplayValue))]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        [JsonIgnore]
        public int SiteId => Recipe.SiteId;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Site))]
        [OverviewField(11, nameof(ListSite.DescriptionOrNoDescription))]
        [LookupEditField(11, nameof(ListSite.DescriptionOrNoDescription))]
        public ListSite Site => Recipe.Site;

        [JsonIgnore]
        [ListviewField(11, ListViewFormatSetting.RightBorder)]
        public string SiteDescription => Site?.DescriptionOrNoDescription;

        [JsonIgnore]
        public int CustomerId
        {
            get => Recipe.CustomerId;
            set
            {
                if (CustomerId == value)
                {
                    return;
                }
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Customer))]
        [OverviewField(12, nameof(ListCustomer.DescriptionOrNoDescription))]
        [LookupEditField(12, nameof(ListCustomer.DescriptionOrNoDescription))]
        public ListCustomer Customer => Recipe.Customer;

        [JsonIgnore]
        public bool HasCustomer => CustomerId > 0;

        [JsonIgnore]
        public string CustomerDescription => CustomerId == -1 ? "" : Customer?.DescriptionOrNoDescription ?? "";

        /// <summary>
        /// Reads the recipe's own Status object, not the wrapper's Status string set in the
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public string StatusDescriptionOrNoDescription => Recipe?.Status.DescriptionOrNoDescription;

        [JsonIgnore]
        public int AnimalTypeId
        {
            get => Recipe.AnimalTypeId;
            set
            {
                if (AnimalTypeId == value)
                {
                    return;
                }
                throw new NotSupportedException();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_AnimalType))]
        [OverviewField(13, nameof(ListAnimalType.DescriptionOrNoDescription))]
        [LookupEditField(13, nameof(ListAnimalType.DescriptionOrNoDescription))]
        public ListAnimalType AnimalType => Recipe.AnimalType;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Sequence))]
        [LookupEditField(14)]
        [OverviewField(14)]
        public int? Sequence => Recipe.Sequence;

        [JsonIgnore]
        [LookupEditField(15)]
        [OverviewField(15)]
        [FieldToken(nameof(BestmixToken.Field_ArticleCode))]
        public string ArticleCode => Recipe?.ArticleCode;

        [JsonIgnore]
        [LookupEditField(16)]
        [OverviewField(16)]
        [FieldToken(nameof(BestmixToken.Field_ArticleDescription))]
        public string ArticleDescription => Recipe?.ArticleDescription;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Forecast))]
        [LookupEditField(17)]
        [OverviewField(17)]
        public double? ForecastValue => Recipe.ForecastValue;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ModifiedBy))]
        [OverviewField(96)]
        [LookupEditField(96)]
        public override string ModifiedByUserName => Recipe.ModifiedByUserName;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ModifiedOn))]
        [OverviewField(97)]
        [LookupEditField(97)]
        public override DateTime ModifiedOnLocalTime => Recipe.ModifiedOnLocalTime;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_CreatedBy))]
        [OverviewField(98)]
        [LookupEditField(98)]
        public override string CreatedByUserName => Recipe.CreatedByUserName;

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_CreatedOn))]
        [OverviewField(99)]
        [LookupEditField(99)]
        public override DateTime CreatedOnLocalTime => Recipe.CreatedOnLocalTime;

        [JsonIgnore]
        public int Version => Recipe.Version;

        [JsonIgnore]
        public int? DisplayVersion => Recipe.DisplayVersion;

        [JsonIgnore]
        public string VersionAbbreviation
        {
            get
            {
                // Without a display version this is empty. Otherwise it is the translated
                // abbreviation followed by the number, the same text that ListViewDisplayValue
                // puts after " - ".
                if (!DisplayVersion.HasValue)
                {
                    return string.Empty;
                }
                return $"{BestmixToken.Field_VersionAbbreviation.TokenTranslatedValue}{DisplayVersion}";
            }
        }

        [JsonIgnore]
        public bool ActiveVersion => Recipe.ActiveVersion;

        [JsonIgnore]
        public string VersionInformation => Recipe.VersionInformationText;

        [JsonIgnore]
        public string Status { get; }

        [JsonIgnore]
        public string DebugValue => Recipe.DebugValue;

        /// <summary>
        /// The customer permission version applies whenever CustomerId is not -1; only -1 selects
        /// the general version.
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName => CustomerId != -1 ? HasCustomerPermissionVersion.Customer.Name : HasCustomerPermissionVersion.General.Name;

        /// <summary>
        /// Resolved by name on each read from CustomerPermissionVersionName, so
        /// PermissionVersionName round-trips that same name.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion.Name;

        /// <summary>
        /// Built from the recipe's domain key rather than the wrapper's DomainKey, so it identifies
        /// the underlying recipe row.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(BestmixDomainType.Recipe.Name, Recipe.DomainKey);

        /// <summary>
        /// Explicit interface member that forwards to the inherited OverrideImage, so both names
        /// share one value.
        /// </summary>
        NorrorelImage IListObject.OverrideImage
        {
            get => OverrideImage;
            set => OverrideImage = value;
        }

        /// <summary>
        /// Blanks the row for a user without access: it is marked blocked with no permission, and its
        /// domain key and code are kept in the Unblocked properties (not for a row made up only to
        /// answer a retrieval by id).
        /// </summary>
        void IListObject.ConvertToObjectWithoutPermissions(bool forRetrievalById)
        {
            if (!forRetrievalById)
            {
                UnblockedDomainKey = DomainKey;
                UnblockedCode = Code;
            }

            Permission = Norrorel.Framework.Enums.EntityPermission.None;
            BlockedBySecurity = true;
        }
    }
}
