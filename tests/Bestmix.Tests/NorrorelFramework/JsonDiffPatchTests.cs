using System.Reflection;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.JsonDiffPatch;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class DiffPatchTestRecord : IMetaModelObject
{
    public string Code { get; set; }
    public double? Price { get; set; }
    public List<string> Tags { get; set; } = new();
    public DiffPatchTestPart Part { get; set; }
}

public class DiffPatchTestPart : IMetaModelObject
{
    public int Amount { get; set; }
}

// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class JsonDiffPatchTests
{
    static JsonDiffPatchTests()
    {
        Norrorel.Framework.Tracking.NorrorelTracker.InitializeForTesting();
        // The program registers every IMetaModelObject class of the domain assembly at start-up
        // (InitMetaModelFromAssembly); the test registers its own two classes the same way.
        var initializeClass = typeof(NorrorelMetaModelInitializer).GetMethod("InitializeClass", BindingFlags.NonPublic | BindingFlags.Static)!;
        foreach (var type in new[] { typeof(DiffPatchTestRecord), typeof(DiffPatchTestPart) })
        {
            if (NorrorelMetaModel.GetAllClassInfos().All(x => x.ClassType != type))
            {
                initializeClass.Invoke(null, [type]);
            }
        }
    }

    private static DiffPatchTestRecord Original() => new()
    {
        Code = "A", Price = 1.5, Tags = new List<string> { "x", "y", "z" }, Part = new DiffPatchTestPart { Amount = 1 }
    };

    [Fact]
    public void GetChanges_ThenApplyPatch_BringsTheOriginalToTheDirtyState()
    {
        var original = Original();
        var dirty = Original();
        dirty.Code = "B";
        dirty.Price = null;
        dirty.Tags = new List<string> { "x", "q" };
        dirty.Part.Amount = 5;

        var patcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.Default, false);
        var patch = patcher.GetChanges(original, dirty);

        // The patch travels as JSON when a save is sent.
        var sent = Newtonsoft.Json.JsonConvert.DeserializeObject<NorrorelJsonDiffPatch>(Newtonsoft.Json.JsonConvert.SerializeObject(patch));
        var target = Original();
        patcher.ApplyPatch(target, sent);

        Assert.Equal("B", target.Code);
        Assert.Null(target.Price);
        Assert.Equal(new[] { "x", "q" }, target.Tags);
        Assert.Equal(5, target.Part.Amount);
    }

    [Fact]
    public void GetChanges_OfEqualObjects_IsEmpty()
    {
        var patch = new NorrorelJsonDiffPatcher(NorrorelJsonMode.Default, false).GetChanges(Original(), Original());
        Assert.Empty(patch);
    }

    [Fact]
    public void SkipDefaultValues_IgnoresAFieldGoingFromNullToAnEmptyValue_ButNotToARealOne()
    {
        // The client counts its pending changes in this mode (a control filling an empty value is
        // no change for the user); saves send the Default patch.
        var original = Original();
        original.Price = null;
        original.Part = null;
        var dirty = Original();
        dirty.Price = 0;
        dirty.Part = new DiffPatchTestPart();

        Assert.Empty(new NorrorelJsonDiffPatcher(NorrorelJsonMode.SkipDefaultValues, false).GetChanges(original, dirty));
        Assert.Equal(2, new NorrorelJsonDiffPatcher(NorrorelJsonMode.Default, false).GetChanges(original, dirty).Count);

        dirty.Price = 2;
        Assert.Single(new NorrorelJsonDiffPatcher(NorrorelJsonMode.SkipDefaultValues, false).GetChanges(original, dirty));
    }
}
