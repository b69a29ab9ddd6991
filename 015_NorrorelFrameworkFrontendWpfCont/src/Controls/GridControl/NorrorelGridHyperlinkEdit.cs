using System;
using DevExpress.Xpf.Editors;
using Norrorel.Framework.Core;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{
    /// <summary>
    /// Hyperlink cell editor of the grid: following the link opens the cell's value (a URL or a
    /// file path) with the application the system associates with it. An empty value opens nothing.
    /// </summary>
    public class NorrorelGridHyperlinkEdit : HyperlinkEdit
    {
        public NorrorelGridHyperlinkEdit()
        {
            RequestNavigation += OnRequestNavigation;
        }

        private void OnRequestNavigation(object? sender, EventArgs e)
        {
            var link = EditValue?.ToString();
            if (!string.IsNullOrWhiteSpace(link))
            {
                NorrorelProcess.Start(link);
            }
        }
    }
}
