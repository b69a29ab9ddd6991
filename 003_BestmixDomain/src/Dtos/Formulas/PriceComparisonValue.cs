/*
 * Holds the price figures of one ingredient price list, keyed by IngredientPriceListId.
 * Contribution, difference and percentual difference are each stored twice, as an absolute and a
 * percentual variant. ContributionTypeName decides which variant the three combined read-only
 * properties return. Every variant setter also notifies its combined property, so bound views
 * refresh whichever type is active. The price list itself is looked up from its id on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using System;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class PriceComparisonValue : OverwritableObjectWithListObjects
    {
        public PriceComparisonValue()
        { }

        private int ingredientPriceListId;
        [ProtectedField]
        [DomainKeyField(1)]
        public int IngredientPriceListId
        {
            get { return ingredientPriceListId; }
            set
            {
                // Changing the id changes which list object IngredientPricelist returns, so that
                // property is raised as well.
                if (ingredientPriceListId == value)
                    return;
                ingredientPriceListId = value;
                NotifyOfPropertyChange(() => IngredientPricelist);
                NotifyOfPropertyChange(() => IngredientPriceListId);
            }
        }

        private double? price;
        public double? Price
        {
            get { return price; }
            set
            {
                // Price, DifferencePrice and PercentualDifferencePrice have no combined
                // counterpart and notify only themselves.
                if (price == value)
                    return;
                price = value;
                NotifyOfPropertyChange(() => Price);
            }
        }

        private double? differencePrice;
        public double? DifferencePrice
        {
            get { return differencePrice; }
            set
            {
                if (differencePrice == value)
                    return;
                differencePrice = value;
                NotifyOfPropertyChange(() => DifferencePrice);
            }
        }

        private double? percentualDifferencePrice;
        public double? PercentualDifferencePrice
        {
            get { return percentualDifferencePrice; }
            set
            {
                if (percentualDifferencePrice == value)
                    return;
                percentualDifferencePrice = value;
                NotifyOfPropertyChange(() => PercentualDifferencePrice);
            }
        }

        private double? contributionAbs;
        public double? ContributionAbs
        {
            get { return contributionAbs; }
            set
            {
                if (contributionAbs == value)
                    return;
                contributionAbs = value;
                // Contribution is raised even when the percentual type is active. The combined
                // value then stays the same, but views re-read it anyway.
                NotifyOfPropertyChange(() => Contribution);
                NotifyOfPropertyChange(() => ContributionAbs);
            }
        }

        private double? differenceAbs;
        public double? DifferenceAbs
        {
            get { return differenceAbs; }
            set
            {
                if (differenceAbs == value)
                    return;
                differenceAbs = value;
                // The absolute and percentual variants of each figure are paired the same way:
                // both setters raise the one combined property that may expose them.
                NotifyOfPropertyChange(() => Difference);
                NotifyOfPropertyChange(() => DifferenceAbs);
            }
        }

        private double? percentualDifferenceAbs;
        public double? PercentualDifferenceAbs
        {
            get { return percentualDifferenceAbs; }
            set
            {
                if (percentualDifferenceAbs == value)
                    return;
                percentualDifferenceAbs = value;
                NotifyOfPropertyChange(() => PercentualDifference);
                NotifyOfPropertyChange(() => PercentualDifferenceAbs);
            }
        }

        private double? contributionPerc;
        public double? ContributionPerc
        {
            get { return contributionPerc; }
            set
            {
                if (contributionPerc == value)
                    return;
                contributionPerc = value;
                NotifyOfPropertyChange(() => Contribution);
                NotifyOfPropertyChange(() => ContributionPerc);
            }
        }

        private double? differencePerc;
        public double? DifferencePerc
        {
            get { return differencePerc; }
            set
            {
                if (differencePerc == value)
                    return;
                differencePerc = value;
                NotifyOfPropertyChange(() => Difference);
                NotifyOfPropertyChange(() => DifferencePerc);
            }
        }

        private double? percentualDifferencePerc;
        public double? PercentualDifferencePerc
        {
            get { return percentualDifferencePerc; }
            set
            {
                if (percentualDifferencePerc == value)
                    return;
                percentualDifferencePerc = value;
                NotifyOfPropertyChange(() => PercentualDifference);
                NotifyOfPropertyChange(() => PercentualDifferencePerc);
            }
        }

        /// <summary>
        /// Carries JsonIgnore, so it is not serialized. After Newtonsoft deserialization it is
        /// null, and all three combined properties return null until it is set again. The setter
        /// ignores case, but the selectors below compare with ==, which is ordinal, so a name that
        /// matches only when case is ignored selects nothing.
        /// </summary>
        private string contributionTypeName = null;
        [Newtonsoft.Json.JsonIgnore]
        public string ContributionTypeName
        {
            get { return contributionTypeName; }
            set
            {
                if (String.Equals(contributionTypeName, value, StringComparison.InvariantCultureIgnoreCase))
                    return;
                contributionTypeName = value;
                NotifyOfPropertyChange(() => Contribution);
                NotifyOfPropertyChange(() => Difference);
                NotifyOfPropertyChange(() => PercentualDifference);
                NotifyOfPropertyChange(() => ContributionTypeName);
            }
        }

        /// <summary>
        /// Example: with ContributionTypeName equal to BestmixContribution.Percentual.Name,
        /// ContributionAbs 12.5 and ContributionPerc 3.1, Contribution returns 3.1. Any other name,
        /// or null, gives null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? Contribution => ContributionTypeName == BestmixContribution.Absolute.Name ? ContributionAbs :
            (ContributionTypeName == BestmixContribution.Percentual.Name ? ContributionPerc : default(double?));

        /// <summary>
        /// Picks DifferenceAbs or DifferencePerc by the same rule as Contribution.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? Difference => ContributionTypeName == BestmixContribution.Absolute.Name ? DifferenceAbs :
            (ContributionTypeName == BestmixContribution.Percentual.Name ? DifferencePerc : default(double?));

        /// <summary>
        /// Picks PercentualDifferenceAbs or PercentualDifferencePerc by the same rule as
        /// Contribution.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public double? PercentualDifference => ContributionTypeName == BestmixContribution.Absolute.Name ? PercentualDifferenceAbs :
            (ContributionTypeName == BestmixContribution.Percentual.Name ? PercentualDifferencePerc : default(double?));

        /// <summary>
        /// Fetched by id on every read; this class keeps no cached copy.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPriceListId, true);
    }
}
