/*
 * Performs the same header, timeout, signature and one-time nonce checks as the token-based
 * filter, but without a per-staff token. No Token cache lookup happens, and Validate receives an
 * empty token argument. staffid is still required and must be an integer, because it feeds the
 * signature check and the nonce key. Every request needs all four headers; there is no GetToken
 * exception. Rejections write a ResultObj<Token> JSON body into actionContext.Response.
 */
using Common.API;
using Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace quaveria.Filters
{
    /// <summary>
    /// 接口安全过滤
    /// </summary>
    public class ApiSecurityFilterPub : ActionFilterAttribute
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

            // An absent header leaves its variable empty and fails the check below; only the first
            // value of a repeated header is used, after URL-decoding.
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
            
            //检查参数合法性
            if (string.IsNullOrEmpty(staffId) || !int.TryParse(staffId, out iStaffId) || string.IsNullOrEmpty(strTimestamp) || string.IsNullOrEmpty(nonce) || string.IsNullOrEmpty(signature))
            {
                // All four headers must be present, and staffid must parse as an int: "7" passes,
                // while "x7" fails.
                result = new ResultObj<Token>();
                result.statusCode = (int)StatusCodeEnum.ParameterError;
                result.info = StatusCodeEnum.ParameterError.GetEnumText();//参数错误
                result.body = null;
                // Setting Response here short-circuits the pipeline, so the action never runs and
                // this JSON is returned.
                actionContext.Response = JsonConvert.SerializeObject(result).toJson();
                base.OnActionExecuting(actionContext);
                return;
            }

            //验证请求是否超时
            double requestTime = 0;
            double diff = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds;
            // A non-numeric timestamp leaves requestTime at 0, and !isNum rejects it as a timeout.
            bool isNum = double.TryParse(strTimestamp, out requestTime);
            double sub = diff - requestTime; //时间差值

            // The expiry setting is whole seconds. With "300", a request stamped 301 s ago is
            // rejected, while a timestamp ahead of the server clock gives a negative sub and
            // passes.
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

            //验签
            //接口地址
            NameValueCollection queryString = HttpContext.Current.Request.QueryString;

            //接口QUERY参数
            String query = String.Empty;
            // Only GET and POST can produce the signed text; other methods get NoMethod.
            switch (method)
            {
                case "POST":
                    //接口地址body参数
                    Stream stream = HttpContext.Current.Request.InputStream;
                    // The whole raw body is the signed text for POST; the stream is rewound, as the
                    // body parameters were bound from it before this filter runs, and the reader is
                    // not disposed.
                    stream.Position = 0;
                    StreamReader reader = new StreamReader(stream);
                    query = reader.ReadToEnd();
                    break;
                case "GET":
                    //接口地址query参数
                    IDictionary<string, string> dic = new Dictionary<string, string>();
                    // Null keys from bare query values are skipped, and a repeated key arrives as
                    // one comma-joined value.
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

                    // Keys and values are joined in sorted key order with no separators, so
                    // ?b=2&a=1 is signed as "a1b2".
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
            var flag = SignExtension.Validate(strTimestamp, nonce, iStaffId, "", query, signature);
            // The nonce is recorded only once the signature is valid, because || stops at a failed
            // Validate. Its lifetime covers the window plus any future offset: a 300000 ms window
            // and a timestamp 5000 ms ahead give 305000 ms.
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
                // All checks passed, so the action runs.
                base.OnActionExecuting(actionContext);
            }

        }

        /// <summary>
        /// Action执行后调用此方法
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            base.OnActionExecuted(actionExecutedContext);
        }

        /// <summary>
        /// 记录nonce，在有效期内重复出现返回true
        /// </summary>
        private static bool IsNonceUsed(int staffId, string nonce, double lifetimeMs)
        {
            var now = DateTime.UtcNow;
            // Falls back to Cache.NoAbsoluteExpiration when the lifetime would push the expiry
            // past DateTime.MaxValue and make AddMilliseconds throw.
            var expiry = lifetimeMs >= (DateTime.MaxValue - now).TotalMilliseconds - 1
                ? Cache.NoAbsoluteExpiration
                : now.AddMilliseconds(lifetimeMs);
            // The "pubnonce:" prefix keeps these keys apart from the token-based filter's "nonce:"
            // keys, so each filter tracks its own nonces.
            var key = "pubnonce:" + staffId + ":" + nonce;
            // Cache.Add returns null when it stores a new entry and returns the existing item
            // otherwise, so non-null means the nonce was already used within its lifetime.
            return HttpRuntime.Cache.Add(key, true, null, expiry, Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null) != null;
        }
    }
}
