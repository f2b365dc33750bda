/*
 * Records operations in Sys_OperLog and Sys_OperLogDtl. The three public entry points settle a
 * table name and hand everything to Write. Write builds the detail rows first, then saves the
 * header and the details in a quaveriaEntities context of its own. The header is saved before the
 * details because each detail needs the header's generated id. Which details are built depends on
 * what is given, checked in this order: a list, then both models, then only a new model, then any
 * one model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Reflection;
using Model;

namespace Common.Define
{
    /// <summary>
    /// Operation log: one Sys_OperLog row per call and one Sys_OperLogDtl row per changed field
    /// (edit), per set field (add) or per affected row ("id", delete and batch delete).
    /// Never throws into the caller.
    /// </summary>
    public static class SetLog
    {
        public static void SetOperLog<T>(this Sys_OperLog operLog, string page, string pageName, int type, T newModel = null, T oldModel = null, List<T> list = null) where T : class
        {
            // The table name is the static type T, not the runtime type of the models.
            Write(operLog, typeof(T).Name, page, pageName, type, newModel, oldModel, list);
        }

        /// <summary>For calls whose entity type cannot be inferred; the table is the models' type.</summary>
        public static void SetOperLog(this Sys_OperLog operLog, string page, string pageName, int type, object newModel = null, object oldModel = null, object list = null)
        {
            var rows = list as IEnumerable;
            // The model type comes from the new model, else the old one, else the first non-null
            // list row; with none of these the table name is null.
            var sample = newModel ?? oldModel ?? (rows == null ? null : rows.Cast<object>().FirstOrDefault(r => r != null));
            // GetObjectType maps an Entity Framework proxy type to its entity type, so the
            // entity's name is logged rather than the proxy's.
            Write(operLog, sample == null ? null : ObjectContext.GetObjectType(sample.GetType()).Name, page, pageName, type, newModel, oldModel, rows);
        }

        /// <summary>
        /// Writes only the header row under the given table name, with no details.
        /// </summary>
        public static void SetOperLog(Sys_OperLog operLog, string tableName, string page, string pageName, int type)
        {
            Write(operLog, tableName, page, pageName, type, null, null, null);
        }

        /// <summary>The [Description] text of a property, or its name.</summary>
        public static string GetAttributeDesc(PropertyInfo pi)
        {
            var desc = (DescriptionAttribute)Attribute.GetCustomAttribute(pi, typeof(DescriptionAttribute));
            return desc == null ? pi.Name : desc.Description;
        }

        private static void Write(Sys_OperLog operLog, string tableName, string page, string pageName, int type, object newModel, object oldModel, IEnumerable list)
        {
            try
            {
                var details = new List<Sys_OperLogDtl>();
                // A list takes precedence over the models: each element gives one id detail, so a
                // batch delete of three rows gives three details.
                if (list != null)
                    foreach (var row in list) details.Add(IdRow(row));
                else if (newModel != null && oldModel != null)
                    foreach (var p in Columns(newModel.GetType()))
                    {
                        // Values are compared as strings: old "a" and new "b" give one detail
                        // holding both, while a column that is equal in both models, or null in
                        // both, adds nothing.
                        string oldValue = Value(p, oldModel), newValue = Value(p, newModel);
                        if (oldValue != newValue) details.Add(new Sys_OperLogDtl { fieldName = p.Name, oldValue = oldValue, newValue = newValue });
                    }
                else if (newModel != null && type != OperTypeEnum.删除 && type != OperTypeEnum.批量删除)
                    foreach (var p in Columns(newModel.GetType()))
                    {
                        // Reached for an add, where only a new model is given and the type is
                        // neither 30 nor 50: each non-null column becomes a detail with no old
                        // value.
                        var newValue = Value(p, newModel);
                        if (newValue != null) details.Add(new Sys_OperLogDtl { fieldName = p.Name, newValue = newValue });
                    }
                else if (newModel != null || oldModel != null)
                    details.Add(IdRow(newModel ?? oldModel));

                // This context is separate from any caller's, so only the log rows are saved here.
                using (var db = new quaveriaEntities())
                {
                    // operatorId is 0 when no operLog is passed; the time is local server time
                    // stored as text.
                    var log = new Sys_OperLog
                    {
                        operatorId = operLog == null ? 0 : operLog.operatorId,
                        page = page,
                        pageName = pageName,
                        tableName = tableName,
                        type = type,
                        operatorDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    db.Sys_OperLog.Add(log);
                    db.SaveChanges();
                    // With no details, the header alone is kept.
                    if (details.Count == 0) return;
                    // log.id was filled in by the first SaveChanges, which is why the header is
                    // saved on its own first.
                    foreach (var d in details) d.operLogId = log.id;
                    db.Sys_OperLogDtl.AddRange(details);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Any failure, while building details or while saving, is logged and swallowed. A
                // header may already be stored when the detail save fails.
                LogHelper.ErrorLog(typeof(SetLog), ex);
            }
        }

        private static Sys_OperLogDtl IdRow(object row)
        {
            var id = row == null ? null : row.GetType().GetProperty("id");
            // The id goes into oldValue. A null row, or a row with no id property, gives a detail
            // whose old value is null.
            return new Sys_OperLogDtl { fieldName = "id", oldValue = id == null ? null : Convert.ToString(id.GetValue(row)) };
        }

        private static IEnumerable<PropertyInfo> Columns(Type type)
        {
            // Only readable, non-indexed scalar properties are compared, so navigation properties
            // and collections are skipped.
            return type.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && IsScalar(p.PropertyType));
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);
        }

        private static string Value(PropertyInfo p, object model)
        {
            // the old model may be of another (base or derived) type: read the property by name
            var q = p.DeclaringType.IsInstanceOfType(model) ? p : model.GetType().GetProperty(p.Name);
            // When the model has no property of that name, its value counts as null.
            var value = q == null ? null : q.GetValue(model);
            // Convert.ToString uses the current culture, so decimals and dates are logged in the
            // server's format.
            return value == null ? null : Convert.ToString(value);
        }
    }
}
