/*
 * Resolves meta-model class info from domain objects, list objects, blobs, domain types, CLR types
 * or plain names by reducing each to a class name and looking it up in one shared static registry.
 * A second shared set records the names of types with custom caching.
 */
using System.Collections.Generic;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;

namespace Norrorel.Framework.DomainMetaModel
{
    public static class NorrorelMetaModel
    {
        internal static readonly Dictionary<string, MetaModelClassInfo> ClassInfos = new Dictionary<string, MetaModelClassInfo>();

        internal static readonly HashSet<string> TypesWithCustomCashing = new HashSet<string>();

        public static MetaModelClassInfo GetClassInfo( IDomainObject o )
        {
            return GetClassInfo( o.GetMappedDomainType() );
        }


        public static MetaModelClassInfo GetClassInfo( IListObject o )
        {
            return GetClassInfo( o.GetMappedDomainType() );
        }


        public static MetaModelClassInfo GetClassInfo( IBlob o )
        {
            return GetClassInfo( o.GetType().Name );
        }


        public static MetaModelClassInfo GetClassInfo( NorrorelDomainType t )
        {
            return GetClassInfo( t?.Name );
        }


        public static MetaModelClassInfo GetClassInfo( this System.Type t )
        {
            // List-object types are looked up by their mapped domain type's name rather than their
            // own CLR type name.
            return t.Is<IListObject>() ? GetClassInfo( NorrorelDomainType.GetByType( t ) ) : GetClassInfo( t.Name );
        }


        public static MetaModelClassInfo GetClassInfo( string classname )
        {
            return ClassInfos.GetValueForKey( classname );
        }


        public static List<MetaModelClassInfo> GetAllClassInfos()
        {
            // Returns a new list, so callers can change it without altering the registry.
            return new List<MetaModelClassInfo>( ClassInfos.Values );
        }

        public static bool HasCustomCaching( System.Type type )
        {
            // Matches on the short type name only, so equally named types in different namespaces
            // give the same answer.
            return TypesWithCustomCashing.Contains( type.Name );
        }
    }
}
