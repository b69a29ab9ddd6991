/*
 * Keeps a declaration set: a code, description and folder, plus collections of alternative sets,
 * declaration categories, ingredients, addenda, declaration methods and parameters. Categories,
 * ingredients, addenda and parameters each have an Initial counterpart that holds a baseline, and
 * the four comparison methods report how the current collections differ from it. Callers fill both
 * the current and the Initial collections before using those methods, since each one walks both
 * sides. The constructor starts every collection empty, so a new set compares as unchanged. The
 * security key follows the folder and the domain key follows the code.
 */
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.JsonDiffPatch;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.DomainObjects;

public sealed class DeclarationSet : DomainObjectWithCodeDescFolder
{
    /// <summary>
    /// Each id collection is bound to the domain type of the entities it references. Starting every
    /// collection empty means the comparison methods and bindings find no nulls on a fresh
    /// instance.
    /// </summary>
    public DeclarationSet()
    {
        AvailableAlternativeSets = new EntityIdBlobCollection(BestmixDomainType.AlternativeSet);
        DeclarationCategories = new OverwritableCollection<DeclarationCategory>();
        InitialDeclarationCategories = new List<DeclarationCategory>();
        DeclarationIngredients = new OverwritableCollection<DeclarationIngredient>();
        InitialDeclarationIngredients = new List<DeclarationIngredient>();
        Addenda = new AddendaCollection();
        InitialAddenda = new AddendaCollection();
        DeclarationMethods = new EntityIdBlobCollection(BestmixDomainType.DeclarationMethod);
        Parameters = new BlockingEntityIdBlobCollection(BestmixDomainType.Parameter);
        InitialParameters = new BlockingEntityIdBlobCollection(BestmixDomainType.Parameter);
    }

    /// <summary>
    /// The domain key comes from Code and the security key from FolderId; both are computed and
    /// kept out of JSON.
    /// </summary>
    [JsonIgnore]
    public override string DomainKey => CreateDomainKey(Code);

    [JsonIgnore]
    public override string SecurityKey => CreateSecurityKey(FolderId);

    private EntityIdBlobCollection _availableAlternativeSets;
    private OverwritableCollection<DeclarationCategory> _declarationCategories;
    private List<DeclarationCategory> _initialDeclarationCategories;
    private OverwritableCollection<DeclarationIngredient> _declarationIngredients;
    private List<DeclarationIngredient> _initialDeclarationIngredients;
    private bool _categoryAsDefault;
    private AddendaCollection _addenda;
    private AddendaCollection _initialAddenda;
    private EntityIdBlobCollection _declarationMethods;
    private BlockingEntityIdBlobCollection _parameters;
    private BlockingEntityIdBlobCollection _initialParameters;
    #region Domain properties
    [Browsable(false)]
    [ProtectedField]
    [ReadOnlyForExistingEntity]
    [RequiredField]
    [DatabaseField]
    [AlwaysAvailableField]
    [FieldToken(nameof(BestmixToken.Field_Folder))]
    public override int FolderId
    {
        get => base.FolderId;
        set
        {
            // The getter reads base.FolderId, so this check compares against the stored base
            // value.
            if (FolderId == value)
            {
                return;
            }

            base.FolderId = value;
            NotifyOfPropertyChange(nameof(SecurityKey));
        }
    }

    [DatabaseField]
    [RefMapId(90)]
    public EntityIdBlobCollection AvailableAlternativeSets
    {
        get => _availableAlternativeSets;
        set
        {
            // These setters react only when the whole collection is replaced; adding to or
            // removing from an existing collection raises nothing in this class.
            if (Equals(_availableAlternativeSets, value))
            {
                return;
            }

            _availableAlternativeSets = value;
            NotifyOfPropertyChange(nameof(AvailableAlternativeSets));
        }
    }

