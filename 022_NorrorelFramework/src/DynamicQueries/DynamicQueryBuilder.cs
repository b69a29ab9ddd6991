/*
 * Implements IDynamicQueryBuilder around a criteria-to-LINQ converter that the constructor
 * receives and keeps in a read-only field.
 */
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DynamicQueries
{
    public class DynamicQueryBuilder : IDynamicQueryBuilder
    {
        private readonly IDxCriteriaToLinqConverter _dxconverter;

        public DynamicQueryBuilder(IDxCriteriaToLinqConverter dxconverter)
        {
            this._dxconverter = dxconverter;
        }
    }
}
