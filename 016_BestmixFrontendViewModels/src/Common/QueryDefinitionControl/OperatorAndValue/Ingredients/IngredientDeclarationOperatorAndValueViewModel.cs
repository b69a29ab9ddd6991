/*
 * Drives the declaration part of an ingredient query definition. It caches declaration sets and
 * methods, lists the readable sets for a lookup grid, and reacts when a set is chosen. Choosing a
 * set rebuilds the method grid, which gets a synthetic default method in front, preselects the
 * first method, and recreates the option-specific sub view model through the factory. Errors
 * combine the set lookup check with checks specific to each sub view model type. InitializeValues
 * restores saved choices in the order set, option, method, because each later choice depends on
 * the earlier one.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Ingredients;

public class IngredientDeclarationOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    public ICommand ActivateCommand { get; }
    /// <summary>
    /// Refilled by Load; the set grid reads it live through DynamicItems.
    /// </summary>
    public NorrorelObservableCollection<ListDeclarationSet> ListDeclarationSets { get; } = new NorrorelObservableCollection<ListDeclarationSet>();

    public NorrorelGridContext<ListDeclarationSet> DeclarationSetContext { get; set; }
    public NorrorelGridContext<ListDeclarationMethod> DeclarationMethodContext { get; set; }

    private readonly IListObjectCache _listObjectCache;
    private IngredientDeclarationOption _declarationOption;
    private ListDeclarationSet _declarationSet;
    private ListDeclarationMethod _declarationMethod;
    private IngredientDeclarationSubViewModelFactory _subModelFactory;

    public ListDeclarationSet DeclarationSet
    {
        get => _declarationSet;
        set
        {
            if (Equals(_declarationSet, value))
            {
                return;
            }

            // SetDeclarationSet ignores null and any set with the current Id, so assigning null
            // never clears the selection.
            SetDeclarationSet(value);
        }
    }

    public ListDeclarationMethod DeclarationMethod
    {
        get => _declarationMethod;
        set
        {
            if (Equals(_declarationMethod, value))
            {
                return;
            }

            // A null value is ignored and the previous method stays selected. This covers an
            // unmatched id in InitializeValues, which leaves the preselected default in place.
            if (value != null)
            {
                _declarationMethod = value;
            }
        }
    }

    /// <summary>
    /// This is true whenever no sub view model exists yet, because SubViewModelHasErrors reports an
    /// error for null.
    /// </summary>
    public bool HasErrors => LookUpHasErrors || SubViewModelHasErrors;

    private bool _lookUpHasErrors;

    public bool LookUpHasErrors
    {
        get => _lookUpHasErrors;
        set
        {
            if (_lookUpHasErrors == value)
            {
                return;
            }

            _lookUpHasErrors = value;
        }
    }

    public IReadOnlyCollection<IngredientDeclarationOption> DeclarationOptions { get; }

    public IngredientDeclarationOption DeclarationOption
    {
        get => _declarationOption;
        set
        {
            if (Equals(_declarationOption, value))
            {
                return;
            }

            _declarationOption = value;
            // ResetSubModel does nothing until a set is chosen, so changing the option before that
            // creates no sub view model.
            ResetSubModel();
        }
    }

    private IIngredientDeclarationSubViewModel _subViewModel;

    public IIngredientDeclarationSubViewModel SubViewModel
    {
        get => _subViewModel;
        set
        {
            if (Equals(_subViewModel, value))
            {
                return;
            }

            _subViewModel = value;
        }
    }

    private bool _showDeclarationMethod;

    public bool ShowDeclarationMethod
    {
        get => _showDeclarationMethod;
        set
        {
            if (_showDeclarationMethod == value)
            {
                return;
            }

            _showDeclarationMethod = value;
        }
    }

    public IngredientDeclarationOperatorAndValueViewModel(
        IListObjectCache listObjectCache,
        IngredientDeclarationSubViewModelFactory subModelFactory)
    {
        _listObjectCache = listObjectCache;
        DeclarationSetContext = BuildDeclarationSetContext();
        _subModelFactory = subModelFactory;

        DeclarationOptions = NorrorelEnum.GetAll<IngredientDeclarationOption>().ToReadOnlyCollection();
        // The option defaults to the first value the enum enumerates. During construction no set
        // exists yet, so no sub view model is built here.
        DeclarationOption = DeclarationOptions?.First();

        // Loading is started without awaiting it. Load runs once both caches are filled, and
        // ActivateCommand later reruns Load straight from the cache.
        LoadListDeclarationSet();
        ActivateCommand = new RelayCommand(Load);
    }

    private async Task LoadListDeclarationSet()
    {
        using (new WaitCursor().CreateWaitCursor(false))
        {
            await _listObjectCache.CacheListObjects<ListDeclarationSet>();
            // Methods are cached before Load, so a set that is auto-selected there can build its
            // method grid from cached data.
            await _listObjectCache.CacheListObjects<ListDeclarationMethod>();
            Load(null);
        }
    }

    private void Load(object commandParameter)
    {
        var declarationSet = _listObjectCache
            .Get<ListDeclarationSet>()
            .Where(x => x.HasReadPermission)
            .ToList();

        ListDeclarationSets.Clear();
        ListDeclarationSets.AddRange(declarationSet);

        // A single readable set is selected automatically. With zero or several, the user has to
        // pick one.
        if (ListDeclarationSets.Count == 1)
        {
            DeclarationSet = ListDeclarationSets.First();
        }
    }

    private NorrorelGridContext<ListDeclarationSet> BuildDeclarationSetContext()
    {
        var context = new NorrorelGridContext<ListDeclarationSet>
        {
            ShowAutoFilterRow = false,
            ShowColumnHeaders = false,
            ShowGridLines = false,
            IsMultiSelect = false,
            AlternateRowColor = NorrorelColor.None,
            LookupDisplayMember = nameof(ListDeclarationSet.DisplayValue)
        };

        context
            .AddFieldLabel(BestmixToken.Field_DeclarationSet, x => x.DisplayValue)
            .WithWidthInStars(1);
        // Selecting from the list goes through the DeclarationSet setter, which triggers the full
        // rebuild in SetDeclarationSet.
        context.WithSelectFromListButton(x =>
        {
            DeclarationSet = x;
            return Task.CompletedTask;
        });

        // The lambda reads the collection each time it runs, so reloads appear without rebuilding
        // the context.
        context.DynamicItems = () => ListDeclarationSets;
        context.WatermarkToken = BestmixToken.UiLabel_SelectDeclarationSet;
        return context;
    }

    private NorrorelGridContext<ListDeclarationMethod> BuildDeclarationMethodContext()
    {
        if (DeclarationSet == null)
        {
            // An empty context has no Items. SetDeclarationSet then sets no method, and
            // ShowDeclarationMethod stays false.
            return new NorrorelGridContext<ListDeclarationMethod>();
        }

        var declarationMethods = _listObjectCache
            .Get<ListDeclarationMethod>()
            .Where(x => x.DeclarationSetId == DeclarationSet.Id)
            .ToList();

        if (declarationMethods == null || declarationMethods.Count == 0)
        {
            return new NorrorelGridContext<ListDeclarationMethod>();
        }

        // The synthetic entry uses Id -1 and is inserted at index 0. For a set with methods A and
        // B, Items become [default, A, B], and SetDeclarationSet preselects the default.
        var defaultMethod = new ListDeclarationMethod
        {
            DeclarationSetId = DeclarationSet.Id,
            Id = -1,
            Code = BestmixToken.Field_DefaultDeclarationMethod.TokenTranslatedValue,
            Description = new Norrorel.Framework.Blobs.MultiLanguageTextDto(BestmixToken.Field_DefaultDeclarationMethod.TokenTranslatedValue),
            Permission = Norrorel.Framework.Enums.EntityPermission.Update
        };
        declarationMethods.Insert(0, defaultMethod);

        var context = new NorrorelGridContext<ListDeclarationMethod>
        {
            ShowAutoFilterRow = false,
            ShowColumnHeaders = false,
            ShowGridLines = false,
            IsMultiSelect = false,
            AlternateRowColor = NorrorelColor.None,
            LookupDisplayMember = nameof(ListDeclarationMethod.DescriptionOrNoDescription)
        };

        context
            .AddFieldLabel(BestmixToken.Field_DefaultDeclarationMethod, x => x.DescriptionOrNoDescription)
            .WithWidthInStars(1);

        context.Items = declarationMethods;
        context.WatermarkToken = BestmixToken.UiLabel_SelectDeclarationMethod;

        // The method picker is shown only when the set has at least one real method.
        ShowDeclarationMethod = true;
        return context;
    }

    private void SetDeclarationSet(ListDeclarationSet newDeclarationSet)
    {
        if (newDeclarationSet != null)
        {
            if (_declarationSet == null || _declarationSet.Id != newDeclarationSet.Id)
            {
                _declarationSet = newDeclarationSet;
                LookUpHasErrors = _declarationSet == null;

                // The picker is hidden first; BuildDeclarationMethodContext turns it back on only
                // if methods exist.
                ShowDeclarationMethod = false;
                DeclarationMethodContext = BuildDeclarationMethodContext();

                if (DeclarationMethodContext.Items?.Count() > 0)
                {
                    DeclarationMethod = DeclarationMethodContext.Items.First();
                }

                // The sub view model is rebuilt with the new set's Id.
                ResetSubModel();
            }
        }
    }

    private void ResetSubModel()
    {
        if (DeclarationSet != null && DeclarationOption != null)
        {
            SubViewModel = _subModelFactory.CreateDeclarationSubViewModel(_declarationOption, _declarationSet.Id, _listObjectCache);
        }
    }

    public void InitializeValues(int declarationSetId, string declarationOptionName, int? declarationMethodId)
    {
        // Only sets already loaded into ListDeclarationSets are found. If loading has not
        // finished, the set is left unchanged.
        var declarationSet = ListDeclarationSets.FirstOrDefault(x => x.Id == declarationSetId);
        if (declarationSet != null)
        {
            SetDeclarationSet(declarationSet);
        }

        if (!declarationOptionName.IsNullOrEmpty())
        {
            // Setting the option after the set lets ResetSubModel build the sub view model for the
            // restored set.
            DeclarationOption = NorrorelEnum.GetByName<IngredientDeclarationOption>(declarationOptionName);
        }

        if (declarationMethodId.HasValue)
        {
            // This runs last because the method grid depends on the set. A missing id yields null,
            // which the setter ignores.
            DeclarationMethod = DeclarationMethodContext?.Items?.FirstOrDefault(x => x.Id == declarationMethodId.GetValueOrDefault());
        }
    }

    public void Validate()
    {
        // Recomputes the lookup error from the current set and asks the sub view model to validate
        // itself.
        LookUpHasErrors = DeclarationSet == null;
        SubViewModel?.Validate();
    }

    public bool SubViewModelHasErrors
    {
        get
        {
            if (SubViewModel == null)
            {
                // No sub view model means nothing has been configured yet, so this counts as an
                // error.
                return true;
            }

            if (SubViewModel is DeclarationMultipleSubViewModel multi)
            {
                return multi.ValueHasErrors;
            }
            if (SubViewModel is DeclarationIngredientSubViewModel ingredient)
            {
                return ingredient.LookUpHasErrors || ingredient.ValueHasErrors || ingredient.OperatorHasErrors;
            }
            if (SubViewModel is DeclarationCategorySubViewModel category)
            {
                return category.LookUpHasErrors || category.OperatorHasErrors;
            }

            // Only the three sub view model types above are handled; any other type throws.
            throw new ArgumentException("Unsupported SubViewModel: " + SubViewModel.GetType().Name);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
