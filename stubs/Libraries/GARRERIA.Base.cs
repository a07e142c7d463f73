// Stand-in for the maker's base library (GARRERIA.Base): the main object with its database,
// system variables, user info and form titles, the system keys, the report period, the base
// exception and the server time. Only the members the program calls, working on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace GARRERIA.Base.Systems
{
    /// <summary>
    /// The main object handed to every task: database, system variables, user info and titles.
    /// </summary>
    public class GARRERIAMain
    {
        public GARRERIAMain(string connectionString)
        {
            DbMain = new Database(connectionString);
            SystemVars = new SystemVars(DbMain);
            UserInfo = new UserInfo();
            ResourceManager = new ResourceManager(DbMain);
        }

        public Database DbMain { get; private set; }
        public SystemVars SystemVars { get; private set; }
        public UserInfo UserInfo { get; private set; }
        public ResourceManager ResourceManager { get; private set; }
    }

    /// <summary>
    /// Plain ADO.NET over Npgsql; each call opens its own connection.
    /// </summary>
    public class Database
    {
        private readonly string _connectionString;

        public Database(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbCommand GetSqlStringCommand(string sql)
        {
            return new NpgsqlCommand(sql);
        }

        public void AddInParameter(DbCommand cmd, string name, DbType dbType, object value)
        {
            DbParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.DbType = dbType;
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }

        /// <summary>
        /// Reads the whole result into a table whose rows are Unchanged, so that only rows added
        /// later count as new.
        /// </summary>
        public DataTable LoadDataTable(DbCommand cmd, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            using (NpgsqlConnection connection = new NpgsqlConnection(_connectionString))
            {
                connection.Open();
                cmd.Connection = connection;
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        dt.Rows.Add(values);
                    }
                }
            }
            dt.AcceptChanges();
            return dt;
        }

        public int ExecuteNonQuery(DbCommand cmd)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(_connectionString))
            {
                connection.Open();
                cmd.Connection = connection;
                return cmd.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The Sys_System_Var values, loaded once on first use; a missing name gives null.
    /// </summary>
    public class SystemVars
    {
        private readonly Database _db;
        private Dictionary<string, string> _values;

        public SystemVars(Database db)
        {
            _db = db;
        }

        public string this[string name]
        {
            get
            {
                if (_values == null)
                {
                    _values = _db.LoadDataTable(_db.GetSqlStringCommand("SELECT Var_Name, Var_Value FROM Sys_System_Var"), "Sys_System_Var")
                        .Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString(), r => r[1] as string);
                }
                string value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
        }
    }

    public class UserInfo
    {
        public UserInfo()
        {
            ClientMachineName = Environment.MachineName;
            IPAddress address = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            ClientIP = address == null ? string.Empty : address.ToString();
        }

        public string ClientMachineName { get; set; }
        public string ClientIP { get; set; }
        public string ListOrganizationID { get; set; }
        public string ListPrOrganizationID { get; set; }
    }

    /// <summary>
    /// Form titles from Sys_Form_Title.
    /// </summary>
    public class ResourceManager
    {
        private readonly Database _db;

        public ResourceManager(Database db)
        {
            _db = db;
        }

        /// <summary>
        /// The title stored for the form and key; the key itself when there is none.
        /// </summary>
        public string FormTitle(string formName, string key)
        {
            DbCommand cmd = _db.GetSqlStringCommand("SELECT Title_Text FROM Sys_Form_Title WHERE Form_Name=@Form_Name AND Title_Key=@Title_Key");
            _db.AddInParameter(cmd, "@Form_Name", DbType.String, formName);
            _db.AddInParameter(cmd, "@Title_Key", DbType.String, key);
            DataTable dt = _db.LoadDataTable(cmd, "Sys_Form_Title");
            return dt.Rows.Count > 0 ? dt.Rows[0][0].ToString() : key;
        }
    }

    public static class SystemKeys
    {
        public enum SYSTEM_KEYS
        {
            HR_TIME_WORK_TYPE_ID
        }

        /// <summary>
        /// The program config's appSettings value named like the key.
        /// </summary>
        public static string GetSystemKeys(SYSTEM_KEYS key)
        {
            return ConfigurationManager.AppSettings[key.ToString()];
        }
    }

    public static class ReportPeriod
    {
        /// <summary>
        /// The report period is the calendar month that holds the date.
        /// </summary>
        public static void GetDayStartDayEnd(GARRERIAMain main, DateTime date, ref DateTime dayStart, ref DateTime dayEnd)
        {
            dayStart = new DateTime(date.Year, date.Month, 1);
            dayEnd = dayStart.AddMonths(1).AddDays(-1);
        }
    }

    public class GARRERIAException : Exception
    {
    }
}

namespace GARRERIA.Base.Utilities
{
    public static class Functions
    {
        /// <summary>
        /// The database server's current time.
        /// </summary>
        public static DateTime GetDateTimeServer(GARRERIA.Base.Systems.GARRERIAMain main)
        {
            return (DateTime)main.DbMain.LoadDataTable(main.DbMain.GetSqlStringCommand("SELECT LOCALTIMESTAMP"), "Now").Rows[0][0];
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Global.Utilities
{
    // Stand-in for the maker's utility library: only InList is called.
    public static class Functions
    {
        /// <summary>
        /// True when value is one of the comma-separated items of list; items are trimmed and
        /// single quotes are ignored on both sides.
        /// </summary>
        public static bool InList(string value, string list)
        {
            string wanted = value.Replace("'", "").Trim();
            return list.Split(',').Any(item => item.Replace("'", "").Trim() == wanted);
        }
    }
}
