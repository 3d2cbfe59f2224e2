using System;
using System.Linq;
using System.Reflection;

namespace SyreFen.Utils
{
    public static class WPFHelpers
    {
        /// <summary>The assembly's types declared directly in the namespace.</summary>
        public static Type[] GetTypesInNamespace(Assembly assembly, string nameSpace)
        {
            return assembly.GetTypes().Where(t => t.Namespace == nameSpace).ToArray();
        }
    }
}