    /// <summary>
    /// The current categories; comparing them with InitialDeclarationCategories happens in
    /// GetDeclarationCategoriesWithChanges.
    /// </summary>
    public OverwritableCollection<DeclarationCategory> DeclarationCategories
    {
        get => _declarationCategories;
        set
        {
            if (Equals(_declarationCategories, value))
            {
                return;
            }

            _declarationCategories = value;
            NotifyOfPropertyChange(nameof(DeclarationCategories));
        }
    }

    /// <summary>
    /// Baseline used by GetDeclarationCategoriesWithChanges; an empty baseline makes that method
    /// return an empty list.
    /// </summary>
    public List<DeclarationCategory> InitialDeclarationCategories
    {
        get => _initialDeclarationCategories;
        set
        {
            if (Equals(_initialDeclarationCategories, value))
            {
                return;
            }

            _initialDeclarationCategories = value;
            NotifyOfPropertyChange(nameof(InitialDeclarationCategories));
        }
    }

    [FieldToken(nameof(BestmixToken.Field_DeclarationIngredients))]
    public OverwritableCollection<DeclarationIngredient> DeclarationIngredients
    {
        get => _declarationIngredients;
        set
        {
            if (Equals(_declarationIngredients, value))
            {
                return;
            }

            _declarationIngredients = value;
            NotifyOfPropertyChange(nameof(DeclarationIngredients));
        }
    }

