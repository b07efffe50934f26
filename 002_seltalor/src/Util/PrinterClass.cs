/*
 * Reads the printer names installed on this machine from PrinterSettings.InstalledPrinters, either
 * to fill a ComboBox or to test whether a given name exists. Both methods show any exception's
 * message in a MessageBox instead of rethrowing it.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Printing;


namespace seltalor.Util
{
    /// <summary>
    /// 打印机常用方法
    /// </summary>
    class PrinterClass
    {
        /// <summary>
        /// 获取已安装打印机列表
        /// </summary>
        /// <param name="cbo"></param>
        public static void cboLoadInstalledPrinters(ComboBox cbo)
        {
            try
            {
                // Clearing first makes repeated calls replace the list rather than append
                // duplicate names.
                cbo.Items.Clear();
                //获得安装打印机
                foreach (string s in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    cbo.Items.Add(s);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 是否存在指定名称的打印机
        /// </summary>
        /// <param name="strPrinterName"></param>
        /// <returns></returns>
        public static bool ExistedPrinterName(string strPrinterName)
        {
            bool blnExisted = false;
            try
            {
                //获得安装打印机
                foreach (string s in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    // string.Equals is ordinal and case-sensitive, so "hp" will not match "HP"; a
                    // null name throws, which the catch turns into a message and a false result.
                    if (strPrinterName.Equals(s))
                    {
                        blnExisted = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Stays false when no installed name matches or when enumeration fails.
            return blnExisted;
        }


    }
}
