/*
 * Prebuilds, for each domain-type key in the field's EntitiesGridContexts, a lookup-edit cell
 * template in a plain and a decorated variant, plus one empty template. All templates are built in
 * the constructor. At selection time the selector reads the row's value at TypeBindingPath and
 * uses that NorrorelDomainType as the dictionary key. It picks the decorated variant only when the
 * field's decorator returns something for the row and cell value. A null row, a value that is not
 * a NorrorelDomainType, or a lookup that yields null all fall back to the empty template.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;
using DevExpress.Xpf.Grid;
using System.Windows.Controls;
using Norrorel.Framework.Utilities;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Templates
{
    /// <summary>
    /// Chooses a per-entity lookup editor for a cell whose row holds a NorrorelDomainType at the
    /// field's TypeBindingPath.
    /// </summary>
    public class MultiGridContextCellTemplateSelector : ColumnTemplateSelector
    {
        private readonly NorrorelGridField _field;
        private readonly INorrorelGridContext _gridContext;
        private readonly Dictionary<NorrorelDomainType, DataTemplate> _optimizedTemplates;
        private readonly Dictionary<NorrorelDomainType, DataTemplate> _decoratedTemplates;
        private readonly DataTemplate _emptyTemplate;
        public MultiGridContextCellTemplateSelector(NorrorelGridField field, INorrorelGridContext gridContext)
        {
            _field = field;
            _gridContext = gridContext;
            // CreateVisualTrees runs once per dictionary, so the plain and decorated templates are
            // built from separate FrameworkElementFactory trees rather than sharing one.
            _optimizedTemplates = CreateVisualTrees(_field).ToDictionary(x => x.Key, x => GridCellTemplateFactory.CreateDataTemplate(x.Value));
            _decoratedTemplates = CreateVisualTrees(_field).ToDictionary(x => x.Key, x =>
                GridCellTemplateFactory.CreateDataTemplateWithDecorations(_field, x.Value));
            _emptyTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateEmptyVisualTree());
        }

        #region private methods
        #region factorys
        private Dictionary<NorrorelDomainType, FrameworkElementFactory> CreateVisualTrees(NorrorelGridField field)
        {
            Dictionary<NorrorelDomainType, FrameworkElementFactory> elementFactories = new Dictionary<NorrorelDomainType, FrameworkElementFactory>();
            foreach (var item in field.EntitiesGridContexts)
            {
                // Dictionary.Add throws ArgumentException if the same key appears twice.
                elementFactories.Add(item.Key, GridCellTemplateFactory.CreateLookUpEditVisualTree(field, item.Value, false));
            }
            return elementFactories;
        }

        #endregion
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // This is a direct cast, so an item that is not GridCellData throws
            // InvalidCastException.
            var cell = (GridCellData)item;
            var row = cell.RowData.Row;
            if (row == null)
            {
                return _emptyTemplate;
            }
            var entity = row.GetNestedPropValue(_field.TypeBindingPath) as NorrorelDomainType;
            if (entity == null)
            {
                return _emptyTemplate;
            }
            // The decorator runs on every selection, so a cell can switch between decorated and
            // plain templates as its value changes; a null GridCellDecorator always means the
            // plain set.
            var template = _field.GridCellDecorator != null && _field.GridCellDecorator.Decorator((new RowCellValue(row, cell.Value))) != null ?
            _decoratedTemplates.GetValueForKey(entity) : _optimizedTemplates.GetValueForKey(entity);
            if (template == null)
            {
                template = _emptyTemplate;
            }
            return template;
        }
    }
}
