/*
 * Drives the designer's smart-tag panel for a report table control. Each public property reads or
 * writes one named value through the base class's GetPropertyValue and SetPropertyValue, and the
 * constructor builds a form whose editors are bound to those properties. Choosing a data table for
 * rows, columns or values runs DataColumnsConverter.Refresh on that table. It then copies the
 * resulting column names, and for rows and columns also the field metadata, into observable
 * collections that the field lookups and advanced filter editors read lazily. Caption lookups list
 * TText objects fetched once, synchronously, from the API client. Font name, size and style are
 * separate properties, but each setter rebuilds and stores one whole font object from the current
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Reporting.Reports.Table;
using DevExpress.Xpf.Reports.UserDesigner.SmartTags;
using DevExpress.Xpf.Reports.UserDesigner.XRDiagram;
using DevExpress.XtraReports.UI;

namespace Bestmix.Frontend.Reporting.Reporting.ReportTable
{
    /// <summary>
    /// TText is the list-object type offered in the caption lookups, and a chosen item's Id becomes
    /// the stored caption value. Apart from the text cache, every value below goes through the base
    /// class's named property storage, not through fields of this class.
    /// </summary>
    public class NorrorelReportTableSmartTag<TText> : SmartTagViewModelBase
        where TText : class, IListObjectWithCodeDesc
    {
        /// <summary>
        /// Cache for GetTexts. It stays null until a fetch returns a non-null list.
        /// </summary>
        private IList<TText> _texts;
        
        /// <summary>
        /// Resolved from the current application on every access rather than captured once.
        /// </summary>
        public INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;
        /// <summary>
        /// On the first call this fetches all TText objects with a null argument and keeps them in
        /// _texts. RunSync blocks the calling thread until the API call completes, and the
        /// constructor calls this while building the caption lookup, so construction waits for that
        /// call. If the fetch yields null, ??= leaves the cache empty and the next call fetches
        /// again.
        /// </summary>
        public IList<TText> GetTexts() => _texts ??= AsyncHelpers.RunSync(async () =>
            await ApiClient.GetListObjects<TText>(null));

        /// <summary>
        /// Set once, at the end of the constructor, to the fully built form whose Entity is this
        /// instance.
        /// </summary>
        public INorrorelFormContext FormContext { get; set; }
        /// <summary>
        /// Name of the data table that supplies the table's rows. The setter stores the value
        /// first, then refreshes the converter with it and refills RowDataColumns and
        /// RowDataColumnsFieldInfo. The row field lookups and the advanced row filter then offer
        /// that table's columns.
        /// </summary>
        public string RowDataTable
        {
            get
            {
                // The as cast returns null both when nothing is stored under the name and when the
                // stored value is not a string.
                return GetPropertyValue(nameof(RowDataTable)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowDataTable), value);
                // Refresh has to run before InitializeRowDataColumns, which copies whatever
                // columns the converter currently holds. With the two calls swapped, the row lists
                // would be filled from the previously refreshed table.
                DataColumnsConverter.Refresh(RowDataTable);
                InitializeRowDataColumns();
            }
        }

        /// <summary>
        /// Refills both row collections in place instead of replacing them. CreateFieldLookup
        /// captured the RowDataColumns instance when the form was built, so a new collection would
        /// never reach the row field lookups.
        /// </summary>
        private void InitializeRowDataColumns()
        {
            RowDataColumns.Clear();
            RowDataColumns.AddRange(DataColumnsConverter.DataColumns);
            RowDataColumnsFieldInfo.Clear();
            RowDataColumnsFieldInfo.AddRange(DataColumnsConverter.DataColumnsFieldInfo);
        }

        /// <summary>
        /// Same pattern as RowDataTable, for the table that supplies the table's columns. It drives
        /// ColumnDataColumns and ColumnDataColumnsFieldInfo, which feed the column field, filter
        /// and sort lookups and the advanced column filter.
        /// </summary>
        public string ColumnDataTable
        {
            get
            {
                return GetPropertyValue(nameof(ColumnDataTable)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnDataTable), value);
                // Order matters for the same reason as in RowDataTable: the copy below reads the
                // converter's current columns.
                DataColumnsConverter.Refresh(ColumnDataTable);
                InitializeColumnDataColumns();
            }
        }

        /// <summary>
        /// Refills in place because the column field lookup holds the ColumnDataColumns instance
        /// created at construction time.
        /// </summary>
        private void InitializeColumnDataColumns()
        {
            ColumnDataColumns.Clear();
            ColumnDataColumns.AddRange(DataColumnsConverter.DataColumns);
            ColumnDataColumnsFieldInfo.Clear();
            ColumnDataColumnsFieldInfo.AddRange(DataColumnsConverter.DataColumnsFieldInfo );
        }

        /// <summary>
        /// Same pattern for the values table, except that only column names are copied. Values have
        /// no field-info collection and no filter editor.
        /// </summary>
        public string ValueDataTable
        {
            get
            {
                return GetPropertyValue(nameof(ValueDataTable)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ValueDataTable), value);
                DataColumnsConverter.Refresh(ValueDataTable);
                InitializeValueDataColumns();
            }
        }

        /// <summary>
        /// Refills ValueDataColumns in place. The value, total and row-total lookups all share one
        /// lookup over this collection, so they all see the new names together.
        /// </summary>
        private void InitializeValueDataColumns()
        {
            ValueDataColumns.Clear();
            ValueDataColumns.AddRange(DataColumnsConverter.DataColumns);
        }

        /// <summary>
        /// ColumnField1 to ColumnField6 each store one column name picked from ColumnDataColumns.
        /// All six share a single lookup, so they offer the same choices, and nothing here prevents
        /// the same name being picked for two of them.
        /// </summary>
        public string ColumnField1
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField1)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField1), value);
            }
        }

        public string ColumnField2
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField2)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField2), value);
            }
        }

        public string ColumnField3
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField3)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField3), value);
            }
        }

        public string ColumnField4
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField4)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField4), value);
            }
        }

        public string ColumnField5
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField5)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField5), value);
            }
        }

        public string ColumnField6
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField6)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField6), value);
            }
        }

        /// <summary>
        /// Column name picked from the same lookup as the column fields. The value it is matched
        /// against is kept separately, as free text, in ColumnFilterData.
        /// </summary>
        public string ColumnFilter
        {
            get
            {
                return GetPropertyValue(nameof(ColumnFilter)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnFilter), value);
            }
        }

        /// <summary>
        /// Free text typed into a text box. It is paired with ColumnFilter.
        /// </summary>
        public string ColumnFilterData
        {
            get
            {
                return GetPropertyValue(nameof(ColumnFilterData)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnFilterData), value);
            }
        }
      
        /// <summary>
        /// Filter string from the filter editor. The editor's field list comes from GetFilterFields
        /// over ColumnDataColumnsFieldInfo at the moment the editor asks for it.
        /// </summary>
        public string AdvancedColumnFilter
        {
            get
            {
                return GetPropertyValue(nameof(AdvancedColumnFilter)) as string;
            }
            set
            {
                SetPropertyValue(nameof(AdvancedColumnFilter), value);
            }
        }

        /// <summary>
        /// Column name picked from the column field lookup. Its direction is kept in
        /// ColumnSortingDirectionName.
        /// </summary>
        public string ColumnSort
        {
            get
            {
                return GetPropertyValue(nameof(ColumnSort)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnSort), value);
            }
        }

        /// <summary>
        /// Holds the Name of a NorrorelReportSortingDirection, not its display text, because the
        /// sorting lookup uses Name as its value member.
        /// </summary>
        public string ColumnSortingDirectionName
        {
            get
            {
                return GetPropertyValue(nameof(ColumnSortingDirectionName)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ColumnSortingDirectionName), value);
            }
        }

        /// <summary>
        /// RowField1 to RowField6 are the row counterparts of the column fields: six names from
        /// RowDataColumns sharing one lookup.
        /// </summary>
        public string RowField1
        {
            get
            {
                return GetPropertyValue(nameof(RowField1)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField1), value);
            }
        }

        public string RowField2
        {
            get
            {
                return GetPropertyValue(nameof(RowField2)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField2), value);
            }
        }

        public string RowField3
        {
            get
            {
                return GetPropertyValue(nameof(RowField3)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField3), value);
            }
        }

        public string RowField4
        {
            get
            {
                return GetPropertyValue(nameof(RowField4)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField4), value);
            }
        }

        public string RowField5
        {
            get
            {
                return GetPropertyValue(nameof(RowField5)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField5), value);
            }
        }

        public string RowField6
        {
            get
            {
                return GetPropertyValue(nameof(RowField6)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowField6), value);
            }
        }

        /// <summary>
        /// Row column used for filtering, paired with the free text in RowFilterData.
        /// </summary>
        public string RowFilter
        {
            get
            {
                return GetPropertyValue(nameof(RowFilter)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowFilter), value);
            }
        }
        /// <summary>
        /// Free text paired with RowFilter, set up in the form the same way as ColumnFilterData.
        /// </summary>
        public string RowFilterData
        {
            get
            {
                return GetPropertyValue(nameof(RowFilterData)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowFilterData), value);
            }
        }
 
        /// <summary>
        /// Filter string whose editor draws its fields from RowDataColumnsFieldInfo, built the same
        /// way as AdvancedColumnFilter.
        /// </summary>
        public string AdvancedRowFilter
        {
            get
            {
                return GetPropertyValue(nameof(AdvancedRowFilter)) as string;
            }
            set
            {
                SetPropertyValue(nameof(AdvancedRowFilter), value);
            }
        }

        /// <summary>
        /// Row column to sort by. Its direction is kept in RowSortingDirectionName.
        /// </summary>
        public string RowSort
        {
            get
            {
                return GetPropertyValue(nameof(RowSort)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowSort), value);
            }
        }

        /// <summary>
        /// Holds the Name of a NorrorelReportSortingDirection, for the same reason as
        /// ColumnSortingDirectionName.
        /// </summary>
        public string RowSortingDirectionName
        {
            get
            {
                return GetPropertyValue(nameof(RowSortingDirectionName)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowSortingDirectionName), value);
            }
        }

        /// <summary>
        /// Stored under the key "Value", not "ValueA", so it reads and writes the control's value
        /// of that name. Changing the key string would point this property at a different stored
        /// value.
        /// </summary>
        public string ValueA
        {
            get
            {
                return GetPropertyValue("Value") as string;
            }
            set
            {
                SetPropertyValue("Value", value);
            }
        }
        /// <summary>
        /// Second value field. Unlike ValueA, its key matches its own name.
        /// </summary>
        public string ValueB
        {
            get
            {
                return GetPropertyValue(nameof(ValueB)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ValueB), value);
            }
        }
       
        /// <summary>
        /// TotalField1A to TotalField3A store under "TotalField1" to "TotalField3", as ValueA does
        /// with "Value". The B variants use their own property names, so a total's A and B parts
        /// sit under differently shaped keys.
        /// </summary>
        public string TotalField1A
        {
            get
            {
                return GetPropertyValue("TotalField1") as string;
            }
            set
            {
                SetPropertyValue("TotalField1", value);
            }
        }
        public string TotalField2A
        {
            get
            {
                return GetPropertyValue("TotalField2") as string;
            }
            set
            {
                SetPropertyValue("TotalField2", value);
            }
        }
        public string TotalField3A
        {
            get
            {
                return GetPropertyValue("TotalField3") as string;
            }
            set
            {
                SetPropertyValue("TotalField3", value);
            }
        }

        /// <summary>
        /// B part of the first total, stored under its own name. TotalField2B and TotalField3B
        /// follow the same pattern.
        /// </summary>
        public string TotalField1B
        {
            get
            {
                return GetPropertyValue(nameof(TotalField1B)) as string;
            }
            set
            {
                SetPropertyValue(nameof(TotalField1B), value);
            }
        }
    
        public string TotalField2B
        {
            get
            {
                return GetPropertyValue(nameof(TotalField2B)) as string;
            }
            set
            {
                SetPropertyValue(nameof(TotalField2B), value);
            }
        }
   
        public string TotalField3B
        {
            get
            {
                return GetPropertyValue(nameof(TotalField3B)) as string;
            }
            set
            {
                SetPropertyValue(nameof(TotalField3B), value);
            }
        }
        /// <summary>
        /// Picked from the value lookup, like the total parts.
        /// </summary>
        public string RowTotalField
        {
            get
            {
                return GetPropertyValue(nameof(RowTotalField)) as string;
            }
            set
            {
                SetPropertyValue(nameof(RowTotalField), value);
            }
        }

        public string ReportPropertyName
        {
            get
            {
                return GetPropertyValue(nameof(ReportPropertyName)) as string;
            }
            set
            {
                SetPropertyValue(nameof(ReportPropertyName), value);
            }
        }

        /// <summary>
        /// Id of a TText chosen in the caption lookup, whose value member is Id. It is null when no
        /// caption is chosen, and also when the stored value is not an int, because of the as int?
        /// cast.
        /// </summary>
        public int? CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(CaptionId), value);
            }
        }

        /// <summary>
        /// RowField1CaptionId to RowField6CaptionId pair by number with RowField1 to RowField6 and
        /// take their ids from the same caption lookup.
        /// </summary>
        public int? RowField1CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField1CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField1CaptionId), value);
            }
        }

        public int? RowField2CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField2CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField2CaptionId), value);
            }
        }

        public int? RowField3CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField3CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField3CaptionId), value);
            }
        }

        public int? RowField4CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField4CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField4CaptionId), value);
            }
        }

        public int? RowField5CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField5CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField5CaptionId), value);
            }
        }

        public int? RowField6CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowField6CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowField6CaptionId), value);
            }
        }

        /// <summary>
        /// Caption id for ValueA. Its key is its own property name, unlike ValueA itself, which is
        /// stored under "Value".
        /// </summary>
        public int? ValueACaptionId
        {
            get
            {
                return GetPropertyValue(nameof(ValueACaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ValueACaptionId), value);
            }
        }

        public int? ValueBCaptionId
        {
            get
            {
                return GetPropertyValue(nameof(ValueBCaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ValueBCaptionId), value);
            }
        }

        /// <summary>
        /// TotalField1CaptionId to TotalField3CaptionId hold one id per total number. There are no
        /// separate ids for the A and B parts.
        /// </summary>
        public int? TotalField1CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(TotalField1CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(TotalField1CaptionId), value);
            }
        }

        public int? TotalField2CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(TotalField2CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(TotalField2CaptionId), value);
            }
        }

        public int? TotalField3CaptionId
        {
            get
            {
                return GetPropertyValue(nameof(TotalField3CaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(TotalField3CaptionId), value);
            }
        }

        public int? RowTotalFieldCaptionId
        {
            get
            {
                return GetPropertyValue(nameof(RowTotalFieldCaptionId)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowTotalFieldCaptionId), value);
            }
        }

        /// <summary>
        /// Edited in a spin editor limited to 0 through 9 in steps of 1. It is null when nothing is
        /// stored.
        /// </summary>
        public int? NumberOfDecimals
        {
            get
            {
                return GetPropertyValue(nameof(NumberOfDecimals)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(NumberOfDecimals), value);
            }
        }

        /// <summary>
        /// Like the other nullable flags, this reads back null when no bool is stored under its
        /// name, since as bool? maps any other value to null.
        /// </summary>
        public bool? InsertWhitespaceBelowTable
        {
            get
            {
                return GetPropertyValue(nameof(InsertWhitespaceBelowTable)) as bool?;
            }
            set
            {
                SetPropertyValue(nameof(InsertWhitespaceBelowTable), value);
            }
        }

        public bool? RowsKeepTogether
        {
            get
            {
                return GetPropertyValue(nameof(RowsKeepTogether)) as bool?;
            }
            set
            {
                SetPropertyValue(nameof(RowsKeepTogether), value);
            }
        }

        public bool? RepeatHeaders
        {
            get
            {
                return GetPropertyValue(nameof(RepeatHeaders)) as bool?;
            }
            set
            {
                SetPropertyValue(nameof(RepeatHeaders), value);
            }
        }

        /// <summary>
        /// The form's callback for this box also clears UnderlineHeader, and while this is true the
        /// underline box is read-only.
        /// </summary>
        public bool? ShowBorders
        {
            get
            {
                return GetPropertyValue(nameof(ShowBorders)) as bool?;
            }
            set
            {
                SetPropertyValue(nameof(ShowBorders), value);
            }
        }

        /// <summary>
        /// Editable only while ShowBorders is not true. See the ShowBorders callback in the
        /// constructor.
        /// </summary>
        public bool? UnderlineHeader
        {
            get
            {
                return GetPropertyValue(nameof(UnderlineHeader)) as bool?;
            }
            set
            {
                SetPropertyValue(nameof(UnderlineHeader), value);
            }
        }

        /// <summary>
        /// RowExtraWhiteSpace, RowHeight, ColumnHeight and the width properties below are edited
        /// with plain integer editors, and no range is applied to them here.
        /// </summary>
        public int? RowExtraWhiteSpace
        {
            get
            {
                return GetPropertyValue(nameof(RowExtraWhiteSpace)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowExtraWhiteSpace), value);
            }
        }

        public int? RowHeight
        {
            get
            {
                return GetPropertyValue(nameof(RowHeight)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(RowHeight), value);
            }
        }

        public int? ColumnHeight
        {
            get
            {
                return GetPropertyValue(nameof(ColumnHeight)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnHeight), value);
            }
        }

        public int? ColumnSpacerWidth
        {
            get
            {
                return GetPropertyValue(nameof(ColumnSpacerWidth)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnSpacerWidth), value);
            }
        }

        public int? ColumnValueWidth
        {
            get
            {
                return GetPropertyValue(nameof(ColumnValueWidth)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnValueWidth), value);
            }
        }

        /// <summary>
        /// ColumnField1Width to ColumnField6Width pair by number with ColumnField1 to ColumnField6.
        /// </summary>
        public int? ColumnField1Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField1Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField1Width), value);
            }
        }

        public int? ColumnField2Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField2Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField2Width), value);
            }
        }

        public int? ColumnField3Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField3Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField3Width), value);
            }
        }

        public int? ColumnField4Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField4Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField4Width), value);
            }
        }

        public int? ColumnField5Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField5Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField5Width), value);
            }
        }

        public int? ColumnField6Width
        {
            get
            {
                return GetPropertyValue(nameof(ColumnField6Width)) as int?;
            }
            set
            {
                SetPropertyValue(nameof(ColumnField6Width), value);
            }
        }

        /// <summary>
        /// The control stores a System.Drawing.Color, and this property converts it to and from
        /// NorrorelColor. Setting null stores null rather than a colour.
        /// </summary>
        public NorrorelColor HeaderBackgroundColor
        {
            get
            {
                return NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(HeaderBackgroundColor)) as Color?);
            }
            set
            {
                SetPropertyValue(nameof(HeaderBackgroundColor), value?.ToDrawingColor());
            }
        }

        /// <summary>
        /// Uses the same Color?-to-NorrorelColor conversion as HeaderBackgroundColor, so setting
        /// null stores null.
        /// </summary>
        public NorrorelColor AlternateRowColor
        {
            get
            {
                return NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(AlternateRowColor)) as Color?);
            }
            set
            {
                SetPropertyValue(nameof(AlternateRowColor), value?.ToDrawingColor());
            }
        }

        /// <summary>
        /// Same conversion again, for the plain row colour.
        /// </summary>
        public NorrorelColor RowColor
        {
            get
            {
                return NorrorelColor.FromDrawingColor(GetPropertyValue(nameof(RowColor)) as Color?);
            }
            set
            {
                SetPropertyValue(nameof(RowColor), value?.ToDrawingColor());
            }
        }

        /// <summary>
        /// Table-wide font, stored as a DevExpress DXFont under the key Font. The getter
        /// dereferences the stored font without a null check, so a DXFont has to be present. The
        /// row, column and total fonts fall back to defaults instead. Setting a new name keeps the
        /// current size and style by reading them back from the stored font before storing the new
        /// one.
        /// </summary>
        public NorrorelFont Font
        {
            get { return new NorrorelFont((GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Name); }
            set
            {
                SetPropertyValue(nameof(Font),
                    new DevExpress.Drawing.DXFont(value.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
            }
        }

        /// <summary>
        /// FontSize, FontBold, FontUnderline and FontItalic have no storage of their own. Each one
        /// reads a single part of the stored DXFont, and each setter builds a new DXFont from the
        /// current name, the other current parts and the new value. For example, setting FontBold
        /// to true on a 10-point italic font stores a 10-point bold italic font with the same name.
        /// </summary>
        public float FontSize
        {
            get { return (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Size; }
            set
            {
                SetPropertyValue(nameof(Font),
                    new DevExpress.Drawing.DXFont(Font.FontName, value, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, FontItalic)));
            }
        }

        public bool FontBold
        {
            get { return (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Bold; }
            set
            {
                SetPropertyValue(nameof(Font),
                    new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(value, FontUnderline, FontItalic)));
            }
        }

        public bool FontUnderline
        {
            get { return (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Underline; }
            set
            {
                SetPropertyValue(nameof(Font),
                    new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, value, FontItalic)));
            }
        }

        public bool FontItalic
        {
            get { return (GetPropertyValue(nameof(Font)) as DevExpress.Drawing.DXFont).Italic; }
            set
            {
                SetPropertyValue(nameof(Font),
                    new DevExpress.Drawing.DXFont(Font.FontName, FontSize, ReportSmartTagHelper.GetDXFontStyle(FontBold, FontUnderline, value)));
            }
        }

        /// <summary>
        /// Row font, kept as a System.Drawing.Font rather than a DXFont. When nothing is stored,
        /// the getter yields a NorrorelFont built from a null name.
        /// </summary>
        public NorrorelFont RowFont
        {
            get { return new NorrorelFont((GetPropertyValue(nameof(RowFont)) as System.Drawing.Font)?.Name); }
            set
            {
                SetPropertyValue(nameof(RowFont),
                    new System.Drawing.Font(value.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, RowFontItalic)));
            }
        }

        /// <summary>
        /// When no row font is stored, the size reads as 9.75 and bold, underline and italic read
        /// as false. The setters rebuild the whole font from RowFont.FontName and the other current
        /// parts, as the table font does, but use GetFontStyle instead of GetDXFontStyle.
        /// </summary>
        public float RowFontSize
        {
            get { return (GetPropertyValue(nameof(RowFont)) as System.Drawing.Font)?.Size ?? 9.75f; }
            set
            {
                SetPropertyValue(nameof(RowFont),
                    new System.Drawing.Font(RowFont.FontName, value, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, RowFontItalic)));
            }
        }

        public bool RowFontBold
        {
            get { return (GetPropertyValue(nameof(RowFont)) as System.Drawing.Font)?.Bold ?? false; }
            set
            {
                SetPropertyValue(nameof(RowFont),
                    new System.Drawing.Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(value, RowFontUnderline, RowFontItalic)));
            }
        }

        public bool RowFontUnderline
        {
            get { return (GetPropertyValue(nameof(RowFont)) as System.Drawing.Font)?.Underline ?? false; }
            set
            {
                SetPropertyValue(nameof(RowFont),
                    new System.Drawing.Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, value, RowFontItalic)));
            }
        }

        public bool RowFontItalic
        {
            get { return (GetPropertyValue(nameof(RowFont)) as System.Drawing.Font)?.Italic ?? false; }
            set
            {
                SetPropertyValue(nameof(RowFont),
                    new System.Drawing.Font(RowFont.FontName, RowFontSize, ReportSmartTagHelper.GetFontStyle(RowFontBold, RowFontUnderline, value)));
            }
        }
        /// <summary>
        /// Same structure and defaults as RowFont, stored under ColumnFont.
        /// </summary>
        public NorrorelFont ColumnFont
        {
            get { return new NorrorelFont((GetPropertyValue(nameof(ColumnFont)) as System.Drawing.Font)?.Name); }
            set
            {
                SetPropertyValue(nameof(ColumnFont),
                    new System.Drawing.Font(value.FontName, ColumnFontSize,
                        ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
            }
        }

        /// <summary>
        /// Falls back to 9.75 when no column font is stored, like RowFontSize.
        /// </summary>
        public float ColumnFontSize
        {
            get { return (GetPropertyValue(nameof(ColumnFont)) as System.Drawing.Font)?.Size ?? 9.75f; }
            set
            {
                SetPropertyValue(nameof(ColumnFont),
                    new System.Drawing.Font(ColumnFont.FontName, value,
                        ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, ColumnFontItalic)));
            }
        }

        public bool ColumnFontBold
        {
            get { return (GetPropertyValue(nameof(ColumnFont)) as System.Drawing.Font)?.Bold ?? false; }
            set
            {
                SetPropertyValue(nameof(ColumnFont),
                    new System.Drawing.Font(ColumnFont.FontName, ColumnFontSize,
                        ReportSmartTagHelper.GetFontStyle(value, ColumnFontUnderline, ColumnFontItalic)));
            }
        }

        public bool ColumnFontUnderline
        {
            get { return (GetPropertyValue(nameof(ColumnFont)) as System.Drawing.Font)?.Underline ?? false; }
            set
            {
                SetPropertyValue(nameof(ColumnFont),
                    new System.Drawing.Font(ColumnFont.FontName, ColumnFontSize,
                        ReportSmartTagHelper.GetFontStyle(ColumnFontBold, value, ColumnFontItalic)));
            }
        }

        public bool ColumnFontItalic
        {
            get { return (GetPropertyValue(nameof(ColumnFont)) as System.Drawing.Font)?.Italic ?? false; }
            set
            {
                SetPropertyValue(nameof(ColumnFont),
                    new System.Drawing.Font(ColumnFont.FontName, ColumnFontSize,
                        ReportSmartTagHelper.GetFontStyle(ColumnFontBold, ColumnFontUnderline, value)));
            }
        }

        /// <summary>
        /// Same structure and defaults as RowFont, stored under TotalFont.
        /// </summary>
        public NorrorelFont TotalFont
        {
            get { return new NorrorelFont((GetPropertyValue(nameof(TotalFont)) as System.Drawing.Font)?.Name); }
            set
            {
                SetPropertyValue(nameof(TotalFont),
                    new System.Drawing.Font(value.FontName, TotalFontSize,
                        ReportSmartTagHelper.GetFontStyle(TotalFontBold, TotalFontUnderline, TotalFontItalic)));
            }
        }

        /// <summary>
        /// Falls back to 9.75 when no total font is stored. The style getters below fall back to
        /// false.
        /// </summary>
        public float TotalFontSize
        {
            get { return (GetPropertyValue(nameof(TotalFont)) as System.Drawing.Font)?.Size ?? 9.75f; }
            set
            {
                SetPropertyValue(nameof(TotalFont),
                    new System.Drawing.Font(TotalFont.FontName, value,
                        ReportSmartTagHelper.GetFontStyle(TotalFontBold, TotalFontUnderline, TotalFontItalic)));
            }
        }

        public bool TotalFontBold
        {
            get { return (GetPropertyValue(nameof(TotalFont)) as System.Drawing.Font)?.Bold ?? false; }
            set
            {
                SetPropertyValue(nameof(TotalFont),
                    new System.Drawing.Font(TotalFont.FontName, TotalFontSize,
                        ReportSmartTagHelper.GetFontStyle(value, TotalFontUnderline, TotalFontItalic)));
            }
        }

        public bool TotalFontUnderline
        {
            get { return (GetPropertyValue(nameof(TotalFont)) as System.Drawing.Font)?.Underline ?? false; }
            set
            {
                SetPropertyValue(nameof(TotalFont),
                    new System.Drawing.Font(TotalFont.FontName, TotalFontSize,
                        ReportSmartTagHelper.GetFontStyle(TotalFontBold, value, TotalFontItalic)));
            }
        }

        public bool TotalFontItalic
        {
            get { return (GetPropertyValue(nameof(TotalFont)) as System.Drawing.Font)?.Italic ?? false; }
            set
            {
                SetPropertyValue(nameof(TotalFont),
                    new System.Drawing.Font(TotalFont.FontName, TotalFontSize,
                        ReportSmartTagHelper.GetFontStyle(TotalFontBold, TotalFontUnderline, value)));
            }
        }

        /// <summary>
        /// These collections are created once and refilled in place by the Initialize methods. The
        /// field lookups hold the original instances through DynamicItems, so a collection assigned
        /// through a setter would not reach them. The filter editors, by contrast, read the
        /// properties each time they ask for fields.
        /// </summary>
        public NorrorelObservableCollection<string> RowDataColumns { get; set; } = new NorrorelObservableCollection<string>();
        public NorrorelObservableCollection<string> ColumnDataColumns { get; set; } = new NorrorelObservableCollection<string>();
        public NorrorelObservableCollection<string> ValueDataColumns { get; set; } = new NorrorelObservableCollection<string>();
        /// <summary>
        /// Field metadata for the chosen row and column tables. GetFilterFields turns it into the
        /// advanced filter editors' field lists.
        /// </summary>
        public NorrorelObservableCollection<MetaModelFieldInfo> RowDataColumnsFieldInfo { get; set; } = new NorrorelObservableCollection<MetaModelFieldInfo>();
        public NorrorelObservableCollection<MetaModelFieldInfo> ColumnDataColumnsFieldInfo { get; set; } = new NorrorelObservableCollection<MetaModelFieldInfo>();
        
        /// <summary>
        /// Builds the whole form first, while the column collections are still empty, and then
        /// fills them from the stored table names. This order works because the field lookups and
        /// filter editors read those collections only when used. reportModel.DataSource is cast
        /// with as, so a data source of another type reaches the helpers as null.
        /// </summary>
        public NorrorelReportTableSmartTag(XtraReportDiagramItem reportModel, IBuilderServices builderServices, IApplicationServices appServices) : base(reportModel)
        {
            // Upper bound for the decimals spin editor further down.
            int numberOfDecimalsMaxValue = 9;
            // Typed on this class so that the field expressions below are lambdas over its own
            // properties.
            var formContextBuilder = new NorrorelFormContext<NorrorelReportTableSmartTag<TText>>();
            formContextBuilder.LabelWidth = 300;
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_TableData);
            // Binding paths of the report's data source, used as the choices for the three
            // data-table lookups. Each section gets its own lookup context, but all three share
            // this one list.
            var dataHierarchy = ReportControlHelper.CreateBindingExpressions((reportModel.DataSource as NorrorelReportDataSource));
            var rowBindingPathContext = CreateBindingLookup(dataHierarchy);
            var columnBindingPathContext = CreateBindingLookup(dataHierarchy);
            var valueBindingPathContext = CreateBindingLookup(dataHierarchy);
            
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_Columns);
            // The callback assigns through the ColumnDataTable setter, so choosing a table also
            // refreshes the converter and refills the column lists.
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnDataBinding, x => x.ColumnDataTable, columnBindingPathContext, displayWidth: DisplayWidth._300,
                async x => ColumnDataTable = x);
            // One lookup over the live ColumnDataColumns collection, reused for the six column
            // fields, the column filter and the column sort.
            var columnFieldLookupTableContext = CreateFieldLookup(ColumnDataColumns);

            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField1, x => x.ColumnField1, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField1 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField2, x => x.ColumnField2, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField2 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField3, x => x.ColumnField3, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField3 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField4, x => x.ColumnField4, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField4 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField5, x => x.ColumnField5, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField5 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnField6, x => x.ColumnField6, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnField6 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnFilter, x => x.ColumnFilter, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnFilter = x);
            formContextBuilder.AddFieldText(NorrorelTranslateToken.Report_ColumnFilterData, x => x.ColumnFilterData, displayWidth: DisplayWidth._300).WithIsOneWayBinding(false);
            var columnAdvancedFilterField = formContextBuilder.AddFieldFilterEdit(NorrorelTranslateToken.Report_AdvancedColumnFilter, x => x.AdvancedColumnFilter, displayWidth: DisplayWidth._300).WithIsOneWayBinding(false);
            // Assigned as a delegate so the field list is computed when the editor asks, from what
            // ColumnDataColumnsFieldInfo holds then. At this point that collection is still empty.
            columnAdvancedFilterField.FilterEditFields = () => GetFilterFields(ColumnDataColumnsFieldInfo);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnSort, x => x.ColumnSort, columnFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ColumnSort = x);

            // Offers every NorrorelReportSortingDirection, showing DisplayValue and storing Name,
            // which is why the sorting-direction properties hold names. The same context serves
            // both column and row sorting.
            var sortingContext = builderServices.GridContextBuilder.CreateComboBoxContext<NorrorelReportSortingDirection>(NorrorelReportSortingDirection.GetAll(), null, x=> x.DisplayValue, x=> x.Name);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ColumnSorting, x => x.ColumnSortingDirectionName, sortingContext, displayWidth: DisplayWidth._300,
                async x => ColumnSortingDirectionName = x);
            
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_Rows);
            // The row section mirrors the column section. The table lookup's callback goes through
            // RowDataTable's setter to refresh the row lists.
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowDataBinding, x => x.RowDataTable, rowBindingPathContext, displayWidth: DisplayWidth._300,
                async x => RowDataTable = x);
            // One lookup over the live RowDataColumns collection, shared by the six row fields,
            // the row filter and the row sort.
            var rowFieldPathContext = CreateFieldLookup(RowDataColumns);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField1, x => x.RowField1, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField1 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField2, x => x.RowField2, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField2 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField3, x => x.RowField3, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField3 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField4, x => x.RowField4, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField4 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField5, x => x.RowField5, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField5 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowField6, x => x.RowField6, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowField6 = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowFilter, x => x.RowFilter, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowFilter = x);
            formContextBuilder.AddFieldText(NorrorelTranslateToken.Report_RowFilterData, x => x.RowFilterData, displayWidth: DisplayWidth._300).WithIsOneWayBinding(false);
            var rowAdvancedFilterField = formContextBuilder.AddFieldFilterEdit(NorrorelTranslateToken.Report_AdvancedRowFilter, x => x.AdvancedRowFilter, displayWidth: DisplayWidth._300).WithIsOneWayBinding(false);
            // Lazy field list over RowDataColumnsFieldInfo, built the same way as for the column
            // filter.
            rowAdvancedFilterField.FilterEditFields = () => GetFilterFields(RowDataColumnsFieldInfo);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowSort, x => x.RowSort, rowFieldPathContext, displayWidth: DisplayWidth._300,
                async x => RowSort = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowSorting, x => x.RowSortingDirectionName, sortingContext, displayWidth: DisplayWidth._300,
                async x => RowSortingDirectionName = x);
            
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_Values);
            // Choosing a values table refreshes ValueDataColumns through ValueDataTable's setter.
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ValueDataBinding, x => x.ValueDataTable, valueBindingPathContext, displayWidth: DisplayWidth._300,
                async x => ValueDataTable = x);
            // Shared by ValueA, ValueB, the six total parts and RowTotalField.
            var valueFieldLookupTableContext = CreateFieldLookup(ValueDataColumns);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ValueA, x => x.ValueA, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ValueA = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_ValueB, x => x.ValueB, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => ValueB = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField1A, x => x.TotalField1A, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField1A = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField1B, x => x.TotalField1B, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField1B = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField2A, x => x.TotalField2A, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField2A = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField2B, x => x.TotalField2B, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField2B = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField3A, x => x.TotalField3A, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField3A = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_TotalField3B, x => x.TotalField3B, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => TotalField3B = x);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_RowTotalField, x => x.RowTotalField, valueFieldLookupTableContext, displayWidth: DisplayWidth._300,
                async x => RowTotalField = x);
            
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_Captions);
            // GetTexts() runs here, so the API fetch happens during construction. The lookup
            // stores each chosen item's Id into the int? caption properties below.
            var captionsContext = builderServices.GridContextBuilder.CreateLookupEditContext(GetTexts()).WithLookupValueMember(x => x.Id);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_Caption, x => x.CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async captionId => CaptionId = captionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField1, x => x.RowField1CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField1CaptionId => RowField1CaptionId = rowField1CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField2, x => x.RowField2CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField2CaptionId => RowField2CaptionId = rowField2CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField3, x => x.RowField3CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField3CaptionId => RowField3CaptionId = rowField3CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField4, x => x.RowField4CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField4CaptionId => RowField4CaptionId = rowField4CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField5, x => x.RowField5CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField5CaptionId => RowField5CaptionId = rowField5CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowField6, x => x.RowField6CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowField6CaptionId => RowField6CaptionId = rowField6CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionValueA, x => x.ValueACaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async valueACaptionId => ValueACaptionId = valueACaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionValueB, x => x.ValueBCaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async valueBCaptionId => ValueBCaptionId = valueBCaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionTotalField1, x => x.TotalField1CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async totalField1CaptionId => TotalField1CaptionId = totalField1CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionTotalField2, x => x.TotalField2CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async totalField2CaptionId => TotalField2CaptionId = totalField2CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionTotalField3, x => x.TotalField3CaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async totalField3CaptionId => TotalField3CaptionId = totalField3CaptionId);
            formContextBuilder.AddFieldLookupedit(NorrorelTranslateToken.Report_CaptionRowTotalField, x => x.RowTotalFieldCaptionId, captionsContext, displayWidth: DisplayWidth._300,
                async rowTotalFieldCaptionId => RowTotalFieldCaptionId = rowTotalFieldCaptionId);
            
            formContextBuilder.AddFieldTitle(NorrorelTranslateToken.Report_TableDesign);
            // Name and size editors for the table font. The size callback casts the editor's value
            // to float and assigns it through FontSize, which rebuilds the stored font.
            ReportSmartTagHelper.AddFontAndSizeEdit(formContextBuilder, NorrorelTranslateToken.Report_Font, x => x.Font, x => x.FontSize, async x => FontSize = (float) x.Value);
            // Each style callback goes through its property setter, rebuilding the font with the
            // name, size and other two flags unchanged.
            ReportSmartTagHelper.AddBoldUnderlineItalic(formContextBuilder, x => x.FontBold, async x => FontBold = x, x => x.FontUnderline, async x => FontUnderline = x, x => x.FontItalic, async x => FontItalic = x);
            
            // The row, column and total font editors follow the same pattern, over their
            // System.Drawing.Font properties.
            ReportSmartTagHelper.AddFontAndSizeEdit(formContextBuilder, NorrorelTranslateToken.Report_RowFont, x => x.RowFont, x => x.RowFontSize, async x => RowFontSize = (float) x.Value);
            ReportSmartTagHelper.AddBoldUnderlineItalic(formContextBuilder, x => x.RowFontBold, async x => RowFontBold = x, x => x.RowFontUnderline, async x => RowFontUnderline = x, x => x.RowFontItalic, async x => RowFontItalic = x);
            
            ReportSmartTagHelper.AddFontAndSizeEdit(formContextBuilder, NorrorelTranslateToken.Report_ColumnFont, x => x.ColumnFont, x => x.ColumnFontSize, async x => ColumnFontSize = (float) x.Value);
            ReportSmartTagHelper.AddBoldUnderlineItalic(formContextBuilder, x => x.ColumnFontBold, async x => ColumnFontBold = x, x => x.ColumnFontUnderline, async x => ColumnFontUnderline = x, x => x.ColumnFontItalic, async x => ColumnFontItalic = x);
            
            ReportSmartTagHelper.AddFontAndSizeEdit(formContextBuilder, NorrorelTranslateToken.Report_TotalFont, x => x.TotalFont, x => x.TotalFontSize, async x => TotalFontSize = (float) x.Value);
            ReportSmartTagHelper.AddBoldUnderlineItalic(formContextBuilder, x => x.TotalFontBold, async x => TotalFontBold = x, x => x.TotalFontUnderline, async x => TotalFontUnderline = x, x => x.TotalFontItalic, async x => TotalFontItalic = x);

            // Colour editors bind straight to the NorrorelColor properties, which convert to and
            // from System.Drawing.Color.
            formContextBuilder.AddFieldColorEdit(NorrorelTranslateToken.Report_HeaderBackgroundColor, x => x.HeaderBackgroundColor, displayWidth: DisplayWidth._300);
            formContextBuilder.AddFieldColorEdit(NorrorelTranslateToken.Report_AlternateRowColor, x => x.AlternateRowColor, displayWidth: DisplayWidth._300);
            formContextBuilder.AddFieldColorEdit(NorrorelTranslateToken.Report_RowColor, x => x.RowColor, displayWidth: DisplayWidth._300);

            // Range is 0 to numberOfDecimalsMaxValue, that is 0 to 9, in steps of 1.
            formContextBuilder.AddFieldNumericSpin(NorrorelTranslateToken.Report_Decimals, x => x.NumberOfDecimals, displayWidth: DisplayWidth._150, 0, numberOfDecimalsMaxValue, 1);
            formContextBuilder.AddFieldCheckBox(NorrorelTranslateToken.Report_InsertWhitespaceBelowTable, x => x.InsertWhitespaceBelowTable);
            formContextBuilder.AddFieldCheckBox(NorrorelTranslateToken.Report_KeepTogether, x => x.RowsKeepTogether);
            formContextBuilder.AddFieldCheckBox(NorrorelTranslateToken.Report_RepeatHeadersOnEachPage, x => x.RepeatHeaders);
            // Clearing UnderlineHeader here keeps borders and header underline from being on
            // together.
            formContextBuilder.AddFieldCheckBox(NorrorelTranslateToken.Report_ShowBorders, x => x.ShowBorders, async showBordersCheckBoxValue =>
            {
                // The new state is stored first. The read-only rule on the underline box reads
                // ShowBorders.
                ShowBorders = showBordersCheckBoxValue;
                // This callback runs on every change of the box, so the clearing also happens when
                // borders are switched off. The underline flag is assigned only when it is true,
                // which leaves null and false as they are.
                if (UnderlineHeader == true) UnderlineHeader = false;
            });
            // Evaluated through a delegate, so the box is read-only whenever ShowBorders is true
            // and editable when it is false or null.
            formContextBuilder.AddFieldCheckBox(NorrorelTranslateToken.Report_UnderlineHeader, x => x.UnderlineHeader).WithDynamicIsReadOnly(() => ShowBorders == true);
            
            // Heights and widths use integer editors with no bounds set here.
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnHeight, x => x.ColumnHeight, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_RowHeight, x => x.RowHeight, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_RowExtraWhiteSpace, x => x.RowExtraWhiteSpace, width: DisplayWidth._150);
            
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField1Width, x => x.ColumnField1Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField2Width, x => x.ColumnField2Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField3Width, x => x.ColumnField3Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField4Width, x => x.ColumnField4Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField5Width, x => x.ColumnField5Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnField6Width, x => x.ColumnField6Width, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnValueWidth, x => x.ColumnValueWidth, width: DisplayWidth._150);
            formContextBuilder.AddFieldNumericInt(NorrorelTranslateToken.Report_ColumnSpacerWidth, x => x.ColumnSpacerWidth, width: DisplayWidth._150);
            
            // Entity is set to this after all fields are added, so bound expressions such as x =>
            // x.ColumnField1 read and write this instance.
            formContextBuilder.MaxHeight = 300;
            formContextBuilder.Entity = this;
            // The form is published only once it is complete.
            FormContext = formContextBuilder;
            
            // Same cast as at the start of the constructor. The converters below receive this data
            // source directly.
            var dataSource = (reportModel.DataSource as NorrorelReportDataSource);
            DataTablesConverter.Initialize(dataSource);
            var report = reportModel.GetXRObject<XtraReport>();
            
            // The report's calculated fields are handed to DataColumnsConverter together with the
            // data source.
            var calculatedFieldCollection = report.CalculatedFields;
            DataColumnsConverter.Initialize(dataSource, calculatedFieldCollection);
            DataColumnsConverter.Initialize(dataSource, calculatedFieldCollection);
            DataColumnsConverter.Initialize(dataSource, calculatedFieldCollection);
            // Seeds the three column lists from the table names already stored on the control,
            // running the same steps the setters run but without storing anything. Each Refresh is
            // followed at once by its copy because the converter holds one table's columns at a
            // time. After the last pair it is left on the values table.
            DataColumnsConverter.Refresh(RowDataTable);
            InitializeRowDataColumns();
            DataColumnsConverter.Refresh(ColumnDataTable);
            InitializeColumnDataColumns();
            DataColumnsConverter.Refresh(ValueDataTable);
            InitializeValueDataColumns();
        }
        
        /// <summary>
        /// Builds an advanced filter editor's field list from field metadata. Entries without
        /// FieldPropInfo are dropped. Only string, int, double, DateTime and bool, plus the
        /// nullable forms of the four value types, are kept, so a decimal or long field is left
        /// out. Each kept field gets an "x." prefix: a FieldName of Quantity becomes x.Quantity,
        /// with its type. Empty input gives an empty collection.
        /// </summary>
        private NorrorelDynamicQueryFieldCollection GetFilterFields(IEnumerable<MetaModelFieldInfo> dataColumnsFieldInfo)
        {
            var result = new NorrorelDynamicQueryFieldCollection();
            foreach (var metaModelFieldInfo in dataColumnsFieldInfo.Where(x => x.FieldPropInfo != null) ?? new List<MetaModelFieldInfo>())
            {
                // These are exact type comparisons, so any other numeric type or a derived type
                // does not match.
                if (metaModelFieldInfo.Type == typeof(string) || 
                    metaModelFieldInfo.Type == typeof(int) || 
                    metaModelFieldInfo.Type == typeof(double) || 
                    metaModelFieldInfo.Type == typeof(DateTime) || 
                    metaModelFieldInfo.Type == typeof(bool) || 
                    metaModelFieldInfo.Type == typeof(int?) || 
                    metaModelFieldInfo.Type == typeof(double?) || 
                    metaModelFieldInfo.Type == typeof(DateTime?) || 
                    metaModelFieldInfo.Type == typeof(bool?))
                    result.Add(new NorrorelDynamicQueryField("x." + metaModelFieldInfo.FieldName, metaModelFieldInfo.Type));
            }

            return result;
        }

        /// <summary>
        /// Lookup over plain strings: each string is shown in a single star-sized column, with
        /// column headers and the auto-filter row hidden. Display and value members are empty, and
        /// the callbacks assign the picked string itself to the bound property. DynamicItems
        /// returns the captured collection each time, so later in-place changes show up, but the
        /// instance itself is fixed when this runs.
        /// </summary>
        private static NorrorelGridContext<string> CreateFieldLookup(NorrorelObservableCollection<string> dataColumns)
        {
            var fieldLookupTableContext = new NorrorelGridContext<string>();
            fieldLookupTableContext.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
            fieldLookupTableContext.LookupDisplayMember = "";
            fieldLookupTableContext.LookupValueMember = "";
            fieldLookupTableContext.ShowColumnHeaders = false;
            fieldLookupTableContext.ShowAutoFilterRow = false;
            fieldLookupTableContext.EmptyStatesManager.ViewSize =
                EEmptyStatesViewSize.Small;
            // Captures the collection passed in, not the property that held it.
            fieldLookupTableContext.DynamicItems = () => dataColumns;
            return fieldLookupTableContext;
        }
        /// <summary>
        /// Same grid setup as CreateFieldLookup, but Items is set once to the given list. The
        /// choices are therefore the binding paths computed when the constructor ran.
        /// </summary>
        private static NorrorelGridContext<string> CreateBindingLookup(List<string> hierarchy)
        {
            var fieldLookupTableContext = new NorrorelGridContext<string>();
            fieldLookupTableContext.AddFieldLabel(NorrorelTranslateToken.Value, x => x).WidthInStars = 1;
            fieldLookupTableContext.LookupDisplayMember = "";
            fieldLookupTableContext.LookupValueMember = "";
            fieldLookupTableContext.ShowColumnHeaders = false;
            fieldLookupTableContext.ShowAutoFilterRow = false;
            fieldLookupTableContext.EmptyStatesManager.ViewSize =
                EEmptyStatesViewSize.Small;
            fieldLookupTableContext.Items = hierarchy;
            return fieldLookupTableContext;
        }
    }
}
