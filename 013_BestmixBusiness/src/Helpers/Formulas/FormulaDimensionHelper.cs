/*
 * Attaches a dimension record to formulas, so that a formula carries the stored per-dimension data
 * for the dimension chosen in the working data set or given by the caller. The non-generic entry
 * points choose RecipeDimension or RationDimension from the formula's runtime type, do nothing for
 * products and throw for any other type. They then hand off to the generic ApplyFormulaDimension,
 * which resolves the dimension id, checks read permission, loads the stored data through a loader
 * delegate or the domain object cache, and recurses into included sub-recipes. A list variant
 * fetches data for many formulas with one API call. Everything is skipped when the application
 * settings turn dimensions off.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Bestmix.Business.Helpers.Formulas;
public class FormulaDimensionHelper
{
	private readonly IBestmixSharedBusinessServices _businessServices;

	public FormulaDimensionHelper(IBestmixSharedBusinessServices businessServices)
	{
		_businessServices = businessServices;
	}

	/// <summary>
	/// Passes no override dimension id and lets it fall back, so the formula takes the working data
	/// set's current dimension.
	/// </summary>
	public Task ApplyFormulaDimensionFromWds(Formula formula)
	{
		return formula switch
		{
			Recipe => ApplyFormulaDimension<RecipeDimension>(formula, null, null, null, false, GetFromApiFunction, false), 
			Ration => ApplyFormulaDimension<RationDimension>(formula, null, null, null, false, GetFromApiFunction, false), 
			Product => Task.CompletedTask, 
			_ => throw new NorrorelException(NorrorelExceptionCode.DomainException, "unsupported formulatype for ApplyFormulaDimension : '" + formula.GetType().NameWithGeneric() + "'"), 
		};
	}

	/// <summary>
	/// Unlike the single-formula path, this makes no permission check and never clears a dimension;
	/// formulas without a stored record get a new empty dimension object tied to the cached
	/// Dimension.
	/// </summary>
	public async Task ApplyFormulaDimensionFromWds<TFormula>(List<TFormula> formulas) where TFormula : Formula
	{
		if (!_businessServices.ApplicationSettings.UseDimensions)
		{
			return;
		}

		int? dimensionId = _businessServices.WorkingDataSet.DimensionId;
		// A missing id or an id of 0 means no dimension is selected, so the formulas are left
		// exactly as they were.
		if (dimensionId.HasValue && dimensionId != 0)
		{
			// The check compares exact types, so TFormula must be Recipe or Ration itself; any
			// other type throws before the API is called.
			NorrorelDomainType norrorelDomainType = (typeof(TFormula) == typeof(Recipe)) ? BestmixDomainType.RecipeDimension : ((!(typeof(TFormula) == typeof(Ration))) ? throw new NorrorelException(NorrorelExceptionCode.DomainException, "unsupported formulatype for ApplyFormulaDimension : '" + typeof(TFormula).NameWithGeneric() + "'") : BestmixDomainType.RationDimension);
			GetDimensionDataForFormulasArg argument = new GetDimensionDataForFormulasArg(dimensionId.Value, formulas.Select((TFormula x) => x.Id).ToList(), ((NorrorelEnum)norrorelDomainType).Name);
			FunctionResponse functionResponse = await ((ICanExecuteApiFunction)_businessServices).ExecuteFunction(ApiFunction.GetDimensionDataForFormulas, new Recipe(), argument);
			List<FormulaGetDimensionDataResult> getDimensionDataResults = functionResponse.Result.Json.FromJson<List<FormulaGetDimensionDataResult>>();
			Dimension dimension = await _businessServices.DomainObjectCache.Cache<Dimension>(dimensionId.Value, false);
			foreach (TFormula formula in formulas)
			{
				// The first result matching both the formula id and the dimension id is used;
				// formulas with no match fall through to the placeholder below.
				FormulaGetDimensionDataResult formulaDimensionData = getDimensionDataResults.FirstOrDefault((FormulaGetDimensionDataResult p) => p.FormulaDimension.FormulaId == formula.Id && p.FormulaDimension.DimensionId == dimensionId.Value);
				if (formulaDimensionData != null)
				{
					formula.SetDimension(formulaDimensionData.FormulaDimension, formulaDimensionData.Dimension);
				}
				// The placeholder is skipped when a stored record was just applied or the formula
				// already carries this dimension.
				if (formula.FormulaDimension != null && formula.FormulaDimension.DimensionId == dimensionId)
				{
					continue;
				}
				if (norrorelDomainType == BestmixDomainType.RationDimension)
				{
					formula.SetDimension(new RationDimension
					{
						DimensionId = dimensionId.Value,
						FormulaId = formula.Id
					}, dimension);
				}
				else if (norrorelDomainType == BestmixDomainType.RecipeDimension)
				{
					formula.SetDimension(new RecipeDimension
					{
						DimensionId = dimensionId.Value,
						FormulaId = formula.Id
					}, dimension);
				}
			}
			return;
		}
	}

	/// <summary>
	/// Only the given id is used and the working data set is ignored; passing 0 clears the
	/// formula's dimension.
	/// </summary>
	public Task ApplyFormulaDimension(Formula formula, int dimensionId)
	{
		return formula switch
		{
			Recipe => ApplyFormulaDimension<RecipeDimension>(formula, null, null, dimensionId, true, GetFromApiFunction, false), 
			Ration => ApplyFormulaDimension<RationDimension>(formula, null, null, dimensionId, true, GetFromApiFunction, false), 
			Product => Task.CompletedTask, 
			_ => throw new NorrorelException(NorrorelExceptionCode.DomainException, "unsupported formulatype for ApplyFormulaDimension : '" + formula.GetType().NameWithGeneric() + "'"), 
		};
	}

	/// <summary>
	/// With the override id null and only-override true, the resolved id is null, so the generic
	/// method calls SetDimension(null, null).
	/// </summary>
	public Task ClearFormulaDimension(Formula formula)
	{
		return formula switch
		{
			Recipe => ApplyFormulaDimension<RecipeDimension>(formula, null, null, null, true, GetFromApiFunction, false), 
			Ration => ApplyFormulaDimension<RationDimension>(formula, null, null, null, true, GetFromApiFunction, false), 
			Product => Task.CompletedTask, 
			_ => throw new NorrorelException(NorrorelExceptionCode.DomainException, "unsupported formulatype for ApplyFormulaDimension : '" + formula.GetType().NameWithGeneric() + "'"), 
		};
	}

	public Task ApplyFormulaDimension(Formula formula, int? overrideFormulaId, bool? overrideParametersValues, int? overrideDimensionId, bool shouldOnlyTakeOverrideDimensionId = false, bool ignorePermissionCheckOnDimension = false)
	{
		return formula switch
		{
			Recipe => ApplyFormulaDimension<RecipeDimension>(formula, overrideFormulaId, overrideParametersValues, overrideDimensionId, shouldOnlyTakeOverrideDimensionId, GetFromApiFunction, ignorePermissionCheckOnDimension), 
			Ration => ApplyFormulaDimension<RationDimension>(formula, overrideFormulaId, overrideParametersValues, overrideDimensionId, shouldOnlyTakeOverrideDimensionId, GetFromApiFunction, ignorePermissionCheckOnDimension), 
			Product => Task.CompletedTask, 
			_ => throw new NorrorelException(NorrorelExceptionCode.DomainException, "unsupported formulatype for ApplyFormulaDimension : '" + formula.GetType().NameWithGeneric() + "'"), 
		};
	}

	/// <summary>
	/// Order matters: resolve the id, check permission, load the stored data, trim it, apply a
	/// clone or a placeholder, then repeat for sub-recipes. The loader delegate supplies the stored
	/// Dimension and FormulaDimension for a key and argument.
	/// </summary>
	public async Task ApplyFormulaDimension<TDimension>(Formula formula, int? overrideFormulaId, bool? overrideParametersValues, int? overrideDimensionId, bool shouldOnlyTakeOverrideDimensionId, Func<NorrorelDomainKey, FormulaGetDimensionDataArg, Task<(Dimension, FormulaDimension)>> getDimensionData, bool ignorePermissionCheckOnDimension = false) where TDimension : FormulaDimension, new()
	{
		Ensure.NotNull(formula, "Formula cannot be null when trying to apply dimension to it");
		if (!_businessServices.ApplicationSettings.UseDimensions)
		{
			return;
		}

		// Example: only-override false, override null, working data set 5 gives 5; only-override
		// true with override null gives null, which clears the dimension below.
		int? resolvedDimensionId = (shouldOnlyTakeOverrideDimensionId ? overrideDimensionId : (overrideDimensionId ?? _businessServices.WorkingDataSet.DimensionId));
		if (!resolvedDimensionId.HasValue || resolvedDimensionId == 0)
		{
			formula.SetDimension(null, null);
			return;
		}

		int dimensionId = resolvedDimensionId.Value;
		bool hasReadPermission = await _businessServices.SecurityManager.HasEntityPermission(dimensionId, BestmixDomainType.Dimension, EntityPermission.Read);
		// Without read permission and without the ignore flag, the formula is left unchanged and
		// its sub-recipes are not visited.
		if (ignorePermissionCheckOnDimension || hasReadPermission)
		{
			// An override formula id loads the stored dimension data of that formula while
			// applying it to this one.
			int formulaId = overrideFormulaId ?? formula.Id;
			TDimension formulaDimension = new TDimension
			{
				FormulaId = formulaId,
				DimensionId = dimensionId
			};
			NorrorelDomainKey formulaDimensionKey = new NorrorelDomainKey(formulaDimension);
			string domainTypeName = ((NorrorelEnum)new TDimension().GetMappedDomainType()).Name;
			var (dbDimension, formulaDimensionDb) = await GetDimensionData(getDimensionData, formulaId, formulaDimensionKey, dimensionId, domainTypeName);
			// Every stored composition value loses its absolute amount before the record is
			// applied.
			formulaDimensionDb?.Composition?.ForEach(delegate(CompositionValue x)
			{
				x.AmountAbsolute = null;
			});
			// A null overrideParametersValues counts as true and keeps the stored parameter
			// values; only an explicit false clears them.
			if (!(overrideParametersValues ?? true))
			{
				formulaDimensionDb?.ParameterValues?.Clear();
			}
			if (formulaDimensionDb != null)
			{
				// The formula gets a clone of the loaded record, not the loaded instance.
				formula.SetDimension(formulaDimensionDb.Clone(), dbDimension);
			}
			// The fallback covers unsaved formulas and formulas with no stored record, giving them
			// an empty dimension with the resolved ids.
			if (formula.FormulaDimension == null || formula.FormulaDimension.DimensionId != dimensionId)
			{
				formula.SetDimension(new TDimension
				{
					DimensionId = dimensionId,
					FormulaId = formulaId
				}, dbDimension);
			}
			// For an unsaved formula the dimension's own Id and FormulaId are reset to 0, so a
			// record loaded through an override formula id does not keep the source formula's ids.
			if (formula.Id == 0)
			{
				formula.FormulaDimension.Id = 0;
				formula.FormulaDimension.FormulaId = 0;
			}
			IEnumerable<Recipe> includedSubRecipes = formula.IncludedSubRecipes;
			// Each included sub-recipe gets the same overrides except the formula id, but the
			// permission check is never skipped for children.
			foreach (Recipe childFormula in includedSubRecipes ?? Array.Empty<Recipe>())
			{
				// The non-generic overload is called, so each child is dispatched again by its
				// runtime type; the override formula id is dropped so each child uses its own id.
				await ApplyFormulaDimension(childFormula, null, overrideParametersValues, overrideDimensionId, shouldOnlyTakeOverrideDimensionId, false);
			}
		}
	}

	/// <summary>
	/// A formula id of 0 or less cannot have a stored record, so only the Dimension is read from
	/// the cache and the loader is not called.
	/// </summary>
	private async Task<(Dimension?, FormulaDimension?)> GetDimensionData(Func<NorrorelDomainKey, FormulaGetDimensionDataArg, Task<(Dimension, FormulaDimension)>> getDimensionData, int formulaId, NorrorelDomainKey formulaDimensionKey, int dimensionId, string domainTypeName)
	{
		Dimension db_dimension;
		FormulaDimension formulaDimensionDb;
		if (formulaId <= 0)
		{
			db_dimension = await _businessServices.DomainObjectCache.Cache<Dimension>(dimensionId, false);
			formulaDimensionDb = null;
		}
		else
		{
			(db_dimension, formulaDimensionDb) = await getDimensionData(formulaDimensionKey, new FormulaGetDimensionDataArg(dimensionId, formulaId, domainTypeName));
		}
		return (db_dimension, formulaDimensionDb);
	}

	/// <summary>
	/// The default loader runs the FormulaGetDimensionData API function with a blank Recipe and
	/// reads both objects from the JSON result.
	/// </summary>
	private async Task<(Dimension?, FormulaDimension?)> GetFromApiFunction(NorrorelDomainKey formulaDimensionKey, FormulaGetDimensionDataArg formulaGetDimensionDataArg)
	{
		FormulaGetDimensionDataResult resultFromApi = (await ((ICanExecuteApiFunction)_businessServices).ExecuteFunction(ApiFunction.FormulaGetDimensionData, new Recipe(), formulaGetDimensionDataArg)).Result.Json.FromJson<FormulaGetDimensionDataResult>();
		Dimension dimensionDb = resultFromApi.Dimension;
		FormulaDimension formulaDimensionDb = resultFromApi.FormulaDimension;
		return (dimensionDb, formulaDimensionDb);
	}
}