    /// <summary>
    /// Baseline for GetDeclarationIngredientsWithChanges, matched to current ingredients by Id.
    /// </summary>
    public List<DeclarationIngredient> InitialDeclarationIngredients
    {
        get => _initialDeclarationIngredients;
        set
        {
            if (Equals(_initialDeclarationIngredients, value))
            {
                return;
            }

            _initialDeclarationIngredients = value;
            NotifyOfPropertyChange(nameof(InitialDeclarationIngredients));
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    public bool CategoryAsDefault
    {
        get => _categoryAsDefault;
        set
        {
            if (_categoryAsDefault == value)
            {
                return;
            }

            _categoryAsDefault = value;
            NotifyOfPropertyChange(nameof(CategoryAsDefault));
        }
    }

    [DatabaseField]
    [AlwaysAvailableField]
    [RefMapId(91)]
    public AddendaCollection Addenda
    {
        get => _addenda;
        set
        {
            if (Equals(_addenda, value))
            {
                return;
            }

            _addenda = value;
            NotifyOfPropertyChange(nameof(Addenda));
        }
    }

    /// <summary>
    /// Baseline for AddendaChanged, which matches entries by DomainKey.
    /// </summary>
    public AddendaCollection InitialAddenda
    {
        get => _initialAddenda;
        set
        {
            if (Equals(_initialAddenda, value))
            {
                return;
            }

            _initialAddenda = value;
            NotifyOfPropertyChange(nameof(InitialAddenda));
        }
    }

    /// <summary>
    /// Unlike Parameters and Addenda, this collection has no DatabaseField attribute and no Initial
    /// counterpart.
    /// </summary>
    public EntityIdBlobCollection DeclarationMethods
    {
        get => _declarationMethods;
        set
        {
            if (Equals(_declarationMethods, value))
            {
                return;
            }

            _declarationMethods = value;
            NotifyOfPropertyChange(nameof(DeclarationMethods));
        }
    }

    [DatabaseField]
    [RefMapId(132)]
    [AlwaysAvailableField]
    public BlockingEntityIdBlobCollection Parameters
    {
        get => _parameters;
        set
        {
            if (Equals(_parameters, value))
            {
                return;
            }

            _parameters = value;
            NotifyOfPropertyChange(nameof(Parameters));
        }
    }

    /// <summary>
    /// Baseline for ParametersChanged, which compares only the entity ids.
    /// </summary>
    public BlockingEntityIdBlobCollection InitialParameters
    {
        get => _initialParameters;
        set
        {
            if (Equals(_initialParameters, value))
            {
                return;
            }

            _initialParameters = value;
            NotifyOfPropertyChange(nameof(InitialParameters));
        }
    }

    #endregion

    /// <summary>
    /// Pairs each baseline category with the current one that has the same Id and returns the
    /// current instances whose diff is not empty. With baseline ids {1,2,3}, current ids {1,3,4}
    /// and only 3 edited, the result is [current 3]: id 2 is skipped because it was removed, and id
    /// 4 is never visited because the loop runs over the baseline.
    /// </summary>
    public IList<DeclarationCategory> GetDeclarationCategoriesWithChanges()
    {
        var changedDeclarationCategories = new List<DeclarationCategory>();
        // A single diff patcher is built per call and reused for every pair, using the mode that
        // limits comparison to database fields.
        var jsonDiffPatcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.OnlyDatabaseFieldsAndParticatesInChanges, false, true);

        foreach (var initialDeclarationCategory in InitialDeclarationCategories)
        {
            // If the current list held two categories with the same Id, FirstOrDefault would pair
            // the baseline with the first one only.
            var declarationCategory = DeclarationCategories.FirstOrDefault(x => x.Id == initialDeclarationCategory.Id);

            // A category missing from the current list was removed, not changed, so it is left out
            // of the result.
            if (declarationCategory == null)
            {
                continue;
            }

            var changes = jsonDiffPatcher.GetChanges(initialDeclarationCategory, declarationCategory);

            if (changes.Any())
            {
                changedDeclarationCategories.Add(declarationCategory);
            }
        }

        return changedDeclarationCategories;
    }

    /// <summary>
    /// Same pairing and diff as for categories, applied to ingredients: added ingredients are not
    /// visited and removed ones are skipped.
    /// </summary>
    public IList<DeclarationIngredient> GetDeclarationIngredientsWithChanges()
    {
        var changedDeclarationIngredients = new List<DeclarationIngredient>();
        var jsonDiffPatcher = new NorrorelJsonDiffPatcher(NorrorelJsonMode.OnlyDatabaseFieldsAndParticatesInChanges, false, true);

        foreach (var initialDeclarationIngredient in InitialDeclarationIngredients)
        {
            var declarationIngredient = DeclarationIngredients.FirstOrDefault(x => x.Id == initialDeclarationIngredient.Id);

            if (declarationIngredient == null)
            {
                continue;
            }

            var changes = jsonDiffPatcher.GetChanges(initialDeclarationIngredient, declarationIngredient);

            if (changes.Any())
            {
                changedDeclarationIngredients.Add(declarationIngredient);
            }
        }

        return changedDeclarationIngredients;
    }

    /// <summary>
    /// First compares counts and then looks up each current addendum in the baseline by DomainKey.
    /// It reports a change when a key is missing there or its DisplayOptionName differs. With a
    /// baseline of {A, B} and a current set of {A, C}, the counts match but C is not found, so the
    /// method returns true. DisplayOptionName is the only field it compares.
    /// </summary>
    public bool AddendaChanged()
    {
        // A different count settles the answer at once, so the per-entry lookup only runs on
        // collections of equal size.
        if (Addenda.Count != InitialAddenda.Count)
        {
            return true;
        }

        foreach (var addendum in Addenda)
        {
            var addendumOfInitialAddenda = InitialAddenda.GetByDomainKey(addendum.DomainKey);

            if (addendumOfInitialAddenda == null || addendum.DisplayOptionName != addendumOfInitialAddenda.DisplayOptionName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Compares parameter ids as membership, not order. A baseline of [5, 7] and a current list of
    /// [7, 5] have equal counts and every current id is contained, so the method returns false.
    /// </summary>
    public bool ParametersChanged()
    {
        if (Parameters.EntityIds.Count != InitialParameters.EntityIds.Count)
        {
            return true;
        }

        return Parameters.EntityIds.Any(entityId => InitialParameters.EntityIds.Contains(entityId) == false);
    }
}
