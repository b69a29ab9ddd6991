/*
 * Adds equality constraints so that repeated inclusions of the same base formula keep the same
 * composition. Solver columns are grouped by base formula. Each inclusion becomes a list of tuples
 * keyed by its path below that formula and its material, and GenerateCheckEqualAmounts receives
 * those lists. Every pair of inclusions is then joined on that key, and product-difference terms
 * pinned between Const0 and Const0 are added to the sub-model's SolverMatrix. Columns of fixed
 * formulas give no constraint when fixedSolverVariablesWithHighestAmount is given and lacks their
 * variable.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Core.Helpers;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Entities;
using Bestmix.Business.Solver.Contract;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Optimization.Backends;
using Bestmix.Optimization.Containers;
using Bestmix.Optimization.Solvers;
using System.Diagnostics.CodeAnalysis;

namespace Bestmix.Business.Solver;

public sealed partial class Optimizer
	{
		private void checkEqual(SolverSubModel subModel, List<SolverColumnsForFormula> includedSolverColumnsForFormula, MaterialGroupIgnoreType? ignoreType, BlendOptimizationMethod blendOptimizationMethod, HashSet<SolverVariable>? fixedSolverVariablesWithHighestAmount)
		{
			// Each group holds every inclusion of one base formula. A group with a single
			// inclusion produces no pairs below.
			var gr = includedSolverColumnsForFormula.GroupBy(x => x.BaseFormulaTypedId);

			gr.ForEach(x =>
			{
				var formulaTypedId = x.Key;

				// Item1 is the path suffix below the formula. Item2 is that suffix, or the base id
				// when the suffix is empty, and serves with the material (Item3) as the join key.
				// Item4 is the variable, Item5 and Item6 are the fixed-formula flag and its top
				// id, and Item7 is the constraint id used in labels.
				Func<SolverColumn, (string baseIdStringTree, string baseIdPath, NorrorelTypedId materialTypedId, SolverVariable solverVariable, bool IsFixedFormula, NorrorelTypedId TopFixedTypedId, int materialConstraintId, NorrorelTypedId mainEntityTypedId)> selectBaseIdString = y =>
				{
					var res = searchIndexInBaseIdTree(y.BaseIdTree);

					return (
						res,
						res == "" ? y.BaseTypedId.Id.ToString() : res,
						y.MaterialTypedId,
						y.SolverVariable,
						y.IsFixedFormula,
						y.TopFixedTypedId,
						y.MaterialConstraint?.Id ?? 0,
						y.MainEntityTypedId
						);
				};

				// Finds the first entry equal to the group's formula and appends "_RC" plus the id
				// of each later entry. For example, ids 5 and 7 after it give "_RC5_RC7". If the
				// formula is absent or last, the result is empty.
				string searchIndexInBaseIdTree(List<Tuple<string, NorrorelTypedId>> baseIdTree)
				{
					var newBaseIdString = "";
					var bIndex = baseIdTree.FindIndex(x => x.Item2 == formulaTypedId);

					if (bIndex >= 0)
					{
						while (++bIndex < baseIdTree.Count)
						{
							newBaseIdString += $"_RC{baseIdTree[bIndex].Item2.Id}";
						}
					}

					return newBaseIdString;
				}

				var baseIdStringSolverDataForIncludedRecipes = x.Select(y =>
				{
					// Keeps only columns whose tree entries all match one of the two typed ids. An
					// empty tree passes All and falls back to the base id as its path.
					var baseIdStringTree = y.SolverColumns.Where(x => x.BaseIdTree.All(baseId => baseId.Item2 == MainEntityTypeEnum.Ingredient.GetTypedId() || baseId.Item2 == FormulaTypeEnum.FormulaBuilderFormula.GetTypedId()))
						.Select(selectBaseIdString)
						.ToList();

					return baseIdStringTree;
				}).ToList();

				GenerateCheckEqualAmounts(formulaTypedId, baseIdStringSolverDataForIncludedRecipes);

				// Compares each unordered pair of inclusions once (fn1 < fn2).
				for (var fn1 = 0; fn1 < baseIdStringSolverDataForIncludedRecipes.Count - 1; fn1++)
				{
					var allSolverDataForIncludedRecipe1 = baseIdStringSolverDataForIncludedRecipes[fn1];

					for (var fn2 = fn1 + 1; fn2 < baseIdStringSolverDataForIncludedRecipes.Count; fn2++)
					{
						var allSolverDataForIncludedRecipe2 = baseIdStringSolverDataForIncludedRecipes[fn2];

						// Inclusions must map one to one, so unequal sizes abort the whole check.
						if (allSolverDataForIncludedRecipe2.Count != allSolverDataForIncludedRecipe1.Count)
						{
							throw new System.Exception("Number of solver columns between two equal included formulas not equal");
						}

						var allJoinedSolverColumn = allSolverDataForIncludedRecipe1.Join(allSolverDataForIncludedRecipe2,
							x => new { x.Item2, x.Item3 },
							y => new { y.Item2, y.Item3 },
							(x, y) => new { x, y })
							.ToList();

						// Fewer join results mean some key found no partner. More mean a key is
						// duplicated.
						if (allJoinedSolverColumn.Count != allSolverDataForIncludedRecipe2.Count)
						{
							throw new System.Exception("Number of joined columns is not equal to number of columns in included formulas");
						}

						// By formula group, each column's share of its inclusion must match its
						// partner's: x1*(T2-x2) - x2*(T1-x1) reduces to x1*T2 - x2*T1.
						if (blendOptimizationMethod == BlendOptimizationMethod.ByFormulaGroup)
						{
							allJoinedSolverColumn.ForEach(x =>
							{
								SolverTerm term = null;

								// A fixed-formula column outside the highest-amount set gets no
								// constraint.
								if (fixedSolverVariablesWithHighestAmount is not null && x.x.Item5 && !fixedSolverVariablesWithHighestAmount.Contains(x.x.Item4))
								{
									term = null;
								}
								else
								{
									// Builds x1 times the sum of the other columns of inclusion 2,
									// using the values returned by GetVariableValue.
									allSolverDataForIncludedRecipe2
									.Where(y =>
										y.Item2 != x.x.Item2 || y.Item3 != x.x.Item3
										)
									.ForEach(y =>
									{
										SolverTerm.Add(ref term, (SolverTerm)m_solver.GetVariableValue(x.x.Item4) * (SolverTerm)m_solver.GetVariableValue(y.Item4));
									});

									// Subtracts x2 times the sum of the other columns of inclusion
									// 1.
									allSolverDataForIncludedRecipe1
									.Where(y =>
										y.Item2 != x.y.Item2 || y.Item3 != x.y.Item3
										)
									.ForEach(y =>
									{
										SolverTerm.Add(ref term, -(SolverTerm)m_solver.GetVariableValue(x.y.Item4) * (SolverTerm)m_solver.GetVariableValue(y.Item4));
									});
								}

								if (term is not null)
								{
									// The label combines formula id, pair indices, both paths and
									// the constraint id, keeping labels distinct per column and
									// pair.
									var label = $"RC{formulaTypedId.Id}_{fn1}_{fn2}{x.x.Item1}{x.y.Item1}_Ing{x.x.Item7}";
									subModel.SolverMatrix.AddConstraint(label, (Const0 <= term <= Const0));
								}
							});
						}
						else
						{
							// Otherwise, every pair of matched columns must keep the same ratio in
							// both inclusions: a3*b4 - a4*b3. For example, a = (2, 6) and b = (1,
							// 3) give 2*3 - 6*1 = 0.
							for (var fn3 = 0; fn3 < allJoinedSolverColumn.Count - 1; fn3++)
							{
								for (var fn4 = fn3 + 1; fn4 < allJoinedSolverColumn.Count; fn4++)
								{
									string? label = null;
									SolverTerm? term = null;
									// Two fixed columns under the same top fixed id are skipped.
									if (fixedSolverVariablesWithHighestAmount is not null && allJoinedSolverColumn[fn3].x.Item5 && allJoinedSolverColumn[fn4].x.Item5 && allJoinedSolverColumn[fn3].x.Item6 == allJoinedSolverColumn[fn4].x.Item6)
									{
										term = null;
									}
									else
									{
										// Any fixed column outside the highest-amount set also
										// suppresses the pair's constraint.
										if (fixedSolverVariablesWithHighestAmount is not null && (
												(allJoinedSolverColumn[fn3].x.Item5 && !fixedSolverVariablesWithHighestAmount.Contains(allJoinedSolverColumn[fn3].x.Item4)) ||
												(allJoinedSolverColumn[fn4].x.Item5 && !fixedSolverVariablesWithHighestAmount.Contains(allJoinedSolverColumn[fn4].x.Item4)))
											)
										{
											term = null;
										}
										else
										{
											term =
											(SolverTerm)m_solver.GetVariableValue(allJoinedSolverColumn[fn3].x.Item4) * (SolverTerm)m_solver.GetVariableValue(allJoinedSolverColumn[fn4].y.Item4)
											- (SolverTerm)m_solver.GetVariableValue(allJoinedSolverColumn[fn4].x.Item4) * (SolverTerm)m_solver.GetVariableValue(allJoinedSolverColumn[fn3].y.Item4)
											;

											label = $"RC{formulaTypedId.Id}_{fn1}_{fn2}{allJoinedSolverColumn[fn3].x.Item1}_Ing{allJoinedSolverColumn[fn3].x.Item7}{allJoinedSolverColumn[fn4].x.Item1}_Ing{allJoinedSolverColumn[fn4].x.Item7}";
										}
									}

									// Label is only set together with a non-null term, so it is
									// never null here.
									if (term is not null)
									{
										subModel.SolverMatrix.AddConstraint(label, (Const0 <= term <= Const0));
									}
								}
							}
						}
					}
				}
			});
		}
    }
