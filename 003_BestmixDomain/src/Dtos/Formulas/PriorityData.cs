using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Object used for priority data that can be submited with the recipe.
    /// Like Name, MineralsAndTrace, WeedSeeds and Amylase.
    /// </summary>
    public class PriorityData : INotifyPropertyChanged
    {
        public object Value
        {
            get => m_Value;
            set
            {
                if (Equals(m_Value, value))
                    return;

                m_Value = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        [JsonIgnore]
        public bool IsReadOnly
        {
            get => m_IsReadOnly;
            set
            {
                if (m_IsReadOnly != value)
                {
                    m_IsReadOnly = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReadOnlyRow)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReadOnly)));
                }
            }
        }

        public bool IsReadOnlyRow => IsReadOnly || (ReferencedRow?.IsDisabled ?? false);

        [JsonIgnore]
        public NorrorelDataType DataType
        {
            get => m_DataType;
            set
            {
                if (Equals(m_DataType, value))
                    return;

                m_DataType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataType)));
            }
        }

        [JsonIgnore]
        public int NumberOfDecimals
        {
            get => m_NumberOfDecimals;
            set
            {
                if (m_NumberOfDecimals == value)
                    return;

                m_NumberOfDecimals = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NumberOfDecimals)));
            }
        }

        [JsonIgnore]
        public ListOfIngredientDetailRow ReferencedRow
        {
            get => m_ReferencedRow;
            set
            {
                if (Equals(m_ReferencedRow, value))
                    return;
                m_ReferencedRow = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsReadOnlyRow)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ReferencedRow)));
            }
        }

        private object m_Value;
        private bool m_IsReadOnly;
        private NorrorelDataType m_DataType;
        private int m_NumberOfDecimals;
        private ListOfIngredientDetailRow m_ReferencedRow;

        #region INotifyPropertyChanged implementation
#pragma warning disable 0067
        [field: NonSerialized]
        [field: GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067

        [GeneratedCode("PropertyChanged.Fody", "4.1.0.0"), DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }
        #endregion
    }
}
