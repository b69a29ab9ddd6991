/*
 * Adds an optional reference id to the equation-model setting row. The id can be set through a
 * constructor or the property, and the property raises a change notification only when the id
 * actually changes.
 */
using System;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationModelCrossReferenceRow : EquationModelSettingRow
    {
        public EquationModelCrossReferenceRow()
        {
        }

        public EquationModelCrossReferenceRow(string code) : base(code)
        {
        }

        public EquationModelCrossReferenceRow(string code, int? referenceId) : base(code)
        {
            ReferenceId = referenceId;
        }

        private int? _referenceId;
        public int? ReferenceId
        {
            get => _referenceId;
            set
            {
                // Nullable.Equals counts two nulls as equal and null against a number as
                // different, so clearing an id that is already empty raises nothing.
                if (Nullable.Equals(_referenceId, value))
                {
                    return;
                }

                _referenceId = value;
                NotifyOfPropertyChange(nameof(ReferenceId));
            }
        }
    }
}
