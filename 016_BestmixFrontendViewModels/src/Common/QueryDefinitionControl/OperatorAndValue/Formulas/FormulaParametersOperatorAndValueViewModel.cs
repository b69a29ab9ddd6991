/*
 * Lets the user pick a parameter for a formula condition and then hosts the operator and value
 * editor that fits that parameter's type. The constructor installs a placeholder Parameter that
 * shows a selection prompt. SelectParameterCommand opens a filtered selection dialog. On
 * confirmation it replaces Parameter from the list object cache, asks the factory for a matching
 * sub view model and clears the parameter error. HasErrors also stays true while no sub view model
 * exists, so the control reports an error until a parameter has been chosen.
 */
using System.ComponentModel;

using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Helpers.Factories;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;

public class FormulaParametersOperatorAndValueViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    private readonly FormulaViewModelFactory _formulaViewModelFactory;
    private readonly IDialogProvider _dialogProvider;
    private readonly IListObjectCache _listObjectCache;
    private FormulaParametersParameterValue _parameter;
    private bool _parameterHasErrors;
    private IFormulaParametersSubViewModel? _subViewModel;

    public FormulaParametersOperatorAndValueViewModel(
        FormulaViewModelFactory formulaViewModelFactory,
        IDialogProvider dialogProvider,
        IListObjectCache listObjectCache)
    {
        _formulaViewModelFactory = formulaViewModelFactory;
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        SelectParameterCommand = new RelayCommand(SelectParameter);
        // A null id yields a Parameter whose inner ListParameter is null and whose display text is
        // the translated selection prompt.
        CreateAndSetParameter(null);
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public RelayCommand SelectParameterCommand { get; }

    public FormulaParametersParameterValue Parameter
    {
        get => _parameter;
        private set
        {
            if (Equals(_parameter, value))
                return;

            _parameter = value;
            OnPropertyChanged(nameof(Parameter));
        }
    }

    public bool ParameterHasErrors
    {
        get => _parameterHasErrors;
        set
        {
            if (_parameterHasErrors == value)
                return;

            _parameterHasErrors = value;
            // HasErrors depends on this flag, so listeners on HasErrors are notified too.
            OnPropertyChanged(nameof(HasErrors), nameof(ParameterHasErrors));
        }
    }

    public IFormulaParametersSubViewModel? SubViewModel
    {
        get => _subViewModel;
        set
        {
            if (Equals(_subViewModel, value))
                return;

            _subViewModel = value;
            // HasErrors treats a null SubViewModel as an error, so replacing it can change
            // HasErrors.
            OnPropertyChanged(nameof(HasErrors), nameof(SubViewModel));
        }
    }

    /// <summary>
    /// Each call builds a new wrapper instance. That class does not override Equals, so the
    /// Parameter setter always raises a change notification, even for the same id.
    /// </summary>
    public void CreateAndSetParameter(int? id)
    {
        Parameter = new FormulaParametersParameterValue(id, _listObjectCache);
    }

    public void Validate()
    {
        // The inner ListParameter is null only while the placeholder from a null id is in place.
        ParameterHasErrors = Parameter.Parameter is null;
        SubViewModel?.Validate();
    }

    /// <summary>
    /// For example, right after construction ParameterHasErrors is false but SubViewModel is null,
    /// so HasErrors is already true before Validate runs.
    /// </summary>
    public bool HasErrors => ParameterHasErrors || SubViewModel is null || SubViewModel.HasErrors;

    private async Task SelectParameter(object? commandParameter)
    {
        var context = new SelectFromListContext<ListParameter>
        {
            HideFolderNavigationPane = false,
            HideSelectedItemsPane = false
        };

        // The dialog offers only parameters whose subtype matches one of these nine values,
        // combined with Or: text, multi-language text, bool, the field-list variants, price and
        // numeric.
        var customFilter = new NorrorelFilter<ListParameter>(NorrorelBooleanOperator.Or, [
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.TextParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.MultiLanguageTextParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.BoolParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.TextFieldListParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.MultiLanguageTextFieldListParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.NumericFieldListParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.PriceFieldListParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.PriceParameter),
            new NorrorelFilter<ListParameter>(p => p.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixParameterType.NumericParameter)
        ]);

        var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListParameter>(customFilter, context);

        var result = await _dialogProvider.ShowDialog(dialog);

        // If the dialog is cancelled, the current parameter, the sub view model and the error
        // state stay as they were.
        if (result)
        {
            var selectedListObject = dialog.SelectedItem;
            CreateAndSetParameter(selectedListObject.Id);

            // The factory picks the sub view model from the selected list object. A previously
            // entered operator and value are replaced along with the old sub view model.
            SubViewModel = _formulaViewModelFactory.CreateParametersSubViewModel(selectedListObject);

            ClearErrors();
        }
    }

    private void ClearErrors()
    {
        ParameterHasErrors = false;
    }

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
