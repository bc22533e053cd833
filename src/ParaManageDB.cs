using System;
using System.Data;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Forms;

namespace Servo.WPF
{
    public class ParaManageDB
    {
        /// <summary>
        /// Fixed path to the parameter-table database beside the program, read once when the class
        /// is first used.
        /// </summary>
        public static String DBRoute = MainWindow.StartupPath + "\\db\\IS620N.mdb";

        /// <summary>
        /// 获取表数据
        /// </summary>
        /// <param name="tabName"></param>
        public static DataTable GetTabData(string tabName)
        {
            return DatabaseOpt.GetTabData(DBRoute, tabName);
        }

        /// <summary>
        /// 清除数据表
        /// </summary>
        /// <param name="tabName"></param>
        public static void clear(string tabName)
        {
            DatabaseOpt.Clear(DBRoute, tabName);
        }

        #region  data写入

        /// <summary>
        /// 往指定表插入数据集合
        /// </summary>
        /// <param name="tabName"></param>
        /// <param name="valStr"></param>
        /// <returns></returns>
        public static bool add(string tabName, string valStr)
        {
            return DatabaseOpt.InsertItem(DBRoute, tabName, valStr);
        }

        /// <summary>
        /// Each array element becomes one row, its value in the column item names.
        /// </summary>
        public static bool add(string tabName, string item, string[] valStr)
        {
            return DatabaseOpt.InsertItem(DBRoute, tabName, item, valStr);
        }
        #endregion
    }
}
