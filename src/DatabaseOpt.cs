/*
 * Static helpers that run single SQL statements against Jet OLE DB (Access .mdb) files and return
 * a flag, a string or a DataTable. No connection is kept between calls: each method builds its own
 * from DBStr plus a file path, except GetOleReader, GetDataTable and ExecuteStrOle, which expect a
 * full connection string that already carries the DBStr prefix. Table and column names are spliced
 * into the SQL text, while UpdateTabel, UpdateItem, DeleteTableRow and the array InsertItem bind
 * their values as positional "?" parameters. Failures are handled per method: most are logged
 * through Ini.WriteLog, some also show a message box, and DeleteTable and Clear(dbSrc) let
 * exceptions reach the caller. SaveContent and GetContent form a small key/value store in
 * Settings\Settings.mdb, keyed by ControlName with the value in Content.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;


namespace Servo.WPF
{
    public class DatabaseOpt
    {
        /// <summary>
        /// The path is appended directly after "Data Source =", so whatever follows the prefix is
        /// read as the database file.
        /// </summary>
        public const string DBStr = "Provider = Microsoft.Jet.OLEDB.4.0;  Data Source =  ";
        /// <summary>
        /// 创建数据表
        /// </summary>
        public static void CreatTable(string dbSrc, string tabName, string itemStr)
        {
            // Only OleDbException is caught here. Any other exception type reaches the caller.
            try
            {
                using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
                {
                    conn.Open();
                    DataTable dt;
                    // The four restrictions are catalog, schema, table name and table type, so
                    // only the type is filtered. Column index 2 of the Tables schema rowset is
                    // TABLE_NAME.
                    dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });//获取表名
                    foreach (DataRow r in dt.Rows)
                    {
                        // This is an ordinal, case-sensitive comparison. An existing table makes
                        // the call a silent no-op, even if its columns differ from itemStr.
                        if (tabName == r[2].ToString())//检索如果存在返回
                        {
                            return;
                        }
                    }
                    // Every table gets a leading timer column. For example, itemStr "a float, b
                    // float" gives "create table T (timer varchar(10),a float, b float)".
                    string strSql = "create table " + tabName + " (timer varchar(10),"+ itemStr + ")";//设置创建日期日表SQL语句，括号内是各列属性
                    OleDbCommand cmd = new OleDbCommand(strSql, conn);//执行SQL语句
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (OleDbException e)
            {
                MessageBox.Show(e.Message);
                Ini.WriteLog("CreatTable: " + e.Message +"\t" +System.DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// 更新数据表
        /// </summary>
        public static bool UpdateTabel(string dbSrc, string tabName, string itemStr, string valStr)
        {
            // Returns true once the statement runs, however many rows changed. It returns false on
            // any exception, which is logged but shows no message.
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Sets column itemStr to valStr in every row; the value is bound as a parameter.
                    string strUpdate = "update " + tabName + " set " + itemStr + " = ?";//定义SQL语句
                    OleDbCommand cmd = new OleDbCommand(strUpdate, conn);
                    cmd.Parameters.AddWithValue("?", valStr ?? "");
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("UpdateTabel: " + e.Message +"\t" +System.DateTime.Now.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// 更新数据表
        /// </summary>
        public static bool UpdateItem(string dbSrc, string tabName, string cmpItem, string cmpStr, string itemStr, string valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // OLE DB parameters are positional, so the first "?" takes valStr and the
                    // second takes cmpStr. Swapping the two AddWithValue calls would write cmpStr
                    // into rows that match valStr. Every matching row is updated.
                    string strUpdate = "update " + tabName + " set " + itemStr + " = ? where " + cmpItem + " = ?";//定义SQL语
                    OleDbCommand cmd = new OleDbCommand(strUpdate, conn);//执行SQL
                    // A null value or key is bound as an empty string, not as DBNull.
                    cmd.Parameters.AddWithValue("?", valStr ?? "");
                    cmd.Parameters.AddWithValue("?", cmpStr ?? "");
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("UpdateItem: " + e.Message +"\t" +System.DateTime.Now.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// 写记录
        /// </summary>
        public static bool InsertItem(string dbSrc, string tabName, string valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // With no column list, the values fill the table's columns in declared order.
                    // The text sits inside one pair of quotes, so "1','2" becomes values ('1','2')
                    // and fills two columns.
                    string strInsert = "insert into " + tabName + " values ('" + valStr + "')";//定义SQL语句
                    OleDbCommand cmd = new OleDbCommand(strInsert, conn);//执行SQL
                    cmd.ExecuteNonQuery();//执行SQL语句
                    conn.Close();
                    return true;
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("InsertItem: " + e.Message +"\t" +System.DateTime.Now.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// 写记录
        /// </summary>
        public static bool InsertItem(string dbSrc, string tabName, string itemStr, string[] valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Each element becomes its own row, its value bound to the itemStr column.
                    string strInsert = "insert into " + tabName + "(" + itemStr + ") values (?)";//定义SQL语句
                    // An empty array inserts nothing and still returns true. The inserts run one
                    // by one without a transaction, so rows written before a failure stay while
                    // the method returns false.
                    foreach (string l in valStr)
                    {
                        OleDbCommand cmd = new OleDbCommand(strInsert, conn);//执行SQL
                        cmd.Parameters.AddWithValue("?", l ?? "");
                        cmd.ExecuteNonQuery();//执行SQL语句
                    }
                    conn.Close();
                    return true;
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("InsertItem: " + e.Message +"\t" +System.DateTime.Now.ToString());
                    return false;
                }
            }
        }

        #region//对WaveSettings 表的滤波器参数的操作
        /// <summary>
        /// 滤波器参数
        /// </summary>
        /// <param name="dbTableName"></param>
        /// <param name="ControlName"></param>
        /// <param name="ControlValue"></param>
        public static void SaveContent(string dbTableName, string ControlName, string ControlValue)
        {
            // dbFilter holds the provider prefix for the helpers that take a full connection
            // string; UpdateItem adds DBStr itself, so it gets the path alone.
            string dbPath = MainWindow.StartupPath + "\\Settings\\Settings.mdb";
            string dbFilter = DBStr + dbPath;
            // The lookup always queries WaveSettings, whatever dbTableName is. If GetDataTable
            // fails it returns an empty table, which sends the call down the insert path.
            DataTable dt = GetDataTable(dbFilter, "Select Content from WaveSettings where ControlName = '" + EscapeSql(ControlName) + "';");
            if (dt.Rows.Count > 0)
            {
                // UpdateItem binds ControlName and ControlValue as parameters, so no escaping is
                // applied here. It receives the bare path because it adds DBStr itself.
                UpdateItem(dbPath, dbTableName, "ControlName", ControlName, "Content", ControlValue);
            }
            else
            {
                // Both values are literals spliced into the SQL, so EscapeSql is needed. For
                // example, a value of it's becomes 'it''s'.
                string strSql = "insert into " + dbTableName + " (ControlName, Content) values ('" + EscapeSql(ControlName) + "' , '" + EscapeSql(ControlValue) + "');";
                // The affected-row count is discarded. A failed insert only shows a message box
                // and writes a log entry.
                DatabaseOpt.ExecuteStrOle(dbFilter, strSql);
            }
        }


        /// <summary>
        /// Returns the Content of the first matching row. It returns "" when there is no such row
        /// and also when the query fails, so callers cannot tell the two apart.
        /// </summary>
        public static string GetContent(string dbTableName, string ControlName)
        {
            string dbFilter = DBStr + MainWindow.StartupPath + "\\Settings\\Settings.mdb";
            string cmd = "select Content from " + dbTableName + " where ControlName = '" + EscapeSql(ControlName) + "';";
            string result = GetOleReader(dbFilter, cmd);
            return result;
        }

        /// <summary>
        /// Doubling each apostrophe keeps the value inside a single-quoted SQL literal, e.g. a'b
        /// becomes a''b. A null value becomes "", which yields ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
        #endregion

        /// <summary>
        /// 获取数据但是只能返回第一个记录
        /// string Myconnstr,string cmd
        /// </summary>
        /// <returns>返回查询结果</returns>
        public static string GetOleReader(string strConn, string strOle)
        {
            // strConn must already include the provider prefix. Callers such as GetContent build
            // it as DBStr plus the path.
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandText = strOle;
                        OleDbDataReader reader = cmd.ExecuteReader();
                        // The return inside the loop ends it on the first row, so only column 0 of
                        // that row is read. A DBNull value comes back as "".
                        while (reader.Read())
                        {
                            string result = reader[0].ToString();
                            return result;
                        }
                        return "";
                    }
                    catch (Exception e)
                    {
                        // An error returns "", the same value as an empty result, after showing
                        // and logging the message.
                        MessageBox.Show(e.Message);
                        Ini.WriteLog("GetOleReader: " + e.Message +"\t" +System.DateTime.Now.ToString());
                        return "";
                    }
                }
            }
        }


        /// <summary>
        /// 获取数据集
        /// </summary>
        /// <param name="strConn">数据库连接字符串</param>
        /// <param name="strOle">SQL语句</param>
        /// <returns>返回数据集</returns>
        public static DataTable GetDataTable(string strConn, string strOle)
        {
            // The table is created before the try, so callers always get a non-null DataTable.
            // After an error it may be empty.
            DataTable dt = new DataTable();
            using (OleDbConnection con = new OleDbConnection(strConn))
            {
                // The adapter is built from strConn, so Fill opens and closes its own connection
                // rather than using con.
                using (OleDbDataAdapter da = new OleDbDataAdapter(strOle, strConn))
                {
                    try
                    {
                        con.Open();
                        da.Fill(dt);
                        return dt;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        Ini.WriteLog("GetDataTable: " + e.Message +"\t" +System.DateTime.Now.ToString());
                    }
                    return dt;
                }
            }
        }

        /// <param name="strConn">连接字符串</param>
        /// <param name="strOle">SQL语句</param>
        /// <returns>返回操作的条数</returns>
        public static int ExecuteStrOle(string strConn, string strOle)
        {
            // An empty statement returns 0 without connecting. Because Open runs outside the try,
            // connection failures propagate to the caller instead of returning 0.
            if (strOle == string.Empty)
            {
                return 0;
            }
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = strOle;
                    int result = 0;
                    try
                    {
                        // Returns the affected-row count. An exception also yields 0, which looks
                        // the same as a statement that matched no rows.
                        result = cmd.ExecuteNonQuery();
                        return result;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        Ini.WriteLog("ExecuteStrOle: " + e.Message +"\t" +System.DateTime.Now.ToString());
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// 读取某个表中的全部数据到一个数据集里
        /// </summary>
        /// <param name="dbSrc">数据库路径</param>
        /// <param name="tabName">表名</param>
        public static DataTable GetTabData(string dbSrc, string tabName)
        {
            // Unlike GetDataTable, this returns null on failure, so callers must check before
            // using the result.
            try
            {
                using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
                {
                    string strSel = "select * from " + tabName;
                    // conn is never opened; Fill opens and closes the adapter's own connection.
                    // The result holds every column in table order.
                    OleDbDataAdapter oleDa = new OleDbDataAdapter(strSel, DBStr + dbSrc);
                    DataTable dt = new DataTable();
                    oleDa.Fill(dt);
                    oleDa.Dispose();
                    return dt;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Ini.WriteLog("GetTabData: " + e.Message +"\t" +System.DateTime.Now.ToString());
                return null;
            }

        }

        /// <summary>
        /// 根据表名写删除表
        /// </summary>
        /// <param name="tabName"></param>
        public static void DeleteTable(string dbSrc, string tabName)
        {
            // No try block here, so a failed open or drop throws to the caller.
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                conn.Open();
                DataTable dt;
                // The "TABLE" type restriction lists user tables only, leaving out views and
                // system tables. If no table matches tabName, the method does nothing.
                dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });//获取表名
                foreach (DataRow r in dt.Rows)
                {
                    if (r["TABLE_NAME"].ToString() == tabName)//检索到有同名表返回
                    {
                        string strDel = "DROP TABLE " + tabName;
                        OleDbCommand cmd = new OleDbCommand(strDel, conn);
                        cmd.ExecuteNonQuery();
                        break;
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除数据表中的某一条记录
        /// </summary>
        /// <param name="dbSrc"></param>
        /// <param name="tabName"></param>
        /// <param name="cmpStr"></param>
        /// <param name="itemStr"></param>
        public static void DeleteTableRow(string dbSrc, string tabName, string itemStr, string cmpStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Every row whose itemStr column equals cmpStr is removed. Zero matches and
                    // errors both end quietly, with errors logged and no result returned.
                    string delItem = "delete from " + tabName + " where " + itemStr + " = ?";
                    OleDbCommand cmd = new OleDbCommand(delItem, conn);
                    cmd.Parameters.AddWithValue("?", cmpStr ?? "");
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("DeleteTableRow: " + e.Message +"\t" +System.DateTime.Now.ToString());
                }
            }
        }

        /// <summary>
        /// 清除记录
        /// </summary>
        /// <param name="dbSrc"></param>
        /// <param name="tabName"></param>
        public static void Clear(string dbSrc, string tabName)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Removes all rows but keeps the table and its columns, unlike DeleteTable.
                    string delTab = "delete from " + tabName;
                    OleDbCommand cmd = new OleDbCommand(delTab, conn);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception e)
                {
                    conn.Close();
                    Ini.WriteLog("DatabaseOpt, Clear: " + e.Message +"\t" +System.DateTime.Now.ToString());
                }
            }
        }

        /// <summary>
        /// 删除全部数据表
        /// </summary>
        /// <param name="dbSrc"></param>
        public static void Clear(string dbSrc)
        {
            // Drops every user table in the file, one by one, with no transaction. If a drop
            // throws, tables dropped before it stay gone and the exception reaches the caller.
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                conn.Open();
                DataTable dt;
                dt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });//获取表名
                foreach (DataRow r in dt.Rows)
                {
                    string strDel = "DROP TABLE " + r["TABLE_NAME"].ToString();
                    OleDbCommand cmd = new OleDbCommand(strDel, conn);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
    }
}
