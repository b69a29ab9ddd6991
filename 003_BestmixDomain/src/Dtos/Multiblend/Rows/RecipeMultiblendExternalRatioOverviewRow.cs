/*
 * Represents one external ratio constraint as a bindable overview row whose identity is the pair
 * of Id and ConstraintTypeName, from which DomainKey, ConstraintTypedId and the constraint type
 * are all derived. Each setter returns early when the value is unchanged and otherwise raises
 * change notices both for itself and for every derived property that reads it, so bound views
 * refresh computed columns. Typed properties such as ConstraintType and the row colors are stored
 * only as names, and their typed forms are excluded from JSON. A row is filled either by
 * deserialization or from an ExternalConstraint.
 */
using System;
using System.ComponentModel;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

using Newtonsoft.Json;


namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendExternalRatioOverviewRow : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId
    {
        /// <summary>
        /// Parameterless constructor for JSON deserialization; Newtonsoft fills the public settable
        /// properties afterwards.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendExternalRatioOverviewRow()
        {
        }

        public RecipeMultiblendExternalRatioOverviewRow(ExternalConstraint externalConstraint)
        {
            // Id is set first and SetFormulaProjectExternalMaterialConstraint then supplies
            // ConstraintTypeName, so DomainKey is complete only after both steps.
            Id = externalConstraint.Id;
            SetFormulaProjectExternalMaterialConstraint(externalConstraint);
        }


        /// <summary>
        /// Backing fields hold only raw values; every typed or composed property is computed from
        /// them on each read.
        /// </summary>
        private int _id;
        private string _constraintTypeName;
        private string _code;
        private string _description;
        private string _descriptionOrNoDescription;
        private string _extendedDescription;
        private string _constraintDomainKey;
        private string _error;
        private string _rowColorName;
        private string _alternateRowColorName;

        /// <summary>
        /// Returns a pseudo-unique key, whereby duplicate keys can popup in certain circumstances
        /// </summary>
        [JsonIgnore]
        public string DomainKey { get { return CreateDomainKey(Id, ConstraintTypeName); } }

        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                // DomainKey and ConstraintTypedId are computed from Id, so they are notified too;
                // AutomationId is not, since it does not read Id.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ConstraintTypedId");
                NotifyOfPropertyChange("Id");
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string ConstraintTypeName
        {
            get { return _constraintTypeName; }
            set
            {
                // Ordinal comparison treats two nulls as equal, so reassigning the same name, null
                // included, raises no notices.
                if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                    return;
                _constraintTypeName = value;
                // DomainKey, ConstraintType, ConstraintTypedId and AutomationId all read the type
                // name.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("ConstraintType");
                NotifyOfPropertyChange("ConstraintTypedId");
                NotifyOfPropertyChange("AutomationId");
                NotifyOfPropertyChange("ConstraintTypeName");
            }
        }

        [JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType ConstraintType
        {
            // A null name reads as AmountMain; any other name is looked up through GetByName.
            get { return ConstraintTypeName == null ? BestmixFormulaExtraMaterialConstraintType.AmountMain : BestmixFormulaExtraMaterialConstraintType.GetByName(ConstraintTypeName); }
            set
            {
                // The comparison is against the derived value, so assigning AmountMain while the
                // name is null matches and returns early, leaving the name null.
                if (Equals(ConstraintType, value))
                    return;
                // Assigning null stores a null name, which then reads back as AmountMain.
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange("ConstraintType");
            }
        }

        [JsonIgnore]
        public NorrorelTypedId ConstraintTypedId { get { return NorrorelTypedId.Create(ConstraintTypeName, Id); } }

        [JsonIgnore]
        public NorrorelTranslateToken ConstraintDetailHeader { get { return NorrorelTranslateToken.FromText(Code + " - " + DescriptionOrNoDescription); } }

        /// <summary>
        /// Copies code, texts, type name and the source's DomainKey from the constraint and returns
        /// this row; a null constraint leaves the row untouched, and Id is not copied here.
        /// </summary>
        private RecipeMultiblendExternalRatioOverviewRow SetFormulaProjectExternalMaterialConstraint(ExternalConstraint externalConstraint)
        {
            if (externalConstraint != null)
            {
                var constraintDetail = externalConstraint;
                Code = constraintDetail.Code;
                Description = constraintDetail.DescriptionText;
                DescriptionOrNoDescription = constraintDetail.DescriptionOrNoDescription;
                ExtendedDescription = constraintDetail.ExtendedDescriptionText;
                // Setting the type name here also raises the DomainKey, ConstraintTypedId and
                // AutomationId notices.
                ConstraintTypeName = constraintDetail.ExtraConstraintType.Name;
                // The source constraint's own key is kept apart from this row's DomainKey and
                // feeds only AutomationId.
                ConstraintDomainKey = externalConstraint?.DomainKey;
            }
            return this;
        }

        /// <summary>
        /// Constraint code 
        /// </summary>
        public string Code
        {
            get { return _code; }
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;
                _code = value;
                NotifyOfPropertyChange("ConstraintDetailHeader");
                NotifyOfPropertyChange("Code");
            }
        }

        /// <summary>
        /// Deliver the descriptive text for the constraint
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public string DescriptionOrNoDescription
        {
            get { return _descriptionOrNoDescription; }
            set
            {
                if (string.Equals(_descriptionOrNoDescription, value, StringComparison.Ordinal))
                    return;
                _descriptionOrNoDescription = value;
                NotifyOfPropertyChange("ConstraintDetailHeader");
                NotifyOfPropertyChange("DescriptionOrNoDescription");
            }
        }

        /// <summary>
        /// Deliver the descriptive text for the constraint
        /// </summary>
        public string ExtendedDescription
        {
            get { return _extendedDescription; }
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
                    return;
                _extendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        public string ConstraintDomainKey
        {
            get { return _constraintDomainKey; }
            set
            {
                if (string.Equals(_constraintDomainKey, value, StringComparison.Ordinal))
                    return;
                _constraintDomainKey = value;
                NotifyOfPropertyChange("AutomationId");
                NotifyOfPropertyChange("ConstraintDomainKey");
            }
        }

        #region Implementation of IDataErrorInfo
        /// <summary>
        /// Row-level error text, excluded from JSON, so it is not carried through serialization.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return _error; }
            set
            {
                if (string.Equals(_error, value, StringComparison.Ordinal))
                    return;
                _error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        [JsonIgnore]
        public string this[string columnName] { get { return null; } }
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the translated text of the token, which raises the Error notice when it
            // differs.
            Error = message.TokenTranslatedValue;
        }
        #endregion

        /// <summary>
        /// Color for the row in the info part of the row
        /// </summary>
        public string RowColorName
        {
            get { return _rowColorName; }
            set
            {
                if (string.Equals(_rowColorName, value, StringComparison.Ordinal))
                    return;
                _rowColorName = value;
                NotifyOfPropertyChange("RowColor");
                NotifyOfPropertyChange("RowColorName");
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            // Resolved from the stored name on each read.
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                // Compares with the color resolved from the current name, so an equal color causes
                // no change.
                if (Equals(RowColor, value))
                    return;
                // A null color clears the name.
                RowColorName = value?.Name;
                NotifyOfPropertyChange("RowColor");
            }
        }

        /// <summary>
        /// Color for the alternate row
        /// </summary>
        public string AlternateRowColorName
        {
            get { return _alternateRowColorName; }
            set
            {
                if (string.Equals(_alternateRowColorName, value, StringComparison.Ordinal))
                    return;
                _alternateRowColorName = value;
                NotifyOfPropertyChange("AlternateRowColor");
                NotifyOfPropertyChange("AlternateRowColorName");
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            // Same name-based lookup as RowColor, kept separately for alternating rows.
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value))
                    return;
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }

        public override string ToString()
        {
            // Formats the typed id and the code joined by " - ".
            return $"{ConstraintTypedId} - {Code}";
        }

        /// <summary>
        /// Built from the type name and the source constraint's key, not from Id, which is why only
        /// the ConstraintTypeName and ConstraintDomainKey setters notify it.
        /// </summary>
        public string AutomationId { get { return AutomationIdHelper.GetAutomationIdForDataRow(ConstraintTypeName, ConstraintDomainKey); } }
    }
}
