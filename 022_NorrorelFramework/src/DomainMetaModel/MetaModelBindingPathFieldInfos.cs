/*
 * A dictionary from string keys to pairs of translate token and field info, tagged with a grid
 * field type fixed at construction.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.DomainMetaModel;

public class MetaModelBindingPathFieldInfos : Dictionary<string, Tuple<NorrorelTranslateToken, MetaModelFieldInfo>>
{
    public MetaModelGridFieldType FieldType { get; }

    public MetaModelBindingPathFieldInfos(MetaModelGridFieldType fieldType)
    {
        FieldType = fieldType;
    }
}
