/*
 * Chooses which DataTemplate a grid column uses for each cell. A cell with no row object gets a
 * shared empty template. A cell gets the optimized template when the field has no decorator, or
 * when the decorator returns null or an empty decoration. Otherwise it gets the decorated
 * template. The decorator runs on every selection.
 */
using Norrorel.Framework.Frontend.Classes.Grid;
using DevExpress.Xpf.Grid;
using System.Windows;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{
    public class DecoratedDisplayTemplateSelector : ColumnTemplateSelector
    {
        /// <summary>
        /// Shared by every selector instance, since the empty visual tree does not depend on the
        /// field.
        /// </summary>
        private static readonly DataTemplate EmptyTemplate = GridCellTemplateFactory.CreateDataTemplate(GridCellTemplateFactory.CreateEmptyVisualTree());

        private readonly NorrorelGridField _gridField;
        public DataTemplate DecoratedTemplate { get; }
        public DataTemplate OptimizedTemplate { get; }

        public DecoratedDisplayTemplateSelector(NorrorelGridField gridField, DataTemplate optimizedDataTemplate, DataTemplate decoratedDataTemplate)
        {
            _gridField = gridField;
            OptimizedTemplate = optimizedDataTemplate;
            DecoratedTemplate = decoratedDataTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            GridCellData cell = (GridCellData)item;
            object row = cell.RowData.Row;
            if (row == null)
            {
                return EmptyTemplate;
            }

            if (_gridField.GridCellDecorator == null)
            {
                return OptimizedTemplate;
            }

            // The decorator sees the same row and cell value that the decoration converter passes.
            // It decides only whether the heavier decorated template is worth building for this
            // cell.
            NorrorelGridCellDecoration? decoration = _gridField.GridCellDecorator.Decorator.Invoke(new RowCellValue(row, cell.Value));
            if (decoration == null || decoration.IsEmpty)
            {
                return OptimizedTemplate;
            }

            return DecoratedTemplate;
        }
    }
}
