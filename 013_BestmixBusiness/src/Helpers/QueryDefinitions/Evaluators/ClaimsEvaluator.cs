/*
 * Decides whether a formula's claim values satisfy a claim filter. Evaluate keeps only the claim
 * values whose ClaimId the filter lists and can reject the formula when requested claims are
 * missing. It then hands the matched values to IsInQuery or IsNotInQuery by operator name. Both
 * helpers compare a status name with the filter's enum name: either the declaration status with
 * the calculated status as fallback, or the calculated status alone.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.Evaluators;

using Domain.Blobs;
using Domain.Dtos.QueryDefinitions.Shared.Enums;
using Domain.DomainObjectInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Domain.DomainObjects.Formulas;

public static class ClaimsEvaluator
{
  /// <summary>
  ///   Performs an AND-based evaluation of any specified claims.
  /// </summary>
  public static Boolean Evaluate(Formula formula, ClaimValueFilter filter)
  {
    //this evaluator only works for formulas that implement IHasClaims. If they do not, immediately return false
    if (formula is not IHasClaims hasClaims)
      return false;

    var queryClaimValues = hasClaims.ClaimValues
      .Where(x => filter.ClaimIds.Contains(x.ClaimId))
      .ToList();

    var propertyName = NorrorelEnum.GetByName<ClaimValueProperty>(filter.PropertyName).Name;

    // When the matched count differs from the number of requested ClaimIds the formula is
    // rejected, except when the property is DeclarationStatus or the enum value is "Unknown"; then
    // only the claims actually found are tested below.
    if ((queryClaimValues.Count != filter.ClaimIds.Count) && propertyName != nameof(ClaimValueProperty.DeclarationStatus) && filter.EnumValue != "Unknown")
      return false;

    // With no matching claim values at all the result is false for either operator, so a formula
    // carrying none of the claims never passes an IsNotIn test either.
    if (queryClaimValues.IsNotNullOrEmpty())
    {
      Boolean isIn = filter.OperatorName switch
      {
        "IsIn" => IsInQuery(queryClaimValues, propertyName, filter.EnumValue),
        "IsNotIn" => IsNotInQuery(queryClaimValues, propertyName, filter.EnumValue),
        _ => throw new ArgumentOutOfRangeException()
      };

      return isIn;
    }

    return false;
  }

  /// <summary>
  /// Succeeds only when every matched claim has the requested status; e.g. statuses A and A against
  /// "A" give true, while A and B give false.
  /// </summary>
  private static Boolean IsInQuery(List<ClaimValue> claimValues, String claimProperty, String enumNameValue)
  {
    switch (claimProperty)
    {
      case nameof(ClaimValueProperty.DeclarationStatus):
        // The declared status name wins; a claim with no declared status is judged by its
        // displayed calculated status instead.
        if (claimValues.Select(x => x.DeclarationStatusName ?? x.DisplayCalculatedStatusName).ToList().All(x => x == enumNameValue))
        {
          return true;
        }
        break;
      case nameof(ClaimValueProperty.CalculatedStatus):
        if (claimValues.All(cv => cv.DisplayCalculatedStatusName == enumNameValue))
        {
          return true;
        }

        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(claimProperty));
    }

    return false;
  }

  /// <summary>
  /// Succeeds only when no matched claim has the requested status, so a single match makes the
  /// whole formula fail.
  /// </summary>
  private static Boolean IsNotInQuery(List<ClaimValue> claimValues, String claimProperty, String enumNameValue)
  {
    switch (claimProperty)
    {
      case nameof(ClaimValueProperty.DeclarationStatus):
        if (!claimValues.Select(x => x.DeclarationStatusName ?? x.DisplayCalculatedStatusName).ToList().Any(x => x == enumNameValue))
        {
          return true;
        }

        break;
      case nameof(ClaimValueProperty.CalculatedStatus):
        if (!claimValues.Any(cv => cv.DisplayCalculatedStatusName == enumNameValue))
        {
          return true;
        }

        break;
      default:
        throw new ArgumentOutOfRangeException(nameof(claimProperty));
    }

    return false;
  }
}
