/*
 * Lists the kinds of data that can be translated and, for each kind, which text fields are
 * translatable and how to read them. FieldsMapping builds a map from each type to its field tokens
 * and caches it. Convert turns each token into a Prop pair of getters on the type's list object
 * and domain object, found through TranslationTypeToListObjectMap. GetAllAllowedBySubscription
 * drops types whose feature the permission set lacks. GetAllAllowedBySubscriptionAndRights then
 * keeps only types for which the API returns at least one readable list object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.NorrorelEnums {
  public class BestmixTranslationType : NorrorelEnum, IHasTranslateToken {
    #region Enum values
    [DefaultTranslation("Recipes")] public new static BestmixTranslationType Recipes;
    [DefaultTranslation("Rations")] public new static BestmixTranslationType Rations;
    [DefaultTranslation("Ingredients")] public new static BestmixTranslationType Ingredients;
    [DefaultTranslation("Folders")] public new static BestmixTranslationType Folders;
    [DefaultTranslation("Nutrients")] public new static BestmixTranslationType Nutrients;
    [DefaultTranslation("Animal types")] public new static BestmixTranslationType AnimalTypes;
    [DefaultTranslation("Units")] public new static BestmixTranslationType Units;
    [DefaultTranslation("Report definitions")] public new static BestmixTranslationType ReportDefinitions;
    [DefaultTranslation("Declaration ingredients")] public new static BestmixTranslationType DeclarationIngredients;
    [DefaultTranslation("Declaration categories")] public new static BestmixTranslationType DeclarationCategories;
    [DefaultTranslation("Library")] public new static BestmixTranslationType Library;
    [DefaultTranslation("Parameters")] public new static BestmixTranslationType Parameters;
    #endregion
    /// <summary>
    /// Description and ExtendedDescription are the translatable fields shared by most types;
    /// FieldsMapping reuses this one list instance for several entries and copies it where fields
    /// are added.
    /// </summary>
    private static readonly List<NorrorelTranslateToken> _defaultFields = new List<NorrorelTranslateToken>() { NorrorelTranslateToken.Field_Description, NorrorelTranslateToken.Field_ExtendedDescription };

    /// <summary>
    /// Tokens listed here get a null Prop in the mapping instead of getters, so any reader of
    /// FieldsMapping must handle a null value; Parameters is the only type that lists one.
    /// </summary>
    private static readonly List<NorrorelTranslateToken> _nonStandardFields = new List<NorrorelTranslateToken>() { NorrorelTranslateToken.Field_Value };

    private static Dictionary<BestmixTranslationType, Dictionary<NorrorelTranslateToken, Prop>> _fieldMappingCache;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Keeps all allowed list objects for localizer
    /// </summary>
    public static IDictionary<BestmixTranslationType, Type> TranslationTypeToListObjectMap => new Dictionary<BestmixTranslationType, Type> {
      {Recipes, typeof(ListRecipe)}, {Rations, typeof(ListRation)}, {Ingredients, typeof(ListIngredient)}, {Folders, typeof(ListFolder)},
      {Nutrients, typeof(ListNutrient)}, {AnimalTypes, typeof(ListAnimalType)}, {Units, typeof(ListUnit)}, {ReportDefinitions, typeof(ListReportDefinition)},
      {DeclarationIngredients, typeof(ListDeclarationIngredient)}, {DeclarationCategories, typeof(ListDeclarationCategory)}, {Library, typeof(ListLibrary)}, {Parameters, typeof(ListParameter)}
    };

    /// <summary>
    /// Fields in translation types which contain the translatable text.
    /// </summary>
    public static Dictionary<BestmixTranslationType, Dictionary<NorrorelTranslateToken, Prop>> FieldsMapping {
      // Once the cache is set, every later read returns that same dictionary instance, shared by
      // all callers.
      get {
        if (_fieldMappingCache != null) {
          return _fieldMappingCache;
        }

        // Nutrients and Parameters start from a copy of _defaultFields and append one token, so
        // the shared list stays unchanged. For example, Nutrients becomes Description,
        // ExtendedDescription and FixedText, while DeclarationIngredients has only Description.
        var map = Convert(new Dictionary<BestmixTranslationType, List<NorrorelTranslateToken>>() {
          { Recipes, _defaultFields },
          { Rations, _defaultFields },
          { Ingredients, _defaultFields },
          { Folders, _defaultFields },
          { Nutrients, new List<NorrorelTranslateToken>(_defaultFields) { BestmixToken.Field_FixedText } },
          { AnimalTypes, _defaultFields },
          { Units, _defaultFields },
          { ReportDefinitions, _defaultFields },
          { DeclarationIngredients, new List<NorrorelTranslateToken>() { NorrorelTranslateToken.Field_Description } },
          { DeclarationCategories, new List<NorrorelTranslateToken>() { NorrorelTranslateToken.Field_Description, BestmixToken.Field_PluralDescription } },
          { Library, new List<NorrorelTranslateToken>() { NorrorelTranslateToken.Field_Description, BestmixToken.Field_TextContent } },
          { Parameters, new List<NorrorelTranslateToken>(_defaultFields) { NorrorelTranslateToken.Field_Value } }
        });

        _fieldMappingCache = map;

        return map;
      }
    }

    /// <summary>
    /// For each type, looks up its list object type and derives the matching domain object type. It
    /// then maps every token either to null or to a Prop whose getters read the field of the same
    /// name on both types.
    /// </summary>
    private static Dictionary<BestmixTranslationType, Dictionary<NorrorelTranslateToken, Prop>> Convert(Dictionary<BestmixTranslationType, List<NorrorelTranslateToken>> fieldMap) {
      var newDic = new Dictionary<BestmixTranslationType, Dictionary<NorrorelTranslateToken, Prop>>();

      foreach (KeyValuePair<BestmixTranslationType, List<NorrorelTranslateToken>> prop in fieldMap) {
        var fields = new Dictionary<NorrorelTranslateToken, Prop>();

        // TranslationTypeToListObjectMap builds a new dictionary on each access, so this lookup
        // creates one per type; a type missing from it would throw KeyNotFoundException here.
        Type listObjectType = TranslationTypeToListObjectMap[prop.Key];
        Type domainObjectType = listObjectType.GetDomainObjectTypeFromListObjectType();

        foreach (NorrorelTranslateToken token in prop.Value) {
          if (_nonStandardFields.Contains(token)) {
            fields[token] = null;

            continue;
          }

          // Strips the six-character "Field_" prefix from the token name and uses the rest as the
          // property name on both types; for example, Field_ExtendedDescription gives
          // ExtendedDescription.
          var fieldName = token.TokenName.Substring("Field_".Length);
          // Using ExpressionTreeHelper, one getter reads the property as IMultiLanguageTextRead
          // from a ListObject of listObjectType, and the other reads it as MultiLanguageText from
          // an IDomainObject of domainObjectType.
          fields[token] = new Prop(
            ExpressionTreeHelper.CreatePropGetter<ListObject, IMultiLanguageTextRead>(fieldName, listObjectType),
            ExpressionTreeHelper.CreatePropGetter<IDomainObject, MultiLanguageText>(fieldName, domainObjectType)
          );
        }

        newDic[prop.Key] = fields;
      }

      return newDic;
    }

    /// <summary>
    /// Holds the two getters for one translatable field; it exists only for standard tokens, since
    /// non-standard tokens map to null.
    /// </summary>
    public class Prop {
      public Func<ListObject, IMultiLanguageTextRead> ListObjectGet;
      public Func<IDomainObject, MultiLanguageText> DomainObjectGet;

      public Prop(Func<ListObject, IMultiLanguageTextRead> listObjectGet, Func<IDomainObject, MultiLanguageText> domainObjectGet) {
        ListObjectGet = listObjectGet;
        DomainObjectGet = domainObjectGet;
      }
    }

    public static new BestmixTranslationType GetByName(string name) => GetByNameWithoutDerivedTypes<BestmixTranslationType>(name);

    /// <summary>
    /// Returns IEnumerable rather than List, unlike the other enums here.
    /// </summary>
    public static new IEnumerable<BestmixTranslationType> GetAll() => GetAll2<BestmixTranslationType>();

    /// <summary>
    /// Returns the types that are allowed based on the subscription.
    /// </summary>
    /// <param name="permissionSet"></param>
    /// <returns></returns>
    public static List<BestmixTranslationType> GetAllAllowedBySubscription(PermissionSet permissionSet) {
      // Materialized with ToList so that Remove can drop types below.
      var translationTypes = GetAll().ToList();

      // Each missing feature removes its types: without ManageReports, ReportDefinitions; without
      // ManageDeclaration, both declaration types; without Feed, Rations. For example, a set with
      // ManageReports and Feed but not ManageDeclaration keeps everything except
      // DeclarationIngredients and DeclarationCategories.
      if (!permissionSet.HasFeature(BestmixFeature.ManageReports)) {
        translationTypes.Remove(ReportDefinitions);
      }

      if (!permissionSet.HasFeature(BestmixFeature.ManageDeclaration)) {
        translationTypes.Remove(DeclarationIngredients);
        translationTypes.Remove(DeclarationCategories);
      }

      if (!permissionSet.HasFeature(BestmixFeature.Feed)) {
        translationTypes.Remove(Rations);
      }

      return translationTypes;
    }

    /// <summary>
    /// Returns all types that user has access assigned (attached permission) and both the user and subscription meet the criteria.
    /// </summary>
    /// <param name="permissionSet"></param>
    /// <returns></returns>
    public static async Task<List<BestmixTranslationType>> GetAllAllowedBySubscriptionAndRights(PermissionSet permissionSet) {
      var items = new List<BestmixTranslationType>();

      // Queries the API once per allowed type, one awaited call after another, for the list
      // objects of its mapped list type. A type is kept only if at least one returned object has
      // HasReadPermission, so an empty result drops it.
      foreach (var type in GetAllAllowedBySubscription(permissionSet)) {
        if ((await NorrorelApplication.CurrentApplication.ApiClient.GetListObjects(TranslationTypeToListObjectMap[type])).Any(x => x.HasReadPermission)) {
          items.Add(type);
        }
      }

      // Sorts the kept types by TranslateToken in descending order, rather than in the order
      // GetAll returns them.
      return items.OrderByDescending(x => x.TranslateToken).ToList();
    }
  }
}
