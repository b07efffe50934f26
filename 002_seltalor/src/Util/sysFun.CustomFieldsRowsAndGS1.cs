/*
 * Static helpers shared by the application's WPF forms. They show, hide and retitle grid columns
 * and text boxes from per-message and system settings, and build comma-separated id lists and row
 * counts from MySQL through MySqlUtil. They also scan goods-row collections by SN or GoodsID, keep
 * the trial ini and local folders, and turn GS1 barcodes and date pickers into expiry strings.
 * State comes from gVar: the owner id, SysPara flags, the cached customer and supplier lists, and
 * ServerID. Most methods catch their own exceptions, show the message in a message box and return
 * a default such as "", null, -1, 0 or false, so callers get that default rather than an
 * exception.
 */
using AnimatedWindow.Utils;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using Brushes = System.Windows.Media.Brushes;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Button = System.Windows.Controls.Button;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.IO;
using System.Linq;
using Application = System.Windows.Application;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using AutoUpdaterDotNET;
using System.Drawing.Printing;
using MySqlConnector;
using ZXing;
using ZXing.Common;

namespace seltalor.Util
{
    partial class sysFun
    {
        /// <summary>
        /// Shows and renames up to five custom-field columns that sit next to each other, starting
        /// at intIndexCustomField1, from the settings GetCustomFiledNameAndVisible returns for
        /// msgId. If there are no settings, the grid is left as it is. There is no try/catch here,
        /// so an index past the last column throws to the caller.
        /// </summary>
        public static void SetCustomFiledVisibleOnGrid(int msgId, System.Windows.Controls.DataGrid grd, int intIndexCustomField1)
        {
            CustomFiledNameAndVisible objCf = GetCustomFiledNameAndVisible(msgId);
            if (objCf == null) return;

            // Hides all five columns first, so a field that was visible before and is now switched
            // off does not stay on screen. The checks below only ever turn columns back on.
            for (int i = 0; i < 5; i++)
            {
                grd.Columns[intIndexCustomField1 + i].Visibility = Visibility.Collapsed;
            }

            // Field n maps to column intIndexCustomField1 + n - 1. For example, with a start index
            // of 7, field 3 is column 9.
            if (objCf.is_visible1)
            {
                grd.Columns[intIndexCustomField1].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1].Header = objCf.name1;
            }
            if (objCf.is_visible2)
            {
                grd.Columns[intIndexCustomField1 + 1].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 1].Header = objCf.name2;
            }
            if (objCf.is_visible3)
            {
                grd.Columns[intIndexCustomField1 + 2].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 2].Header = objCf.name3;
            }
            if (objCf.is_visible4)
            {
                grd.Columns[intIndexCustomField1 + 3].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 3].Header = objCf.name4;
            }
            if (objCf.is_visible5)
            {
                grd.Columns[intIndexCustomField1 + 4].Visibility = Visibility.Visible;
                grd.Columns[intIndexCustomField1 + 4].Header = objCf.name5;
            }
        }

        /// <summary>
        /// Does for five form text boxes what SetCustomFiledVisibleOnGrid does for grid columns.
        /// Each box is shown or collapsed from its own flag, and its Material Design hint is set to
        /// the field name.
        /// </summary>
        public static void InitCustomFiled(int msgId, TextBox txt1, TextBox txt2, TextBox txt3, TextBox txt4, TextBox txt5)
        {
            CustomFiledNameAndVisible objCf = GetCustomFiledNameAndVisible(msgId);
            if (objCf == null) return;

            if (objCf.is_visible1)
                txt1.Visibility = Visibility.Visible;
            else
                txt1.Visibility = Visibility.Collapsed;

            if (objCf.is_visible2)
                txt2.Visibility = Visibility.Visible;
            else
                txt2.Visibility = Visibility.Collapsed;

            if (objCf.is_visible3)
                txt3.Visibility = Visibility.Visible;
            else
                txt3.Visibility = Visibility.Collapsed;

            if (objCf.is_visible4)
                txt4.Visibility = Visibility.Visible;
            else
                txt4.Visibility = Visibility.Collapsed;

            if (objCf.is_visible5)
                txt5.Visibility = Visibility.Visible;
            else
                txt5.Visibility = Visibility.Collapsed;

            // Hints are set even on collapsed boxes, so a box that is shown later already has its
            // label.
            HintAssist.SetHint(txt1, objCf.name1);
            HintAssist.SetHint(txt2, objCf.name2);
            HintAssist.SetHint(txt3, objCf.name3);
            HintAssist.SetHint(txt4, objCf.name4);
            HintAssist.SetHint(txt5, objCf.name5);
        }

        /// <summary>
        /// True only when the online trial is in use and gVar.ServerID is 1. ServerID is loaded
        /// from trial.ini by GetTrialCompanyID.
        /// </summary>
        public static bool IsUsingTrialPrimarySever()
        {
            bool trialPrimarySever = false;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial && gVar.ServerID == 1)
                {
                    trialPrimarySever = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return trialPrimarySever;
        }

        /// <summary>
        /// The counterpart of IsUsingTrialPrimarySever: true for any ServerID other than 1 during
        /// the online trial. The two are never true at once, and both are false outside the trial.
        /// </summary>
        public static bool IsUsingTrialSecondaryServer()
        {
            bool trialSecondaryServer = false;
            try
            {
                if (gVar.gblnIsUsingOnlineTrial && gVar.ServerID != 1)
                {
                    trialSecondaryServer = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return trialSecondaryServer;
        }

        /// <summary>
        /// Returns a comma-separated list of customer ids (customer_supplier.type = 1) that match
        /// strKeywords by pattern in a contact's name, tel, email or fax, or in an address. It
        /// returns "" when nothing matches or the query fails.
        /// </summary>
        public static async Task<string> GetCustomerIdsByAddr(string strKeywords)
        {
            string customerIds = "";

            try
            {
                // UNION merges the contact hits and the address hits, and GROUP_CONCAT DISTINCT
                // folds them into one row and one cell, so a customer found through both tables
                // appears once. Both branches filter on the current owner.
                string strSQL = "SELECT GROUP_CONCAT(DISTINCT t.customer_supplier_id SEPARATOR ',') " +
                                "FROM (" +
                                "    SELECT contact.customer_supplier_id " +
                                "    FROM customer_supplier_contact as contact " +
                                "    INNER JOIN customer_supplier as cs " +
                                "    ON contact.customer_supplier_id = cs.row_id " +
                                "    WHERE contact.owner_id = " + gVar.gstrOwnerID +
                                "    AND cs.type = 1" +
                                "    AND (" +
                                "        contact.contact LIKE " + gFun.SqlLike(strKeywords) +
                                "        OR contact.tel LIKE " + gFun.SqlLike(strKeywords) +
                                "        OR contact.email LIKE " + gFun.SqlLike(strKeywords) +
                                "        OR contact.fax LIKE " + gFun.SqlLike(strKeywords) +
                                "    )" +
                                "    UNION " +
                                "    SELECT addr.customer_supplier_id " +
                                "    FROM customer_supplier_addr as addr " +
                                "    INNER JOIN customer_supplier as cs " +
                                "    ON addr.customer_supplier_id = cs.row_id " +
                                "    WHERE addr.owner_id = " + gVar.gstrOwnerID +
                                "    AND cs.type = 1" +
                                "    AND addr.address LIKE " + gFun.SqlLike(strKeywords) +
                                ") AS t";

                string dr = await MySqlUtil.GetSingleValueAsync(strSQL);
                // With no matching rows, GROUP_CONCAT yields SQL NULL. The result is passed
                // through RemoveExtraChar, and a null result is turned into "" so callers can
                // always concatenate or test the length.
                customerIds = gFun.RemoveExtraChar(dr, ",");
                if (customerIds == null)
                {
                    customerIds = "";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return customerIds;
        }

        /// <summary>
        /// The supplier version (type = 2). Unlike the customer search, contact, tel, email and
        /// address are all columns of customer_supplier_addr, so only that one table is searched.
        /// </summary>
        public static async Task<string> GetSupplierIdsByAddr(string strKeywords)
        {
            string csIds = "";

            try
            {
                string strSQL = "select group_concat(distinct customer_supplier_addr.customer_supplier_id separator ',') " +
                                "from customer_supplier_addr " +
                                "inner join customer_supplier on customer_supplier_addr.customer_supplier_id=customer_supplier.row_id " +
                                "where customer_supplier_addr.owner_id=" + gVar.gstrOwnerID +
                                " and customer_supplier.type=2";

                strSQL += " and (customer_supplier_addr.contact like " + gFun.SqlLike(strKeywords) +
                            " or customer_supplier_addr.tel like " + gFun.SqlLike(strKeywords) +
                            " or customer_supplier_addr.email like " + gFun.SqlLike(strKeywords) +
                            " or customer_supplier_addr.address like " + gFun.SqlLike(strKeywords) + ")";

                // An empty or null lookup ends as "", the same as in GetCustomerIdsByAddr.
                csIds = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(strSQL), ",");
                if (csIds == null)
                {
                    csIds = "";
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return csIds;
        }

        /// <summary>
        /// Counts the rows that actually hold a product. Rows with a null GoodsID are left out of
        /// the count, so a collection of 5 rows of which 2 have no goods gives 3.
        /// </summary>
        public static int GetTotalRows(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            int totalRows = 0;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null)
                    {
                        totalRows++;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return totalRows;
        }

        /// <summary>
        /// Returns the position of the first row whose SN equals strSN, or -1 if there is none. A
        /// row with a null SN throws, which is caught, and then -1 is returned unless a match was
        /// found earlier.
        /// </summary>
        public static int GetIndexOfmcolGoods(ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strSN)
        {
            int i = -1;
            try
            {
                for (int j = 0; j < mcolGoodsChose.Count; j++)
                {
                    if (mcolGoodsChose[j].SN.Equals(strSN))
                    {
                        i = j;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return i;
        }

        /// <summary>
        /// Returns the GoodsID of the first row with that SN, skipping rows that have no goods.
        /// Returns null when no filled row matches.
        /// </summary>
        public static string GetGoodsIDFromSN(ObservableCollection<GoodsChoseClass> mcolGoodsChose, string strSN)
        {
            string strGoodsID = null;

            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && mcolGoodsChose[i].SN.Equals(strSN))
                    {
                        strGoodsID = mcolGoodsChose[i].GoodsID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strGoodsID;
        }

        /// <summary>
        /// A PreviewMouseWheel handler that scrolls the sending ScrollViewer itself and marks the
        /// event handled, so nested controls do not take the wheel.
        /// </summary>
        public static void ScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                e.Handled = true;
                ScrollViewer scv = (ScrollViewer)sender;
                // Delta is positive when the wheel turns away from the user. For example, a delta
                // of 120 at offset 300 moves to 180, which scrolls up by 120 pixels.
                scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Tells whether the cached customer list (or supplier list) in gVar is out of date by
        /// comparing its count with the database count from GetTotalNumberOfCS.
        /// </summary>
        public static async Task<bool> NeedReloadCS(bool blnIsCustomer)
        {
            bool blnNeedReloadCS = false;

            try
            {
                if (blnIsCustomer)
                {
                    // An empty cache is never reported as stale, so no database round trip is made
                    // and false is returned. The caller must handle the first load some other way.
                    if (gVar.gcolCustomers.Count > 0)
                    {
                        int total = await GetTotalNumberOfCS(blnIsCustomer);
                        // Any difference in count, up or down, means a reload. A cache of 40
                        // against 41 rows in the database returns true.
                        blnNeedReloadCS = !(gVar.gcolCustomers.Count == total);
                    }
                }
                else
                {
                    if (gVar.gcolSuppliers.Count > 0)
                    {
                        int total = await GetTotalNumberOfCS(blnIsCustomer);
                        blnNeedReloadCS = !(gVar.gcolSuppliers.Count == total);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnNeedReloadCS;
        }

        /// <summary>
        /// Counts the owner's customers (type = 1) or suppliers (type = 2), leaving out rows
        /// flagged is_reserved. Returns 0 when the count is null or empty, and after a caught parse
        /// or query error.
        /// </summary>
        public static async Task<int> GetTotalNumberOfCS(bool blnIsCustomer)
        {
            int intTotal = 0;

            try
            {
                string strSQL = "select count(*) from customer_supplier where owner_id=" + gVar.gstrOwnerID + " and is_reserved=0";
                string strCountNumber = null;
                if (blnIsCustomer)
                {
                    strCountNumber = await MySqlUtil.GetSingleValueAsync(strSQL + " and type=1");
                }
                else
                {
                    strCountNumber = await MySqlUtil.GetSingleValueAsync(strSQL + " and type=2");
                }

                if (strCountNumber != null && strCountNumber.Length > 0)
                {
                    intTotal = int.Parse(strCountNumber);
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return intTotal;
        }

        /// <summary>
        /// Renumbers every row from 1 as a string, following the current order of the collection.
        /// Call it after rows are inserted, removed or moved.
        /// </summary>
        public static void UpdateAllRowNo(ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    mcolGoodsChose[i].RowNo = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows and retitles five goods user-defined-field columns next to each other, starting at
        /// indexUdf1. Column indexUdf1 + k follows the SysPara flag and name for UDF k + 1.
        /// </summary>
        public static void InitGridUdf(DataGrid grd, int indexUdf1)
        {
            try
            {
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[indexUdf1].Visibility = Visibility.Visible;
                    grd.Columns[indexUdf1].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[indexUdf1].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[indexUdf1 + 1].Visibility = Visibility.Visible;
                    grd.Columns[indexUdf1 + 1].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[indexUdf1 + 1].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[indexUdf1 + 2].Visibility = Visibility.Visible;
                    grd.Columns[indexUdf1 + 2].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[indexUdf1 + 2].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[indexUdf1 + 3].Visibility = Visibility.Visible;
                    grd.Columns[indexUdf1 + 3].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[indexUdf1 + 3].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[indexUdf1 + 4].Visibility = Visibility.Visible;
                    grd.Columns[indexUdf1 + 4].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[indexUdf1 + 4].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Shows or hides the barcode, brand, model and spec columns from the SysPara switches.
        /// Each index is the position of that column in grd.
        /// </summary>
        public static void SetVisibleGridForItemBase(System.Windows.Controls.DataGrid grd, int intIndexBarcode, int intIndexBrand, int intIndexModel, int intIndexSpec)
        {
            try
            {
                if (gVar.SysPara.EnabledBarcode)
                {
                    grd.Columns[intIndexBarcode].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexBarcode].Visibility = Visibility.Collapsed;
                }

                // Passing a negative brand index skips the brand column, for grids that do not
                // have one. The other three indexes must be valid.
                if (intIndexBrand >= 0)
                {
                    if (gVar.SysPara.EnabledBrand)
                    {
                        grd.Columns[intIndexBrand].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        grd.Columns[intIndexBrand].Visibility = Visibility.Collapsed;
                    }
                }


                if (gVar.SysPara.EnabledModel)
                {
                    grd.Columns[intIndexModel].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexModel].Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSpec)
                {
                    grd.Columns[intIndexSpec].Visibility = Visibility.Visible;
                }
                else
                {
                    grd.Columns[intIndexSpec].Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the "Local" data folder with a trailing backslash. It is a fixed folder under
        /// C:\ProgramData when gVar.gblnIsFromMSStore is set, and otherwise a folder next to the
        /// application's base directory.
        /// </summary>
        public static string GetLocalDir()
        {
            string localDir = "";

            try
            {
                if (gVar.gblnIsFromMSStore)
                {
                    localDir = "C:\\ProgramData\\jalleTia\\jalleTia System\\Local";
                }
                else
                {
                    // BaseDirectory normally ends in a backslash already, so this gives, for
                    // example, "D:\\App\\Local", and then "D:\\App\\Local\\" after the next step.
                    localDir = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local";
                }

                localDir += "\\";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return localDir;
        }

        /// <summary>
        /// The Temp folder counterpart of GetLocalDir. Errors are swallowed silently, and "" or the
        /// partly built path is returned.
        /// </summary>
        public static string GetTempDir()
        {
            string tempDir = "";

            try
            {
                if (gVar.gblnIsFromMSStore)
                {
                    tempDir = "C:\\ProgramData\\jalleTia\\jalleTia System\\Temp";
                }
                else
                {
                    tempDir = AppDomain.CurrentDomain.BaseDirectory.ToString() + "\\Temp";
                }

                tempDir += "\\";
            }
            catch
            {
            }

            return tempDir;
        }
        /// <summary>
        /// Returns the "jalleTia System" folder with no trailing backslash and makes sure its Temp
        /// subfolder exists. Returns null if any step fails.
        /// </summary>
        public static string CreateProramDataDir()
        {
            string dir = null;
            string tempDir;
            bool blnOK = false;
            try
            {
                // Each level is checked and created in turn, from the outside in, so a missing
                // parent never makes the next CreateDirectory fail for that reason.
                dir = "C:\\ProgramData";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                dir += "\\jalleTia";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                dir += "\\jalleTia System";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                tempDir = dir + "\\Temp";
                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                blnOK = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Running in finally makes any failure return null rather than a half-built path.
                // SaveTrialCompanyIDToIni relies on that null to stop.
                if (!blnOK) { dir = null; }
            }

            return dir;
        }

        /// <summary>
        /// Returns the distinct, comma-separated, positive soid values recorded in stock_io for
        /// voucher strSbid with voucher type 3 or 4, or "" when there are none.
        /// </summary>
        public static async Task<string> GetAllSOID(string strSbid)
        {
            string strAllSOID = "";
            try
            {
                // strSbid is passed as a MySQL parameter (@sbid) rather than joined into the SQL
                // text.
                string strSOID = await MySqlUtil.GetSingleValueAsync(" select group_concat(distinct soid separator ',') "
                                                                     + " from stock_io "
                                                                     + " where owner_id=" + gVar.gstrOwnerID
                                                                     + " and voucher_type_id in (3,4)"
                                                                     + " and voucher_id=@sbid and soid>0",
                                                                     null, null, new MySqlParameter("@sbid", strSbid));

                strAllSOID = gFun.RemoveExtraChar(strSOID, ",");
                if (strAllSOID == null) { strAllSOID = ""; }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strAllSOID;
        }
        /// <summary>
        /// Reads the trial company id from trial.ini in the fixed ProgramData folder, or returns -1
        /// when the file or the key is missing.
        /// </summary>
        public static int GetTrialCompanyID()
        {
            string sourcePath;
            int trialCompanyID = -1;
            try
            {
                sourcePath = "C:\\ProgramData\\jalleTia\\jalleTia System\\trial.ini";
                if (File.Exists(sourcePath))
                {
                    IniFile ini = new IniFile(sourcePath);
                    trialCompanyID = ini.ReadInt("trial", "company_id", -1);
                    // As a side effect, this sets gVar.ServerID, which defaults to 1 when the key
                    // is missing. IsUsingTrialPrimarySever and IsUsingTrialSecondaryServer read
                    // that value.
                    gVar.ServerID = ini.ReadInt("trial", "server_id", 1);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return trialCompanyID;
        }

        /// <summary>
        /// Stores the trial company id and server id in trial.ini, creating the folders first
        /// through CreateProramDataDir. Returns true only if both values were written.
        /// </summary>
        public static bool SaveTrialCompanyIDToIni(string strCompanyID, int intServerID)
        {
            string dir;
            IniFile ini = null;
            bool blnOK = false;
            try
            {
                dir = CreateProramDataDir();
                if (dir == null) { return false; }

                string destPath = dir + "\\trial.ini";
                // The first time, the template trial.ini shipped under Resources\\Config is copied
                // in, so keys other than these two keep their template values. If there is no
                // template, IniFile writes to the still-missing file.
                if (!File.Exists(destPath))
                {
                    string sourcePath = AppDomain.CurrentDomain.BaseDirectory.ToString() + "Resources\\Config\\trial.ini";
                    if (File.Exists(sourcePath))
                    {
                        string destPath1 = dir + "\\trial.ini";
                        File.Copy(sourcePath, destPath1, true);
                    }

                }

                ini = new IniFile(destPath);
                // A non-numeric strCompanyID throws here, which is caught, and false is returned.
                // server_id is then not written.
                ini.WriteInt("trial", "company_id", int.Parse(strCompanyID));
                ini.WriteInt("trial", "server_id", intServerID);
                blnOK = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (ini != null) { ini = null; }
            }

            return blnOK;
        }

        /// <summary>
        /// Looks up the goods_id of a valid product (is_valid = 1) by code. When barcodes are
        /// enabled, the code may match either barcode or goods_code. Returns null if the query
        /// throws; otherwise it returns whatever GetSingleValueAsync gives.
        /// </summary>
        public static async Task<string> GetGoodsIDFromCode(string strCode)
        {
            string strGoodsID = null;

            try
            {
                string strSQL;
                if (gVar.SysPara.EnabledBarcode)
                {
                    strSQL = " select goods_id from goods "
                                        + " where owner_id=" + gVar.gstrOwnerID
                                        + " and (barcode=" + gFun.SngQuote(strCode)
                                        + " or goods_code=" + gFun.SngQuote(strCode) +
                                        ")";
                }
                else
                {
                    strSQL = " select goods_id from goods"
                                        + " where   owner_id=" + gVar.gstrOwnerID
                                        + " and goods_code=" + gFun.SngQuote(strCode);
                }

                // limit 0,1 keeps only the first matching row when a barcode and another product's
                // code are the same.
                strSQL = strSQL + " and is_valid=1  limit 0,1";

                strGoodsID = await MySqlUtil.GetSingleValueAsync(strSQL);

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strGoodsID;
        }
        /// <summary>
        /// The DatePicker's Tag holds the SN of the row it edits. Without a Tag, there is no row to
        /// update.
        /// </summary>
        public static void UpdateDisplayedExpirationToColGoodsChose(System.Windows.Controls.DatePicker oDatePicker, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            if (oDatePicker.Tag == null) { return; }

            string strDisplayedExpirationDate = GetDisplayedExpiration(oDatePicker);
            string strSN = oDatePicker.Tag.ToString();
            UpdateDisplayedExpirationDate(strDisplayedExpirationDate, strSN, mcolGoodsChose);
        }

        /// <summary>
        /// The same as UpdateDisplayedExpirationToColGoodsChose, for InitialClass rows. The
        /// overload for UpdateDisplayedExpirationDate is chosen by the collection type.
        /// </summary>
        public static void UpdateDisplayedExpirationToLstInitial(System.Windows.Controls.DatePicker oDatePicker, ObservableCollection<InitialClass> lstInitial)
        {
            if (oDatePicker.Tag == null) { return; }

            string strDisplayedExpirationDate = GetDisplayedExpiration(oDatePicker);
            string strSN = oDatePicker.Tag.ToString();
            UpdateDisplayedExpirationDate(strDisplayedExpirationDate, strSN, lstInitial);
        }

        /// <summary>
        /// Formats the picked date as a 4-digit year and 2-digit month joined by the configured
        /// separator, with a 2-digit day added when SysPara shows days. For example, 7 March 2025
        /// with "/" gives "2025/03" or "2025/03/07".
        /// </summary>
        public static string GetDisplayedExpiration(System.Windows.Controls.DatePicker oDatePicker)
        {
            string displayedExpiration = "";

            try
            {
                // With no date picked, .Value throws, a message is shown, and "" is returned.
                DateTime dt = oDatePicker.SelectedDate.Value;
                displayedExpiration = dt.Year.ToString("D4") + gVar.SysPara.expiration_date_separator + dt.Month.ToString("D2");
                if (gVar.SysPara.show_day_of_expiration_date)
                {
                    displayedExpiration = displayedExpiration + gVar.SysPara.expiration_date_separator + dt.Day.ToString("D2");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return displayedExpiration;
        }

        /// <summary>
        /// Sets the display expiry of the first row whose int SN equals strSN. An empty or null SN
        /// does nothing, and a non-numeric SN is caught by the handler.
        /// </summary>
        public static void UpdateDisplayedExpirationDate(string strDisplayedExpiration, string strSN, ObservableCollection<InitialClass> lstInitial)
        {
            try
            {
                if (strSN == null || strSN.Length <= 0) { return; }

                int sn = int.Parse(strSN);
                for (int i = 0; i < lstInitial.Count; i++)
                {
                    if (sn == lstInitial[i].SN)
                    {
                        lstInitial[i].DisplayedExpirationDate = strDisplayedExpiration;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Here the row SN is a string, so it is parsed for each row. Comparing as integers makes
        /// "07" match 7, and a non-numeric row SN stops the search with a message.
        /// </summary>
        public static void UpdateDisplayedExpirationDate(string strDisplayedExpiration, string strSN, ObservableCollection<GoodsChoseClass> mcolGoodsChose)
        {
            try
            {
                if (strSN == null || strSN.Length <= 0) { return; }

                int sn = int.Parse(strSN);
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (sn == int.Parse(mcolGoodsChose[i].SN))
                    {
                        mcolGoodsChose[i].DisplayedExpirationDate = strDisplayedExpiration;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads a GS1 barcode that uses the application identifiers 01 (14-digit GTIN), 17 (YYMMDD
        /// expiry), an optional 30 count, and 10 (batch), and returns a GS1Class. Returns null when
        /// expiry dates or GS1 DataBar Expanded Composite are switched off in SysPara, when the
        /// input is too short or does not match, or on error.
        /// </summary>
        public static GS1Class ParseGS1(string strCode)
        {
            GS1Class objGS1 = null;
            try
            {
                if (strCode.Length == 0) { return null; }
                if (!gVar.SysPara.EnabledExpirationDate) { return null; }
                if (!gVar.SysPara.enabledGs1DatabarExpandedComposite) { return null; }

                strCode = strCode.Trim();

                int iStrLen = strCode.Length;
                // The shortest header checked is 2 + 14 + 2 + 6 + 2 = 26 characters, and the batch
                // after "10" must still add at least one character.
                int iHeader = "01".Length + 14 + "17".Length + 6 + "10".Length;
                if (iStrLen < iHeader)
                {
                    return null;
                }

                string strGTIN = null;
                string strExp = null;
                string strBatchNo = null;
                string strExpY;
                string strExpM;
                string strExpD;
                int year;
                int month;
                int day;
                string strDisplayedExpiration;

                // The match is not anchored, so the pattern can be found inside a longer scan. The
                // batch group takes only letters and digits, so it stops at the first other
                // character.
                string pattern = @"01(\d{14})17(\d{6})(?:30\d+)?10([0-9A-Za-z]+)";
                Match match = Regex.Match(strCode, pattern);

                if (match.Success)
                {
                    strGTIN = match.Groups[1].Value; // 01 后的数字
                    strExp = match.Groups[2].Value; // 17 后的数字
                    strBatchNo = match.Groups[3].Value; // 10 后的字母和数字
                }
                else
                {
                    return null;
                }
                // The parsed parts are written to standard output.
                Console.WriteLine("有效期: " + strExp);
                Console.WriteLine("批号: " + strBatchNo);
                Console.WriteLine("GTIN: " + strGTIN);

                if (strExp == null || strBatchNo == null || strGTIN == null) { return null; }

                string strExpYPrefix;
                // The century is taken from the current year. For example, in 2026 an expiry of
                // "260500" becomes year 2026, month 05 and day 00.
                strExpYPrefix = DateTime.Now.Year.ToString().Substring(0, 2);
                strExpY = strExpYPrefix + strExp.Substring(0, 2);
                strExpM = strExp.Substring(2, 2);
                strExpD = strExp.Substring(4, 2);
                year = int.Parse(strExpY);
                month = int.Parse(strExpM);
                day = int.Parse(strExpD);

                // The display string keeps the raw day digits. With "-" and days shown, "260500"
                // shows as "2026-05-00", while the stored date below is the real end of the month.
                strDisplayedExpiration = strExpY + gVar.SysPara.expiration_date_separator + strExpM;
                if (gVar.SysPara.show_day_of_expiration_date)
                {
                    strDisplayedExpiration = strDisplayedExpiration + gVar.SysPara.expiration_date_separator + strExpD;
                }

                // A day of 00 means the last day of the month, so May 2026 becomes 31 May 2026. A
                // month outside 1 to 12 makes DaysInMonth or DateTime throw, and the handler
                // returns null.
                if (day == 0) { day = DateTime.DaysInMonth(year, month); }
                DateTime dtExpirationDate = new DateTime(year, month, day);

                objGS1 = new GS1Class();
                objGS1.BatchNo = strBatchNo;
                objGS1.ExpirationDate = dtExpirationDate;
                objGS1.DisplayedExpirationDate = strDisplayedExpiration;
                objGS1.GTIN = strGTIN;
            }
            catch (Exception ex)
            {
                objGS1 = null;
                System.Windows.MessageBox.Show(ex.Message);
            }

            return objGS1;
        }
        /// <summary>
        /// Fills cbo with the shipping companies, which are suppliers flagged is_shipping_company,
        /// sorted by name. The list is built only when shipping in purchasing is switched on;
        /// otherwise ItemsSource is left unchanged.
        /// </summary>
        public static async Task cboLoadExpressCompany(System.Windows.Controls.ComboBox cbo, bool blnAddVoidItem = true)
        {
            ObservableCollection<CSClass> col = new ObservableCollection<CSClass>();

            try
            {
                if (gVar.SysPara.EnabledShippingInPurchasing)
                {
                    string sql = "select customer_supplier.row_id,customer_supplier.cs_name";
                    // The currency columns and the join are added only for multi-currency
                    // purchasing. The reader below reads those columns under the same flag.
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        sql += ",customer_supplier.currency_id,currency.currency_code,currency.currency_symbol,currency.format_id,currency.is_primary,currency.ex_rate";
                    }
                    sql += " from customer_supplier ";
                    if (gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        sql += " left join currency on customer_supplier.currency_id=currency.row_id ";
                    }

                    sql = sql +
                             " where customer_supplier.owner_id=" + gVar.gstrOwnerID +
                             " and customer_supplier.type=2" +
                             " and customer_supplier.is_shipping_company=1" +
                             "  order by customer_supplier.cs_name asc";

                    decimal excRate;
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;

                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                CSClass objCS = new CSClass();
                                objCS.id = dr["row_id"].ToString();
                                objCS.name = dr["cs_name"].ToString();
                                // A currency_id of 0 or less means the supplier has no own
                                // currency, so the else branch gives it the primary currency with
                                // a rate of 1.
                                if (gVar.SysPara.EnableMCurrencyPurchase && int.Parse(dr["currency_id"].ToString()) > 0)
                                {
                                    objCS.CurrencyID = int.Parse(dr["currency_id"].ToString());
                                    objCS.CurrencyCode = dr["currency_code"].ToString();
                                    objCS.CurrencySymbol = dr["currency_symbol"].ToString();
                                    objCS.IsPrimary = int.Parse(dr["is_primary"].ToString());
                                    objCS.FormatID = int.Parse(dr["format_id"].ToString());
                                    if (objCS.IsPrimary == 1)
                                    {
                                        // The primary currency is always rate 1, whatever its
                                        // stored ex_rate. Other rates are rounded to the
                                        // exchange-rate decimal places set in SysPara.
                                        excRate = 1;
                                    }
                                    else
                                    {
                                        excRate = decimal.Parse(dr["ex_rate"].ToString());
                                    }

                                    objCS.ExRate = Util.gFun.MyRound(excRate, Util.gVar.SysPara.ExchangeRateDP);
                                }
                                else
                                {
                                    objCS.CurrencyID = Util.gVar.PrimaryCurrency.CurrencyID;
                                    objCS.CurrencyCode = Util.gVar.PrimaryCurrency.CurrencyCode;
                                    objCS.CurrencySymbol = Util.gVar.PrimaryCurrency.CurrencySymbol;
                                    objCS.IsPrimary = 1;
                                    objCS.FormatID = Util.gVar.PrimaryCurrency.FormatID;
                                    objCS.ExRate = 1;
                                }
                                col.Add(objCS);
                            }
                        }
                    }

                    // Adds a blank entry at the top with null id and name, so the user can pick no
                    // company.
                    if (blnAddVoidItem)
                    {
                        CSClass objCS = new CSClass();
                        objCS.id = null;
                        objCS.name = null;
                        col.Insert(0, objCS);
                    }

                    cbo.ItemsSource = col;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // The refresh flag is cleared in every case, including errors and the disabled
                // feature, so the caller will not try again until something sets it once more.
                Util.gVar.NeedRefreshSupplier_PI_ExpressCompany = false;
            }
        }

        /// <summary>
        /// Maps each msgId listed in the switch to group 1, 2 or 3, and any other id to -1.
        /// </summary>
        public static int GetDocCateogry(int msgId)
        {
            int intDocCateogry = -1;
            try
            {
                switch (msgId)
                {
                    case 1:
                    case 3:
                    case 6:
                    case 10:
                    case 14:
                    case 250:
                        intDocCateogry = 1;
                        break;
                    case 101:
                    case 105:
                    case 108:
                    case 252:
                        intDocCateogry = 2;
                        break;
                    case 350:
                    case 352:
                    case 354:
                    case 356:
                        intDocCateogry = 3;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return intDocCateogry;
        }

        /// <summary>
        /// True when some filled row's GoodsID parses to intGoodsID. A non-numeric GoodsID throws,
        /// which is caught, and false is returned unless a match came earlier.
        /// </summary>
        public static bool ExistGoodsInCollection(ObservableCollection<GoodsChoseClass> mcolGoodsChose, int intGoodsID)
        {
            bool blnExist = false;
            try
            {
                for (int i = 0; i < mcolGoodsChose.Count; i++)
                {
                    if (mcolGoodsChose[i].GoodsID != null && intGoodsID == int.Parse(mcolGoodsChose[i].GoodsID))
                    {
                        blnExist = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return blnExist;
        }
    }
}
