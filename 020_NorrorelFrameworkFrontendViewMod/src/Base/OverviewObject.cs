/*
 * Base row object for overview lists, holding an id, a domain type, a selection value and an
 * automation id. Every notification helper ends in OnPropertyChanged, which raises
 * PropertyChanged. The class attribute has Fody weave notifying setters for the auto-properties,
 * and subclasses can notify by name or by property expression.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PropertyChanged;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Frontend.ViewModels.Base {
    [AddINotifyPropertyChangedInterface]
    public class OverviewObject : IHasId, IHasAutomationId, ISelectCheckBox, INotifyPropertyChanged {
        public int Id { get; set; }
        public NorrorelDomainType DomainType { get; set; }
        public object SelectionValue { get; set; }
        /// <summary>
        /// Newtonsoft skips AutomationId when serializing or deserializing, so it is never written
        /// to JSON.
        /// </summary>
        [JsonIgnore]
        public string AutomationId { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged; Fody's woven setters call it too. The rows' own setters raise their
        /// change under the names below, which all come here.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            // With no subscribers the null-conditional makes this a no-op instead of throwing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyOfPropertyChange([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        /// <summary>
        /// The lambda body must be a member access: () =&gt; Id yields "Id", while a body of
        /// another kind makes the cast throw InvalidCastException.
        /// </summary>
        protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property) => OnPropertyChanged(((MemberExpression)property.Body).Member.Name);

        protected void NotifyOfPropertyChanged<TProperty>(Expression<Func<TProperty>> property) => NotifyOfPropertyChange(property);

        protected void NotifyPropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void RaisePropertyChanged(string propertyName) => OnPropertyChanged(propertyName);

        protected void NotifyIfPropertyHasChanged(string propertyName) => OnPropertyChanged(propertyName);
    }
}
