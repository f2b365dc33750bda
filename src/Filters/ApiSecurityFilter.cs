/*
 * Checks each Web API request to an action carrying this attribute before the action runs. It
 * reads the staffid, timestamp, nonce and signature headers and rejects missing or stale values.
 * It then looks up the staff member's cached Token, rebuilds the signed text from the raw POST
 * body or the sorted GET query, and verifies the signature together with a one-time nonce. Each
 * rejection writes a ResultObj<Token> JSON body into actionContext.Response, which keeps the
 * action from running. The GetToken action only needs the first three headers and skips the token,
 * signature and nonce checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Common.API;
using Model;
using System.Web;
using Newtonsoft.Json;
using System.Collections.Specialized;
using System.Web.Caching;

namespace quaveria.Filters
{
    /// <summary>
    /// 接口安全过滤
    /// </summary>
    public class ApiSecurityFilter : ActionFilterAttribute
    {

        /// <summary>
        /// Action执行前调用此方法
        /// </summary>
        /// <param name="actionContext"></param>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            ResultObj<Token> result = null;

            var req = actionContext.Request;
            var method = req.Method.Method;
            var staffId = string.Empty;
            var strTimestamp = string.Empty;
            var nonce = string.Empty;
            var signature = string.Empty;
            var iStaffId = 0;

            // An absent header leaves its variable empty, and the parameter check below turns that
            // into ParameterError; only the first value of a repeated header is used, after
            // URL-decoding.
            if (req.Headers.Contains("staffid"))
            {
                staffId = HttpUtility.UrlDecode(req.Headers.GetValues("staffid").FirstOrDefault());
            }
            if (req.Headers.Contains("timestamp"))
            {
                strTimestamp = HttpUtility.UrlDecode(req.Headers.GetValues("timestamp").FirstOrDefault());
            }
            if (req.Headers.Contains("nonce"))
            {
                nonce = HttpUtility.UrlDecode(req.Headers.GetValues("nonce").FirstOrDefault());
            }
            if (req.Headers.Contains("signature"))
            {
                signature = HttpUtility.UrlDecode(req.Headers.GetValues("signature").FirstOrDefault());
            }

            #region 获取token参数检查

            //获取token参数检查
            if (actionContext.ActionDescriptor.ActionName == "GetToken")
            {
                //检查参数合法性
                if (string.IsNullOrEmpty(staffId) || !int.TryParse(staffId, out iStaffId) || string.IsNullOrEmpty(strTimestamp) || string.IsNullOrEmpty(nonce))
                {
                    result = new ResultObj<Token>();
                    result.statusCode = (int)StatusCodeEnum.ParameterError;
                    result.info = StatusCodeEnum.ParameterError.GetEnumText();//参数错误
                    result.body = null;
                    // Assigning Response inside OnActionExecuting short-circuits Web API, so the
                    // action is not invoked and this JSON is returned instead; every rejection
                    // below relies on the same behaviour.
                    actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                    base.OnActionExecuting(actionContext);
                }
                else
                {
                    // GetToken is let through without a signature header, a cached token or a
                    // nonce record.
                    base.OnActionExecuting(actionContext);
                }
                // Returning here keeps GetToken out of the general checks below, which would
                // demand a signature and an existing cached token.
                return;
            }
            #endregion

            //检查参数合法性
            if (string.IsNullOrEmpty(staffId) || !int.TryParse(staffId, out iStaffId) || string.IsNullOrEmpty(strTimestamp) || string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(signature))
            {
                // Every other action also needs a signature, and staffid must parse as an int:
                // "12" passes, while "12a" fails.
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.ParameterError;
                result.info = StatusCodeEnum.ParameterError.GetEnumText();//参数错误
                result.body = null;
                actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }

            //验证请求是否超时
            double requestTime = 0;
            // Current time in milliseconds since 1970-01-01 UTC, so the timestamp header must use
            // the same unit.
            double diff = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
            // A non-numeric timestamp leaves requestTime at 0, and the !isNum test below rejects
            // it as a timeout rather than a parameter error.
            bool isNum = double.TryParse(strTimestamp, out requestTime);
            double sub = diff - requestTime; //时间差值

            // UrlExpireTime is read as whole seconds, and int.Parse throws if it is not an
            // integer. With "300" the limit is 300000 ms, so a timestamp 301 s old is rejected. A
            // timestamp ahead of the server clock gives a negative sub and passes.
            if (sub > int.Parse(WebSettingsConfig.UrlExpireTime) * 1000 || !isNum) //请求超时
            {
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.signatureTimeout;
                result.info = StatusCodeEnum.signatureTimeout.GetEnumText();//请求超时
                result.body = null;
                actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }

            //获取TokenCache
            var t = (Token)HttpRuntime.Cache.Get(iStaffId.ToString());
            String SignToken = String.Empty;
            // The token is read from HttpRuntime.Cache under the bare staff id string, such as
            // "12". Signed calls therefore fail until a Token has been cached under that key.
            if (t == null)
            {
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.NoGetTokenCache;
                result.info = StatusCodeEnum.NoGetTokenCache.GetEnumText();//未获取到Token缓存
                result.body = null;
                actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }
            else
            {
                // SignToken is the per-staff value handed to SignExtension.Validate.
                SignToken = t.SignToken.ToString();
            }


            //验签

            //接口地址
            NameValueCollection queryString = HttpContext.Current.Request.QueryString;

            //接口QUERY参数
            String query = String.Empty;
            // Only GET and POST have a way to build the signed text; any other method falls to the
            // default branch and gets NoMethod.
            switch (method)
            {
                case "POST":
                    //接口地址body参数
                    Stream stream = HttpContext.Current.Request.InputStream;

                    // The whole raw body is the signed text for POST, so the client must sign the
                    // exact bytes it sends. The body parameters were bound from the stream before
                    // this filter runs, so it is rewound first; the reader is never disposed.
                    stream.Position = 0;
                    StreamReader reader = new StreamReader(stream);
                    query = reader.ReadToEnd();
                    break;
                case "GET":
                    //接口地址query参数
                    IDictionary<string, string> dic = new Dictionary<string, string>();
                    // Entries with a null key, such as a bare "?abc", are skipped. A repeated key
                    // arrives from NameValueCollection as one comma-joined value.
                    for (int i = 0; i < queryString.Count; i++)
                    {
                        var key = queryString.Keys[i];
                        if (key == null)
                        {
                            continue;
                        }
                        dic.Add(key, queryString[key]);
                    }
                    //按接口query字典key顺序重新排序query参数
                    IDictionary<string, string> dicSorted = new SortedDictionary<string, string>(dic);
                    //遍历 dicSorted
                    IEnumerator<KeyValuePair<string, string>> ie = dicSorted.GetEnumerator();

                    // The signed text is each key followed directly by its value, in sorted key
                    // order with no separators: ?b=2&a=1 becomes "a1b2".
                    StringBuilder builder = new StringBuilder();
                    while (ie.MoveNext())
                    {
                        var key = ie.Current.Key;
                        var value = ie.Current.Value;
                        if (!String.IsNullOrEmpty(key))
                        {
                            builder.Append(key).Append(value);
                        }
                    }
                    query = builder.ToString();
                    break;
                default:
                    result = new ResultObj<Token>();
                    result.statusCode = (int)StatusCodeEnum.NoMethod;
                    result.info = StatusCodeEnum.NoMethod.GetEnumText();//请求方式错误！
                    result.body = null;
                    actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                    base.OnActionExecuting(actionContext);
                    return;
            }

            //验签
            var flag = SignExtension.Validate(strTimestamp, nonce, iStaffId, SignToken, query, signature);
            // The order of the || matters: the nonce is recorded only after the signature is
            // valid, so a request with a bad signature never uses up its nonce. The nonce is
            // remembered for the expiry window plus how far the timestamp lies in the future. With
            // a 300000 ms window and a timestamp 2000 ms ahead, that is 302000 ms, exactly until
            // the same request would time out.
            if (!flag || IsNonceUsed(iStaffId, nonce, Math.Max(0, -sub) + int.Parse(WebSettingsConfig.UrlExpireTime) * 1000d))
            {
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.NoSignUrl;
                result.info = StatusCodeEnum.NoSignUrl.GetEnumText();//签名验证失败
                result.body = null;
                actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }
            else
            {
                // All checks passed, so the action runs normally.
                base.OnActionExecuting(actionContext);
            }

        }

        /// <summary>
        /// Action执行后调用此方法
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // Adds nothing after the action beyond the base behaviour.
            base.OnActionExecuted(actionExecutedContext);
        }

        /// <summary>
        /// 记录nonce，在有效期内重复出现返回true
        /// </summary>
        private static bool IsNonceUsed(int staffId, string nonce, double lifetimeMs)
        {
            var now = DateTime.UtcNow;
            // Cache.NoAbsoluteExpiration is chosen when now plus lifetimeMs would pass
            // DateTime.MaxValue, where AddMilliseconds would throw.
            var expiry = lifetimeMs >= (DateTime.MaxValue - now).TotalMilliseconds - 1
                ? Cache.NoAbsoluteExpiration
                : now.AddMilliseconds(lifetimeMs);
            // The key pairs staff id and nonce, so the same nonce from two staff ids is tracked
            // separately. The "nonce:" prefix keeps these entries apart from the Token entries
            // keyed by bare staff id.
            var key = "nonce:" + staffId + ":" + nonce;
            // Cache.Add stores the item and returns null only when the key is absent. If the key
            // exists, Add returns the existing item and leaves it unchanged, so a non-null result
            // means the nonce was already seen. NotRemovable keeps the entry from being evicted
            // before it expires.
            return HttpRuntime.Cache.Add(key, true, null, expiry, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null) != null;
        }

    }

}
