/*
 * Holds the state that the sample processing wizard pages and the conductor share. This covers the
 * sample filter and selection, the processing configuration, the ingredient and overlay working
 * copies, the template and a new ingredient. It also holds the flags that tell the conductor which
 * working copies to leave open after the wizard. Each setter returns early on an equal value, so
 * notifications fire only on a change, and raises PropertyChanged through the private helper that
 * fills in the caller's property name. NewAnalysis is derived from the configuration and the
 * working copies, so their setters also announce it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Norrorel.Framework.DynamicQueries;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Caliburn.Micro;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SampleProcessing;

public class SharedProcessingContext : PropertyChangedBase, ISharedPendingChanges
{
    /// <summary>
    /// Set to true by the sample selection page after an import.
    /// </summary>
    private bool _hasPendingChanges;
    private SampleProcessingWizardOpenedFrom _openedFrom;
    private NorrorelFilter<ListSample>? _sampleFilter;

    private Ingredient? _ingredientWorkingCopy;
    private IngredientOverlay? _ingredientOverlayWorkingCopy;
    private EProcessToIngredient _processTo;
    /// <summary>
    /// Starts as an empty list, so a page reading it before any selection gets no ids rather than
    /// null.
    /// </summary>
    private List<int>? _selectedSamples = [];
    private IngredientSampleSelectionValueCollection? _sampleSelection;

    /// <summary>
    /// Created up front so NewAnalysis can read IsOverlay without a null check on the
    /// configuration.
    /// </summary>
    private ParameterConfiguration _processingConfiguration = new();
    private IngredientTemplate? _ingredientTemplate;
    /// <summary>
    /// Read by the conductor after the wizard closes; while false, the overlay working copy is
    /// closed there.
    /// </summary>
    private bool _keepIngredientOverlayWorkingCopyOpen;
    /// <summary>
    /// Read by the conductor after the wizard closes; while false, the ingredient working copy is
    /// closed there.
    /// </summary>
    private bool _keepIngredientWorkingCopyOpen;
    private int? _newIngredientId;
    private Ingredient? _newIngredient;

    public bool HasPendingChanges
    {
        get => _hasPendingChanges;
        set
        {
            if (_hasPendingChanges == value)
                return;

            _hasPendingChanges = value;
            OnPropertyChanged();
        }
    }

    public SampleProcessingWizardOpenedFrom OpenedFrom
    {
        get => _openedFrom;
        set
        {
            if (_openedFrom == value)
                return;

            _openedFrom = value;
            OnPropertyChanged();
        }
    }

    public NorrorelFilter<ListSample>? SampleFilter
    {
        get => _sampleFilter;
        set
        {
            if (Equals(_sampleFilter, value))
                return;

            _sampleFilter = value;
            OnPropertyChanged();
        }
    }

    public List<int>? SelectedSamples
    {
        get => _selectedSamples;
        set
        {
            // List<int> does not override Equals, so a new list holding the same ids still counts
            // as a change and raises the event.
            if (Equals(_selectedSamples, value))
                return;

            _selectedSamples = value;
            OnPropertyChanged();
        }
    }

    public ParameterConfiguration ProcessingConfiguration
    {
        get => _processingConfiguration;
        set
        {
            if (Equals(_processingConfiguration, value))
                return;

            _processingConfiguration = value;
            // NewAnalysis depends on IsOverlay, so bindings to it must refresh when the
            // configuration is replaced.
            OnPropertyChanged(nameof(NewAnalysis));
            OnPropertyChanged();
        }
    }

    public Ingredient? IngredientWorkingCopy
    {
        get => _ingredientWorkingCopy;
        set
        {
            if (Equals(_ingredientWorkingCopy, value))
                return;

            _ingredientWorkingCopy = value;
            // NewAnalysis reads this copy when the configuration is not an overlay, so it is
            // announced along with the copy.
            OnPropertyChanged(nameof(NewAnalysis));
            OnPropertyChanged();
        }
    }

    public IngredientOverlay? IngredientOverlayWorkingCopy
    {
        get => _ingredientOverlayWorkingCopy;
        set
        {
            if (Equals(_ingredientOverlayWorkingCopy, value))
                return;

            _ingredientOverlayWorkingCopy = value;
            // NewAnalysis reads this copy when the configuration is an overlay, so it is announced
            // along with the copy.
            OnPropertyChanged(nameof(NewAnalysis));
            OnPropertyChanged();
        }
    }

    public EProcessToIngredient ProcessTo
    {
        get => _processTo;
        set
        {
            if (_processTo == value)
                return;
            _processTo = value;
            OnPropertyChanged();
        }
    }

    public IngredientSampleSelectionValueCollection? SampleSelection
    {
        get => _sampleSelection;
        set
        {
            if (Equals(_sampleSelection, value))
                return;

            _sampleSelection = value;
            OnPropertyChanged();
        }
    }

    public IngredientTemplate? IngredientTemplate
    {
        get => _ingredientTemplate;
        set
        {
            if (Equals(_ingredientTemplate, value))
                return;

            _ingredientTemplate = value;
            OnPropertyChanged();
        }
    }

    public bool KeepIngredientOverlayWorkingCopyOpen
    {
        get => _keepIngredientOverlayWorkingCopyOpen;
        set
        {
            if (_keepIngredientOverlayWorkingCopyOpen == value)
                return;
            _keepIngredientOverlayWorkingCopyOpen = value;
            OnPropertyChanged();
        }
    }

    public bool KeepIngredientWorkingCopyOpen
    {
        get => _keepIngredientWorkingCopyOpen;
        set
        {
            if (_keepIngredientWorkingCopyOpen == value)
                return;
            _keepIngredientWorkingCopyOpen = value;
            OnPropertyChanged();
        }
    }

    public int? NewIngredientId
    {
        get => _newIngredientId;
        set
        {
            if (_newIngredientId == value)
                return;
            _newIngredientId = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The conductor closes this ingredient after the wizard whenever it is set.
    /// </summary>
    public Ingredient? NewIngredient
    {
        get => _newIngredient;
        set
        {
            if (Equals(_newIngredient, value))
                return;

            _newIngredient = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Excluded from Newtonsoft JSON serialization, since its value is only the Analysis of one of
    /// the working copies.
    /// </summary>
    [JsonIgnore]
    public AnalysisValueCollection? NewAnalysis
    {
        get
        {
            // With IsOverlay true the overlay copy's analysis is returned, otherwise the
            // ingredient copy's; the chosen copy must be set, or the read throws a
            // NullReferenceException.
            return ProcessingConfiguration.IsOverlay ? IngredientOverlayWorkingCopy!.Analysis : IngredientWorkingCopy!.Analysis;
        }
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Wraps the name in event args for Caliburn's PropertyChangedBase; when no name is passed,
        // CallerMemberName supplies the calling setter's property name.
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
