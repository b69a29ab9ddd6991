/*
 * Builds filtered lists of the nutrient value types a formula constraint can be expressed in, and
 * maps a chosen type to its unit, display value, supply value and decimal count. Each list method
 * starts from all BestmixFormulaNutrientValueType values and drops the types its context excludes;
 * where a withVolume flag is involved, OnVolume is kept only when it is true. The extension
 * methods pick one member per type through a chain of equality checks. Any type they do not list
 * falls back to null, or to the weight-based setting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Helpers
{
    public static class FormulaNutrientConstraintHelper
    {
        public static List<BestmixFormulaNutrientValueType> GetAll(bool withVolume = false)
        {
            var all = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>();

            if (!withVolume)
            {
                // ToList builds a new list, so the removals below change only that copy, not the
                // list GetAll returned. With withVolume true, that list is returned unchanged,
                // Ingoing included.
                all = all.ToList();
                all.Remove(BestmixFormulaNutrientValueType.OnVolume);
                all.Remove(BestmixFormulaNutrientValueType.Ingoing);
            }

            return all;
        }

        public static List<BestmixFormulaNutrientValueType> GetAllNonConcentrate(bool withVolume = false)
        {
            var all = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>();

            // Because | binds tighter than &&, the last term reads (x != OnVolume) | withVolume.
            // OnVolume therefore survives only when withVolume is true, while InConcentrate and
            // Ingoing are always dropped.
            return all.Where(x => x != BestmixFormulaNutrientValueType.InConcentrate && x != BestmixFormulaNutrientValueType.Ingoing && !(x == BestmixFormulaNutrientValueType.OnVolume) | withVolume).ToList();
        }

        public static List<BestmixFormulaNutrientValueType> GetAllNonConcentrateWithIngoing(bool withVolume)
        {
            var all = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>();

            // Same filter as GetAllNonConcentrate, except that Ingoing is kept.
            return all.Where(x => x != BestmixFormulaNutrientValueType.InConcentrate && !(x == BestmixFormulaNutrientValueType.OnVolume) | withVolume).ToList();
        }

        public static List<BestmixFormulaNutrientValueType> GetNonAbsolute(bool withVolume)
        {
            var all = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>();

            // Drops Absolute, Ingoing and InConcentrate, and OnVolume unless withVolume is true.
            // GetAllNonAbsolute below differs only by keeping InConcentrate.
            return all.Where(x => x != BestmixFormulaNutrientValueType.Absolute && x != BestmixFormulaNutrientValueType.Ingoing && x != BestmixFormulaNutrientValueType.InConcentrate && !(x == BestmixFormulaNutrientValueType.OnVolume) | withVolume).ToList();
        }

        public static List<BestmixFormulaNutrientValueType> GetAllNonAbsolute(bool withVolume)
        {
            var all = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>();

            return all.Where(x => x != BestmixFormulaNutrientValueType.Absolute && x != BestmixFormulaNutrientValueType.Ingoing && !(x == BestmixFormulaNutrientValueType.OnVolume) | withVolume).ToList();
        }

        public static List<BestmixFormulaNutrientValueType> GetQueryDefinitionTypes(PermissionSet permissions, BestmixQueryDefinitionType _queryDefinitionType)
        {
            var all = GetAll(true);

            // Ingoing, OnRef, OnVolume and InConcentrate are always removed. Absolute is removed
            // only for the ingredient query definition type, compared by Name, so other query
            // types keep it.
            return all.Where(x => x != BestmixFormulaNutrientValueType.Ingoing && x != BestmixFormulaNutrientValueType.OnRef && x != BestmixFormulaNutrientValueType.OnVolume && x != BestmixFormulaNutrientValueType.InConcentrate && !(x == BestmixFormulaNutrientValueType.Absolute && _queryDefinitionType.Name == BestmixQueryDefinitionType.IngredientQueryDefinition.Name)).ToList();
        }

        public static string GenerateTokenForFilter(bool isForRatio)
        {
            StringBuilder tokenText = new StringBuilder();
            // One letter per enum value, plus one extra when the token is not for a ratio. For
            // example, with seven values and isForRatio false, max is 8 and the token is
            // "abcdefgh".
            int max = NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>().Count + (isForRatio ? 0 : 1);

            for (int i = 0; i < max; i++)
            {
                tokenText.Append(((char)('a' + i)).ToString());
            }

            return tokenText.ToString();
        }

        public static List<BestmixFormulaNutrientValueType> GetIngredientTypes()
        {
            return NorrorelEnum.GetAll<BestmixFormulaNutrientValueType>().Where(x => x == BestmixFormulaNutrientValueType.OnDM || x == BestmixFormulaNutrientValueType.OnProduct).ToList();
        }

        public static ListUnit? GetUnit(this BestmixFormulaNutrientValueType constraintType, NutrientDisplayFormatter formatter)
        {
            // Absolute and OnVolume have their own units. Every other type, including OnProduct,
            // OnDM and InConcentrate, uses the weight base unit.
            if (constraintType == BestmixFormulaNutrientValueType.Absolute) return formatter.AbsoluteUnit;
            if (constraintType == BestmixFormulaNutrientValueType.OnVolume) return formatter.VolumeBaseUnit;

            return formatter.WeightBaseUnit;
        }

        public static AnalysisDisplayValue? GetDisplayValueOnType(this AnalysisValue? analysisValue, BestmixFormulaNutrientValueType constraintType)
        {
            // A null analysisValue yields null for every type through ?., and a type without a
            // branch here, such as Ingoing, also yields null.
            if (constraintType == BestmixFormulaNutrientValueType.Absolute) return analysisValue?.DisplayValueAbsolute;
            if (constraintType == BestmixFormulaNutrientValueType.OnProduct) return analysisValue?.DisplayValueOnProduct;
            if (constraintType == BestmixFormulaNutrientValueType.InConcentrate) return analysisValue?.DisplayValueInConcentrate;
            if (constraintType == BestmixFormulaNutrientValueType.OnDM) return analysisValue?.DisplayValueOnDryMatter;
            if (constraintType == BestmixFormulaNutrientValueType.OnRef) return analysisValue?.DisplayValueOnReferenceNutrient;
            if (constraintType == BestmixFormulaNutrientValueType.OnVolume) return analysisValue?.DisplayValueOnVolume;

            return null;
        }

        public static double? GetDisplaySupplyValueOnType(this AnalysisValue? analysisValue, BestmixFormulaNutrientValueType constraintType)
        {
            if (constraintType == BestmixFormulaNutrientValueType.Absolute) return analysisValue?.DisplaySupplyValueAbsoluteValue;
            if (constraintType == BestmixFormulaNutrientValueType.OnProduct) return analysisValue?.DisplaySupplyValueOnProductValue;
            if (constraintType == BestmixFormulaNutrientValueType.InConcentrate) return analysisValue?.DisplaySupplyValueInConcentrateValue;
            if (constraintType == BestmixFormulaNutrientValueType.OnDM) return analysisValue?.DisplaySupplyValueOnDryMatterValue;
            if (constraintType == BestmixFormulaNutrientValueType.OnRef) return analysisValue?.DisplaySupplyValueOnReferenceNutrientValue;
            if (constraintType == BestmixFormulaNutrientValueType.OnVolume) return analysisValue?.DisplaySupplyValueOnVolumeValue;

            return null;
        }

        public static int GetNumberOfDecimals(this BestmixFormulaNutrientValueType constraintType, NutrientDisplayFormatter? formatter)
        {
            // Without a formatter the count defaults to 2. Otherwise OnVolume and Absolute have
            // their own settings, and all remaining types use the weight-based count.
            if (formatter == null) return 2;
            if (constraintType == BestmixFormulaNutrientValueType.OnVolume) return formatter.VolumeBaseNumberOfDecimals;
            if (constraintType == BestmixFormulaNutrientValueType.Absolute) return formatter.AbsoluteNumberOfDecimals;

            return formatter.WeightBaseNumberOfDecimals;
        }
    }
}
