// Stand-in for Caliburn.Micro's AssemblySource (Caliburn.Micro.Platform, not served): the assemblies searched for views.
using System.Collections.ObjectModel;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        public static readonly ObservableCollection<Assembly> Instance = new ObservableCollection<Assembly>();

        /// <summary>Finds a type by full name in the registered assemblies, then in every loaded assembly.</summary>
        public static Type FindTypeByName(string fullName)
        {
            foreach (var assembly in Instance)
            {
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || Instance.Contains(assembly))
                    continue;
                var type = assembly.GetType(fullName, false);
                if (type != null)
                    return type;
            }

            return null;
        }
    }
}
