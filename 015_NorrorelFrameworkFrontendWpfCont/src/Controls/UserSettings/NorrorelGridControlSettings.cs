using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Xpf.Grid;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// The user settings of a grid: per column (by field name) its position, width, visibility and
    /// sorting, and for tree lists the keys of the collapsed nodes.
    /// </summary>
    public class NorrorelGridControlSettings
    {
        public List<ColumnSettings> Columns { get; set; } = new();
        public List<string> CollapsedNodes { get; set; } = new();

        public NorrorelGridControlSettings()
        {
        }

        public NorrorelGridControlSettings(NorrorelGridControlBase control)
        {
            Columns = control.Columns
                .Where(x => !string.IsNullOrEmpty(x.FieldName))
                .Select(x => new ColumnSettings
                {
                    FieldName = x.FieldName,
                    VisibleIndex = x.VisibleIndex,
                    Width = x.Width.Value,
                    IsStarWidth = x.Width.IsStar,
                    Visible = x.Visible,
                    SortIndex = x.SortIndex,
                    SortOrder = x.SortOrder
                })
                .ToList();
        }

        /// <summary>
        /// Columns not in the settings keep their current state; settings of columns that no
        /// longer exist are ignored.
        /// </summary>
        public void ApplySettings(NorrorelGridControlBase control)
        {
            foreach (var column in control.Columns)
            {
                var settings = Columns.FirstOrDefault(x => x.FieldName == column.FieldName);
                if (settings == null)
                {
                    continue;
                }

                column.VisibleIndex = settings.VisibleIndex;
                column.Width = new GridColumnWidth(settings.Width, settings.IsStarWidth ? GridColumnUnitType.Star : GridColumnUnitType.Pixel);
                column.Visible = settings.Visible;
                column.SortIndex = settings.SortIndex;
                column.SortOrder = settings.SortOrder;
            }
        }

        public class ColumnSettings
        {
            public string FieldName { get; set; }
            public int VisibleIndex { get; set; }
            public double Width { get; set; }
            public bool IsStarWidth { get; set; }
            public bool Visible { get; set; }
            public int SortIndex { get; set; }
            public ColumnSortOrder SortOrder { get; set; }
        }
    }
}
