/*
 * Measures how long each Web API action takes and logs the result, unless the action or its
 * controller carries NoLogAttribute. The executing hook starts a Stopwatch and stores it in the
 * request's Properties under a fixed key. The executed hook reads it back from the same request,
 * stops it, and writes the controller, action and elapsed milliseconds to the debug output and
 * LogHelper.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Common.Define;


namespace quaveria.Filters
{
    /// <summary>
    /// 定时拦截器，需要的话可以挂到 FilterConfig 中的 GlobalConfiguration.Configuration.Filters 里面去
    /// </summary>
    public class TimingActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// The stopwatch is stored per request under this key, so concurrent requests never share
        /// one.
        /// </summary>
        private const string Key = "__action_duration__";

        /// <summary>
        /// 任务执行前
        /// </summary>
        /// <param name="actionContext"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override Task OnActionExecutingAsync(HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            // A skipped request stores no stopwatch, so the executed hook finds no key and logs
            // nothing.
            if (SkipLogging(actionContext))
            {
                return base.OnActionExecutingAsync(actionContext, cancellationToken);
            }

            // The stopwatch is stored before it starts, so the elapsed time covers only what
            // follows this hook.
            var stopWatch = new Stopwatch();
            actionContext
                .Request
                .Properties[Key] = stopWatch;

            // 开始计时
            stopWatch.Start();
            return base.OnActionExecutingAsync(actionContext, cancellationToken);
        }

        /// <summary>
        /// 任务执行后
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            if (actionExecutedContext.Request.Properties.ContainsKey(Key))
            {
                // The "as" cast yields null if something other than a Stopwatch sits under the
                // key, and that case is then ignored.
                var stopWatch = actionExecutedContext.Request.Properties[Key] as Stopwatch;
                if (stopWatch != null)
                {
                    // 停止计时
                    stopWatch.Stop();

                    //获取当前动作所属的的控制器
                    var aName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
                    var cName = actionExecutedContext.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName;
                    // Produces, for example, "controller：【Order】 - action：【List】 take: 12.5 ms".
                    var timing = $"controller：【{cName}】 - action：【{aName}】 take: {stopWatch.Elapsed.TotalMilliseconds} ms";

                    // 记录日志
                    Debug.Print(timing);

                    // The same text goes to LogHelper, tagged with this filter's type.
                    LogHelper.LogTiming(GetType(), timing);
                }
            }
            return base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }

        /// <summary>
        /// 检查请求是否需要进行日志记录，标记为 NoLog 的请求将会被排除
        /// </summary>
        /// <param name="actionContext"></param>
        /// <returns></returns>
        private static bool SkipLogging(HttpActionContext actionContext)
        {
            // A NoLog mark on either the action method or its controller class is enough to skip
            // timing.
            return actionContext.ActionDescriptor.GetCustomAttributes<NoLogAttribute>().Any()
                || actionContext.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<NoLogAttribute>().Any();
        }
    }

    /// <summary>
    /// 排除日志记录的的 Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class NoLogAttribute : Attribute
    {
        
    }
}
