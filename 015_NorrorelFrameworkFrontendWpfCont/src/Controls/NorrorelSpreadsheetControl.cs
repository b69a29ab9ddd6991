/*
 * Hosts a spreadsheet whose worksheets are generated from the bound sheet descriptions, and whose
 * workbook can be saved into and reloaded from a base64 string. Changing Sheets rebuilds and
 * refreshes every generated worksheet. Loading a document or creating an empty one only adds the
 * worksheets that are missing. Setting TriggerSave to true writes the workbook into Layout,
 * setting Layout loads it, and setting ExportFilename writes an xlsx file, each through a
 * dependency-property change callback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using DevExpress.Spreadsheet;
using DevExpress.Xpf.Spreadsheet;

using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Reporting;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
	public class NorrorelSpreadsheetControl : SpreadsheetControl, INorrorelSpreadSheetHelper
	{
		#region ~Constants~						

		public const string DefaultSheetName = "Sheet1";

		#endregion

		#region ~Constructors~

		public NorrorelSpreadsheetControl()
		{
			// Set viewer settings.
			this.CommandBarStyle = CommandBarStyle.Ribbon;
			this.ShowFormulaBar = true;
			this.ShowStatusBar = true;

			this.DocumentSource = null;
		}

		protected override void OnInitialized(EventArgs e)
		{
			// The workbook's SheetRenaming event is hooked after base initialization so that
			// Workbook_SheetRenaming can veto renames of generated sheets.
			base.OnInitialized(e);

			((ISpreadsheetComponent)this.Document).SheetRenaming += Workbook_SheetRenaming;
		}

		/// <summary>
		/// When refresh is false, a worksheet that already has a generated name is skipped. When it
		/// is true, the worksheet is cleared and rebound, and the pivot caches are refreshed
		/// afterwards. Titles "A/B" and "A:B" both map to "A_B" and share one worksheet, so with
		/// refresh true the later sheet overwrites the earlier one.
		/// </summary>
		private void CreateSourceTable(bool refresh)
		{
			var document = this.Document;
			var worksheets = document.Worksheets;

			foreach (NorrorelSpreadsheetSheet sheet in this.Sheets ?? [])
			{
				var name = NorrorelSpreadSheetHelper.CreateValidWorksheetName(sheet.Title);
				var worksheet = document.Worksheets.FirstOrDefault(x => x.Name == name);

				if (worksheet == null)
				{
					worksheets.Add(name);

					worksheet = document.Worksheets[worksheets.Count - 1];
				}
				else if (!refresh)
					continue;

				// The title goes in A1, row 2 stays blank and the bound table starts at A3 (row
				// index 2, column 0).
				worksheet.Cells.ClearContents();
				worksheet.Cells[0, 0].Value = sheet.Title;

				var sourceTable = sheet.SourceTable;
				var columnCaptions = sheet.ColumnCaptions;

				if (sourceTable != null)
				{
					var dataBinding = worksheet.DataBindings.BindTableToDataSource(sourceTable, 2, 0);

					if (columnCaptions != null)
					{
						var i = 0;

						dataBinding.Table.Columns.ForEach(x =>
						{
							// Captions are matched to columns by position. Past the end of
							// ColumnCaptions, ElementAtOrDefault gives null and the column keeps
							// its bound name.
							var newName = columnCaptions.ElementAtOrDefault(i++);

							if (newName != null)
							{
								x.Name = newName;
							}

							// Decimals are keyed by column index and are applied only when
							// ColumnCaptions is set, because this runs inside that check. For 2
							// the format is "#,##0.00", and zero or a negative count gives
							// "#,##0".
							if (sheet.ColumnDecimals != null && sheet.ColumnDecimals.TryGetValue(x.Index, out var decimals))
							{
								var format = decimals <= 0 ? "#,##0" : ("#,##0." + new string('0', decimals));
								x.DataRange.NumberFormat = format;
							}
						});
					}
				}
			}

			// Only refresh the pivot caches when new sheets are applied.
			if (refresh)
			{
				try
				{
					this.Document.PivotCaches.RefreshAll();
				}
				catch (Exception x)
				{
					// A failing refresh is shown in a message box instead of being thrown to the
					// caller.
					MessageBox.Show(x.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}

			// Remove the excess unused data source sheet if required.
			if (this.ExcludeDefaultSheet && worksheets.Count > 1)
			{
				var defaultSheet = document.Worksheets.FirstOrDefault(x => x.Name == DefaultSheetName);

				if (defaultSheet != null)
				{
					document.Worksheets.Remove(defaultSheet);
				}
			}

			// Select the first sheet as the active sheet.
			if (document.Worksheets.Any())
			{
				document.Worksheets.ActiveWorksheet = document.Worksheets[0];
			}
        }

		private void Workbook_SheetRenaming(object sender, SheetRenamingEventArgs e)
		{
			// A sheet is blocked when its current name equals the generated name of any bound
			// sheet title, so other sheets can still be renamed.
			if((this.Sheets ?? []).Any(x => NorrorelSpreadSheetHelper.CreateValidWorksheetName(x.Title) == e.OldName))
			{
				e.Cancel = true; // Prevent renaming of the sheets since the auto-generated sheets should have restricted naming.
			}
		}


        #endregion

        #region ~Properties~

        public static readonly DependencyProperty SheetsProperty =
            DependencyProperty.Register("Sheets", typeof(IEnumerable<NorrorelSpreadsheetSheet>), typeof(NorrorelSpreadsheetControl), new PropertyMetadata(null, (d, e) => ((NorrorelSpreadsheetControl)d).CreateSourceTable(true)));

		public IEnumerable<NorrorelSpreadsheetSheet> Sheets
		{
			get { return (IEnumerable<NorrorelSpreadsheetSheet>)GetValue(SheetsProperty); }
			set
			{
				// For a List this is reference equality, so a new list with the same items still
				// rebuilds the sheets.
				if (Equals(this.Sheets, value))
					return;

				SetValue(SheetsProperty, value);
				this.RaisePropertyChanged(nameof(this.Sheets));
			}
		}

		public static readonly DependencyProperty LayoutProperty =
			DependencyProperty.Register("Layout", typeof(string), typeof(NorrorelSpreadsheetControl), new PropertyMetadata(null, (d, e) => ((NorrorelSpreadsheetControl)d).Load()));

		public string Layout
		{
			get { return (string)GetValue(LayoutProperty); }
			set
			{
				if (string.Equals(this.Layout, value, StringComparison.Ordinal))
					return;

				SetValue(LayoutProperty, value);
				this.RaisePropertyChanged(nameof(this.Layout));
			}
		}

		public static readonly DependencyProperty TriggerSaveProperty =
			DependencyProperty.Register("TriggerSave", typeof(bool), typeof(NorrorelSpreadsheetControl), new PropertyMetadata(false, (d, e) => ((NorrorelSpreadsheetControl)d).Save()));

		public bool TriggerSave
		{
			get { return (bool)GetValue(TriggerSaveProperty); }
			set
			{
				if (this.TriggerSave == value)
					return;

				SetValue(TriggerSaveProperty, value);
				this.RaisePropertyChanged(nameof(this.TriggerSave));
			}
		}

		public static readonly DependencyProperty ExportFilenameProperty =
			DependencyProperty.Register("ExportFilename", typeof(string), typeof(NorrorelSpreadsheetControl), new PropertyMetadata(string.Empty, (d, e) => ((NorrorelSpreadsheetControl)d).Export()));

		public string ExportFilename
		{
			get { return (string)GetValue(ExportFilenameProperty); }
			set
			{
				if (string.Equals(this.ExportFilename, value, StringComparison.Ordinal))
					return;

				SetValue(ExportFilenameProperty, value);
				this.RaisePropertyChanged(nameof(this.ExportFilename));
			}
		}

		public static readonly DependencyProperty ExcludeDefaultSheetProperty =
			DependencyProperty.Register("ExcludeDefaultSheet", typeof(bool), typeof(NorrorelSpreadsheetControl), new PropertyMetadata(false));

		/// <summary>
		/// If set to true, the sheet called 'Sheet1' is removed from the report when other sheets are present.
		/// </summary>
		public bool ExcludeDefaultSheet
		{
			get { return (bool)GetValue(ExcludeDefaultSheetProperty); }
			set
			{
				if (this.ExcludeDefaultSheet == value)
					return;

				SetValue(ExcludeDefaultSheetProperty, value);
				this.RaisePropertyChanged(nameof(this.ExcludeDefaultSheet));
			}
		}

		#endregion

		#region ~Save~

		public void Save()
		{
			if(this.TriggerSave)
			{
				// Resetting the flag first makes its own change callback re-enter Save and return
				// at once. It also means the Load raised by setting Layout below is not skipped,
				// so the workbook is reloaded from this buffer.
				this.TriggerSave = false;

				var buffer = base.SaveDocument(DevExpress.Spreadsheet.DocumentFormat.OpenXml);
				this.Layout = Convert.ToBase64String(buffer);
			}
		}

		#endregion

		#region ~Export~

		public void Export()
		{
			// Null and the default empty string both fail this check, so no file is written until
			// a real name is set.
			if(this.ExportFilename?.Length > 0)
			{
				base.SaveDocument(this.ExportFilename, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
			}
		}

		#endregion

		#region ~Load~

		public void Load()
		{
			if (!this.TriggerSave && this.Layout != null)
			{
				// Layout must be valid base64; malformed text throws here.
				var buffer = Convert.FromBase64String(this.Layout);

				base.LoadDocument(buffer, DevExpress.Spreadsheet.DocumentFormat.OpenXml);
			}
		}

		#endregion

		#region ~Document event overrides~
        /// <summary>
        /// After a document loads, only worksheets missing for the bound sheets are added, and
        /// generated worksheets already in it keep their saved contents.
        /// </summary>
        protected override void OnDocumentLoaded(object sender, EventArgs e)
        {
			base.OnDocumentLoaded(sender, e);
			
			this.CreateSourceTable(false);
        }

        /// <summary>
        /// An empty workbook gets the bound sheets created the same way.
        /// </summary>
        protected override void OnEmptyDocumentCreated(object sender, EventArgs e)
        {
			base.OnEmptyDocumentCreated(sender, e);
			
			this.CreateSourceTable(false);
        }
        #endregion

        /// <summary>
        /// This goes through the Layout setter, so the change callback loads the document.
        /// </summary>
        public void SetLayout(string layout)
        {
            this.Layout = layout;
        }

        /// <summary>
        /// This goes through the Sheets setter, so a different list rebuilds and refreshes the
        /// worksheets.
        /// </summary>
        public void SetSheets(List<NorrorelSpreadsheetSheet> sheets)
        {
            this.Sheets = sheets;
        }

        /// <summary>
        /// The export runs only when the name differs from the current ExportFilename, so repeating
        /// the same name writes nothing.
        /// </summary>
        public void Export(string exportFileName)
        {
            this.ExportFilename= exportFileName;
        }
	}
}
