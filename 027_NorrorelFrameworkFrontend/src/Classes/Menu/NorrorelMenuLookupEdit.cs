/*
 * Menu item that hosts a lookup editor whose grid context and selected item are given as
 * expressions. Both constructors store the grid context expression and the editor width, which
 * defaults to 200. They also replace a missing access expression with one that always yields true.
 * DisplayMember and ValueMember start as "DisplayValue" and "Id". Dispose runs the base disposal,
 * then disposes the grid context and drops the selected-item expression.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Caliburn.Micro;

namespace Norrorel.Framework.Frontend.Classes.Menu
{
    public class NorrorelMenuLookupEdit : NorrorelMenuItem
    {
        public string UserSettingsKey
        {
            get => _userSettingsKey;
            set => _userSettingsKey = value;
        }

        public Expression<Func<INorrorelGridContext>>? GridContext
        {
            get => _gridContext;
            set => _gridContext = value;
        }

        public Expression<Func<object?>>? SelectedItem
        {
            get => _selectedItem;
            set => _selectedItem = value;
        }

        public string DisplayMember
        {
            get => _displayMember;
            set => _displayMember = value;
        }
        public string ValueMember
        {
            get => _valueMember;
            set => _valueMember = value;
        }

        public bool IsHierarchical
        {
            get => _isHierarchical;
            set => _isHierarchical = value;
        }

        public int EditWidth
        {
            get => _editWidth;
            set => _editWidth = value;
        }

        public int BottomMargin
        {
            get => _bottomMargin;
            set => _bottomMargin = value;
        }

        #region Fields

        private string _userSettingsKey;
        private Expression<Func<INorrorelGridContext>>? _gridContext;
        private Expression<Func<object?>>? _selectedItem;
        private string _displayMember = "DisplayValue";
        private string _valueMember = "Id";
        private bool _isHierarchical;
        private int _editWidth;
        private int _bottomMargin;

        #endregion

        public NorrorelMenuLookupEdit(NorrorelTranslateToken token, NorrorelImage image, Expression<Func<INorrorelGridContext>> gridContext, Expression<Func<bool>>? hasAccess = null, int width = 200) 
            : base(token, image)
        {
            GridContext = gridContext;
            EditWidth = width;
            HasAccess = hasAccess ?? (() => true);
        }

        /// <summary>
        /// Variant for a token and image computed at run time, with an optional name passed on to
        /// the base constructor.
        /// </summary>
        public NorrorelMenuLookupEdit(Expression<Func<NorrorelTranslateToken>> dynamicToken, Expression<Func<NorrorelImage>> dynamicImage, Expression<Func<INorrorelGridContext>> gridContext, string? name, Expression<Func<bool>>? hasAccess = null, int width = 200) 
            : base(dynamicToken, dynamicImage, name)
        {
            GridContext = gridContext;
            EditWidth = width;
            HasAccess = hasAccess ?? (() => true);
        }
        
        public override void Dispose()
        {
            base.Dispose();

            // Each call compiles the expression anew and invokes it, so the context disposed is
            // whatever the lambda returns at that moment. A null expression or a null result stops
            // the chain without an error.
            GridContext?.Compile()?.Invoke()?.Dispose();
            SelectedItem = null;
        }
    }
}
