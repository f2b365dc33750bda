// Stand-in replacing the NuGet package WebActivatorEx for the quaveria project (that package is not
// available here). The assembly-level attributes naming the static methods to run at start-up.
using System;
using System.Reflection;

namespace WebActivatorEx
{
    public abstract class BaseActivationMethodAttribute : Attribute
    {
        protected BaseActivationMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }

        /// <summary>Calls the public static parameterless method named by this attribute.</summary>
        public void InvokeMethod()
        {
            MethodInfo method = Type.GetMethod(MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null);
            if (method == null)
            {
                throw new ArgumentException(string.Format("The type {0} has no static method {1}()", Type.FullName, MethodName));
            }
            method.Invoke(null, null);
        }
    }

    /// <summary>Names a method to run before Application_Start.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : BaseActivationMethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    /// <summary>Names a method to run once after Application_Start.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PostApplicationStartMethodAttribute : BaseActivationMethodAttribute
    {
        public PostApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }
}
