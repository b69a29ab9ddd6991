/*
 * Defines the sync configuration data. An editable field-selection row raises change
 * notifications, and plain DTOs describe filter rules, their properties, required columns and
 * table contracts with their columns. Each setter on the row returns early when the value is
 * unchanged, so no event fires. A row with no Column stands for a whole table rather than one
 * column.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.Dtos.SyncTenants
{
	public class SyncConfigurationFieldSelectionRow : INotifyPropertyChanged
	{
		private string _table;
		public string Table
		{
			get => _table;
			set
			{
				if (_table == value) return;
				_table = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Table)));
			}
		}

		private string _column;
		/// <summary>
		/// Setting Column also notifies IsTableRow, because that flag is computed from Column.
		/// </summary>
		public string Column
		{
			get => _column;
			set
			{
				if (_column == value) return;
				_column = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsTableRow)));
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(Column)));
			}
		}

		private bool _isSync;
		public bool IsSync
		{
			get => _isSync;
			set
			{
				if (_isSync == value) return;
				_isSync = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSync)));
			}
		}

		[JsonIgnore]
		public bool IsTableRow => Column == null;

		private string _linkedColumn;
		public string LinkedColumn
		{
			get => _linkedColumn;
			set
			{
				if (_linkedColumn == value) return;
				_linkedColumn = value;
				OnPropertyChanged(new PropertyChangedEventArgs(nameof(LinkedColumn)));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// When no handler is subscribed, the null-conditional call does nothing.
		/// </summary>
		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs) => PropertyChanged?.Invoke(this, eventArgs);
	}

	public sealed class SyncConfigurationFilterRuleDto
	{
		public string Table { get; set; }
		/// <summary>
		/// The list starts empty rather than null, so callers can add without checking.
		/// </summary>
		public List<SyncConfigurationFilterRulePropertyDto> Properties { get; set; } = new List<SyncConfigurationFilterRulePropertyDto>();
		public bool VisibleInFilter { get; set; }
		public string DefaultProperty { get; set; }
	}

	public sealed class SyncConfigurationFilterRulePropertyDto
	{
		public string PropertyName { get; set; }
		public string FieldType { get; set; }
		public List<string> Operators { get; set; } = new List<string>();
	}

	public sealed class SyncConfigurationRequiredColumnsDto
	{
		public string TableName { get; set; }
		public string SchemaName { get; set; }
		public string ColumnName { get; set; }
	}

	public sealed class SyncConfigurationTableContractDto
	{
		public string Table { get; set; }
		public string Schema { get; set; }
		/// <summary>
		/// Unlike the filter lists, Columns has no initializer and stays null until it is assigned.
		/// </summary>
		public List<ColumnDto> Columns { get; set; }
	}

	public sealed class ColumnDto
	{
		public string Name { get; set; }
		public string LinkedColumn { get; set; }
		public int? PrimaryKey { get; set; }
		public int? DomainKey { get; set; }
	}
}
