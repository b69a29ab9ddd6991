using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Newtonsoft.Json;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects.Packaging;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain;
using Norrorel.Framework.ListObjects;

// ReSharper disable once CheckNamespace
namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    /// <summary>
    /// A formula packaging row. Represents a flat row in the packaging hierarchical tree.
    /// </summary>
    public sealed class PackagingRow : OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem, INorrorelErrorInfo, IDataErrorInfo, IHasAutomationId
    {
        #region Id

        private int _id;

        /// <summary>   Gets or sets the identifier. </summary>
        ///
        /// <value> The identifier. </value>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                // Every lookup below uses Id, so changing it re-announces all material and group
                // fields and the automation id.
                _id = value; //set new value
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(PackagingMaterial));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(MaterialMeasure));
                NotifyOfPropertyChange(nameof(MaterialStatus));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(PackagingGroup));
                NotifyOfPropertyChange(nameof(Id));
            }
        }
        #endregion Id

        #region MaterialTypeName

        private string _materialType;

        /// <summary>   Gets or sets the name of the material type. </summary>
        ///
        /// <value> The name of the material type. </value>
        [DomainKeyField(2)]
        [ProtectedField]
        [RequiredField]
        public string MaterialTypeName
        {
            get => _materialType;
            set
            {
                // Ordinal comparison, so a change of letter case counts as a new type name.
                if (string.Equals(_materialType, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The type name decides whether Id is read as a material or as a group, so every
                // derived field is re-announced.
                _materialType = value; //set new value
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(IsPackagingMaterial));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(MaterialMeasure));
                NotifyOfPropertyChange(nameof(MaterialStatus));
                NotifyOfPropertyChange(nameof(PackagingMaterial));
                NotifyOfPropertyChange(nameof(IsPackagingGroup));
                NotifyOfPropertyChange(nameof(PackagingGroup));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }
        #endregion MaterialTypeName

        #region Type
        /// <summary>   Gets the material typed id. </summary>
        ///
        /// <value> The material typed id. </value>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>   Gets the Type property. </summary>
        ///
        /// <value> The Type property. </value>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>   Gets a value indicating whether this object is packaging material. </summary>
        ///
        /// <value> True if this object is packaging material, false if not. </value>
        [JsonIgnore]
        public bool IsPackagingMaterial => DomainTypeHelper.IsPackagingMaterial(MaterialTypeName);
        /// <summary>   Gets a value indicating whether this object is packaging group. </summary>
        ///
        /// <value> True if this object is packaging group, false if not. </value>
        [JsonIgnore]
        public bool IsPackagingGroup => DomainTypeHelper.IsPackagingGroup(MaterialTypeName);
        #endregion Type

        #region MaterialCode

        /// <summary>   Gets the code of the packaging material or packaging group. </summary>
        ///
        /// <value> The material code. </value>
        [JsonIgnore]
        public string MaterialCode => IsPackagingMaterial
            ? PackagingMaterial?.Code
            : PackagingGroup?.Code;

        [JsonIgnore]
        public MultiLanguageTextDto MaterialDescription => IsPackagingMaterial
            ? PackagingMaterial?.Description
            : PackagingGroup?.Description;

        [JsonIgnore]
        public MultiLanguageTextDto MaterialExtendedDescription => IsPackagingMaterial
            ? PackagingMaterial?.ExtendedDescription
            : PackagingGroup?.ExtendedDescription;

        /// <summary>
        /// Only materials have a measure; a group row always shows none.
        /// </summary>
        [JsonIgnore]
        public MultiLanguageTextDto MaterialMeasure => IsPackagingMaterial
            ? PackagingMaterial?.Measure?.Description
            : null;

        [JsonIgnore]
        public MultiLanguageTextDto MaterialStatus => IsPackagingMaterial
            ? PackagingMaterial?.Status?.Description
            : null;

        /// <summary>
        /// Null unless the type name marks a material, so a group id is never looked up as a
        /// material.
        /// </summary>
        [JsonIgnore]
        public ListPackagingMaterial PackagingMaterial => IsPackagingMaterial
            ? GetListObject<ListPackagingMaterial>(Id)
            : null;

        /// <summary>
        /// Null unless the type name marks a group.
        /// </summary>
        [JsonIgnore]
        public ListPackagingGroup PackagingGroup => IsPackagingGroup
            ? GetListObject<ListPackagingGroup>(Id)
            : null;
        #endregion MaterialCode

        #region Image

        private NorrorelImage _image;

        /// <summary>   Gets or sets the image. </summary>
        ///
        /// <value> The image. </value>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value; //set new value
                NotifyOfPropertyChange(nameof(Image));
            }
        }
        #endregion Image

        #region PackagingValue

        private PackagingValue _packagingValue;

        /// <summary>   Gets or sets the packaging value. </summary>
        ///
        /// <value> The packaging value. </value>
        public PackagingValue PackagingValue
        {
            get => _packagingValue;
            set
            {
                if (Equals(_packagingValue, value))
                {
                    return;
                }

                _packagingValue = value; //set new value
                NotifyOfPropertyChange(nameof(PackagingValue));
            }
        }
        #endregion PackagingValue
        #region HierarchicalKey

        private string _hierarchicalKey;

        /// <summary>   Gets or sets the hierarchical kay. </summary>
        ///
        /// <value> The hierarchical kay. </value>
        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                if (string.Equals(_hierarchicalKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hierarchicalKey = value; //set new value
                NotifyOfPropertyChange(nameof(HierarchicalKey));
            }
        }
        #endregion

        #region ParentHierarchicalKey

        private string _parentHierarchicalKey;

        /// <summary>   Gets or sets the parent hierarchical key. </summary>
        ///
        /// <value> The parent hierarchical key. </value>
        public string ParentHierarchicalKey
        {
            get => _parentHierarchicalKey;
            set
            {
                if (string.Equals(_parentHierarchicalKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Whether the row is top level decides which quantity is read, so quantity, totals
                // and the read-only flag all change with it.
                _parentHierarchicalKey = value; //set new value
                NotifyOfPropertyChange(nameof(IsTopLevel));
                NotifyOfPropertyChange(nameof(IsNotTopLevel));
                NotifyOfPropertyChange(nameof(IsQuantityReadOnly));
                NotifyOfPropertyChange(nameof(Quantity));
                NotifyOfPropertyChange(nameof(TotalWeight));
                NotifyOfPropertyChange(nameof(TotalPrice));
                NotifyOfPropertyChange(nameof(ParentHierarchicalKey));
            }
        }

        /// <summary>
        /// A null parent key marks a root row; an empty string does not count as null here.
        /// </summary>
        [JsonIgnore]
        public bool IsTopLevel => ParentHierarchicalKey == null;

        [JsonIgnore]
        public bool IsNotTopLevel => !IsTopLevel;
        #endregion

        #region Quantity

        private double? _quantity;

        /// <summary> Gets or sets the quantity. </summary>
        /// <remarks>
        /// The quantity has two meanings. For the top level row the quantity represents
        /// the Amount of times the packaging should be used. So 10 times for example.
        /// For a row under a packaging group, the material quantity represents the amound of
        /// material used for the packaging
        /// </remarks>
        ///
        /// <value> The quantity. </value>
        public double? Quantity
        {
            // A root row shows its own use count; a row under a group shows the material quantity
            // instead.
            get => IsTopLevel 
                ? _quantity
                : PackagingMaterialQuantity;
            set
            {
                // Compares against the stored count, not the value the getter returns, which
                // differs for rows under a group.
                if (Equals(_quantity, value))
                {
                    return;
                }

                // The stored count is written even on rows that are not top level, where the
                // getter does not show it.
                _quantity = value; //set new value
                NotifyOfPropertyChange(nameof(TotalWeight));
                NotifyOfPropertyChange(nameof(TotalPrice));
                NotifyOfPropertyChange(nameof(Quantity));
                // Copied into PackagingValue last, so PackagingValue must already be set before a
                // quantity is assigned.
                PackagingValue.Quantity = value;
            }
        }

        private double? _packagingMaterialQuantity;

        /// <summary>
        /// The material quantity. This one is used when the material is used in a packaging
        /// </summary>
        public double? PackagingMaterialQuantity
        {
            get => _packagingMaterialQuantity;
            set
            {
                if (Equals(_packagingMaterialQuantity, value))
                {
                    return;
                }

                // The quantity of a row under a group comes from this field, so Quantity and both
                // totals are re-announced.
                _packagingMaterialQuantity = value; //set new value
                NotifyOfPropertyChange(nameof(Quantity));
                NotifyOfPropertyChange(nameof(TotalWeight));
                NotifyOfPropertyChange(nameof(TotalPrice));
                NotifyOfPropertyChange(nameof(PackagingMaterialQuantity));
            }
        }
        #endregion

        #region MaterialWeight

        private double? _materialWeight;

        /// <summary>   Gets or sets the weight of the material. </summary>
        ///
        /// <value> The weight of the material. </value>
        public double? MaterialWeight
        {
            get => _materialWeight;
            set
            {
                if (Equals(_materialWeight, value))
                {
                    return;
                }

                // Only the weight total uses the weight; the price total is left as it is.
                _materialWeight = value; //set new value
                NotifyOfPropertyChange(nameof(TotalWeight));
                NotifyOfPropertyChange(nameof(MaterialWeight));
            }
        }
        #endregion MaterialWeight
        #region TotalWeight

        /// <summary>   Gets the total weight. </summary>
        ///
        /// <value> The total weight. </value>
        public double? TotalWeight => Quantity * MaterialWeight;
        #endregion TotalWeight

        #region MaterialPrice

        private double? _materialPrice;

        /// <summary>   Gets or sets the price of the material. </summary>
        ///
        /// <value> The price of the material. </value>
        public double? MaterialPrice
        {
            get => _materialPrice;
            set
            {
                if (Equals(_materialPrice, value))
                {
                    return;
                }

                // Only the price total uses the price.
                _materialPrice = value; //set new value
                NotifyOfPropertyChange(nameof(TotalPrice));
                NotifyOfPropertyChange(nameof(MaterialPrice));
            }
        }
        #endregion MaterialPrice
        #region TotalPrice

        /// <summary>   Gets the total price. </summary>
        ///
        /// <value> The total price. </value>
        public double? TotalPrice => Quantity * MaterialPrice;
        #endregion TotalPrice
        #region IsQuantityReadOnly

        /// <summary>   Gets a value indicating whether the is material quantity read only property. </summary>
        ///
        /// <value> True if the is material quantity read only property, false if not. </value>
        [JsonIgnore]
        public bool IsQuantityReadOnly => IsNotTopLevel;
        #endregion IsQuantityReadOnly

        #region Error

        private string _error;

        /// <summary>   Gets or sets the error. </summary>
        ///
        /// <value> The error. </value>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                // A non-empty error marks the whole row as being in error.
                _error = value; //set new value
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>   Gets the error string for the current column if when not empty then row is on error mode. </summary>
        ///
        /// <param name="columnName">   Name of the column. </param>
        ///
        /// <value> The <see cref="string" />. </value>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>   Sets the entity error. </summary>
        ///
        /// <param name="message">  The message. </param>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the already translated text, so the error shows in the language chosen when
            // it is set.
            Error = message.TokenTranslatedValue;
        }
        #endregion Error

        #region AutomationId

        /// <summary>   Gets the name of the automation. </summary>
        ///
        /// <value> The name of the automation. </value>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(
            MaterialType.Name, GetDomainKeyFromMaterial());

        /// <summary>
        /// A row that is neither a material nor a group gets an empty key instead of a lookup.
        /// </summary>
        private string GetDomainKeyFromMaterial()
        {
            if (IsPackagingMaterial)
            {
                // A material that the lookup by Id does not find gives an empty key.
                return PackagingMaterial?.DomainKey ?? string.Empty;
            }

            if (IsPackagingGroup)
            {
                return PackagingGroup?.DomainKey ?? string.Empty;
            }

            return string.Empty;
        }
        #endregion
    }
}
