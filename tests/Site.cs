using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quaveria.Tests
{
    /// <summary>
    /// The started site (start.sh): HTTP calls as the mini-program or a browser makes them, and direct rows in its database.
    /// </summary>
    public class Site
    {
        public const string Url = "http://127.0.0.1:8080";
        public const string ConnectionString = "Data Source=127.0.0.1,14330;Initial Catalog=quaveria;User ID=quaveria;Password=quaveria";

        public readonly CookieContainer Cookies = new CookieContainer();
        public readonly HttpClient Http;

        public Site()
        {
            Http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
        }

        /// <summary>POST JSON to /api/{controller}/{action} and read the envelope.</summary>
        public JObject Api(string path, object body)
        {
            var response = Http.PostAsync("/api/" + path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public string Get(string path)
        {
            return Http.GetAsync(path).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>POST form fields to a handler (ashx) and return the body.</summary>
        public string Post(string path, params string[] nameValues)
        {
            return Http.PostAsync(path, Fields(nameValues)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>GET a WebForms page, then post it back with its hidden fields, the given fields and the clicked button.</summary>
        public HttpResponseMessage PostBack(string path, params string[] nameValues)
        {
            return Submit(path, Get(path), nameValues);
        }

        /// <summary>Post back an already loaded page (its hidden fields plus the given fields).</summary>
        public HttpResponseMessage Submit(string path, string html, params string[] nameValues)
        {
            var fields = new List<string>();
            foreach (Match m in Regex.Matches(html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                string name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name == "" || nameValues.Where((v, i) => i % 2 == 0).Contains(name)) continue;
                fields.Add(name);
                fields.Add(WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value));
            }
            fields.AddRange(nameValues);
            return Http.PostAsync(path, Fields(fields.ToArray())).Result;
        }

        /// <summary>Logged-in browser whose requests come from the given page (the handlers log the referring page).</summary>
        public static Site Browser(string page, string adminName = "admin", string password = "admin123")
        {
            var site = new Site();
            site.Login(adminName, password);
            site.Http.DefaultRequestHeaders.Referrer = new Uri(Url + page);
            return site;
        }

        /// <summary>The list script's getList request.</summary>
        public JToken List(string handler, params string[] filters)
        {
            var q = new[] { "act", "getList", "pageNumber", "1", "pageSize", "10" }.Concat(filters).ToArray();
            return JToken.Parse(Get(handler + "?" + string.Join("&", Enumerable.Range(0, q.Length / 2)
                .Select(i => q[2 * i] + "=" + Uri.EscapeDataString(q[2 * i + 1])))));
        }

        public HttpResponseMessage Login(string adminName = "admin", string password = "admin123", bool rememberMe = false)
        {
            return PostBack("/admin/page/login.aspx", "txtName", adminName, "txtPassword", password,
                "rememberMe", rememberMe ? "1" : "0", "btnSubmit", "登录");
        }

        static FormUrlEncodedContent Fields(string[] nameValues)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < nameValues.Length; i += 2) pairs.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            return new FormUrlEncodedContent(pairs);
        }

        /// <summary>Run SQL on the site's database; returns the first column of the first row (or the row count).</summary>
        public static object Sql(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < nameValues.Length; i += 2) command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Insert one row and return its id.</summary>
        public static int Insert(string table, object row)
        {
            var props = row.GetType().GetProperties();
            var args = props.SelectMany(p => new object[] { "@" + p.Name, p.GetValue(row) }).ToArray();
            string sql = "INSERT INTO " + table + " (" + string.Join(",", props.Select(p => p.Name)) + ") VALUES (" +
                string.Join(",", props.Select(p => "@" + p.Name)) + "); SELECT CAST(SCOPE_IDENTITY() AS int)";
            return Convert.ToInt32(Sql(sql, args));
        }

        /// <summary>A unique text for names, so tests don't depend on each other.</summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
