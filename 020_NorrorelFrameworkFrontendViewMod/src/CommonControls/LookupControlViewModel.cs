/*
 * A view model for a lookup control that exposes a form context together with a label token and an
 * image. The context is either passed in directly at construction or fetched from an asynchronous
 * provider once the view loads. When the provider is used, the first form field is marked to
 * activate its editor on load before the context is published. Every assignment of the context
 * raises a property-changed notification so bound views refresh.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using System.Linq;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls
{
    public class LookupControlViewModel : ViewModelBase
    {
        private INorrorelFormContext _lookupContext;
        /// <summary>
        /// Set only by the provider constructor; OnViewLoaded fetches a context only when this is
        /// set.
        /// </summary>
        private readonly Func<Task<INorrorelFormContext>>? _lookupCtxProvider;

        /// <summary>
        /// Leaves Label, Icon and LookupContext unset.
        /// </summary>
        public LookupControlViewModel()
        {
        }

        public LookupControlViewModel(INorrorelFormContext lookupContext, NorrorelTranslateToken displayToken, NorrorelImage image)
        {
            LookupContext = lookupContext;
            Label = displayToken;
            Icon = image;
        }

        public LookupControlViewModel(Func<Task<INorrorelFormContext>> lookupCtxProvider, NorrorelTranslateToken displayToken, NorrorelImage image)
        {
            _lookupCtxProvider = lookupCtxProvider;
            Label = displayToken;
            Icon = image;
        }

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();
            if (_lookupCtxProvider != null)
            {
                var context = await _lookupCtxProvider();
                var firstField = context.FormFields.FirstOrDefault();
                if (firstField != null)
                {
                    // Marked before LookupContext is assigned, so listeners reacting to the change
                    // already see the flag.
                    firstField.ActivateEditorOnLoad = true;
                }
                LookupContext = context;
            }
        }

        protected NorrorelTranslateToken Label { get; }
        protected NorrorelImage Icon { get; }
        public override NorrorelTranslateToken DisplayToken => Label;
        public override NorrorelImage Image => Icon;
        public INorrorelFormContext LookupContext
        {
            get => _lookupContext;
            // Raises the notification on each assignment, even when the value is unchanged.
            private set
            {
                _lookupContext = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LookupContext)));
            }
        }
    }
}
