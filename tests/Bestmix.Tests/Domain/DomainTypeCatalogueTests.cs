using System.Linq;
using System.Reflection;
using Norrorel.Framework.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Tracking;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// Fills the domain catalogues once, the way the client does at start-up (framework enums first,
/// then categories, keys, images, tokens, sub types, domain types and functions of Bestmix.Domain,
/// then the meta model, whose rules every domain and list object must pass).
/// </summary>
public class DomainCatalogueFixture
{
    static DomainCatalogueFixture()
    {
        // Same start-up path as the client (RunFrameworkStartup) and as the import/export tests;
        // every step skips what an earlier fixture already filled.
        NorrorelTracker.InitializeForTesting();
        NorrorelEnumInitializer.InitDomainEnumsForAssembly(typeof(BestmixDomainType).Assembly);
        NorrorelMetaModelInitializer.InitMetaModelFromAssembly(typeof(BestmixDomainType).Assembly);
    }
}

// The framework's catalogues are process-wide and filled once; the classes that fill them run one
// after another (same collection as the framework's catalogue tests).
[Collection("NorrorelCatalogues")]
public class DomainTypeCatalogueTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void Initializer_FillsEveryDomainTypeField()
    {
        Assert.NotNull(BestmixDomainType.Ingredient);
        Assert.Equal("Ingredient", BestmixDomainType.Ingredient.Name);
        Assert.Same(BestmixDomainType.Ingredient, NorrorelDomainType.GetByName("Ingredient"));
    }

    [Fact]
    public void Initializer_TakesCategoryAndSequenceFromTheAttributes()
    {
        Assert.Equal("Main", BestmixDomainType.Ingredient.CategoryName);
        Assert.Equal(5, BestmixDomainType.Ingredient.DisplaySequence);
        Assert.True(BestmixDomainType.Ingredient.ShowInNavigation);
        Assert.Equal((short)23, BestmixDomainType.Ingredient.RefMapId);
    }

    [Fact]
    public void Initializer_KeepsHiddenTypesOutOfTheNavigationAndRecordsTheirFeatures()
    {
        var declarationIngredient = BestmixDomainType.DeclarationIngredient;

        Assert.False(declarationIngredient.ShowInNavigation);
        Assert.Equal("Management", declarationIngredient.CategoryName);
        Assert.True(declarationIngredient.Features.ContainsKey("UseDeclaration"));
    }

    [Fact]
    public void Initializer_DomainOnlyTypesGetNoNavigationEntry()
    {
        Assert.Equal("DomainOnly", BestmixDomainType.SideBySide.CategoryName);
        Assert.False(BestmixDomainType.SideBySide.ShowInNavigation);
    }

    [Fact]
    public void CustomerRelatedType_MapsToItsDomainType()
    {
        Assert.Same(BestmixDomainType.Recipe,
            BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(BestmixCustomerRelatedDomainType.Recipes.Name));
        Assert.Same(BestmixDomainType.Ingredient,
            BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(BestmixCustomerRelatedDomainType.Ingredients.Name));
    }

    [Fact]
    public void CustomerRelatedType_WithoutADomainTypeGivesNull()
    {
        Assert.Null(BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(BestmixCustomerRelatedDomainType.Finalize.Name));
        Assert.Null(BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(BestmixCustomerRelatedDomainType.Livestock.Name));
    }

    [Theory]
    [InlineData("NoSuchRelatedType")]
    [InlineData("recipes")]
    [InlineData(null)]
    public void CustomerRelatedType_UnknownNameIsAnError(string name)
    {
        var error = Assert.Throws<NorrorelException>(() => BestmixCustomerRelatedDomainType.GetNorrorelDomainTypeByCustomerRelatedDomainType(name));

        Assert.Same(NorrorelExceptionCode.Enums, error.Code);
    }

    [Fact]
    public void EveryFieldToken_NamesARegisteredToken()
    {
        // Field captions and validation messages look the token up by the name in [FieldToken].
        var missing = typeof(BestmixDomainType).Assembly.GetTypes()
            .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
            .Select(p => (Property: p, Attribute: p.GetCustomAttribute<FieldTokenAttribute>()))
            .Where(x => x.Attribute != null && x.Attribute.FieldToken == null)
            .Select(x => $"{x.Property.DeclaringType!.Name}.{x.Property.Name}: {x.Attribute!.FieldTokenName}")
            .ToList();

        Assert.True(missing.Count == 0, string.Join("\n", missing));
    }

    [Fact]
    public void UserSettingKeys_AreFiledUnderTheirAttributeCategory()
    {
        Assert.Equal("BatchProcessing", UserSettingKey.BatchProcessing.UserSettingCategory.Name);
        Assert.Equal("ListReports", UserSettingKey.ListReports.UserSettingCategory.Name);
        Assert.Equal("General", UserSettingKey.Main_EntityManagement_Navigation.UserSettingCategory.Name);
    }

    [Fact]
    public void MetaModel_ReadsTheDomainKeyOfABlobFromItsAttributes()
    {
        var keyFields = typeof(NutrientConstraint).GetClassInfo().GetDomainKeyFields()
            .OrderBy(x => x.DomainKeySequence)
            .Select(x => x.FieldName)
            .ToList();

        Assert.Equal(new[] { nameof(NutrientConstraint.ConstraintTypeName), nameof(NutrientConstraint.NutrientId) }, keyFields);
    }

    [Fact]
    public void MetaModel_KnowsTheStoredFieldsOfABlob()
    {
        var databaseFields = typeof(NutrientConstraint).GetClassInfo().GetDatabaseFields().Select(x => x.FieldName).ToList();

        Assert.Contains(nameof(NutrientConstraint.Minimum), databaseFields);
        Assert.Contains(nameof(NutrientConstraint.Maximum), databaseFields);
        Assert.DoesNotContain(nameof(NutrientConstraint.VisualMinimum), databaseFields);
    }

    [Fact]
    public void MetaModel_CountsTheFieldFlagsADomainClassGivesByName()
    {
        // RationTemplate names its always-available fields in class-level [AlwaysAvailableField("...")]: the meta model
        // counts the flag for the named property and ties it to the list object's property of that name.
        var field = typeof(RationTemplate).GetClassInfo().GetFieldInfo(nameof(RationTemplate.TotalBalancedMinimum));

        Assert.True(field.IsAlwaysAvailableField);
        Assert.Equal(nameof(ListRationTemplate.TotalBalancedMinimum), field.FieldPropInfoListObject?.Name);
    }
}
