/*
 * Holds what the user enters in a replace dialog for a boolean column: the chosen replace action,
 * the row selection and the new bool value, plus a field-error container. The action and row
 * selection are stored only as name strings. The typed properties are JSON-ignored wrappers that
 * resolve those names on each read and write the `Name` on set, so only the strings are
 * serialized. The constructor starts with replace-with on all rows.
 */
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Newtonsoft.Json;

namespace Norrorel.Framework.Frontend.Classes.Dialog
{
    public class ReplaceBoolInputFields : IHasFieldErrors, IReplaceInputFields, INotifyPropertyChanged
    {
        #region Properties

        [JsonIgnore]
        public NorrorelReplaceDialogOption SelectedReplaceOption
        {
            // Resolved from the stored name on every read, so assigning
            // `SelectedReplaceOptionName` directly changes what this returns.
            get => NorrorelReplaceDialogOption.GetByName(SelectedReplaceOptionName);
            set
            {
                // Compares with the currently resolved option, so assigning the same option again
                // leaves the stored name untouched.
                if (Equals(SelectedReplaceOption, value))
                {
                    return;
                }

                // A null option stores a null name.
                SelectedReplaceOptionName = value?.Name;
            }
        }

        [JsonIgnore]
        public NorrorelReplaceRowSelection NorrorelReplaceRowSelection
        {
            // Works like `SelectedReplaceOption`: resolved by name on read, with only the name
            // string persisted.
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

        /// <summary>
        /// Only the action name is marked required; the row selection name carries no such marker.
        /// </summary>
        [RequiredField]
        public string SelectedReplaceOptionName { get; set; }

        public string NorrorelReplaceRowSelectionName { get; set; }

        public bool NewValue { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Assigning through the typed setters stores the names of the default option and row
        /// selection.
        /// </summary>
        public ReplaceBoolInputFields()
        {
            SelectedReplaceOption = NorrorelReplaceDialogOption.ReplaceWith;
            NorrorelReplaceRowSelection = NorrorelReplaceRowSelection.AllRows;
            FieldErrors = new NorrorelFieldErrors();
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
