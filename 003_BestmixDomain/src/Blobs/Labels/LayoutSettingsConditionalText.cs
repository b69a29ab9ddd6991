/*
 * Holds the settings of a layout component that shows text under conditions: a language, an
 * optional query definition, multi-language content, embedded parameter settings, a font source
 * name and a product condition filter stored as JSON. Each setter raises change notifications only
 * when the value really changes, and also notifies the derived property that reads through it
 * (Language, QueryDefinition, UseFontFrom). The condition filter is persisted as a JSON string and
 * turned into a ProductFilter lazily; SetConditionsFilterJson is the path that also replaces that
 * lazy cache. GetCustomBlobReferences reports every entity the blob points to (filter entities,
 * parameters, units, query definition) with NoAction delete behaviour, while
 * RemoveCustomBlobReference always throws.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Net.Http;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Properties;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Dtos.QueryDefinitions;
using Bestmix.Domain.Dtos.QueryDefinitions.Product;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Blobs.Labels
{
	/// <summary>
	/// Blob that holds Layout component settings for conditional text.
	/// </summary>
	public class LayoutSettingsConditionalText : BlobObject, IHasCustomBlobReferences, IHasEmbeddedParameters
	{
		/// <summary>
		/// Caches the filter parsed from ConditionsFilterJson; it is replaced by
		/// SetConditionsFilterJson so the next read of ConditionsFilter parses the current JSON.
		/// </summary>
		private Lazy<IFilter> _conditionsFilterCache;

		public LayoutSettingsConditionalText() : base()
		{
			this.EmbeddedParameterSettings = new EmbeddedParameterSettingsValueCollection();
			// The default is an empty ProductFilter serialized to JSON, so ConditionsFilterJson
			// starts out non-null and ConditionsFilter yields a filter rather than null.
			this.SetConditionsFilterJson(new ProductFilter());
			_conditionsFilterCache = new Lazy<IFilter>(() => DeserializeConditionsFilterBlob());
		}

		#region Language
		private int _LanguageId;

		[JsonIgnore]
		public int LanguageId
		{
			get { return _LanguageId; }
			set
			{
				if (_LanguageId != value)
				{
					_LanguageId = value;
					// Language is derived from LanguageId, so both names are notified for bound
					// views to refresh.
					NotifyOfPropertyChange("Language");
					NotifyOfPropertyChange("LanguageId");
				}
			}
		}

		[JsonIgnore]
		[FieldToken("Field_Language")]
		public ListDataLanguage Language
		{
			// Resolved from the id on every read; nothing is stored in this blob but the id.
			get { return GetListObject<ListDataLanguage>(LanguageId, true); }
		}
		#endregion Language

		#region QueryDefinition
		private int? _QueryDefinitionId;

		[DatabaseField]
		[JsonProperty("QD")]
		public int? QueryDefinitionId
		{
			get { return _QueryDefinitionId; }
			set
			{
				if (_QueryDefinitionId != value)
				{
					_QueryDefinitionId = value;
					NotifyOfPropertyChange("QueryDefinition");
					NotifyOfPropertyChange("QueryDefinitionId");
				}
			}
		}

		[JsonIgnore]
		[FieldToken("Field_QueryDefinition")]
		public ListQueryDefinition QueryDefinition
		{
			get { return GetListObject<ListQueryDefinition>(QueryDefinitionId, true); }
		}
		#endregion QueryDefinition

		#region Content
		private MultiLanguageText _Content;

		[DatabaseField]
		[JsonProperty("Content")]
		public MultiLanguageText Content
		{
			get { return _Content; }
			set
			{
				if (_Content != value)
				{
					_Content = value;
					NotifyOfPropertyChange("Content");
				}
			}
		}
		#endregion Content

		#region EmbeddedParameterSettings
		private EmbeddedParameterSettingsValueCollection _EmbeddedParameterSettings;

		/// <summary>
		/// Gets or sets the parameter settings which are being embedded in the expression.
		/// </summary>
		[DatabaseField]
		[JsonProperty("EmbeddedParams")]
		public EmbeddedParameterSettingsValueCollection EmbeddedParameterSettings
		{
			get { return _EmbeddedParameterSettings; }
			set
			{
				// The static Equals also handles a null current or new collection without
				// throwing.
				if (!Equals(_EmbeddedParameterSettings, value))
				{
					_EmbeddedParameterSettings = value;
					NotifyOfPropertyChange("EmbeddedParameterSettings");
				}
			}
		}
		#endregion EmbeddedParameterSettings

		#region UseFontFrom
		private string _UseFontFromName;

		[DatabaseField]
		[JsonProperty("UFFN")]
		public string UseFontFromName
		{
			get { return _UseFontFromName; }
			set
			{
				// Ordinal comparison, so a change in letter case alone counts as a change and
				// raises notifications.
				if (!String.Equals(_UseFontFromName, value, StringComparison.Ordinal))
				{
					_UseFontFromName = value;
					NotifyOfPropertyChange("UseFontFrom");
					NotifyOfPropertyChange("UseFontFromName");
				}
			}
		}

		[JsonIgnore]
		public LayoutComponentUseFontFrom UseFontFrom
		{
			// Looked up by name on each read, so it always follows the stored UseFontFromName.
			get { return NorrorelEnum.GetByName<LayoutComponentUseFontFrom>(UseFontFromName); }
		}
		#endregion UseFontFromName

		#region ConditionsFilter
		private string _ConditionsFilterJson;

		[DatabaseField]
		[JsonProperty("CFJ")]
		public string ConditionsFilterJson
		{
			get { return _ConditionsFilterJson; }
			set
			{
				if (!String.Equals(_ConditionsFilterJson, value, StringComparison.Ordinal))
				{
					_ConditionsFilterJson = value;
					NotifyOfPropertyChange("ConditionsFilterJson");
				}
			}
		}

		[JsonIgnore]
		public IFilter ConditionsFilter
		{
			// The first read deserializes the JSON; later reads reuse that instance until
			// SetConditionsFilterJson installs a new cache.
			get { return _conditionsFilterCache.Value; }
		}

		public void SetDefaultFilters()
		{
			// Unlike the constructor default, this filter already contains one empty group.
			this.SetConditionsFilterJson(new ProductFilter(new ProductFilterGroup()));
		}

		public void SetConditionsFilterJson(IFilter value)
		{
			// The filter must be a BlobObject or the cast throws InvalidCastException; a null
			// filter gives null JSON, which later makes ConditionsFilter return null.
			this.SetConditionsFilterJson(((BlobObject)value)?.ToDbJson());
		}

		public void SetConditionsFilterJson(string json)
		{
			this.ConditionsFilterJson = json;
			// A fresh Lazy drops any filter parsed from the previous JSON.
			_conditionsFilterCache = new Lazy<IFilter>(() => DeserializeConditionsFilterBlob());
		}

		private IFilter DeserializeConditionsFilterBlob()
		{
			var json = this.ConditionsFilterJson;
			if (json == null)
			{
				// Null JSON means no conditions, so no parse is attempted.
				return null;
			}

			return json.FromJson<ProductFilter>();
		}

		#endregion ConditionsFilter

		#region Used entities
		
		private NorrorelObservableCollection<UsedEntity> _UsedEntities;

		public NorrorelObservableCollection<UsedEntity> UsedEntities
		{
			get { return _UsedEntities; }
			set
			{
				if (!Equals(_UsedEntities, value))
				{
					_UsedEntities = value;
					NotifyOfPropertyChange("UsedEntities");
				}
			}
		}
		
		#endregion

		#region Interfaces
		
		/// <summary>
		/// Will return an collection of entities which are referenceable from a blob through a field name with blob-stored references.
		/// </summary>
		/// <param name="blobFieldName">The database field name where the blob is saved.</param>
		/// <returns>Collection of blob references.</returns>
		public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
		{
			var references = new EntityBlobReferenceCollection();

			// Entities found in the filter JSON are grouped by domain type name, giving one
			// reference collection per type; for example ids 5 and 7 of one type and id 3 of
			// another produce two collections merged into the result.
			foreach (var type in FilterReferenceHelper.GetUsedEntities(this.ConditionsFilterJson, BestmixQueryDefinitionType.ProductQueryDefinition.Name).GroupBy(x => x.DomainTypeName))
            {
				references.Merge(new EntityBlobReferenceCollection(blobFieldName, NorrorelDomainType.GetByName(type.Key), type.Select(x => x.Id), NorrorelForeignKeyDeleteAction.NoAction));
            }

			if (!this.EmbeddedParameterSettings.IsNullOrEmpty())
			{
				// Id 0 is treated as unset and skipped, and Distinct removes repeats, so settings
				// with parameter ids 4, 0 and 4 yield only 4.
				var parameterIds = this.EmbeddedParameterSettings.Select(x => x.ParameterId).Where(x => x != 0).Distinct();
				// The Any check keeps an empty reference collection from being merged.
				if (parameterIds.Any())
				{
					references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Parameter, parameterIds, NorrorelForeignKeyDeleteAction.NoAction));
				}

				// Units follow the same rule as parameters: zeros dropped, duplicates removed.
				var unitIds = this.EmbeddedParameterSettings.Select(x => x.UnitId).Where(x => x != 0).Distinct();
				if (unitIds.Any())
				{
					references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Unit, unitIds, NorrorelForeignKeyDeleteAction.NoAction));
				}
			}
			
			// A query definition is referenced only when an id is set.
			if (this.QueryDefinitionId.HasValue)
			{
				references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.QueryDefinition,
					new[] { this.QueryDefinitionId.Value }, NorrorelForeignKeyDeleteAction.NoAction));
			}

			return references;
		}

		public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
		{
			// Removing a single reference is not supported; any call fails with a database
			// exception.
			throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on ConditionalTextLayoutSettings");
		}
		
		#endregion Interfaces
		
	}
}
