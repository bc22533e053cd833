/*
 * Holds one named choice of an enumerated parameter, pairing the display text from the SELECTS
 * table with its numeric value. Get loads the choices for one parameter number. enumVal and
 * getVlaue convert between value and name over such a list by linear search, with the first match
 * winning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Servo.WPF.ParameterManage
{
    /// <summary>
    /// ComboBox下拉列表或者Enum展示参数里的一项
    /// </summary>
    public class selectItem
    {
        public string name { get; set; }
        public int value { get; set; }

        /// <summary>
        /// 根据select index获取展示的名称
        /// </summary>
        /// <param name="item"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string enumVal(List<selectItem> item, long value)
        {
            // When no entry matches, the number itself is returned as text, so 7 gives "7".
            foreach (selectItem tmp in item)
            {
                if (tmp.value == value)
                {
                    return tmp.name;
                }
            }
            return value.ToString();
        }

        /// <summary>
        /// 根据下拉列表展示名称获取下拉所的索引值
        /// </summary>
        /// <param name="item"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int getVlaue(List<selectItem> item, string str)
        {
            // An unknown name gives 0, the same result as a choice whose value is 0.
            foreach (selectItem tmp in item)
            {
                if (tmp.name == str)
                {
                    return tmp.value;
                }
            }
            return 0;
        }

        /// <summary>
        /// 根据功能码fun获取索引的参数信息
        /// </summary>
        /// <param name="fun"></param>
        /// <returns></returns>
        public static List<selectItem> Get(string fun)
        {
            List<selectItem> item = new List<selectItem>();
            // On any error the rows already added are kept and the error is logged, so callers may
            // get a partial or empty list but never null.
            try
            {
                DataTable selectTab = ParaManageDB.GetTabData("SELECTS");
                DataRow[] rows = null;
                string strWhere = "NUM = '" + fun + "'";
                rows = selectTab.Select(strWhere);
                foreach (DataRow row in rows)
                {
                    item.Add(new selectItem() { name = row[Common.Name_Lang].ToString(), value = int.Parse(row["VALUE"].ToString()) });
                }
                selectTab.Clear();
                selectTab = null;
            }
            catch (System.Exception ex)
            {
                Ini.WriteLog("selectItem, Get：" + ex.Message + "\t" + System.DateTime.Now.ToString());
            }
            return item;
        }
    }
}
