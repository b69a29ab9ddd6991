/*
 * Lets the user pick one RecipeUsedAs value for a recipe query, starting with the first value in
 * the list. Its only error is having no option selected. HasErrors reads that directly from the
 * field, so Validate has nothing to do.
 */
namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public partial class RecipeUsedAsViewModel : IOperatorAndValueViewModel, INotifyPropertyChanged
{
    public NorrorelEnum _recipeUsedAsOption;

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged<TProperty>(System.Linq.Expressions.Expression<Func<RecipeUsedAsViewModel, TProperty>> property)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name));
    }

    public RecipeUsedAsViewModel()
    {
        IEnumerable<NorrorelEnum> values = NorrorelEnum.GetAll<RecipeUsedAs>();
        this.RecipeUsedAsOptions = values.ToReadOnlyCollection();
        // First throws if RecipeUsedAs has no values. Otherwise the first value becomes the
        // default, which also raises HasErrors through the setter.
        this.RecipeUsedAsOption = this.RecipeUsedAsOptions.ToList().First();
    }

    public IReadOnlyCollection<NorrorelEnum> RecipeUsedAsOptions { get; }

    public NorrorelEnum RecipeUsedAsOption
    {
        get => _recipeUsedAsOption;
        set
        {
            if (Equals(_recipeUsedAsOption, value)) return;

            _recipeUsedAsOption = value;

            // HasErrors is derived from the option, so it is announced on every change of the
            // option.
            this.OnPropertyChanged(x => x.HasErrors);
            this.OnPropertyChanged(x => x.RecipeUsedAsOption);
        }
    }

    public bool HasErrors => _recipeUsedAsOption is null;

    /// <summary>
    /// Left empty because HasErrors is recomputed on every read.
    /// </summary>
    public void Validate()
    {
    }
}
