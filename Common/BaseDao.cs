using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Common.Define;
using Model;

namespace Common
{
    /// <summary>
    /// Generic data access over its own quaveriaEntities context. Entities are keyed by an int "id".
    /// </summary>
    public class BaseDao<T> where T : class
    {
        private readonly quaveriaEntities db = new quaveriaEntities();
        private static readonly PropertyInfo keyProperty = typeof(T).GetProperty("id");

        public T GetById(int id)
        {
            return db.Set<T>().Find(id);
        }

        public bool Insert(T entity)
        {
            return Save(() => db.Set<T>().Add(entity));
        }

        /// <summary>Saves every column of the entity, which may come from this DAO or from another context.</summary>
        public bool Update(T entity)
        {
            return Save(() => Tracked(entity).State = EntityState.Modified);
        }

        public bool Delete(T entity)
        {
            return entity != null && Save(() => db.Set<T>().Remove(Tracked(entity).Entity));
        }

        /// <summary>Hard-deletes the rows whose ids are listed ("1,2,3"); true only when every listed row was removed.</summary>
        public bool DeleteRange(string ids)
        {
            var parts = (ids ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").ToList();
            if (parts.Count == 0 || parts.Any(s => !int.TryParse(s, out _))) return false;
            var entities = parts.Select(int.Parse).Distinct().Select(i => db.Set<T>().Find(i)).ToList();
            if (entities.Any(e => e == null)) return false;
            return Save(() => db.Set<T>().RemoveRange(entities));
        }

        public bool DeleteRangeSql(string sql)
        {
            try
            {
                db.Database.ExecuteSqlCommand(sql);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(BaseDao<T>), ex);
                return false;
            }
        }

        public List<T> GetListBySql(string sql)
        {
            return db.Database.SqlQuery<T>(sql).ToList();
        }

        /// <summary>
        /// Query by example: the first row whose columns equal the probe's set properties
        /// (non-null strings and nullable values, non-default other values); null when none.
        /// </summary>
        public T GetEntityByQuery(T probe)
        {
            var x = Expression.Parameter(typeof(T), "x");
            Expression body = null;
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && IsColumn(p.PropertyType)))
            {
                var value = p.GetValue(probe);
                if (value == null) continue;
                if (p.PropertyType.IsValueType && Nullable.GetUnderlyingType(p.PropertyType) == null
                    && value.Equals(Activator.CreateInstance(p.PropertyType))) continue;
                // the value goes through a closure-like holder so EF sends it as a parameter
                var holder = Activator.CreateInstance(typeof(QueryValue<>).MakeGenericType(p.PropertyType), value);
                var right = Expression.Field(Expression.Constant(holder), "Value");
                var equal = Expression.Equal(Expression.Property(x, p), right);
                body = body == null ? equal : Expression.AndAlso(body, equal);
            }
            IQueryable<T> query = db.Set<T>();
            if (body != null) query = query.Where(Expression.Lambda<Func<T, bool>>(body, x));
            return query.FirstOrDefault();
        }

        private static bool IsColumn(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(Guid);
        }

        /// <summary>The entry this context tracks for the entity: itself, or the tracked row with its key updated from it.</summary>
        private System.Data.Entity.Infrastructure.DbEntityEntry<T> Tracked(T entity)
        {
            var entry = db.Entry(entity);
            if (entry.State != EntityState.Detached) return entry;
            var key = keyProperty.GetValue(entity);
            var local = db.Set<T>().Local.FirstOrDefault(e => Equals(keyProperty.GetValue(e), key));
            if (local == null)
            {
                db.Set<T>().Attach(entity);
                return entry;
            }
            var localEntry = db.Entry(local);
            localEntry.CurrentValues.SetValues(entity);
            return localEntry;
        }

        private bool Save(Action change)
        {
            try
            {
                change();
                return db.SaveChanges() > 0;
            }
            catch (Exception ex)
            {
                LogHelper.ErrorLog(typeof(BaseDao<T>), ex);
                // forget the failed change so later calls on this DAO start clean
                foreach (var e in db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                    e.State = EntityState.Detached;
                return false;
            }
        }
    }

    internal class QueryValue<TValue>
    {
        public readonly TValue Value;
        public QueryValue(TValue value) { Value = value; }
    }
}
