/*
 * Turns entity ids into export codes (own code, customer code, site code and version) for import
 * and export. List objects are cached per list type name: products are fetched through an API
 * call, every other type through the subclass's GetData, and security is filled in before caching.
 * GetCodeInfo resolves customer and site codes first, then the object's own code, which options
 * may replace with an expression result, a name system code or a cross reference code. The SetCode
 * methods pass the results to caller callbacks and return the caller's validation result.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ImportExport;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.ImportExport.Domain.Dtos;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;

namespace Bestmix.Business.Helpers
{
	/// <summary>
	/// Subclasses supply the list data for every type except products; all caches live as long as
	/// the helper instance.
	/// </summary>
	public abstract class BaseExportHelper
	{
		private ICanExecuteApiFunction _canExecuteApiFunction;
		private ISecurityManager _securityManager;

		/// <summary>
		/// Keyed by list object type name; each value maps id to list object for that type.
		/// </summary>
		private readonly ConcurrentDictionary<string, Dictionary<int, IListObject>> _dataById;
		/// <summary>
		/// Caches keyed by table id, filled lazily by GetDomainObject.
		/// </summary>
		private readonly ConcurrentDictionary<int, NameSystem> _nameSystemsById;
		private readonly ConcurrentDictionary<int, CrossReferenceTable> _crossReferenceTablesById;
		private readonly ConcurrentDictionary<int, Domain.DomainObjects.Expression> _expressionsById;
		private readonly RoslynExpressionHelper _expressionHelper;

		protected BaseExportHelper(ICanExecuteApiFunction canExecuteApiFunction, ISecurityManager securityManager, ConcurrentDictionary<int, CrossReferenceTable> crossReferenceTablesById = null)
		{
			_canExecuteApiFunction = canExecuteApiFunction;
			_securityManager = securityManager;
			_dataById = new ConcurrentDictionary<string, Dictionary<int, IListObject>>();
			_nameSystemsById = new ConcurrentDictionary<int, NameSystem>();
			// Passing a dictionary in lets several helpers share cross reference tables already
			// fetched; otherwise the cache is private.
			_crossReferenceTablesById = crossReferenceTablesById ?? new ConcurrentDictionary<int, CrossReferenceTable>();
			_expressionsById = new ConcurrentDictionary<int, Bestmix.Domain.DomainObjects.Expression>();
			_expressionHelper = new RoslynExpressionHelper();
		}

		public async Task<CodeInfo> GetCodeInfo<TListObject>(int? id, IImportExportOptions options) where TListObject : class, IListObject
		{
			var codeInfo = new CodeInfo();

			// A null or 0 id gives an empty CodeInfo with no code and no log entries.
			if (!id.HasValue || id == 0)
			{
				return codeInfo;
			}

			var listObjectById = await GetListById<TListObject>();
			// An id missing from the list gives a null object, which skips the customer and site
			// lookups and leaves Version null.
			var listObject = listObjectById.GetValueOrDefault(id.Value);

			// A CustomerId of -1 skips the customer lookup, so CustomerCode stays null.
			if (listObject is IHasCustomer listObjectWithCustomer && listObjectWithCustomer.CustomerId != -1)
			{
				var customerById = await GetListById<ListCustomer>();
				var customerObject = customerById.GetValueOrDefault(listObjectWithCustomer.CustomerId);

				// A fresh CodeInfo keeps the customer's code out of this object's Code; only its
				// code and log entries are copied across.
				var customerCodeInfo = await SetCodeForCodeInfo<ListCustomer>(new CodeInfo(), customerObject, options);
				codeInfo.CustomerCode = customerCodeInfo.Code;
				codeInfo.Log.AddRange(customerCodeInfo.Log);
			}

			if (listObject is IHasSite listObjectWithSite)
			{
				var sitesById = await GetListById<ListSite>();
				var siteObject = sitesById.GetValueOrDefault(listObjectWithSite.SiteId);

				var siteCodeInfo = await SetCodeForCodeInfo<ListSite>(new CodeInfo(), siteObject, options);
				codeInfo.SiteCode = siteCodeInfo.Code;
				codeInfo.Log.AddRange(siteCodeInfo.Log);
			}

			// Customer, site and version are set before the own code so log keys built in
			// SetCodeForCodeInfo include them, e.g. code A1, no customer, site S1, version 3 joins
			// to A1, S1 and 3 with the separator.
			codeInfo.Version = (listObject as IHasVersion)?.Version;

			// The return value is ignored because the method fills codeInfo in place.
			await SetCodeForCodeInfo<TListObject>(codeInfo, listObject, options);

			return codeInfo;
		}

		private async Task<CodeInfo> SetCodeForCodeInfo<TListObject>(CodeInfo codeInfo, IListObject listObject, IImportExportOptions options) where TListObject : class, IListObject
		{
			string code;
			// A non-null UnblockedCode wins over Code.
			if (listObject is IHasUnblockedDomainKeyAndCode listObjectIUnblockedCode && listObjectIUnblockedCode.UnblockedCode != null)
			{
				code = listObjectIUnblockedCode.UnblockedCode;
			}
			else
			{
				code = (listObject as IHasCode)?.Code;
			}

			// Without read permission, an allowlisted domain type returns with no code and no log
			// entry; otherwise a permission log entry is added and resolution continues, so a code
			// is still produced.
			if (listObject != null && !listObject.Permission.HasFlag(EntityPermission.Read))
			{
				if (options.AllowExportWithoutPermissionAndLogging(((NorrorelEnum)listObject.GetMappedDomainType()).Name))
				{
					return codeInfo; //allow export without code when user has no permission to export this fincode, but domainType is allowlisted
				}
				codeInfo.Log.Add(new ImportExportLog
				{
					SubDomainKey = CreateLogDomainKey(code, codeInfo.CustomerCode, codeInfo.SiteCode, codeInfo.Version),
					SubDomainTypeName = ((NorrorelEnum)NorrorelDomainType.GetByType(typeof(TListObject))).Name,
					TokenName = ((NorrorelEnum)BestmixToken.UiLabel_InsufficientPermissions).Name
				});
			}

			// No TableId for this list type means the plain code is used unchanged.
			var correspondingCrossReferenceData = options.GetCorrespondingCrossReferenceData(typeof(TListObject));

			if (correspondingCrossReferenceData.TableId.HasValue)
			{
				switch (correspondingCrossReferenceData.TableName)
				{
					case nameof(BestmixDomainType.Expression):
						{
							var expression = await GetDomainObject(_expressionsById, correspondingCrossReferenceData.TableId.Value);
							// The expression is applied to the plain code to compute the exported
							// code.
							codeInfo.Code = await _expressionHelper.RunExpression(code, expression);
						}
						break;
					case nameof(BestmixDomainType.NameSystem):
						{
							var nameSystem = await GetDomainObject(_nameSystemsById, correspondingCrossReferenceData.TableId.Value);
							// No overlay for this id leaves Code null, which falls back to the
							// plain code below.
							codeInfo.Code = nameSystem.IngredientOverlays.FirstOrDefault(x => x.IngredientId == (listObject as IListObject)?.Id)?.NameSystemCode;
						}
						break;
					case nameof(BestmixDomainType.CrossReferenceTable):
						{
							var crossReferenceTable = await GetDomainObject(_crossReferenceTablesById, correspondingCrossReferenceData.TableId.Value);
							// No relation mapping for this id leaves Code null; with
							// OnlyImportExportWithReferences set it is also logged, except for a
							// customer with id -1.
							codeInfo.Code = crossReferenceTable.RelationMappings.FirstOrDefault(x => x.EntityId == (listObject as IListObject)?.Id)?.RelationCode;
							if (codeInfo.Code is null && options.OnlyImportExportWithReferences)
							{
								if (!(typeof(TListObject).Name == nameof(ListCustomer) && (listObject as IListObject)?.Id is -1)) //do not add missing crossReferenceTableCodeInfo.Code because the authorization is done before the export
								{
									codeInfo.Log.Add(new ImportExportLog
									{
										SubDomainKey = CreateLogDomainKey(code, codeInfo.CustomerCode, codeInfo.SiteCode, codeInfo.Version),
										SubDomainTypeName = ((NorrorelEnum)NorrorelDomainType.GetByType(typeof(TListObject))).Name,
										TokenName = ((NorrorelEnum)BestmixToken.UiLabel_NoMatchRelationTable).Name
									});
								}
							}
						}
						break;
				}
			}

			// Fills Code only when no mapping produced one, so a mapping miss still exports the
			// plain code.
			codeInfo.Code ??= code;

			return codeInfo;
		}

		public async Task<bool> SetCode<TListObject>(Action<string> setCode, int? id, Func<CodeInfo, bool> isValidAndLog, IImportExportOptions options)
			where TListObject : class, IListObject
		{
			// A null or -1 id returns true without calling setCode or isValidAndLog; an id of 0
			// reaches GetCodeInfo and sets a null code.
			if (!id.HasValue || id == -1)
			{
				return true;
			}

			var codeInfo = await GetCodeInfo<TListObject>(id.Value, options);

			setCode(codeInfo.Code);

			return isValidAndLog(codeInfo);
		}

		public async Task<bool> SetCodeAndCustomerCode<TListObject>(Action<string> setCode, Action<string> setCustomerCode, int? id, Func<CodeInfo, bool> isValidAndLog, IImportExportOptions options)
			where TListObject : class, IListObject
		{
			// Only a null id is skipped here; -1 is resolved like any other id.
			if (!id.HasValue)
			{
				return true;
			}

			var codeInfo = await GetCodeInfo<TListObject>(id.Value, options);

			// When the options skip the code for this type, the customer code is still passed on.
			if (!options.ShouldSkipSetCode(typeof(TListObject)))
			{
				setCode(codeInfo.Code);
			}

			setCustomerCode(codeInfo.CustomerCode);

			return isValidAndLog(codeInfo);
		}

		public async Task<bool> SetFormulaCodes<TListObject>(Action<string> setCode, Action<string> setCustomerCode, Action<string> setSiteCode, Action<int?> setVersion, int? id, Func<CodeInfo, bool> isValidAndLog, IImportExportOptions options)
			where TListObject : class, IListObject
		{
			if (!id.HasValue)
			{
				return true;
			}

			var codeInfo = await GetCodeInfo<TListObject>(id.Value, options);

			// Same flow as SetCodeAndCustomerCode, also passing site code and version.
			if (!options.ShouldSkipSetCode(typeof(TListObject)))
			{
				setCode(codeInfo.Code);
			}
			setCustomerCode(codeInfo.CustomerCode);
			setSiteCode(codeInfo.SiteCode);
			setVersion(codeInfo.Version);

			return isValidAndLog(codeInfo);
		}

		public string CreateLogDomainKey(params object[] domainKeyFields)
		{
			// Null fields are dropped before joining, so missing parts leave no empty slots
			// between separators.
			return string.Join(Norrorel.Framework.Constants.DOMAINKEYSEPARATOR, domainKeyFields.Where(x => x != null));
		}

		/// <summary>
		/// Cached (by list object type name) list with all objects of type
		/// Results are dictionaries of (id, listObject)
		/// </summary>
		public async Task<Dictionary<int, IListObject>> GetListById<TListObject>() where TListObject : class, IListObject
		{
			string listName = typeof(TListObject).Name;
			return await GetListById(listName);
		}

		protected async Task<Dictionary<int, IListObject>> GetListById(string listName)
		{
			// A cached list is returned as is, including its security state from the first load.
			if (_dataById.TryGetValue(listName, out var dictionary))
			{
				return dictionary;
			}

			List<IListObject> data;
			if (listName == BestmixDomainType.Product.ListObjectType.Name)
			{
				// Products come from a dedicated API function and are copied into a list of
				// IListObject.
				var productData = (await _canExecuteApiFunction.ExecuteFunction(ApiFunction.GetAllListProducts, new Product(), null)).Result.Json.FromJson<List<ListProduct>>();
				data = new List<IListObject>(productData.Count);
				foreach (ListProduct d in productData)
				{
					data.Add(d);
				}
			}
			else
			{
				// Get domain type by string name
				var type = NorrorelDomainType.GetByName(listName).ListObjectType;
				// The name is resolved back to its domain type to get the list object type for
				// GetData.
				data = await GetData(type);
			}

			// Security is filled before caching so the Permission flags checked in
			// SetCodeForCodeInfo are present.
			await _securityManager.FillSecurity(data);

			// ToDictionary throws if two objects share an id.
			var dataById = data.ToDictionary(x => x.Id);

			// When two loads race, the first stored dictionary wins and both callers get that same
			// instance.
			return _dataById.TryAdd(listName, dataById) ? dataById : _dataById.GetValueOrDefault(listName);
		}

		/// <summary>
		/// Unit system of the configuration, taken from the cached unit system list
		/// </summary>
		/// <param name="configuration"></param>
		/// <returns></returns>
		public async Task<ListUnitSystem> GetConfigurationUnitSystem(Configuration configuration)
		{
			var unitSystemsById = await GetListById<ListUnitSystem>();
			// Value throws if the configuration has no UnitSystemId; an id not in the list returns
			// null.
			var unitSystem = unitSystemsById.GetValueOrDefault(configuration.Settings.UnitSystemId.Value);
			var enrichedUnitSystem = unitSystem as ListUnitSystem;

			return enrichedUnitSystem;
		}

		/// <summary>
		/// Fetches one domain object by id through a batch call with a single id and caches it.
		/// </summary>
		private async Task<TDomainObject> GetDomainObject<TDomainObject>(ConcurrentDictionary<int, TDomainObject> domainObjectsById, int domainObjectId)
			where TDomainObject : class, IDomainObject, new()
		{
			if (domainObjectsById.TryGetValue(domainObjectId, out var domainObject))
			{
				// A cached object is returned without an API call.
				return domainObject;
			}

			var response = (await _canExecuteApiFunction.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new TDomainObject(), new FunctionArgument().WithIntList(new[] { domainObjectId }).WithBool(true))).Result.Json;
			domainObject = response.FromJson<List<TDomainObject>>().Single();

			domainObjectsById.TryAdd(domainObjectId, domainObject);

			return domainObject;
		}

		/// <summary>
		/// Expected to return every list object of the given list object type.
		/// </summary>
		protected abstract Task<List<IListObject>> GetData(Type type);
	}
}
