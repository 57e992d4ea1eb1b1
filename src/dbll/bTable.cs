/*
 * Builds every statement from T's public properties, which reflection reads once per closed type
 * T. Select turns result rows into new T objects through Set, and the write methods turn
 * properties back into parameters through DbValue; these two conversions mirror each other so that
 * a row round-trips. The methods ending in Sql only build a statement, while Add and Update run
 * theirs at once through DbHelper.ExecuteSqlTran.
 */
using JDBGeneral;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace dbll
{
    /// <summary>
    /// Reads and writes the table named as the model T (schema dbo), finding rows by T's [Key]
    /// columns. An unset date is stored as null; bool and byte are stored as smallint.
    /// </summary>
    public class bTable<T> where T : new()
    {
        protected static readonly string Table = "dbo." + typeof(T).Name;
        static readonly PropertyInfo[] Props = typeof(T).GetProperties();
        /// <summary>
        /// GetModel uses only Keys[0]. UpdateSql and the log id use all keys, in the order
        /// reflection returns them.
        /// </summary>
        internal static readonly PropertyInfo[] Keys = Props.Where(p => p.IsDefined(typeof(KeyAttribute))).ToArray();
        static readonly bool HasZt = Props.Any(p => p.Name == "zt");

        /// <summary>Converts a database or request value to the property's type and sets it.</summary>
        public static void Set(object model, PropertyInfo p, object value)
        {
            Type t = p.PropertyType;
            // Null, DBNull, and empty text aimed at a non-string property change nothing, so the
            // property keeps its current value. Empty text does set a string property to "".
            if (value == null || value == DBNull.Value || (value is string s && s == "" && t != typeof(string)))
            {
                return;
            }
            if (t == typeof(bool) && value is string b)
            {
                // Only "1" or "true", in any case, give true; any other text gives false.
                value = b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            else if (t == typeof(DateTime) && value is string d)
            {
                value = JGeneral.JString.GMTToLocal(d);
            }
            // Also converts database types, for example a smallint 1 into bool true or into byte
            // 1. A value outside the target's range throws OverflowException.
            p.SetValue(model, Convert.ChangeType(value, t));
        }

        static object DbValue(PropertyInfo p, object model)
        {
            object v = p.GetValue(model);
            if (v is bool b) return (short)(b ? 1 : 0);
            if (v is byte y) return (short)y;
            // An unset date becomes NULL. When it is read back, Set skips the DBNull, so the
            // property returns as MinValue.
            if (v is DateTime d && d == DateTime.MinValue) return DBNull.Value;
            return v ?? DBNull.Value;
        }

        static SqlParameter[] Params(T model)
        {
            return Props.Select(p => new SqlParameter("@" + p.Name, DbValue(p, model))).ToArray();
        }

        static string KeyWhere()
        {
            return string.Join(" and ", Keys.Select(p => p.Name + "=@" + p.Name));
        }

        protected static List<T> Select(string where, params SqlParameter[] ps)
        {
            List<T> list = new List<T>();
            foreach (DataRow row in DbHelper.Query("select * from " + Table + " where " + where, ps).Tables[0].Rows)
            {
                T model = new T();
                foreach (PropertyInfo p in Props)
                {
                    if (row.Table.Columns.Contains(p.Name))
                    {
                        Set(model, p, row[p.Name]);
                    }
                }
                list.Add(model);
            }
            return list;
        }

        /// <summary>The row with this id, or null; yhid does not narrow it.</summary>
        public static T GetModel(string yhid, string id)
        {
            // A null id becomes a NULL parameter, which = never matches, so the result is null.
            return Select(Keys[0].Name + "=@id", new SqlParameter("@id", (object)id ?? DBNull.Value)).FirstOrDefault();
        }

        /// <summary>The rows that are not deleted, narrowed by filter (" and ..."); yhid does not narrow them.</summary>
        public static List<T> GetModelFilter(string yhid, string filter)
        {
            // The filter is joined straight after the zt test, so it must start with " and". An
            // empty filter returns every row that passes the zt test.
            return Select((HasZt ? "zt=0 " : "1=1 ") + filter);
        }

        public static object AddSql(T model)
        {
            return new KeyValuePair<string, SqlParameter[]>("insert into " + Table + " (" + string.Join(",", Props.Select(p => p.Name))
                + ") values (" + string.Join(",", Props.Select(p => "@" + p.Name)) + ")", Params(model));
        }

        public static object UpdateSql(T model)
        {
            // Every non-key column is overwritten. A model that was loaded, changed and saved
            // keeps its other values, but one built fresh writes NULL or zero over the columns it
            // left unset.
            return new KeyValuePair<string, SqlParameter[]>("update " + Table + " set "
                + string.Join(",", Props.Except(Keys).Select(p => p.Name + "=@" + p.Name)) + " where " + KeyWhere(), Params(model));
        }

        public static bool Add(T model)
        {
            return DbHelper.ExecuteSqlTran(new ArrayList { AddSql(model) }) > 0;
        }

        public static bool Update(T model)
        {
            return DbHelper.ExecuteSqlTran(new ArrayList { UpdateSql(model) }) > 0;
        }

        /// <summary>Updates all of them in one transaction.</summary>
        public static bool Update(List<T> models)
        {
            // Returns true when the summed row count is above zero; an empty list runs nothing and
            // returns false.
            return DbHelper.ExecuteSqlTran(new ArrayList(models.Select(UpdateSql).ToList())) > 0;
        }
    }
}
