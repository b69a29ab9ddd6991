using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

//Date of formatting: 08-12-2017
namespace Bestmix.Domain.ListObjects.Formulas
{
    // ## User Template Instructions:
    // All unreserved text within methods and constructors can be replaced with custom business logic.  All reserved comments are used to programmatically
    // generate Jaldatia Opti object references.  The following are commonly used replacement identifiers:
    //  -Obj-: Current object class name
    //  -name-: Class variables names or object property value
    //  -comment-: Class variable comments and documentation
    //  -type-: Class type names for initializing HasMany and BelongsTo relationships
    //  -package-: Namespace of current object being generated; this can be optionally used in place of -type- definitions.
    public sealed class ListRationProject : ListObjectWithCodeDescFolder<RationProject>, IHasDomainSubType<BestmixFormulaProjectType>, IListFormulaProject,
        IHasCustomer, IHasReportCustomer, IHasPermissionVersion, IHasCustomerIdDescription
    {
        #region IHasDomainKey


        /// <summary>
        /// Code is unique only per customer, so the same code can appear under different customers.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code, CustomerId);


        #endregion


        /// <summary>
        /// Security depends on folder, customer and template together; changing any one of them has
        /// to announce SecurityKey again.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);



        #region IHasDisplayValue


        /// <summary>
        /// A CustomerId of -1 marks a project with no specific customer, so the customer part is
        /// left out; with any other id a missing customer leaves only the label.
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => Code + @" - " + DescriptionOrNoDescription +
                                               (CustomerId == -1 ? string.Empty : @" - " + BestmixToken.Field_Customer.TokenTranslatedValue + @" " + Customer?.DescriptionOrNoDescription);

        #endregion



        private string _compositionType;

        // ## Field Attribute
        // The value for this attribute is the name of a BestmixCompositionDisplayType

        [EnumNameField(nameof(CompositionType))]
        public string CompositionTypeName
        {
            get => _compositionType;
            set
            {
                if (String.Equals(_compositionType, value, StringComparison.Ordinal)) return;
                _compositionType = value;

                // CompositionType is read from this name, so it is re-announced whenever the name
                // changes.
                this.NotifyOfPropertyChange(nameof(CompositionType));
                this.NotifyOfPropertyChange(nameof(CompositionTypeName));
            }
        }


        [JsonIgnore]
        public BestmixCompositionDisplayType CompositionType
        {
            // The stored value is the type name; an unknown or null name is resolved by GetByName.
            get => BestmixCompositionDisplayType.GetByName(CompositionTypeName);
            set
            {
                // Comparing before assigning stops a repeated set from raising change
                // notifications a second time.
                if (Equals(CompositionType, value)) return;
                // A null type stores a null name.
                CompositionTypeName = value?.Name;
                this.NotifyOfPropertyChange(nameof(CompositionType));
            }
        }


        private int? _projectTemplateId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the container
        public int? ProjectTemplateId
        {
            get => _projectTemplateId;
            set
            {
                if (Nullable.Equals(_projectTemplateId, value)) return;
                _projectTemplateId = value;

                // The template id is part of the security key, so SecurityKey is re-announced
                // along with the template lookup.
                this.NotifyOfPropertyChange(nameof(SecurityKey));
                this.NotifyOfPropertyChange(nameof(RationProjectTemplate));
                this.NotifyOfPropertyChange(nameof(ProjectTemplateId));
            }
        }


        #region BelongsTo Relationships
        // ## Relationship Get-Only Attribute
        // Retreives the container associated with the Obj object and is not persistent
        [JsonIgnore]
        public ListRationProjectTemplate RationProjectTemplate => GetListObject<ListRationProjectTemplate>(ProjectTemplateId, true);

        #endregion


        private string _locationCode;

        // ## Field Attribute
        public string LocationCode
        {
            get => _locationCode;
            set
            {
                if (String.Equals(_locationCode, value, StringComparison.Ordinal)) return;
                _locationCode = value;

                this.NotifyOfPropertyChange(nameof(LocationCode));
            }
        }


        private string _animalGroupCode;

        // ## Field Attribute
        public string AnimalGroupCode
        {
            get => _animalGroupCode;
            set
            {
                if (String.Equals(_animalGroupCode, value, StringComparison.Ordinal)) return;
                _animalGroupCode = value;

                this.NotifyOfPropertyChange(nameof(AnimalGroupCode));
            }
        }


        private int? _animalTypeId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the container
        public int? AnimalTypeId
        {
            get => _animalTypeId;
            set
            {
                if (Nullable.Equals(_animalTypeId, value)) return;
                _animalTypeId = value;

                this.NotifyOfPropertyChange(nameof(AnimalTypeId));
            }
        }


        private int? _ingredientPricelistId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the container
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (Nullable.Equals(_ingredientPricelistId, value)) return;
                _ingredientPricelistId = value;

                this.NotifyOfPropertyChange(nameof(IngredientPricelistId));
            }
        }




        private double? _batchWeight;

        // ## Field Attribute
        public double? BatchWeight
        {
            get => _batchWeight;
            set
            {
                if (Nullable.Equals(_batchWeight, value)) return;
                _batchWeight = value;

                this.NotifyOfPropertyChange(nameof(BatchWeight));
            }
        }


        private int _customerId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the Customer
        public int CustomerId
        {
            get => _customerId;
            set
            {
                if (_customerId == value) return;
                _customerId = value;

                // CustomerId feeds the keys, both display texts, the customer lookups, the report
                // customer and the permission version, so every one of them is re-announced here.
                this.NotifyOfPropertyChange(nameof(DomainKey));
                this.NotifyOfPropertyChange(nameof(SecurityKey));

                this.NotifyOfPropertyChange(nameof(DisplayValue));
                this.NotifyOfPropertyChange(nameof(ListViewDisplayValue));

                this.NotifyOfPropertyChange(nameof(Customer));
                this.NotifyOfPropertyChange(nameof(CustomerDescription));

                this.NotifyOfPropertyChange(nameof(CustomerForReport));

                this.NotifyOfPropertyChange(nameof(CustomerPermissionVersionName));
                this.NotifyOfPropertyChange(nameof(CustomerPermissionVersion));
                this.NotifyOfPropertyChange(nameof(PermissionVersionName));

                // CustomerId is announced last, after all the values derived from it.
                this.NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        #region BelongsTo Relationships
        // ## Relationship Get-Only Attribute
        // Retreives the Customer object associated with the Obj object and is not persistent
        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);
        #endregion

        // ## Field Attribute
        [JsonIgnore]
        public string CustomerDescription => CustomerId == -1
                ? string.Empty
                : Customer?.DescriptionOrNoDescription ?? string.Empty;

        /// <summary>
        /// The short list text shows the customer in brackets and leaves it out when CustomerId is
        /// -1.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => Code + @" - " + DescriptionOrNoDescription +
                                                       (CustomerId == -1 ? string.Empty : @" (" + Customer?.DescriptionOrNoDescription + @")");

        private int? _reportCustomerId;

        // ## Foreign Key (BelongsTo)
        // Attribute has the ID number of the Customer
        public int? ReportCustomerId
        {
            get => _reportCustomerId;
            set
            {
                if (Nullable.Equals(_reportCustomerId, value)) return;
                _reportCustomerId = value;

                // The report customer takes precedence in CustomerForReport, so that value is
                // re-announced too.
                this.NotifyOfPropertyChange(nameof(ReportCustomer));
                this.NotifyOfPropertyChange(nameof(CustomerForReport));

                this.NotifyOfPropertyChange(nameof(ReportCustomerId));
            }
        }

        #region BelongsTo Relationships
        // ## Relationship Get-Only Attribute
        // Retreives the Customer object associated with the Obj object and is not persistent
        [JsonIgnore]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId, true);
        #endregion

        // ## Field Attribute
        // Returns the Customer that should be used as customer in report
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);






        private string _domainSubType;

        // ## Field Attribute
        // The value for this attribute is the word representation of the value represented by the NorrorelEnums.Number method
        [EnumNameField(nameof(DomainSubType))]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get => _domainSubType;
            set
            {
                if (string.Equals(_domainSubType, value, StringComparison.Ordinal)) return;
                _domainSubType = value;

                // DomainSubType and ProjectType are both resolved from this one name, so both are
                // re-announced.
                this.NotifyOfPropertyChange(nameof(DomainSubType));
                this.NotifyOfPropertyChange(nameof(ProjectType));

                this.NotifyOfPropertyChange(nameof(DomainSubTypeName));
            }
        }




        [JsonIgnore]
        public NorrorelDomainSubType DomainSubType => NorrorelDomainSubType.GetByName(DomainSubTypeName);





        /// <summary>
        /// Resolves the same stored name as DomainSubType, but as the formula project type.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaProjectType ProjectType => BestmixFormulaProjectType.GetByName(DomainSubTypeName);




        #region IHasPermissionVersion




        [JsonIgnore]
        public string CustomerPermissionVersionName
        {
            get
            {
                // 0 gives no permission version, -1 gives the general version, and any other id
                // gives the customer version.
                switch (CustomerId)
                {
                    case 0:
                        return null;
                    case -1:
                        return HasCustomerPermissionVersion.General.Name;
                    default:
                        return HasCustomerPermissionVersion.Customer.Name;
                }
            }
        }

        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;
        #endregion



    }
}
