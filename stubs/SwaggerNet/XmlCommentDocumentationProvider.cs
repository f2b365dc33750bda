// Stand-in replacing the NuGet package Swagger.Net for the quaveria project (that package is not
// available here). Reads the C# XML documentation file and gives Web API's ApiExplorer the
// <summary>, <param> and <returns> texts of controllers, actions and their parameters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Xml.Linq;

namespace Swagger.Net
{
    public class XmlCommentDocumentationProvider : IDocumentationProvider
    {
        private readonly Dictionary<string, XElement> members;

        /// <summary>Loads the XML documentation file; throws FileNotFoundException if it is missing.</summary>
        public XmlCommentDocumentationProvider(string xmlPath)
        {
            if (!File.Exists(xmlPath)) throw new FileNotFoundException("XML documentation file not found", xmlPath);
            members = new Dictionary<string, XElement>();
            foreach (XElement member in XDocument.Load(xmlPath).Descendants("member"))
            {
                var name = (string)member.Attribute("name");
                if (name != null) members[name] = member;
            }
        }

        public string GetDocumentation(HttpControllerDescriptor controllerDescriptor)
        {
            return Text(Member("T:" + XmlDocNames.DocName(controllerDescriptor.ControllerType)), "summary");
        }

        public string GetDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(MethodMember(actionDescriptor), "summary");
        }

        public string GetResponseDocumentation(HttpActionDescriptor actionDescriptor)
        {
            return Text(MethodMember(actionDescriptor), "returns");
        }

        public string GetDocumentation(HttpParameterDescriptor parameterDescriptor)
        {
            XElement method = MethodMember(parameterDescriptor.ActionDescriptor);
            if (method == null) return null;
            XElement param = method.Elements("param").FirstOrDefault(p => (string)p.Attribute("name") == parameterDescriptor.ParameterName);
            return param == null ? null : Clean(param.Value);
        }

        private XElement Member(string name)
        {
            XElement member;
            return members.TryGetValue(name, out member) ? member : null;
        }

        private XElement MethodMember(HttpActionDescriptor actionDescriptor)
        {
            var reflected = actionDescriptor as ReflectedHttpActionDescriptor;
            return reflected == null ? null : Member(XmlDocNames.DocName(reflected.MethodInfo));
        }

        private static string Text(XElement member, string element)
        {
            XElement e = member == null ? null : member.Element(element);
            return e == null ? null : Clean(e.Value);
        }

        private static string Clean(string text)
        {
            return Regex.Replace(text, @"\s+", " ").Trim();
        }
    }
}
