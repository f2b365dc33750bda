// Part of the stand-ins replacing the NuGet packages Swagger.Net and Swashbuckle.Core for the quaveria project:
// the member names that the C# compiler writes into the XML documentation file. Compiled into both stand-ins.
using System;
using System.Linq;
using System.Reflection;

namespace Swagger.Net
{
    internal static class XmlDocNames
    {
        /// <summary>"M:Namespace.Type.Method(ParamType,...)" as the C# compiler writes it.</summary>
        public static string DocName(MethodInfo method)
        {
            string name = "M:" + DocName(method.DeclaringType) + "." + method.Name;
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length > 0)
            {
                name += "(" + string.Join(",", parameters.Select(p => DocName(p.ParameterType))) + ")";
            }
            return name;
        }

        public static string DocName(Type type)
        {
            if (type.IsByRef) return DocName(type.GetElementType()) + "@";
            if (type.IsArray) return DocName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                string definition = type.GetGenericTypeDefinition().FullName;
                return definition.Substring(0, definition.IndexOf('`')).Replace('+', '.')
                    + "{" + string.Join(",", type.GetGenericArguments().Select(DocName)) + "}";
            }
            return (type.FullName ?? type.Name).Replace('+', '.');
        }
    }
}
