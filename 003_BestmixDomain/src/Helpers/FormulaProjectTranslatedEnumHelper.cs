/*
 * Builds per-instance copies of two enumeration-like value sets (material constraint types and
 * side-by-side composition columns), relabels some of them according to project type,
 * batch-or-percentage mode and a unit text, and stores them in a static concurrent registry. The
 * key is a GUID created for each helper. A caller constructs the helper, calls one or both
 * Register methods, reads the translated values back through TranslatedEnumTracker using the
 * helper's Token, and finally calls UnRegister. The registry is shared by all instances, and
 * entries stay until they are removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    public class FormulaProjectTranslatedEnumHelper
    {
        /// <summary>
        /// A new GUID string is created for each instance and used as the registry key, so helpers
        /// that exist at the same time keep separate translated sets.
        /// </summary>
        public string Token { get; }
        public bool ToBatchWeight { get; }
        /// <summary>
        /// Passed as the parameter to the weight and dry-matter tokens, so the absolute-value
        /// labels include this unit text.
        /// </summary>
        private string UnitDescription { get; }

        public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken WeightToken { get; }
        public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken FieldPercOrBatchToken { get; }
        public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken FieldPercOrBatchDMToken { get; }
        public Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken FieldPercOrBatchRefToken { get; }

        public FormulaProjectTranslatedEnumHelper(FormulaProject formulaProject, bool toBatchWeight, string unitDescription)
        {
            Token = Guid.NewGuid().ToString();
            ToBatchWeight = toBatchWeight;
            UnitDescription = unitDescription;
            // A RecipeProject gets the ingoing-weight label, and every other FormulaProject gets
            // the plain weight label.
            WeightToken = formulaProject is RecipeProject ? BestmixToken.Field_IngoingWeight_Unit : BestmixToken.Field_Weight_Unit;

            // Example: toBatchWeight true gives Field_Batch, Field_BatchDM and Field_BatchRef for
            // the three amount labels, and false gives the Percentage, PercentageDM and
            // PercentageRef tokens.
            FieldPercOrBatchToken = ToBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage;
            FieldPercOrBatchDMToken = ToBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM;
            FieldPercOrBatchRefToken = ToBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef;

        }

        public void RegisterTranslatedCompositionEnums()
        {
            // Translate tokens are assigned on the values returned by
            // ToNonStaticCloneForTranslation, not directly on those returned by GetAll.
            var newValues = BestmixFormulaMaterialConstraintType
                .GetAll()
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();
            // ToDictionary throws if two values share a Name. The dictionary only gives access to
            // the five entries relabelled below, and the whole list is what gets registered.
            var valueDictionary = newValues.ToDictionary(i => i.Name);

            valueDictionary.GetValueForKey("Absolute").TranslateToken = WeightToken.WithParams(UnitDescription);
            valueDictionary.GetValueForKey("AbsoluteDM").TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);

            valueDictionary.GetValueForKey("Amount").TranslateToken = FieldPercOrBatchToken;
            valueDictionary.GetValueForKey("AmountDM").TranslateToken = FieldPercOrBatchDMToken;
            valueDictionary.GetValueForKey("AmountRef").TranslateToken = FieldPercOrBatchRefToken;

            // Registering again with the same Token replaces the set stored earlier for it.
            TranslatedEnumTracker.RegisterTranslatedMaterialConstraintEnums(Token, newValues);
        }

        public void RegisterTranslatedSideBySideCompositionColumnEnums(FormulaProject project)
        {
            // When the project has no concentrates, only the non-concentrate columns are cloned,
            // relabelled and registered.
            var newValues = (project.HasConcentrates ? BestmixSideBySideCompositionColumn.GetAll() : BestmixSideBySideCompositionColumn.GetNonConcentrate())
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();
            var valueDictionary = newValues.ToDictionary(i => i.Name);

            // The mapping matches the constraint types, but here the dry-matter entries are named
            // OnDryMatter and AmountDryMatter.
            valueDictionary.GetValueForKey("Absolute").TranslateToken = WeightToken.WithParams(UnitDescription);
            valueDictionary.GetValueForKey("OnDryMatter").TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);

            valueDictionary.GetValueForKey("Amount").TranslateToken = FieldPercOrBatchToken;
            valueDictionary.GetValueForKey("AmountDryMatter").TranslateToken = FieldPercOrBatchDMToken;
            valueDictionary.GetValueForKey("AmountRef").TranslateToken = FieldPercOrBatchRefToken;

            TranslatedEnumTracker.RegisterTranslatedSideBySideCompositionColumnEnums(Token, newValues);
        }

        /// <summary>
        /// Removes both the constraint-type set and the column set stored under this helper's
        /// Token.
        /// </summary>
        public void UnRegister()
        {
            TranslatedEnumTracker.UnRegister(Token);
        }

        public static class TranslatedEnumTracker
        {
            /// <summary>
            /// The outer key is a helper Token and the inner key is a value's Name.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>> TranslatedMaterialConstraintTypes { get; }

            static TranslatedEnumTracker()
            {
                TranslatedMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>>();
                TranslatedSideBySideCompositionColumnTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixSideBySideCompositionColumn>>();

            }

            /// <summary>
            /// Returns null when nothing is registered for tokenKey. Otherwise it looks the name up
            /// in that token's set.
            /// </summary>
            public static BestmixFormulaMaterialConstraintType GetTranslatedFormulaMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var tokenDictionary = TranslatedMaterialConstraintTypes.GetValueForKey(tokenKey);
                if (tokenDictionary == null)
                {
                    return null;
                }
                return tokenDictionary.GetValueForKey(constraintTypeName);
            }

            /// <summary>
            /// Returns null, not an empty list, when the token is unknown. Otherwise it returns a
            /// new list built from the dictionary's values.
            /// </summary>
            public static List<BestmixFormulaMaterialConstraintType> GetTranslatedFormulaMaterialConstraintTypes(string tokenKey)
            {
                var tokenDictionary = TranslatedMaterialConstraintTypes.GetValueForKey(tokenKey);
                return tokenDictionary?.Values.ToList();
            }

            public static void RegisterTranslatedMaterialConstraintEnums(string tokenKey, List<BestmixFormulaMaterialConstraintType> types)
            {
                // The inner dictionary is built with a case-insensitive comparer, so name lookups
                // through the getters ignore case.
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);

                // The update delegate ignores the existing dictionary and returns the new one, so
                // a repeat registration replaces the old set as a whole.
                TranslatedMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }


            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixSideBySideCompositionColumn>> TranslatedSideBySideCompositionColumnTypes { get; }

            public static BestmixSideBySideCompositionColumn GetTranslatedSideBySideCompositionColumnType(string tokenKey, string constraintTypeName)
            {
                var tokenDictionary = TranslatedSideBySideCompositionColumnTypes.GetValueForKey(tokenKey);
                if (tokenDictionary == null)
                {
                    return null;
                }
                return tokenDictionary.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixSideBySideCompositionColumn> GetTranslatedSideBySideCompositionColumnTypes(string tokenKey)
            {
                var tokenDictionary = TranslatedSideBySideCompositionColumnTypes.GetValueForKey(tokenKey);
                return tokenDictionary?.Values.ToList();
            }

            public static void RegisterTranslatedSideBySideCompositionColumnEnums(string tokenKey, List<BestmixSideBySideCompositionColumn> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);

                // Same replace-on-repeat behaviour as the constraint-type registry.
                TranslatedSideBySideCompositionColumnTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// TryRemove leaves a dictionary unchanged when the token is absent, so repeated or
            /// premature calls remove nothing. The removed values are discarded.
            /// </summary>
            public static void UnRegister(string tokenKey)
            {
                TranslatedMaterialConstraintTypes.TryRemove(tokenKey, out var outValue);
                TranslatedSideBySideCompositionColumnTypes.TryRemove(tokenKey, out var outValue2);
            }
        }


    }
}
