using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Common.Define
{
    /// <summary>
    /// Copies between entities and page controls. A control matches the property named like its ID
    /// without the 3-letter prefix (txtAdminName -> adminName, hfdcompanyPic -> companyPic), ignoring case.
    /// </summary>
    public static class BindHelper
    {
        /// <summary>Copy of an object: a new TOut with the same-named public properties of the source.</summary>
        public static class CloneV2<TIn, TOut> where TOut : new()
        {
            private static readonly PropertyInfo[][] pairs = typeof(TOut).GetProperties()
                .Where(o => o.CanWrite && o.GetIndexParameters().Length == 0)
                .Select(o => new[] { typeof(TIn).GetProperty(o.Name), o })
                .Where(p => p[0] != null && p[0].CanRead && p[0].GetIndexParameters().Length == 0 && p[1].PropertyType.IsAssignableFrom(p[0].PropertyType))
                .ToArray();

            public static TOut Trans(TIn source)
            {
                var target = new TOut();
                foreach (var p in pairs) p[1].SetValue(target, p[0].GetValue(source));
                return target;
            }
        }

        /// <summary>Writes the entity's property values into the matching controls (nothing when entity is null).</summary>
        public static void EntityBindingToControls(object entity, ControlCollection controls)
        {
            if (entity == null || controls == null) return;
            foreach (Control c in controls)
            {
                var p = Property(entity, c);
                if (p != null && p.CanRead)
                {
                    var text = Convert.ToString(p.GetValue(entity), CultureInfo.InvariantCulture) ?? "";
                    var ddl = c as DropDownList;
                    if (ddl != null)
                    {
                        // select only a value the list holds (an unknown value would throw)
                        if (ddl.Items.FindByValue(text) != null) { ddl.ClearSelection(); ddl.SelectedValue = text; }
                    }
                    else SetText(c, text);
                }
                if (c.HasControls()) EntityBindingToControls(entity, c.Controls);
            }
        }

        /// <summary>
        /// Reads the matching input controls into the entity, converting text to int, decimal (nullable or not) or string;
        /// empty text sets a nullable property to null and leaves other value types alone. Labels (not posted) and
        /// lists without server-side items (filled in the browser; a hidden field carries their value) are not read.
        /// </summary>
        public static void EntityGetFromControls(object entity, ControlCollection controls)
        {
            if (entity == null || controls == null) return;
            foreach (Control c in controls)
            {
                var p = Property(entity, c);
                string text;
                if (p != null && p.CanWrite && (text = GetText(c)) != null)
                {
                    var type = Nullable.GetUnderlyingType(p.PropertyType);
                    var target = type ?? p.PropertyType;
                    text = text.Trim();
                    if (target == typeof(string)) p.SetValue(entity, text);
                    else if (text == "") { if (type != null) p.SetValue(entity, null); }
                    else if (target == typeof(int) || target == typeof(decimal))
                    {
                        int i; decimal d;
                        if (target == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) p.SetValue(entity, i);
                        else if (target == typeof(decimal) && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) p.SetValue(entity, d);
                    }
                }
                if (c.HasControls()) EntityGetFromControls(entity, c.Controls);
            }
        }

        private static PropertyInfo Property(object entity, Control c)
        {
            if (c.ID == null || c.ID.Length <= 3 || !(c is ITextControl || c is HiddenField || c is HtmlTextArea || c is HtmlInputText)) return null;
            return entity.GetType().GetProperty(c.ID.Substring(3), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }

        private static string GetText(Control c)
        {
            if (c is DropDownList) return ((DropDownList)c).Items.Count == 0 ? null : ((DropDownList)c).SelectedValue;
            if (c is TextBox) return ((TextBox)c).Text;
            if (c is HiddenField) return ((HiddenField)c).Value;
            if (c is HtmlTextArea) return ((HtmlTextArea)c).Value;
            if (c is HtmlInputText) return ((HtmlInputText)c).Value;
            return null;
        }

        private static void SetText(Control c, string text)
        {
            if (c is TextBox) ((TextBox)c).Text = text;
            else if (c is Label) ((Label)c).Text = text;
            else if (c is HiddenField) ((HiddenField)c).Value = text;
            else if (c is HtmlTextArea) ((HtmlTextArea)c).Value = text;
            else if (c is HtmlInputText) ((HtmlInputText)c).Value = text;
        }
    }
}
