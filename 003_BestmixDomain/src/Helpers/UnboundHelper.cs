using System.Collections.Generic;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// ValueFE is used to show the empty value as -data in FE if something is wrong with the value.
    /// </summary>
    class UnboundHelper
    {
        double? _value;
        public double? Value
        {
            get { return _value; }
            set { _value = value; }
        }

        double? _valueFE;
        public double? ValueFE
        {
            get 
            {
                // A null ValueFE reads as 0 here, which is not NaN, so null is returned as null.
                // Only NaN, as set through ResetValue, falls back to Value.
                if (!double.IsNaN(_valueFE.GetValueOrDefault()))
                {
                    return _valueFE;
                }

                return _value;
            }
            set { _valueFE = value; }
        }

        /// <summary>
        /// Always NaN; assigning it to ValueFE makes the getter return Value.
        /// </summary>
        public double ResetValue
        {
            get
            {
                return double.NaN;
            }
        }
    }
}
