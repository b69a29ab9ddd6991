/*
 * Holds one sample as a list object: nullable ids, dates and names that are serialized to JSON,
 * plus derived properties excluded from JSON. The derived properties resolve ids through
 * GetListObject and names through GetByName, and they build display strings from the sample's Code
 * and its customer and lab. Every setter returns early when the value is unchanged. Otherwise it
 * stores the value and raises change notifications for each derived property that reads it, and it
 * raises the stored property last. CustomerId drives the most dependents: the security key, the
 * permission version and both display strings.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// The class which is used for Samples
    /// </summary>
    public sealed class ListSample : ListObjectWithCodeDescFolder<Sample>, IHasCustomer, IHasCustomerId, IHasPermissionVersion
    {
        #region private fields

        private int? mAdvisorId;
        private double? mDryMatterValue;
        private string mAnalysisBaseName;
        private int? mCustomerId;
        private int? mIngredientId;
        private int? mLabId;
        private string mLabReference;
        private DateTime? mSamplingDate;
        private string mRemark;
        private string mStatusName;
        private DateTime? mReportDate;
        private DateTime? mLabArrivalDate;
        private DateTime? mLastImportDate;

        #endregion

        #region JsonProperties

        /// <summary>
        /// The domain key depends only on Code. It is derived, so it is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
            => CreateDomainKey(Code);

        /// <summary>
        /// The security key combines the folder with the customer, which is why the CustomerId
        /// setter also notifies SecurityKey.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
            => CreateSecurityKey(FolderId, CustomerId);

        /// <summary>
        /// The id of the Advisor
        /// </summary>
        public int? AdvisorId
        {
            get => mAdvisorId;
            set
            {
                // Nullable equality treats two nulls as equal, so assigning null over null raises
                // no notifications.
                if (mAdvisorId == value)
                {
                    return;
                }

                mAdvisorId = value;

                // Advisor and AdvisorCode are looked up from AdvisorId on each read, so bindings
                // to them must be told that the id changed.
                NotifyOfPropertyChange(() => Advisor);
                NotifyOfPropertyChange(() => AdvisorCode);
                NotifyOfPropertyChange(() => AdvisorId);
            }
        }

        /// <summary>
        /// The Advisor
        /// </summary>
        [JsonIgnore]
        public ListUser Advisor
            => GetListObject<ListUser>(AdvisorId);

        /// <summary>
        /// The code of the Advisor
        /// </summary>
        [JsonIgnore]
        public string AdvisorCode
            => Advisor?.Code;

        /// <summary>
        /// The dry matter value of the sample
        /// </summary>
        public double? DryMatterValue
        {
            get => mDryMatterValue;
            set
            {
                if (mDryMatterValue == value)
                {
                    return;
                }

                mDryMatterValue = value;

                NotifyOfPropertyChange(() => DryMatterValue);
            }
        }

        /// <summary>
        /// The name of the analysis base
        /// </summary>
        public string AnalysisBaseName
        {
            get => mAnalysisBaseName;
            set
            {
                // Equality is decided by EqualsIgnoreCase. When it reports a match, the new text
                // is not stored and nothing is notified.
                if (mAnalysisBaseName.EqualsIgnoreCase(value))
                {
                    return;
                }

                mAnalysisBaseName = value;

                // AnalysisBase is looked up by name on every read, so it becomes stale for
                // bindings unless it is notified with the name.
                NotifyOfPropertyChange(() => AnalysisBase);
                NotifyOfPropertyChange(() => AnalysisBaseName);
            }
        }

        /// <summary>
        /// The analysis base
        /// </summary>
        [JsonIgnore]
        public BestmixAnalysisBase AnalysisBase
            => BestmixAnalysisBase.GetByName(AnalysisBaseName);

        /// <summary>
        /// The id of the Customer
        /// </summary>
        public int? CustomerId
        {
            get => mCustomerId;
            set
            {
                if (mCustomerId == value)
                {
                    return;
                }

                // The order below notifies the dependents first and CustomerId itself last, as the
                // other setters in this file do.
                mCustomerId = value;

                NotifyOfPropertyChange(() => SecurityKey);
                // The explicit interface property cannot be named through the lambda form, so it
                // is notified by its fully qualified name as a string.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasCustomerId.CustomerId");
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => DisplayValue);
                // CustomerPermissionVersionName maps CustomerId as follows: 0 gives null, -1 gives
                // General, and any other value gives Customer. Null also gives Customer, because
                // the lifted comparisons null != 0 and null != -1 are both true.
                NotifyOfPropertyChange(() => CustomerPermissionVersionName);
                NotifyOfPropertyChange(() => CustomerPermissionVersion);
                NotifyOfPropertyChange(() => PermissionVersionName);
                NotifyOfPropertyChange(() => CustomerId);
            }
        }

        /// <summary>
        /// The id of the Customer
        /// </summary>
        [JsonIgnore]
        int IHasCustomerId.CustomerId
        {
            // Interface callers get a non-nullable id, so a missing customer appears to them as 0.
            get => CustomerId ?? 0;
            set
            {
                // Assigning the value that the getter already returns does nothing. For example,
                // with CustomerId null, assigning 0 through the interface is accepted silently.
                if ((this as IHasCustomerId).CustomerId == value)
                {
                    return;
                }

                // Any other value throws, so the customer can only be changed through the nullable
                // CustomerId property.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The Customer
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer
            => GetListObject<ListCustomer>(CustomerId);

        /// <summary>
        /// The id of the Ingredient
        /// </summary>
        public int? IngredientId
        {
            get => mIngredientId;
            set
            {
                if (mIngredientId == value)
                {
                    return;
                }

                mIngredientId = value;

                NotifyOfPropertyChange(() => Ingredient);
                NotifyOfPropertyChange(() => IngredientId);
            }
        }

        /// <summary>
        /// The Ingredient
        /// </summary>
        [JsonIgnore]
        public ListIngredient Ingredient
            => GetListObject<ListIngredient>(IngredientId);

        /// <summary>
        /// The id of the lab
        /// </summary>
        public int? LabId
        {
            get => mLabId;
            set
            {
                if (mLabId == value)
                {
                    return;
                }

                // A lab change affects the resolved Lab and also LabDescription. LabDescription is
                // empty when LabId is -1 and flows into ListViewDisplayValue.
                mLabId = value;

                NotifyOfPropertyChange(() => Lab);
                NotifyOfPropertyChange(() => LabDescription);
                // ListViewDisplayValue has the form "Code - description |  lab description",
                // followed by " (customer description)" unless CustomerId is -1.
                NotifyOfPropertyChange(() => ListViewDisplayValue);
                NotifyOfPropertyChange(() => LabId);
            }
        }

        /// <summary>
        /// The lab
        /// </summary>
        [JsonIgnore]
        public ListLab Lab
            => GetListObject<ListLab>(LabId);

        /// <summary>
        /// The description of the Lab
        /// </summary>
        [JsonIgnore]
        public string LabDescription
            => LabId != -1 ? (Lab?.DescriptionOrNoDescription ?? "") : "";

        /// <summary>
        /// The lab reference of the sample
        /// </summary>
        public string LabReference
        {
            get => mLabReference;
            set
            {
                if (mLabReference.EqualsIgnoreCase(value))
                {
                    return;
                }

                mLabReference = value;

                NotifyOfPropertyChange(() => LabReference);
            }
        }

        /// <summary>
        /// The date when the sample was taken
        /// </summary>
        public DateTime? SamplingDate
        {
            get => mSamplingDate;
            set
            {
                if (mSamplingDate == value)
                {
                    return;
                }

                mSamplingDate = value;

                NotifyOfPropertyChange(() => SamplingDate);
            }
        }

        /// <summary>
        /// The remark of the sample
        /// </summary>
        public string Remark
        {
            get => mRemark;
            set
            {
                if (mRemark.EqualsIgnoreCase(value))
                {
                    return;
                }

                mRemark = value;

                // MemoFirstLine returns Remark unchanged when it has no '\n' and null when Remark
                // is null. Otherwise it cuts at the first '\r' if one exists, else at the first
                // '\n'. For example, "ab\r\ncd" becomes "ab".
                NotifyOfPropertyChange(() => MemoFirstLine);
                NotifyOfPropertyChange(() => Remark);
            }
        }

        /// <summary>
        /// The first line of the remark
        /// </summary>
        [JsonIgnore]
        public string MemoFirstLine => Remark?.Contains("\n") ?? false
            ? Remark.Substring(0, Remark.Contains("\r") ? Remark.IndexOf('\r') : Remark.IndexOf('\n'))
            : Remark;

        /// <summary>
        /// The name of the status of the sample
        /// </summary>
        public string StatusName
        {
            get => mStatusName;
            set
            {
                if (mStatusName.EqualsIgnoreCase(value))
                {
                    return;
                }

                mStatusName = value;

                // Status is resolved from StatusName on every read, so both are notified together.
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => StatusName);
            }
        }

        /// <summary>
        /// The status of the Sample
        /// </summary>
        [JsonIgnore]
        public BestmixSampleStatus Status
            => BestmixSampleStatus.GetByName(StatusName);

        /// <summary>
        /// The date of the report of the sample
        /// </summary>
        public DateTime? ReportDate
        {
            get => mReportDate;
            set
            {
                if (mReportDate == value)
                {
                    return;
                }

                mReportDate = value;

                NotifyOfPropertyChange(() => ReportDate);
            }
        }

        /// <summary>
        /// The date when the sample was received by the lab
        /// </summary>
        public DateTime? LabArrivalDate
        {
            get => mLabArrivalDate;
            set
            {
                if (mLabArrivalDate == value)
                {
                    return;
                }

                mLabArrivalDate = value;

                NotifyOfPropertyChange(() => LabArrivalDate);
            }
        }

        /// <summary>
        /// The last date when the sample was imported
        /// </summary>
        public DateTime? LastImportDate
        {
            get => mLastImportDate;
            set
            {
                if (mLastImportDate == value)
                {
                    return;
                }

                mLastImportDate = value;

                NotifyOfPropertyChange(() => LastImportDate);
            }
        }

        #endregion JsonProperties

        #region JsonIgnoreProperties

        /// <summary>
        /// The value for list views
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue
            => $"{Code} - {DescriptionOrNoDescription} |  {LabDescription}" + ((CustomerId == -1 ? "" : " (" + Customer?.DescriptionOrNoDescription + ")"));

        /// <summary>
        /// The name of the permission version
        /// </summary>
        [JsonIgnore]
        public string CustomerPermissionVersionName
            => CustomerId != 0 ? (CustomerId != -1 ? NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.Customer : NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.General).Name : null;

        /// <summary>
        /// The permission version
        /// </summary>
        [JsonIgnore]
        public NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion CustomerPermissionVersion
            => NorrorelEnums.PermissionVersions.HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        /// <summary>
        /// The name of the permission version
        /// </summary>
        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersionName;

        /// <summary>
        /// The value of the entity for UI
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // lResult is the separator for string.Join below, so the two parts are joined with
                // nothing between them.
                string lResult = string.Empty;

                var lValues = new string[2];

                // The first part is always present, even when Code is empty.
                lValues[0] = Code + " - " + DescriptionOrNoDescription;
                // The customer part is left empty when CustomerId is -1 or when the customer's
                // description is null or empty. Otherwise it is " - ", then the translated
                // customer label, a space and the description.
                lValues[1] = CustomerId == -1 || string.IsNullOrEmpty(Customer?.DescriptionOrNoDescription)
                    ? string.Empty
                    : " - " + BestmixToken.Field_Customer.TokenTranslatedValue + " " + Customer?.DescriptionOrNoDescription;


                // Code "S1" with description "Grass" and a customer described as "Farm" gives "S1
                // - Grass - <translated label> Farm". Without a customer it gives "S1 - Grass".
                return string.Join(lResult, lValues);
            }
        }

        #endregion JsonIgnoreProperties
    }
}
