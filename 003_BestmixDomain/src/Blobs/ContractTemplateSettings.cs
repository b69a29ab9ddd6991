/*
 * Holds a contract template's settings as a blob object: tab settings, intermediate-screen form
 * property settings and analysis grid column settings. Each is a collection stored under a short
 * JSON name (TBS, ISS, AGS). The constructor fills all three with empty collections. Each setter
 * replaces the whole collection and raises a change notification only when the new value differs.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using System;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Bestmix 4 Blobveld/waarde ContractTemplateSettings
    /// Instellingen bij contractsjabloon
    /// </summary>
    public class ContractTemplateSettings : BlobObject
    {
        #region Fields

        private TabSettingCollection _tabSettings;
        private FormPropertySettingCollection _intermediateScreenSettings;
		private GridColumnSettingCollection _analysisSettings;

		#endregion Fields


		#region Constructors
		/// <summary>
		/// Assigning through the setters rather than the fields makes each collection start
		/// non-null and raise a notification, because a new collection is never equal to the
		/// initial null.
		/// </summary>
		public ContractTemplateSettings():base()
        {
            TabSettings = new TabSettingCollection();
            IntermediateScreenSettings = new FormPropertySettingCollection();
            AnalysisSettings = new GridColumnSettingCollection();
		}
		#endregion Constructors


		#region Properties
		/// <summary>
		/// Instellingen tabbladen
		/// </summary>
		[DatabaseField]
		[JsonProperty("TBS")]
		public TabSettingCollection TabSettings
        {
            get
            {
                return this._tabSettings;
            }
            set
            {
                // object.Equals accepts null on either side and otherwise defers to the
                // collection's Equals. Assigning the same instance, or null when the field is
                // already null, does nothing.
                if (object.Equals(this._tabSettings, value))
                {
                    return;
                }
                this._tabSettings = value;

				this.NotifyOfPropertyChange(() => TabSettings);
			}
        }

        /// <summary>
        /// Instellingen tussenscherm
        /// </summary>
        [DatabaseField]
        [JsonProperty("ISS")]
		public FormPropertySettingCollection IntermediateScreenSettings
        {
            get
            {
                return this._intermediateScreenSettings;
            }
            set
            {
                if (object.Equals(this._intermediateScreenSettings, value))
                {
                    return;
                }
                this._intermediateScreenSettings = value;

                NotifyOfPropertyChange(() => IntermediateScreenSettings);
			}
        }

        /// <summary>
        /// Instellingen analyseberekeningen
        /// </summary>
        [DatabaseField]
        [JsonProperty("AGS")]
		public GridColumnSettingCollection AnalysisSettings
		{
			get
			{
				return this._analysisSettings;
			}
			set
			{
				// Follows the same replace-and-notify pattern as the other two properties. Changes
				// to items inside the collection do not pass through this setter.
				if (object.Equals(this._analysisSettings, value))
				{
					return;
				}
				this._analysisSettings = value;

				NotifyOfPropertyChange(() => AnalysisSettings);
			}
		}
        #endregion Properties

    }   // ContractTemplateSettings

}   // Bestmix.Domain.Blobs
