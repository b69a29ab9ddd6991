/*
 * Holds a customer template's settings as a blob object: tab settings and intermediate-screen form
 * property settings, stored under the JSON names TBS and ISS. The constructor gives both an empty
 * collection. Each setter replaces the whole collection and notifies only when the value differs.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    /// <summary>
    /// Bestmix 4 Blobveld/waarde CustomerTemplateSettings
    /// Instellingen bij klantsjabloon
    /// </summary>
    public class CustomerTemplateSettings : BlobObject
    {
        #region Fields

        private TabSettingCollection _tabSettings;
        private FormPropertySettingCollection _intermediateScreenSettings;

		#endregion Fields


		#region Constructors
		public CustomerTemplateSettings():base()
        {
            // Going through the setters makes both fields start non-null, and each raises its
            // change notification once.
            TabSettings = new TabSettingCollection();
            IntermediateScreenSettings = new FormPropertySettingCollection();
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
                // object.Equals accepts null on either side and otherwise uses the collection's
                // Equals, so re-assigning the current value does nothing.
                if (object.Equals(this._tabSettings, value))
                {
                    return;
                }
                this._tabSettings = value;

				this.NotifyOfPropertyChange( nameof(TabSettings) );			        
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

				// The nameof string names the same property that the lambda form names in the
				// contract template settings.
				this.NotifyOfPropertyChange( nameof(IntermediateScreenSettings) );			        
			}
        }

		//Note: Geen 'AnimalGroupSetting' omdat deze over alle klanten gemeenschappelijk is.

		#endregion Properties

    }   // CustomerTemplateSettings

}   // Bestmix.Domain.Blobs
