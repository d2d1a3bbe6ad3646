// Stand-in for the hospital's HIS database: an SQLite file, created from his.sql when missing.
using System;
using System.Configuration;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using MT.MISCommon.Log;

namespace MT.HISCom
{
    internal static class HisDb
    {
        private static readonly object _createLock = new object();

        /// <summary>Opens the file named by the appSetting HISDatabase (relative to the site root).</summary>
        public static SqliteConnection Open()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["HISDatabase"]);
            lock (_createLock)
            {
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    string script;
                    using (Stream s = typeof(HisDb).Assembly.GetManifestResourceStream("his.sql"))
                    using (StreamReader reader = new StreamReader(s))
                    {
                        script = reader.ReadToEnd();
                    }
                    string temp = path + ".new";
                    using (SqliteConnection create = new SqliteConnection("Data Source=" + temp))
                    {
                        create.Open();
                        Execute(create, script);
                    }
                    File.Move(temp, path);
                }
            }
            SqliteConnection conn = new SqliteConnection("Data Source=" + path + ";Default Timeout=10");
            conn.Open();
            return conn;
        }

        /// <summary>Runs work on an open connection; null, with the error logged, where the database fails.</summary>
        public static T Run<T>(string name, Func<SqliteConnection, T> work) where T : class
        {
            string ignored = null;
            return Run(name, work, ref ignored);
        }

        /// <summary>Runs work on an open connection; null, with the error logged and in sError, where the database fails.</summary>
        public static T Run<T>(string name, Func<SqliteConnection, T> work, ref string sError) where T : class
        {
            try
            {
                using (SqliteConnection conn = HisDb.Open())
                {
                    return work(conn);
                }
            }
            catch (Exception ex)
            {
                AppLog.AddLog(name + ": " + ex);
                sError = ex.Message;
                return null;
            }
        }

        /// <summary>Runs sql with args bound to @p0, @p1, …</summary>
        public static DataTable Query(SqliteConnection conn, string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(conn, sql, args))
            using (IDataReader reader = cmd.ExecuteReader())
            {
                DataTable table = new DataTable();
                table.Load(reader);
                return table;
            }
        }

        public static int Execute(SqliteConnection conn, string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(conn, sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        private static SqliteCommand Command(SqliteConnection conn, string sql, object[] args)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.Add(new SqliteParameter("@p" + i, args[i] ?? DBNull.Value));
            }
            return cmd;
        }
    }
}
