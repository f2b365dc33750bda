// Stand-in replacing the NuGet package WebActivatorEx for the quaveria project (that package is not
// available here). Only what quaveria uses: assembly-level [PreApplicationStartMethod] and
// [PostApplicationStartMethod]. System.Web calls Run() before Application_Start through the
// System.Web.PreApplicationStartMethod attribute below; the post-start methods run once, on the first
// request after Application_Start, from a module that Run() registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    public static class ActivationManager
    {
        private static readonly object gate = new object();
        private static bool preStartDone;
        private static volatile bool postStartDone;

        /// <summary>Runs every [PreApplicationStartMethod] once and registers the module that runs the post-start methods.</summary>
        public static void Run()
        {
            lock (gate)
            {
                if (preStartDone) return;
                preStartDone = true;
                foreach (var attribute in FindAttributes<PreApplicationStartMethodAttribute>())
                {
                    attribute.InvokeMethod();
                }
                if (!HostingEnvironment.IsHosted) return; // not an ASP.NET application: the caller runs RunPostStartMethods()
                try
                {
                    HttpApplication.RegisterModule(typeof(StartMethodModule));
                }
                catch (InvalidOperationException)
                {
                    // Not in the pre-start phase: the caller runs RunPostStartMethods() itself.
                }
            }
        }

        /// <summary>Runs every [PostApplicationStartMethod] once.</summary>
        public static void RunPostStartMethods()
        {
            if (postStartDone) return;
            lock (gate)
            {
                if (postStartDone) return;
                foreach (var attribute in FindAttributes<PostApplicationStartMethodAttribute>())
                {
                    attribute.InvokeMethod();
                }
                postStartDone = true;
            }
        }

        private static IEnumerable<T> FindAttributes<T>() where T : BaseActivationMethodAttribute
        {
            return GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => a.GetCustomAttributes(typeof(T), false).Cast<T>())
                .ToList();
        }

        private static IEnumerable<Assembly> GetAssemblies()
        {
            if (HostingEnvironment.IsHosted)
            {
                return BuildManager.GetReferencedAssemblies().Cast<Assembly>().Distinct().ToList(); // the app's bin
            }
            return AppDomain.CurrentDomain.GetAssemblies();
        }
    }

    /// <summary>Runs the post-start methods at the first request (Application_Start has run by then).</summary>
    public sealed class StartMethodModule : IHttpModule
    {
        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) => ActivationManager.RunPostStartMethods();
        }

        public void Dispose()
        {
        }
    }
}
