/*
 * Loads shared reference data and then runs one equation script over a batch of production orders.
 * The private constructor and the async factory make sure parameters, animal types, coefficients,
 * coefficient sets, production lines and origins are in the domain object cache before Execute is
 * called. Types whose full list is missing are fetched together in one API call; the others are
 * loaded from the cache. Execute builds one script runtime and runs every main order, with its
 * included orders, through a single script executor. It stops at the first failed result and then
 * recalculates visual parameter values.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Equations.TableParameters;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using ScriptProductionOrder = Bestmix.Domain.Scripting.ProductionOrderEquation.ProductionOrder;

namespace Bestmix.Business.Equations
{
	/// <summary>
	/// Holds the services, the caller's nutrient lookup and the dry matter nutrient id; instances
	/// come only from BuildExecuteProcisionEquationHelper because the constructor is private.
	/// </summary>
	public sealed class ExecuteProcisionEquationHelper
	{
		private readonly IBestmixSharedBusinessServices _businessServices;
		private readonly Dictionary<int, Nutrient> _nutrientsById;
		/// <summary>
		/// Nullable id read once from application settings and passed into the
		/// ProductionOrderEquationSettings built on each Execute call.
		/// </summary>
		private readonly int? _systemNutrientDryMatterId;

		private ExecuteProcisionEquationHelper(IBestmixSharedBusinessServices businessServices, Dictionary<int, Nutrient> nutrientsById)
		{
			_businessServices = businessServices;
			_nutrientsById = nutrientsById;
			_systemNutrientDryMatterId = businessServices.ApplicationSettings.SystemNutrientDryMatterId;
		}

		/// <summary>
		/// Each flag is true when the cache lacks a full list of that type. For example, if only
		/// Origin is missing, one request is sent with GetOrigins true, and the other five types go
		/// through Cache with true.
		/// </summary>
		public static async Task<ExecuteProcisionEquationHelper> BuildExecuteProcisionEquationHelper(
			IBestmixSharedBusinessServices businessServices, Dictionary<int, Nutrient> nutrientsById)
		{
			ExecuteProcisionEquationHelper procisionEquationHelper = new ExecuteProcisionEquationHelper(businessServices, nutrientsById);
			bool getParameters = !businessServices.DomainObjectCache.ContainsFullList(typeof(Parameter));
			bool getAnimalTypes = !businessServices.DomainObjectCache.ContainsFullList(typeof(AnimalType));
			bool getCoefficients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Coefficient));
			bool getCoefficientSets = !businessServices.DomainObjectCache.ContainsFullList(typeof(CoefficientSet));
			bool getProductionLines = !businessServices.DomainObjectCache.ContainsFullList(typeof(ProductionLine));
			bool getOrigins = !businessServices.DomainObjectCache.ContainsFullList(typeof(Origin));

			ProcisionEquationRelatedData relatedData = null;
			if (getParameters || getAnimalTypes || getCoefficients || getCoefficientSets || getProductionLines || getOrigins)
			{
				ProcisionEquationRelatedData request = new ProcisionEquationRelatedData
				{
					GetParameters = getParameters,
					GetAnimalTypes = getAnimalTypes,
					GetCoefficients = getCoefficients,
					GetCoefficientSets = getCoefficientSets,
					GetProductionLines = getProductionLines,
					GetOrigins = getOrigins
				};
				// A new, empty ProductionOrder is passed as the function's domain object, and the
				// JSON response is deserialized into the same DTO type used for the request.
				var result = await businessServices.ExecuteFunction(ApiFunction.GetProcisionEquationRelatedData, new ProductionOrder(), request);
				relatedData = result.Result.Json.FromJson<ProcisionEquationRelatedData>();
			}

			// relatedData is non-null whenever a get flag is true, because the request branch
			// above ran; it is only null when every flag is false, and then only the Cache
			// branches run.
			if (getParameters)
			{
				businessServices.DomainObjectCache.AddToCache<Parameter>(relatedData.Parameters);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<Parameter>(true);
			}

			if (getAnimalTypes)
			{
				businessServices.DomainObjectCache.AddToCache<AnimalType>(relatedData.AnimalTypes);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<AnimalType>(true);
			}

			if (getCoefficients)
			{
				businessServices.DomainObjectCache.AddToCache<Coefficient>(relatedData.Coefficients);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<Coefficient>(true);
			}

			if (getCoefficientSets)
			{
				businessServices.DomainObjectCache.AddToCache<CoefficientSet>(relatedData.CoefficientSets);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<CoefficientSet>(true);
			}

			if (getProductionLines)
			{
				businessServices.DomainObjectCache.AddToCache<ProductionLine>(relatedData.ProductionLines);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<ProductionLine>(true);
			}

			if (getOrigins)
			{
				businessServices.DomainObjectCache.AddToCache<Origin>(relatedData.Origins);
			}
			else
			{
				await businessServices.DomainObjectCache.Cache<Origin>(true);
			}

			return procisionEquationHelper;
		}

		/// <summary>
		/// Returns one wrapper per processed main order, in input order, so there are fewer
		/// wrappers than orders when a failure stops the loop. includesByMainProductionOrderId must
		/// contain every main order id.
		/// </summary>
		public async Task<List<ProductionOrderEquationResultWrapper>> Execute(List<ProductionOrder> mainProductionOrders,
			Dictionary<int, List<ProductionOrder>> includesByMainProductionOrderId,
			List<ProductionOrderTemplate> productionOrderTemplates,
			Dictionary<int, Lot> lotsById,
			Equation equation, bool runsInEditor, bool simulation)
		{
			ArgumentNullException.ThrowIfNull(mainProductionOrders, nameof(mainProductionOrders));
			ArgumentNullException.ThrowIfNull(equation, nameof(equation));

			List<ProductionOrderEquationResultWrapper> results = new List<ProductionOrderEquationResultWrapper>();

			var permissionSet = _businessServices.Context.Session.PermissionSet;
			// The subscription check runs only when there is work, so an empty order list returns
			// an empty result without checking permission.
			if (mainProductionOrders.Any() && !permissionSet.IsPermittedBySubscription(equation))
			{
				return new List<ProductionOrderEquationResultWrapper>(1)
				{
					new(EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute), 0, null, null)
				};
			}

			// Logging requires both editor mode and simulation. It also controls whether
			// coefficient sets and production lines are loaded, so outside logging those reference
			// lists receive null.
			bool isLoggingEnabled = runsInEditor && simulation;

			var unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(_businessServices, equation.UnitSystemId);

			var settings = new ProductionOrderEquationSettings(_systemNutrientDryMatterId, runsInEditor, simulation);

			// Visual values are first calculated with the equation's unit override; after
			// execution they are recalculated with a helper built without it.
			ParameterValueHelper parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices, ParameterUnitOverride.CreateForEquation(equation));
			foreach (var productionOrder in mainProductionOrders)
			{
				productionOrder.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
			}
			
			var executeEquationHelper = new ExecuteEquationHelper(_businessServices, isLoggingEnabled);
			var productionOrderScope = new ProductionOrderEquationScope(equation, settings, _nutrientsById, _businessServices,
				unitConverterCoefficient, executeEquationHelper, parameterValueHelper);
			// The converter factory and the script object are bound to this placeholder order. The
			// real orders are handed in one at a time through ExecuteProductionOrderEquation
			// together with productionOrderScriptObject.
			var dummyProductionOrder = new ProductionOrder();
			var converterFactory = await productionOrderScope.CreateConverterFactory(equation, dummyProductionOrder,
				productionOrderScope.ValueGetAction, productionOrderScope.ValueChangeAction, productionOrderScope.SetOptimizationInvalid,
				parameterValueHelper, runsInEditor);

			(NorrorelScriptRuntime dr, equation) = await executeEquationHelper.CreateNorrorelScriptDynamicRuntime(BestmixDomainType.ProductionOrder, equation,
				converterFactory, runsInEditor, BestmixDomainType.ProductionOrder.Name, true, true);
			// This parameter list also supplies the logging index map and the field-list reference
			// list below.
			var parameters = await _businessServices.DomainObjectCache.Cache<Parameter>();
			var tableParameterWrapperCache = new TableParameterWrapperCache(parameters);
			dr.RegisterCacheObject(tableParameterWrapperCache);

			IEnumerable<CoefficientSet> coefficientSets = null;
			IEnumerable<ProductionLine> productionLines = null;
			if (isLoggingEnabled)
			{
				productionLines = await _businessServices.DomainObjectCache.Cache<ProductionLine>();
				coefficientSets = await _businessServices.DomainObjectCache.Cache<CoefficientSet>();
				var cacheCoefficient = await _businessServices.DomainObjectCache.Cache<Coefficient>();
				// Each index map turns an equation code into an id string; for example, a nutrient
				// with EquationCode "DM" and Id 5 maps "DM" to "5". ToDictionary throws
				// ArgumentException if two items share a code.
				var indexMapNutrients = _nutrientsById.Values.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
				var indexMapCoefficients = cacheCoefficient.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
				var indexMapParameters = parameters.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
				var indexMapProductionOrigins = (await _businessServices.DomainObjectCache.Cache<Origin>()).ToList()
					.ToDictionary(o => o.Code, y => y.Id.ToString());


				dr.SetIndexMapForCollectionType<AnalysisValueCollection>(indexMapNutrients);
				dr.SetIndexMapForCollectionType<NutrientConstraintForSameTypeCollection>(indexMapNutrients);
				dr.SetIndexMapForCollectionType<CoefficientValueCollection>(indexMapCoefficients);
				dr.SetIndexMapForCollectionType<ParameterValueCollection>(indexMapParameters);
				dr.SetIndexMapForCollectionType<ParameterValueCollection>(indexMapParameters);
				dr.SetIndexMapForCollectionType<OriginValueCollection>(indexMapProductionOrigins);
			}

			dr.AddReferenceList<Nutrients, Nutrient>("Nutrients", _nutrientsById.Values.ToList());
			// coefficientSets and productionLines are still null unless logging is enabled, so the
			// null-conditional calls pass null lists.
			dr.AddReferenceList<CoefficientSets, CoefficientSet>("CoefficientSets", coefficientSets?.ToList());
			dr.AddReferenceList<ProductionOrderTemplates, ProductionOrderTemplate>("ProductionOrderTemplates", productionOrderTemplates?.ToList());
			dr.AddReferenceList<ProductionLines, ProductionLine>("ProductionLines", productionLines?.ToList());


			// When the script reads a key that a collection does not hold, these callbacks create
			// the row. A new parameter value gets NotifyChange wired to the scope, so later edits
			// to it call ValueChanged.
			dr.SetMissingRowAdderForCollectionType<ParameterValueCollection>((IBlobValueCollection coll, string key) =>
			{
				ParameterValue parameterValue = executeEquationHelper.AddParameterValue(parameterValueHelper, (ParameterValueCollection)coll, key);
				parameterValue.NotifyChange = () =>
				{
					productionOrderScope.ValueChanged();
				};
				return parameterValue;
			});
			dr.SetMissingRowAdderForCollectionType<AnalysisValueCollection>(((IBlobValueCollection coll, string key) =>
			{
				// The key is parsed as an integer id, matching the id strings in the index maps; a
				// non-numeric key makes int.Parse throw FormatException.
				int analysisId = int.Parse(key);
				return productionOrderScope.AddMissingAnalysisValue(coll, analysisId);
			}));
			dr.SetMissingRowAdderForCollectionType<NutrientConstraintForSameTypeCollection>(((IBlobValueCollection coll, string key) =>
			{
				int nutrientId = int.Parse(key);
				return productionOrderScope.AddMissingNutrientConstraintValue(coll, nutrientId);
			}));

			// Exposes the placeholder order to scripts under the name "ProductionOrder".
			ScriptProductionOrder productionOrderScriptObject = dr.AddObject<ScriptProductionOrder>(nameof(ProductionOrder), dummyProductionOrder);
			var parameterFieldLists = parameters.Where(x => x.IsFieldList);
			dr.AddFieldListItemsReferenceList<ParameterFieldLists, Parameter>("ParameterFieldListItems", parameterFieldLists.ToList());

			// One executor serves every order in the batch and is disposed when the loop ends,
			// including after a break.
			using (INorrorelScriptExecutor scriptExecutor = _businessServices.CreateScriptExecutor())
			{
				scriptExecutor.Initialize();
				scriptExecutor.Runtime = dr;

				foreach (var mainProductionOrder in mainProductionOrders)
				{
					// Each order is tracked as a separate dependency, labelled with the equation
					// id and the order's typed id.
					using (NorrorelTracker.StartDependency(NorrorelTrackDependencyType.BatchService, $"ExecuteFormulaDataEquation with equationId {equation.Id} on Entity {mainProductionOrder.GetTypedId()}"))
					{
						// The indexer throws KeyNotFoundException if a main order has no entry,
						// even an empty one, in the includes map.
						var productionOrders = includesByMainProductionOrderId[mainProductionOrder.Id];
						var result = await productionOrderScope.ExecuteProductionOrderEquation(mainProductionOrder, productionOrders, lotsById, scriptExecutor, dr, productionOrderScriptObject);
						results.Add(result);
						// A failed result is kept in the list and the remaining orders are
						// skipped; the visual value recalculation below still covers all main
						// orders.
						if (result.IsFailed)
						{
							break;
						}
					}
				}
			}

			// Created without a unit override, so the displayed values after calculation use the
			// helper's default units instead of the equation's.
			var parameterValueHelperAfterCalculation = await ParameterValueHelperFactory.Create(_businessServices);
			foreach (var productionOrder in mainProductionOrders)
			{
				productionOrder.ParameterValues.ForEach(parameterValueHelperAfterCalculation.CalculateAndSetVisualValues);
			}

			return results;
		}
	}
}
