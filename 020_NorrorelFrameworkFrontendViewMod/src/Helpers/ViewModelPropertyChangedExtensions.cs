using System.Linq.Expressions;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Norrorel.Framework.Extensions;

public static class ViewModelPropertyChangedExtensions
{
    /// <summary>
    /// Raises the change notice of the property the expression names, e.g.
    /// this.OnPropertyChanged(x => x.RowFilter).
    /// </summary>
    public static void OnPropertyChanged<T, TProperty>(this T viewModel, Expression<Func<T, TProperty>> property)
        where T : ViewModelBase
    {
        viewModel.NotifyOfPropertyChange(((MemberExpression)property.Body).Member.Name);
    }
}
