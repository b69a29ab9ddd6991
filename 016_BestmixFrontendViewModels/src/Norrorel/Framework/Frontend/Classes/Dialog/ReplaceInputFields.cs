using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Norrorel.Framework.Frontend.Classes.Dialog
{
    public class ReplaceInputFields : IHasFieldErrors, IReplaceInputFields, INotifyPropertyChanged
    {
        #region Properties

        [JsonIgnore]
        public NorrorelReplaceDialogOption SelectedReplaceOption
        {
            get => NorrorelReplaceDialogOption.GetByName(SelectedReplaceOptionName);
            set
            {
                // Reassigning the option that is already resolved returns early and leaves
                // `SelectedReplaceOptionName` unchanged.
                if (Equals(SelectedReplaceOption, value))
                {
                    return;
                }

                // A null option stores a null name, which leaves the required action name empty.
                SelectedReplaceOptionName = value?.Name;
            }
        }

        [JsonIgnore]
        public NorrorelReplaceRowSelection NorrorelReplaceRowSelection
        {
            // Read back from `NorrorelReplaceRowSelectionName` on every access; no typed value is
            // cached.
            get => NorrorelReplaceRowSelection.GetByName(NorrorelReplaceRowSelectionName);
            set
            {
                if (Equals(NorrorelReplaceRowSelection, value))
                {
                    return;
                }

                NorrorelReplaceRowSelectionName = value?.Name;
            }
        }

        [RequiredField]
        public string SelectedReplaceOptionName { get; set; }

        public string NorrorelReplaceRowSelectionName { get; set; }

        /// <summary>
        /// Typed as object so one class can carry any column's value, for example the item picked
        /// in a lookup.
        /// </summary>
        public object NewValue { get; set; }

        public object OldValue { get; set; }

        /// <summary>
        /// Nullable, so having no expression is stored as null rather than a sentinel number.
        /// </summary>
        public int? ExpressionId { get; set; }

        [JsonIgnore]
        public Dictionary<object, string> ExpressionResults { get; set; }

        #endregion

        #region Constructors

        public ReplaceInputFields()
        {
            SelectedReplaceOption = NorrorelReplaceDialogOption.ReplaceWith;
            NorrorelReplaceRowSelection = NorrorelReplaceRowSelection.AllRows;
            FieldErrors = new NorrorelFieldErrors();
            ExpressionResults = new Dictionary<object, string>();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            => PropertyChanged?.Invoke(this, eventArgs);

        #endregion

        #region IHasFieldErrors

        public NorrorelFieldErrors FieldErrors { get; }

        #endregion
    }
}
