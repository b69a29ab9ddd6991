namespace Bestmix.Domain.Dtos.Labeling
{
    using System;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Bestmix.Domain.Blobs.Labels;

    /// <summary>
    /// <c>LabelDefinitionData</c> data used in labels.
    /// </summary>
    public class LabelDefinitionData : OverwritableObjectWithListObjects, IMetaModelObject
    {
        private string code;
        private LabelLocaleValues description;
        private LabelLocaleValues extendedDescription;
        private LabelPrintSettings printSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDefinitionData" /> class.
        /// </summary>
        public LabelDefinitionData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelDefinitionData" /> class.
        /// </summary>
        /// <param name="code">The label code.</param>
        /// <param name="description">The label description.</param>
        /// <param name="extendedDescription">The label extended description.</param>
        /// <param name="printSettings">The print settings.</param>
        public LabelDefinitionData(string code, MultiLanguageText description, MultiLanguageText extendedDescription, LabelPrintSettings printSettings)
        {
            this.Code = code;
            // printSettings is dereferenced without a null check, so this constructor needs
            // non-null print settings. The description texts are converted through those settings
            // before being wrapped.
            this.Description = new LabelLocaleValues(printSettings.CreateMultiLanguage(description));
            this.ExtendedDescription = new LabelLocaleValues(printSettings.CreateMultiLanguage(extendedDescription));
            // The settings are kept after being used for the conversions above, so later readers
            // see the same settings that shaped the descriptions.
            this.PrintSettings = printSettings;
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
                // Ordinal comparison means a change in letter case counts as a change and raises a
                // notification. Setting the same value again raises nothing.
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
                // Change notification fires only when the value is not equal to the current one,
                // so assigning an equal value raises no event.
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
