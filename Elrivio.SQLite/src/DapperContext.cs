/*
 * Provides one shared SQLite access object per process. GetInstance builds it lazily. Its
 * constructor finds the database file through the SqlliteEF6 connection string. If the file is
 * missing, it creates the file and the tables listed in SQliteDataTabel.xml, and then it applies
 * the changes listed in UpdateSQlite.xml. Each XML file is deleted once processed, so it is
 * applied only once. The public query, execute and bulk-insert methods each open a fresh
 * connection from the same string, run their statements through Dapper or an ADO.NET command, and
 * close it again.
 */
using Dapper;
using Elrivio.Comm;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Elrivio.SQLite
{
    /// <summary>
    /// dapper
    /// </summary>
    public class DapperContext
    {
        /// <summary>
        /// log4net
        /// </summary>
        public ILog logger = LogManager.GetLogger(typeof(DapperContext));

        /// <summary>
        /// Set once by GetInstance while holding _lock, and stays null until the first call.
        /// </summary>
        private static DapperContext instance = null;

        /// <summary>
        /// 获取数据库连接字符
        /// </summary>
        private string connectionString = @"Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.ConnectionStrings["SqlliteEF6"].ConnectionString ?? "");

        /// <summary>
        /// 构造函数，私有对象防止在外部创建对象
        /// </summary>
        private DapperContext()
        {
            // Setup failures are only logged, so GetInstance still returns an object even when the
            // file or schema could not be prepared.
            try
            {
                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);
                // DataSource is the configured value joined to the application base directory,
                // e.g. a configured App_Data\local.db becomes <base>\App_Data\local.db.
                // Path.Combine keeps an absolute configured path unchanged.
                string dbFilePath = connString.DataSource;
                FileInfo fi = new FileInfo(dbFilePath);
                // Only a missing file leads to CreateTable. When the file already exists,
                // SQliteDataTabel.xml is neither read nor deleted.
                if (!File.Exists(fi.FullName))
                {
                    if (!Directory.Exists(fi.DirectoryName))
                    {
                        Directory.CreateDirectory(fi.DirectoryName);
                    }
                    // CreateFile writes an empty database, which the connection below fills with
                    // the tables from the definitions file.
                    SQLiteConnection.CreateFile(fi.FullName);

                    connString.DataSource = dbFilePath;
                    try
                    {
                        // A failure while opening the connection or creating tables is logged here
                        // and does not stop UpdateSQlite from running.
                        using (var sqlconn = new SQLiteConnection(connString.ConnectionString))
                        {
                            sqlconn.Open();

                            CreateTable(sqlconn);

                            sqlconn.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }
                }
                // Runs on every construction, whether the file was just created or already
                // existed, so pending changes are applied at the first GetInstance call in the
                // process.
                UpdateSQlite();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

        }

        /// <summary>
        /// 获取 DapperContext 对象，单一实例
        /// </summary>
        /// <returns></returns>
        public static DapperContext GetInstance()
        {
            // 如果 DapperContext 尚未实例化，进入实例化流程
            if (instance == null)
            {
                // 阻止多线程同时访问，对当前线程上锁
                lock (_lock)
                {
                    // Checked again inside the lock because another thread may have built the
                    // instance after the outer check. Without this second check, two constructors
                    // could run and both process the XML files.
                    if (instance == null)
                    {
                        instance = new DapperContext();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="conn"></param>
        private void CreateTable(SQLiteConnection conn)
        {
            try
            {
                // The definitions file is read from the application base directory, not from the
                // database folder.
                string strXMLFile = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "SQliteDataTabel.xml");
                if (File.Exists(strXMLFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strXMLFile);

                    logger.Info("创建表");
                    // Only the first table of the parsed DataSet is used. In each row, column 0 is
                    // a table name and column 1 is the SQL that creates that table.
                    DataSet tableDefinitions = ConvertDataTable.ConvertXMLToDataSet(doc.InnerXml);
                    if (tableDefinitions != null && tableDefinitions.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < tableDefinitions.Tables[0].Rows.Count; i++)
                        {
                            // Tables that already exist are skipped, so a definition is never run
                            // against an existing table.
                            if (!IsTableExist(conn, tableDefinitions.Tables[0].Rows[i][0].ToString()))
                            {
                                // This overload logs a failing statement and swallows the error,
                                // so one bad definition does not stop the remaining rows or the
                                // deletion below.
                                ExecuteNonQuery(conn, tableDefinitions.Tables[0].Rows[i][1].ToString());
                            }
                        }

                    }
                    // Deleting the file makes table creation run once. If an exception is thrown
                    // before this line, the catch logs it and the file stays in place.
                    File.Delete(strXMLFile);
                }
                else
                {
                    logger.Info("无SQliteDataTabel.xml");
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// 更新SQlite
        /// </summary>
        private void UpdateSQlite()
        {
            string strXMLFile = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "UpdateSQlite.xml");
            if (File.Exists(strXMLFile))
            {
                logger.Info("修改字段");

                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);
                // This method has no catch of its own. An error here goes to the constructor's
                // catch, and the XML file is then not deleted.
                using (var sqlconn = new SQLiteConnection(connString.ConnectionString))
                {
                    sqlconn.Open();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(strXMLFile);

                    // Each row is read as column 0 = table name, column 1 = column name (may be
                    // empty) and column 2 = the SQL to run.
                    DataSet ds = ConvertDataTable.ConvertXMLToDataSet(doc.InnerXml);
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        {
                            bool isTable = IsTableExist(sqlconn, ds.Tables[0].Rows[i][0].ToString());
                            // Starts as true so that a missing table, or an empty column name, is
                            // never treated as a missing column.
                            bool isColumns = true;
                            if (!string.IsNullOrEmpty(ds.Tables[0].Rows[i][1].ToString()))
                            {
                                if (isTable)
                                {
                                    // IsColumnExist answers false when its query fails, so in that
                                    // case the row's SQL is run.
                                    isColumns = IsColumnExist(sqlconn, ds.Tables[0].Rows[i][0].ToString(), ds.Tables[0].Rows[i][1].ToString());
                                }
                            }

                            // Per row, a missing table skips the row. A named column that is
                            // absent runs the SQL, and one that exists skips it. An empty column
                            // name runs the SQL whenever the table exists. E.g. (Orders, Note,
                            // ALTER TABLE Orders ADD Note TEXT) runs only while Orders lacks Note.
                            if (isTable && !isColumns)
                            {
                                ExecuteNonQuery(sqlconn, ds.Tables[0].Rows[i][2].ToString());
                            }
                            else if (isTable && string.IsNullOrEmpty(ds.Tables[0].Rows[i][1].ToString()))
                            {
                                ExecuteNonQuery(sqlconn, ds.Tables[0].Rows[i][2].ToString());
                            }
                        }
                    }

                    sqlconn.Close();
                }

                // Deleted even when some statements failed, because the connection overload of
                // ExecuteNonQuery only logs errors.
                File.Delete(strXMLFile);
            }
            else
            {
                logger.Info("无UpdateSQlite.xml");
            }
        }

        /// <summary>
        /// 过知表名判断该表是否存在
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private bool IsTableExist(SQLiteConnection conn, string tableName)
        {
            // sqlite_master holds one row per schema object, so the count for a table name is 0 or
            // 1.
            string sql = "select count(*)  from sqlite_master where type='table' and name = @name";//判断是否存在表名

            DataSet ds = ExecuteDataSet(conn, sql, new SQLiteParameter("@name", tableName));

            // If the query fails, ds is null and the method answers true, so callers treat the
            // table as present.
            if (ds != null && Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString()) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 通过表名判断字段是否存在
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private bool IsColumnExist(SQLiteConnection conn, string tableName, string columnName)
        {
            string sql = "";
            try
            {
                // LIMIT 0 returns no rows but still fills the column schema, which is all Contains
                // needs.
                sql = "SELECT * FROM " + tableName + " LIMIT 0";
                DataSet ds = ExecuteDataSet(conn, sql);

                // If the query fails, the result is false, and UpdateSQlite then treats the column
                // as missing.
                return ds != null && ds.Tables.Count > 0 ? ds.Tables[0].Columns.Contains(columnName) : false;
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
                return false;
            }
        }

        /// <summary>
        /// 根据 SQL 语句执行 DataSet 并返回
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private DataSet ExecuteDataSet(SQLiteConnection conn, string sql, params SQLiteParameter[] parameters)
        {
            try
            {
                DataSet ds = new DataSet();
                // Callers pass a connection that is already open. Fill uses it as it is and leaves
                // it open.
                SQLiteDataAdapter da = new SQLiteDataAdapter(sql, conn);
                if (parameters != null && parameters.Length > 0)
                {
                    da.SelectCommand.Parameters.AddRange(parameters);
                }
                da.Fill(ds);
                return ds;
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
                // Errors are logged together with the SQL and turned into null, which each caller
                // checks before reading Tables.
                return null;
            }
        }

        #region 数据库公共方法

        /// <summary>
        /// 获得列表
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="sql"></param>
        /// <param name="param">Dapper 参数对象</param>
        /// <returns></returns>
        public List<TEntity> GetList<TEntity>(string sql, object param = null) where TEntity : class
        {
            try
            {
                // Dapper's Query opens the closed connection itself. It buffers by default, so
                // every row has been read before the using block disposes the connection.
                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);
                using (var connection = new SQLiteConnection(connString.ConnectionString))
                {
                    List<TEntity> list = connection.Query<TEntity>(sql, param).ToList();
                    connection.Close();
                    return list;
                }
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
                // An error yields an empty list, so a failed query looks the same as one that
                // found no rows.
                return new List<TEntity>();
            }
        }

        /// <summary>
        /// 获得第一个实体
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <param name="sql"></param>
        /// <param name="param">Dapper 参数对象</param>
        /// <returns></returns>
        public TEntity GetFirst<TEntity>(string sql, object param = null) where TEntity : class
        {
            try
            {
                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);
                using (var connection = new SQLiteConnection(connString.ConnectionString))
                {
                    var entity = connection.Query<TEntity>(sql, param).FirstOrDefault();
                    connection.Close();
                    return entity;
                }
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
                // null means either that no row matched or that an error was logged.
                return null;
            }
        }

        /// <summary>
        /// 实现插数据库
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="list"></param>
        public void SqlBulkCopyByDatatable<T>(string tableName, List<T> list) where T : class
        {
            string strSql = "";
            try
            {
                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);

                using (var connection = new SQLiteConnection(connString.ConnectionString))
                {
                    connection.Open();

                    DbTransaction transaction = connection.BeginTransaction();
                    DbCommand cmd = connection.CreateCommand();
                    try
                    {
                        List<string> colToAdd = new List<string>();
                        // ToDataTable fills colToAdd with the mapped property names. Properties
                        // marked NotMapped or DatabaseGenerated are left out, so columns the
                        // database generates are not inserted.
                        DataTable dtbl = ToDataTable(list, ref colToAdd);
                        for (int i = 0; i < dtbl.Rows.Count; i++)
                        {
                            // The statement is rebuilt for every row with bracketed column names.
                            // E.g. properties Id=7, Name, Created give insert into
                            // T([Id],[Name],[Created])values(7,@p0,'<Created as yyyy-MM-dd
                            // HH:mm:ss>').
                            strSql = @"insert into " + tableName + "([" + String.Join("],[", colToAdd) + "])values";
                            string strvalues = "(";
                            int paramIndex = 0;
                            // The same command object is reused for every row, so the previous
                            // row's parameters must be removed before new ones are bound.
                            cmd.Parameters.Clear();
                            foreach (var item in colToAdd)
                            {
                                // int, short, long, DateTime and bool values are written into the
                                // SQL text; a null (DBNull) cell is written as null, and strings and
                                // any other type (double, decimal, ...) are bound as parameters.
                                if (typeof(Int32) == dtbl.Rows[i][item].GetType() || typeof(Int16) == dtbl.Rows[i][item].GetType()
                                    || typeof(int) == dtbl.Rows[i][item].GetType() || typeof(Int64) == dtbl.Rows[i][item].GetType())
                                {
                                    strvalues = strvalues + Convert.ToInt64(dtbl.Rows[i][item].ToString()) + ",";
                                }
                                else if (typeof(DateTime) == dtbl.Rows[i][item].GetType())
                                {
                                    strvalues = strvalues + "'" + Convert.ToDateTime(dtbl.Rows[i][item].ToString()).ToString("yyyy-MM-dd HH:mm:ss") + "',";
                                }
                                else if (typeof(bool) == dtbl.Rows[i][item].GetType())
                                {
                                    // A bool is written as the quoted text '1' or '0'.
                                    strvalues = strvalues + "'" + Convert.ToInt32(dtbl.Rows[i][item]) + "',";
                                }
                                else if (dtbl.Rows[i][item] == DBNull.Value)
                                {
                                    strvalues = strvalues + "null,";
                                }
                                else
                                {
                                    // Strings and other types are bound; the parameter name
                                    // restarts at @p0 on every row because Parameters was cleared
                                    // above.
                                    string paramName = "@p" + paramIndex++;
                                    strvalues = strvalues + paramName + ",";
                                    cmd.Parameters.Add(new SQLiteParameter(paramName, dtbl.Rows[i][item]));
                                }
                            }
                            // Substring drops the comma left after the last value before the
                            // closing parenthesis is added.
                            strSql += strvalues.Substring(0, strvalues.Length - 1) + ")";

                            cmd.CommandText = strSql;
                            cmd.ExecuteNonQuery();
                        }
                        // One commit for all rows: any failing row rolls back every earlier row in
                        // this call, and the error is logged and thrown to the caller.
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // Rollback undoes the rows inserted so far. The rethrow lets the outer
                        // catch log the statement that was being built.
                        transaction.Rollback();
                        throw;
                    }
                    // Reached only on success. On failure, the using block still disposes the
                    // connection.
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                // strSql holds the statement of the failing row, or stays empty if the failure
                // came before any row was built.
                logger.Error(e + "\r\n " + strSql);
                throw;
            }
        }

        /// <summary>
        /// List 转为 DataTable
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="columnNameList"></param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(IEnumerable<T> collection, ref List<string> columnNameList)
        {
            var props = typeof(T).GetProperties();
            var dt = new DataTable();
            props = props.Where(x => x.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute), false).Length == 0
                && x.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute), false).Length == 0).ToArray();
            // The caller's list is replaced, not appended to. The same filtered props drive both
            // the column names and the row values, which keeps the two aligned.
            columnNameList = props.Select(p => p.Name).ToList();
            // DataColumn takes no Nullable<T>: an optional value column uses T and holds DBNull for null.
            dt.Columns.AddRange(props.Select(p => new DataColumn(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)).ToArray());
            // Rows are fetched by index with ElementAt. For a List this is a direct lookup, but
            // other sequences are enumerated again for each row. An empty collection yields a
            // table with columns but no rows.
            if (collection.Count() > 0)
            {
                for (int i = 0; i < collection.Count(); i++)
                {
                    ArrayList rowValues = new ArrayList();
                    foreach (PropertyInfo pi in props)
                    {
                        rowValues.Add(pi.GetValue(collection.ElementAt(i), null));
                    }
                    // Passing true accepts each loaded row, so rows are stored as Unchanged
                    // instead of Added.
                    dt.LoadDataRow(rowValues.ToArray(), true);
                }
            }
            return dt;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param">Dapper 参数对象</param>
        public void ExecuteNonQuery(string sql, object param = null)
        {
            try
            {
                SQLiteConnectionStringBuilder connString = new SQLiteConnectionStringBuilder(connectionString);

                using (var connection = new SQLiteConnection(connString.ConnectionString))
                {
                    connection.Open();
                    // Dapper binds param's members to the @-named placeholders in sql. Errors are
                    // logged and rethrown, unlike in the connection overload below.
                    connection.Execute(sql, param);
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
                throw;
            }
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        public void ExecuteNonQuery(SQLiteConnection conn, string sql)
        {
            try
            {
                // Uses the caller's open connection and leaves it open. A failing statement is
                // only logged, so schema setup continues past one bad line.
                DbCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                logger.Error(e + "\r\n " + sql);
            }
        }
        #endregion

        /// <summary>
        /// Static initializers run before GetInstance can execute, so the lock object exists even
        /// though it is declared after the methods.
        /// </summary>
        private static readonly object _lock = new object();

    }
}
