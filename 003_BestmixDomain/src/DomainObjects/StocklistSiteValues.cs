/*
 * Holds one stock list's values for one site. StocklistId and SiteId together form the domain key,
 * in that order per DomainKeyField(1) and (2). The security key is a fixed constant whatever the
 * field values. Each id setter refreshes DomainKey and its own lookup property, which resolves the
 * list object on every read. StockValues is stored and starts empty, while the two Parent fields
 * carry DoNotSendToClient and no DatabaseField.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public sealed class StocklistSiteValues : DomainObject
	{

		/// <summary>
		/// A new instance starts with an empty StockValues collection rather than null.
		/// </summary>
		public StocklistSiteValues()
		{
			this.StockValues = new StockValueCollection();
		}

		#region NorrorelInternal Members
        [JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(this.StocklistId, this.SiteId);
			}
		}

        [JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				// Returns the same constant for every instance, so no field of this object affects
				// it.
				return Constants.SECURITYKEYNONE;
			}
		}

		#endregion

        private int _stocklistId;
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_StockList))]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [DomainKeyField(1)]
        [AlwaysAvailableField]
        public int StocklistId
        {
            get { return this._stocklistId; }
            set
            {
                // An unchanged id returns before any notice. A change must refresh DomainKey,
                // because the key is built from this id together with SiteId.
                if (this._stocklistId == value)
                    return;

                this._stocklistId = value;

                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.Stocklist));
                this.NotifyOfPropertyChange("StocklistId");
            }
        }
        [JsonIgnore]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_StockList))]
        public ListObjects.ListStocklist Stocklist
        {
            // Fetched through GetListObject with the current StocklistId on each read, so it
            // follows the id without separate state.
            get { return this.GetListObject<ListObjects.ListStocklist>(this.StocklistId, true); }
        }

        private int _siteId;
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Site))]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [DomainKeyField(2)]
        [AlwaysAvailableField]
        public int SiteId
        {
            get { return this._siteId; }
            set
            {
                if (this._siteId == value)
                    return;

                // This is the second part of the domain key, so DomainKey and Site are notified,
                // as in the StocklistId setter.
                this._siteId = value;

                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.Site));
                this.NotifyOfPropertyChange("SiteId");
            }
        }
        [JsonIgnore]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Site))]
        public ListObjects.ListSite Site
        {
            get { return this.GetListObject<ListObjects.ListSite>(this.SiteId, true); }
        }

        private StockValueCollection _stockValues;
        [DatabaseField]
        [RefMapId(3)]
        public StockValueCollection StockValues
        {
            get { return this._stockValues; }
            set
            {
                if (object.Equals(this._stockValues, value))              
                    return;

                this._stockValues = value;
                this.NotifyOfPropertyChange("StockValues");
            }
        }

        private string _parentStockListDomainKey;
        [DoNotSendToClient]
        public string ParentStockListDomainKey
        {
            get
            {
                return this._parentStockListDomainKey;
            }
            set
            {
                // The comparison is ordinal and case-sensitive; an unchanged key raises no notice.
                if(String.Equals(this._parentStockListDomainKey, value, StringComparison.Ordinal))
                    return;

                this._parentStockListDomainKey = value;
                this.NotifyOfPropertyChange("ParentStockListDomainKey");            
            }
        }

        private int? _parentUnitId;
        [DoNotSendToClient]
        public int? ParentUnitId
        {
            get
            {
                return this._parentUnitId;
            }
            set
            {
                // Under Nullable.Equals, null to null is no change, while null to a value is one.
                if (Nullable.Equals(this._parentUnitId, value))
                    return;

                this._parentUnitId = value;
                this.NotifyOfPropertyChange("ParentUnitId");            
            }
        }
    }
}
