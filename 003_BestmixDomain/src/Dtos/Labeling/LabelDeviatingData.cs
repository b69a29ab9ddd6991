namespace Bestmix.Domain.Dtos.Labeling
{
    using System;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Blobs.Common;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain.Blobs.Labels;
    using Bestmix.Domain.DomainObjects;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.Dtos.Labeling.ExportData;

    /// <summary>
    /// <c>LabelDeviatingData</c> data used in labels.
    /// </summary>
    public class LabelDeviatingData : OverwritableObjectWithListObjects, IMetaModelObject
    {
        private string code;
        private LabelLocaleValues description;
        private LabelLocaleValues extendedDescription;
        private string mainLanguageCode;
        private int? version;
        private SiteExportData siteData;
        private CustomerExportData customerData;
        private LabelDefinitionData labelDefinitionData;
        private LabelPrintSettings printSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDeviatingData" /> class.
        /// </summary>
        public LabelDeviatingData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDeviatingData" /> class.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <param name="product">The product.</param>
        /// <param name="printSettings">The print settings.</param>
        /// <param name="mainLanguage">The main language.</param>
        public LabelDeviatingData(Label label, Product product, LabelPrintSettings printSettings, DataLanguage mainLanguage)
        {
            // The product's label code wins, then the label's code, then the product code. For
            // example, if the product has no label code and the label is null, the product code is
            // used.
            this.Code = product.LabelCode ?? label?.Code ?? product.Code;
            // A null label falls back to the product texts. printSettings must not be null,
            // because it converts both descriptions.
            this.Description = new LabelLocaleValues(printSettings.CreateMultiLanguage(label?.Description ?? product.Description));
            this.ExtendedDescription = new LabelLocaleValues(printSettings.CreateMultiLanguage(label?.ExtendedDescription ?? product.ExtendedDescription));
            // Version stays null when there is no label, so a null here can mean the data came
            // from the product alone.
            this.Version = label?.Version;
            this.PrintSettings = printSettings;
            // mainLanguage is dereferenced without a check, so it must not be null.
            this.MainLanguageCode = mainLanguage.Code;
        }

        /// <summary>
        /// Gets or sets the label code.
        /// </summary>
        /// <value>
        /// The label code.
        /// </value>
        public string Code
        {
            get
            {
                return this.code;
            }

            set
            {
                // Ordinal comparison: a different letter case counts as a new code and raises a
                // change notification.
                if (string.Equals(this.code, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.code = value;
                this.NotifyOfPropertyChange(nameof(this.Code));
            }
        }

        /// <summary>
        /// Gets or sets the description locale value.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public LabelLocaleValues Description
        {
            get
            {
                return this.description;
            }

            set
            {
                if (Equals(this.description, value))
                {
                    return;
                }

                this.description = value;
                this.NotifyOfPropertyChange(nameof(this.Description));
            }
        }

        /// <summary>
        /// Gets or sets the extended description locale value.
        /// </summary>
        /// <value>
        /// The extended description.
        /// </value>
        public LabelLocaleValues ExtendedDescription
        {
            get
            {
                return this.extendedDescription;
            }

            set
            {
                if (Equals(this.extendedDescription, value))
                {
                    return;
                }

                this.extendedDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ExtendedDescription));
            }
        }

        /// <summary>
        /// Gets or sets the main language code.
        /// </summary>
        /// <value>
        /// The main language code.
        /// </value>
        public string MainLanguageCode
        {
            get
            {
                return this.mainLanguageCode;
            }

            set
            {
                if (string.Equals(this.mainLanguageCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.mainLanguageCode = value;
                this.NotifyOfPropertyChange(nameof(this.MainLanguageCode));
            }
        }

        /// <summary>
        /// Gets or sets the label version.
        /// </summary>
        /// <value>
        /// The label version.
        /// </value>
        public int? Version
        {
            get
            {
                return this.version;
            }

            set
            {
                // Using object.Equals on the nullable int treats null-to-null as unchanged, and
                // null-to-value as a change.
                if (Equals(this.version, value))
                {
                    return;
                }

                this.version = value;
                this.NotifyOfPropertyChange(nameof(this.Version));
            }
        }

        /// <summary>
        /// Gets or sets site data.
        /// </summary>
        /// <value>
        /// The site data.
        /// </value>
        public SiteExportData SiteData
        {
            get
            {
                return this.siteData;
            }

            set
            {
                // The constructor never sets SiteData, CustomerData or LabelDefinitionData, so
                // they stay null until a caller assigns them.
                if (Equals(this.siteData, value))
                {
                    return;
                }

                this.siteData = value;
                this.NotifyOfPropertyChange(nameof(this.SiteData));
            }
        }

        /// <summary>
        /// Gets or sets the customer data.
        /// </summary>
        /// <value>
        /// The customer data.
        /// </value>
        public CustomerExportData CustomerData
        {
            get
            {
                return this.customerData;
            }

            set
            {
                if (Equals(this.customerData, value))
                {
                    return;
                }

                this.customerData = value;
                this.NotifyOfPropertyChange(nameof(this.CustomerData));
            }
        }

        /// <summary>
        /// Gets or sets the label definition data.
        /// </summary>
        /// <value>
        /// The label definition data.
        /// </value>
        public LabelDefinitionData LabelDefinitionData
        {
            get
            {
                return this.labelDefinitionData;
            }

            set
            {
                if (Equals(this.labelDefinitionData, value))
                {
                    return;
                }

                this.labelDefinitionData = value;
                this.NotifyOfPropertyChange(nameof(this.LabelDefinitionData));
            }
        }

        /// <summary>
        /// Gets or sets the label print settings.
        /// </summary>
        /// <value>
        /// The print settings.
        /// </value>
        public LabelPrintSettings PrintSettings
        {
            get
            {
                return this.printSettings;
            }

            set
            {
                if (Equals(this.printSettings, value))
                {
                    return;
                }

                this.printSettings = value;
                this.NotifyOfPropertyChange(nameof(this.PrintSettings));
            }
        }
    }
}
