/*
 * Drives a replace dialog in which the old and new values are picked from a supplied list rather
 * than typed in. The constructor hands the base class the replace-with option set, the key-value
 * input type, the replace callback and a validator, and keeps the list, lookup type, filter and
 * null/clear flags for later. `OnInitialized` preselects the first list item as the new value.
 * `BuildFormContext` then builds a form bound to `InputFields` with three lookups: the action, the
 * old value and the new value. The two value lookups share one grid context, chosen by the lookup
 * type, and their visibility follows the base class's `IsOldValueVisible` and `IsNewValueVisible`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Validation;
using Bestmix.Frontend.ViewModels.Common.Replace;

namespace Norrorel.Framework.Frontend.ViewModels.CommonDialogs
{
    [UseViewFrom(typeof(BestmixReplaceDialogBaseViewModel<>))]
    public class ReplaceFieldListDialogViewModel :
        BestmixReplaceDialogBaseViewModel<ReplaceInputFields>
    {
        /// <summary>
        /// These fields are set once in the constructor and read only while building the form and
        /// on initialization.
        /// </summary>
        private readonly IEnumerable _listValues;
        private readonly INorrorelFilter _lookupFilter;
        private readonly LookupType _lookupType;
        private readonly bool _allowNull;
        private readonly bool _hideClearButton;

        public ReplaceFieldListDialogViewModel(NorrorelTranslateToken columnDisplayToken,
                                               Func<ReplaceInputFields, Task> replaceMethod,
                                               IEnumerable listValues,
                                               LookupType lookupType,
                                               INorrorelFilter lookupFilter = null,
                                               bool allowNull = false,
                                               bool showAllOrSelectedRowsOption = false,
                                               int selectedRowCount = 0,
                                               bool hideClearButton = true) :
            base(columnDisplayToken,
                 NorrorelReplaceDialogOption.GetReplaceWith(),
                 ReplaceInputType.KeyValue,
                 replaceMethod: replaceMethod,
                 new Validator<ReplaceInputFields>(null),
                 showAllOrSelectedRowsOption: showAllOrSelectedRowsOption,
                 selectedRowCount: selectedRowCount)
        {
            _listValues = listValues;
            _lookupFilter = lookupFilter;
            _lookupType = lookupType;
            _allowNull = allowNull;
            _hideClearButton = hideClearButton;
        }

        public override async Task OnInitialized()
        {
            // The base class initializes first, and only then is `NewValue` preset.
            await base.OnInitialized();

            // Matches only when the list is a generic sequence of reference types, through
            // covariance; a list of value types such as `int` fails the check and `NewValue` is
            // left as it is. An empty list sets `NewValue` to null.
            if (_listValues is IEnumerable<object> collection)
            {
                InputFields.NewValue = collection.FirstOrDefault();
            }
        }
        
        public override async Task<NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>>
            BuildFormContext()
        {
            // `BoundParentPath` makes field paths resolve under `InputFields`, matching the
            // `x.InputFields.*` selectors below.
            var context =
                new NorrorelFormContext2<BestmixReplaceDialogBaseViewModel<ReplaceInputFields>>(this)
                {
                    BoundParentPath = nameof(InputFields),
                    NoValidationRequired = false,
                };

            // Shows each option's translated token but stores its `Name`, so the user's choice
            // lands in `SelectedReplaceOptionName`.
            var gridContextAction = GridContextBuilder.CreateComboBoxContext(_replaceOptions, null,
                                                                             x => x.DisplayToken.TokenTranslatedValue,
                                                                             x => x.Name);
            // The action can be neither cleared nor set to null, and `OnReplaceOptionChanged` runs
            // only when the user edits it.
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_Action,
                                       x => x.InputFields.SelectedReplaceOptionName,
                                       gridContextAction,
                                       displayWidth: DisplayWidth.LookupDropDown,
                                       onFieldUserEdited: OnReplaceOptionChanged)
                   .WithHideClear()
                   .WithAllowNullInput(false)
                   .WithIsOneWayBinding(false);


            INorrorelGridContext gridContextValue;

            // `DomainObject` builds a combo box that shows `DisplayValue` and stores the item
            // itself; `ListObject` builds a lookup edit. Both are typed by the list's element type
            // and use the optional filter, and any other lookup type throws.
            switch (_lookupType)
            {
                case LookupType.DomainObject:
                    gridContextValue = GridContextBuilder
                        .CreateComboBoxContext(GetListvalueType(_listValues),
                                               _listValues,
                                               null,
                                               x => x.DisplayValue,
                                               x => x,
                                               filter: _lookupFilter);
                    break;
                case LookupType.ListObject:
                     gridContextValue = GridContextBuilder.CreateLookupEditContext( 
                         GetListvalueType(_listValues),
                         _listValues, filter: _lookupFilter);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"The {nameof(LookupType)} {_lookupType} is not supported in this context.");
            }

            // One grid context serves both value fields, so this color applies to the old and new
            // value lookups alike.
            gridContextValue.AlternateRowColor = NorrorelColor.Grid_AlternateRow;

            // The old value is optional, cannot be cleared and is shown only while
            // `IsOldValueVisible` is true.
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_OldValue,
                                       x => x.InputFields.OldValue,
                                       gridContextValue,
                                       displayWidth: DisplayWidth.LookupDropDown,
                                       isRequired: false)
                   .WithHideClear()
                   .WithAllowNullInput(false)
                   .WithIsOneWayBinding(false)
                   .WithDynamicIsVisible(() => IsOldValueVisible);

            // `_allowNull` flips three settings together. With the default false, the field is
            // required, rejects null input and has `SetFirstValue` true; with true, it is optional
            // and accepts null. The clear button follows `_hideClearButton`, which defaults to
            // hidden.
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_NewValue,
                                       x => x.InputFields.NewValue,
                                       gridContextValue, 
                    isRequired: !_allowNull,
                                       displayWidth: DisplayWidth.LookupDropDown)
                   .WithHideClear(_hideClearButton)
                   .WithAllowNullInput(_allowNull)
                   .WithIsOneWayBinding(false)
                   .WithDynamicIsVisible(() => IsNewValueVisible)
                   .SetFirstValue = !_allowNull;

            return context;
        }

        /// <summary>
        /// Finds the list's element type. For a generic runtime type such as `List&lt;Foo&gt;`, the
        /// first type argument `Foo` is used. Otherwise the first type argument of the base type is
        /// used, so a class deriving from `List&lt;Foo&gt;` also yields `Foo`. One of the two must
        /// be generic.
        /// </summary>
        private Type GetListvalueType(IEnumerable listValues)
        {
            var type = listValues.GetType();
            return !type.GenericTypeArguments.IsNotNullOrEmpty()
                ? type.BaseType.GenericTypeArguments[0]
                : type.GenericTypeArguments[0];
        }
    }
}
