/*
 * Fills WPF combo boxes and data-grid columns from the database, fixed lists and system settings,
 * works out a goods item's latest purchase price, totals a DataTable column into a TextBlock, and
 * loads or seeds per-owner print settings. Database work goes through MySqlUtil or a
 * MySqlConnection/MySqlDataReader, and the results are bound as ItemsSource or copied into static
 * gVar state (gcolPrintParas, dtblSalespersons, dtblActiveSalespersons) that later calls reuse.
 * Settings come from gVar.SysPara, the local ini object gVar.giniLocal and language texts from
 * gFun.ReadTextFromLanguage. Print settings must go through LoadSysParaPrint: it reads the owner's
 * rows and, only when none come back, inserts a default set and reads again. Each method with a
 * body catches its own exceptions and shows the message in a MessageBox instead of rethrowing, so
 * callers see only a default or partial result.
 */
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    internal partial class sysFun
    {
        /// <summary>
        /// Returns the purchase price rounded to PriceDP as a string, or null when no non-zero
        /// price is found. The goods table is tried first (small-unit or big-unit column). If that
        /// gives empty or zero, the newest purchase voucher row in stock_io for the same goods and
        /// unit is used. For example, a goods price of 0 and a latest purchase price of 12.5
        /// returns "12.5", while zero in both places returns null.
        /// </summary>
        public static async Task<string> GetLatestPurchasePrice(string strGoodsID, string strUnitID, bool blnIsSmallUnit)
        {
            string strPurchasePrice = null;
            decimal decPurchasePrice = 0;
            bool blnNeedCheckPI = false;
            string sql;

            try
            {
                sql = "select purchase_price,purchase_price_big_unit,unit_conversion_rate from goods where goods_id=@goods_id";

                // One open connection serves both the goods lookup and the stock_io fallback,
                // which is why the fallback query takes conn.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // 查询商品资料表中的最新进价
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (blnIsSmallUnit)
                                {
                                    // A NULL column reaches decimal.Parse as an empty string and
                                    // throws; the catch shows the message and the finally block
                                    // turns the still-zero price into null.
                                    strPurchasePrice =
                                        gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()), gVar.SysPara.PriceDP)
                                            .ToString();
                                }
                                else
                                {
                                    strPurchasePrice =
                                        gFun.MyRound(decimal.Parse(dr["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();

                                    // 大单位进价为空时，需要计算大单位进价
                                    if (strPurchasePrice == null || strPurchasePrice.Length <= 0)
                                    {
                                        // The big-unit price is the conversion rate times the
                                        // small-unit price, each rounded first. For example, rate
                                        // 12 and small price 2.50 give 30.00.
                                        decimal decRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()),
                                            gVar.SysPara.ConversationRateDP);
                                        decimal decSmallPrice = gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()),
                                            gVar.SysPara.PriceDP);

                                        strPurchasePrice = gFun.MyRound(decRate * decSmallPrice, gVar.SysPara.PriceDP)
                                            .ToString();
                                    }
                                }
                            }
                        }
                    }

                    // No goods row, an empty string or a zero value all send the lookup on to the
                    // purchase vouchers.
                    if (strPurchasePrice == null || strPurchasePrice.Length <= 0)
                    {
                        blnNeedCheckPI = true;
                    }
                    else
                    {
                        // Parsing back to decimal lets "0", "0.00" and similar strings all count
                        // as zero.
                        decPurchasePrice = gFun.MyRound(decimal.Parse(strPurchasePrice), gVar.SysPara.PriceDP);

                        if (decPurchasePrice == 0)
                        {
                            blnNeedCheckPI = true;
                        }
                    }

                    if (blnNeedCheckPI)
                    {
                        // 如果商品资料表中的进价为空或等于零，查询入库单中最新的含税入库价
                        sql = "select price_after_discount from stock_io where goods_id=@goods_id"
                                    + " and unit_id=@unit_id"
                                    + " and voucher_type_id=" + ((int)gVar.VoucherType.Purchase).ToString()
                                    + " order by voucher_date desc  limit 0,1 ";

                        // The voucher type is built into the SQL text from the Purchase enum
                        // value, and "order by voucher_date desc limit 0,1" keeps only the newest
                        // purchase row for this goods and unit.
                        strPurchasePrice = await MySqlUtil.GetSingleValueAsync(sql, null, conn,
                            new MySqlParameter("@goods_id", strGoodsID), new MySqlParameter("@unit_id", strUnitID));
                        if (strPurchasePrice == null || strPurchasePrice.Length <= 0)
                        {
                            decPurchasePrice = 0;
                        }
                        else
                        {
                            decPurchasePrice = gFun.MyRound(decimal.Parse(strPurchasePrice), gVar.SysPara.PriceDP);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs after success and after a caught exception alike, so the returned string
                // always comes from decPurchasePrice: zero becomes null, anything else becomes its
                // decimal ToString.
                if (decPurchasePrice == 0)
                {
                    strPurchasePrice = null;
                }
                else
                {
                    strPurchasePrice = decPurchasePrice.ToString();
                }
            }

            return strPurchasePrice;
        }

        /// <summary>
        /// Treats the five grid columns starting at intStartIndex as goods user-defined fields 1 to
        /// 5, in that order. An enabled field is shown with its configured header and a disabled
        /// one is collapsed. For example, a start index of 7 updates columns 7 through 11. The grid
        /// needs at least intStartIndex + 5 columns; otherwise the out-of-range index is caught
        /// after the earlier columns have already been changed.
        /// </summary>
        public static void UpdateUDFTitle(DataGrid grd, int intStartIndex)
        {
            try
            {
                if (gVar.SysPara.EnabledGoodsUDF1)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    // The header is set only when the column is shown, so a collapsed column keeps
                    // whatever header it had before.
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName1;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                // Moves to the next column so each UDF setting maps to exactly one consecutive
                // column.
                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF2)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName2;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF3)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName3;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF4)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName4;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                }

                intStartIndex++;

                if (gVar.SysPara.EnabledGoodsUDF5)
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Visible;
                    grd.Columns[intStartIndex].Header = gVar.SysPara.GoodsUDFName5;
                }
                else
                {
                    grd.Columns[intStartIndex].Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        public static void SetSaveButtonContent(Button obtn, int intOpType)
        {
        }

        /// <summary>
        /// Adds up strFiledName over every row, rounds with gFun.MyRound to AmountDP for amounts or
        /// QtyDP for quantities, and writes the result to txt. An empty table shows 0 with that
        /// many decimals. A NULL or non-numeric cell makes decimal.Parse throw, and txt then keeps
        /// its old text.
        /// </summary>
        public static void SummaryAmount(DataTable dataTable, string strFiledName, TextBlock txt, bool blnIsAmount = true)
        {
            decimal decTotal = 0;

            try
            {
                string strValue;
                int intDecimal;
                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    strValue = dataTable.Rows[i][strFiledName].ToString();
                    decTotal = decTotal + decimal.Parse(strValue);
                }

                if (blnIsAmount)
                {
                    intDecimal = gVar.SysPara.AmountDP;
                }
                else
                {
                    intDecimal = gVar.SysPara.QtyDP;
                }

                // The same decimal count is used for rounding and for display, so the text never
                // shows more places than were kept.
                decTotal = gFun.MyRound(decTotal, intDecimal);
                // With 2 decimals the format string becomes "{0:N2}", which prints a total such as
                // 1234.5 as 1,234.50 using the current culture's group and decimal separators.
                txt.Text = string.Format("{0:N" + intDecimal.ToString() + "}", decTotal);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Binds the owner's brands, ordered by name, as a DataView whose columns are brand_id and
        /// brand_name; the owner id is bound as a parameter.
        /// </summary>
        public static async Task cboLoadBrand(ComboBox cbo)
        {
            try
            {
                string sql = "select brand_id,brand_name from brand where owner_id=@owner_id order by brand_name ";

                // The two nulls pass no extra options to GetDataTableAsync, and gVar.gstrOwnerID
                // supplies the owner id.
                DataTable dt = await MySqlUtil.GetDataTableAsync(sql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                cbo.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the unit query for the current owner, sorted by unit name, and hands the loading
        /// to cboLoadFromDB.
        /// </summary>
        public static async Task cboLoadUnit(ComboBox cbo)
        {
            try
            {
                string sql = "select unit_id,unit_name from unit where owner_id=" + gVar.gstrOwnerID + " order by unit_name";
                await sysFun.cboLoadFromDB(cbo, sql, true);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds eleven four-digit years, newest first. If the current year is Y, the items run Y,
        /// Y-1, ... down to Y-10.
        /// </summary>
        public static void cboLoadYearAccountPeriod(ComboBox cbo)
        {
            try
            {
                int intYearBegin = DateTime.Now.Year - 10;
                int intYear = DateTime.Now.Year;
                // Items are appended without clearing, so calling this twice on the same combo box
                // lists each year twice.
                for (int i = intYear; i >= intYearBegin; i--)
                {
                    cbo.Items.Add(string.Format("{0:D4}", i));
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds the month numbers 1 to 12 as unpadded strings and does not clear first, so repeated
        /// calls add duplicates.
        /// </summary>
        public static void cboLoadMoth(ComboBox cbo)
        {
            try
            {
                for (int intI = 1; intI <= 12; intI++)
                {
                    cbo.Items.Add(intI.ToString());
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the items with three localized status texts and selects intDefaultIndex, which
        /// defaults to the second entry.
        /// </summary>
        public static void cboLoadGoodsStatus(ComboBox cbo, int intDefaultIndex = 1)
        {
            try
            {
                cbo.Items.Clear();
                cbo.Items.Add(gFun.ReadTextFromLanguage("10058"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10059"));
                cbo.Items.Add(gFun.ReadTextFromLanguage("10060"));
                cbo.SelectedIndex = intDefaultIndex;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds an in-memory table of eleven (field_id, field_name) rows with localized names and
        /// binds its view to the combo box. The rows are added in the order ids 1 to 10 and then id
        /// 0.
        /// </summary>
        public static void cboLoadField(ComboBox cbo, int intDefaultIndex = 0)
        {
            int intI;
            string strText = null;

            try
            {
                DataTable dataTable = new DataTable();
                // field_id is an Int16 column; the int literals assigned below are converted when
                // stored in the row.
                dataTable.Columns.Add(new DataColumn("field_id", typeof(Int16)));
                dataTable.Columns.Add(new DataColumn("field_name", typeof(string)));

                // WPF does not allow ItemsSource to be set while Items holds entries, so the list
                // is cleared before the table is bound.
                cbo.Items.Clear();

                for (intI = 1; intI <= 11; intI++)
                {
                    DataRow dataRow = dataTable.NewRow();

                    switch (intI)
                    {
                        case 1:
                            dataRow["field_id"] = 1;
                            strText = gFun.ReadTextFromLanguage("10675");
                            break;
                        case 2:
                            dataRow["field_id"] = 2;
                            strText = gFun.ReadTextFromLanguage("10676");
                            break;
                        case 3:
                            dataRow["field_id"] = 3;
                            strText = gFun.ReadTextFromLanguage("10677");
                            break;
                        case 4:
                            dataRow["field_id"] = 4;
                            strText = gFun.ReadTextFromLanguage("10678");
                            break;
                        case 5:
                            dataRow["field_id"] = 5;
                            strText = gFun.ReadTextFromLanguage("10679");
                            break;
                        case 6:
                            dataRow["field_id"] = 6;
                            strText = gFun.ReadTextFromLanguage("10680");
                            break;
                        case 7:
                            dataRow["field_id"] = 7;
                            strText = gFun.ReadTextFromLanguage("10681");
                            break;
                        case 8:
                            dataRow["field_id"] = 8;
                            strText = gFun.ReadTextFromLanguage("10682");
                            break;
                        case 9:
                            dataRow["field_id"] = 9;
                            strText = gFun.ReadTextFromLanguage("10683");
                            break;
                        case 10:
                            dataRow["field_id"] = 10;
                            strText = gFun.ReadTextFromLanguage("10684");
                            break;
                        case 11:
                            // The eleventh entry carries id 0 rather than 11, so a caller reading
                            // the selected value gets 0 for it although it is listed last.
                            dataRow["field_id"] = 0;
                            strText = gFun.ReadTextFromLanguage("10685");
                            break;
                        default:
                            dataRow["field_id"] = -1;
                            strText = null;
                            break;
                    }

                    dataRow["field_name"] = strText;
                    dataTable.Rows.Add(dataRow);
                }

                cbo.ItemsSource = dataTable.DefaultView;

                // Only an index below the row count (11) is applied; a larger one leaves the combo
                // box with its previous selection.
                if (intDefaultIndex < dataTable.Rows.Count)
                {
                    cbo.SelectedIndex = intDefaultIndex;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Offers page sizes as IDTextClass items whose id and text are the same number. 10 is
        /// always present, and each of 20, 50, 100, 200, 500, 1000, 1500 and 2000 is added only
        /// when intMaxRowsNumber is at least that value. The default maximum of 500 therefore gives
        /// 10, 20, 50, 100, 200, 500.
        /// </summary>
        public static void cboLoadPaging(ComboBox cbo, string strDefaultValue = "10", int intMaxRowsNumber = 500)
        {
            try
            {
                List<IDTextClass> lst = new List<IDTextClass>();

                IDTextClass item;

                item = new IDTextClass();
                item.id = "10";
                item.text = "10";
                lst.Add(item);

                // The checks run in ascending order, so the list stays sorted and its last element
                // is always the largest allowed size.
                if (intMaxRowsNumber >= 20)
                {
                    item = new IDTextClass();
                    item.id = "20";
                    item.text = "20";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 50)
                {
                    item = new IDTextClass();
                    item.id = "50";
                    item.text = "50";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 100)
                {
                    item = new IDTextClass();
                    item.id = "100";
                    item.text = "100";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 200)
                {
                    item = new IDTextClass();
                    item.id = "200";
                    item.text = "200";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 500)
                {
                    item = new IDTextClass();
                    item.id = "500";
                    item.text = "500";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 1000)
                {
                    item = new IDTextClass();
                    item.id = "1000";
                    item.text = "1000";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 1500)
                {
                    item = new IDTextClass();
                    item.id = "1500";
                    item.text = "1500";
                    lst.Add(item);
                }

                if (intMaxRowsNumber >= 2000)
                {
                    item = new IDTextClass();
                    item.id = "2000";
                    item.text = "2000";
                    lst.Add(item);
                }

                cbo.ItemsSource = lst;

                // A numeric default is capped at the largest listed size. For example, "1000" with
                // a maximum of 500 selects 500. An empty, null or non-integer default selects the
                // first item, 10.
                if (strDefaultValue != null && strDefaultValue.Length > 0 && gFun.IsInt(strDefaultValue))
                {
                    int tmpDefaultValueId = int.Parse(strDefaultValue);
                    if (tmpDefaultValueId > int.Parse(lst[lst.Count - 1].id))
                    {
                        tmpDefaultValueId = int.Parse(lst[lst.Count - 1].id);
                    }

                    // SelectedValue is given an int while the item ids are strings; the match
                    // depends on how the caller has set SelectedValuePath.
                    cbo.SelectedValue = tmpDefaultValueId;
                }
                else
                {
                    cbo.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows a tax-inclusive choice only when the document category has tax switched on. Sales
        /// needs both EnabledSalesTax and EnabledSalesTaxedPrice, and purchase needs
        /// EnabledPurchaseTax. Any other category always hides the control.
        /// </summary>
        public static void InitcboIsTaxInclusive(ComboBox cbo, int intDocType)
        {
            List<IDTextClass> lst = new List<IDTextClass>();

            // 0 means the price excludes tax and 1 means it includes tax, matching the ids of the
            // two items added below; the value is raised to 1 only by the per-category
            // tax-inclusive setting.
            int intSelectedIndex = 0;
            bool blnIsVisible = false;

            try
            {
                if (intDocType == (int)gVar.enumDocCategory.SALES)
                {
                    if (gVar.SysPara.EnabledSalesTax && gVar.SysPara.EnabledSalesTaxedPrice) // 开启了税金，并且开启了销售(报价单)价格输入框含税
                    {
                        blnIsVisible = true;

                        if (gVar.SysPara.IsSalesPriceTaxInclusive) // 报价单价格含税
                        {
                            intSelectedIndex = 1;  // 含税
                        }
                    }
                }
                else if (intDocType == (int)gVar.enumDocCategory.PURCHASE)
                {
                    if (gVar.SysPara.EnabledPurchaseTax)
                    {
                        blnIsVisible = true;

                        if (gVar.SysPara.IsPurchasePriceTaxInclusive) // 含税价
                        {
                            intSelectedIndex = 1;
                        }
                    }
                }

                if (blnIsVisible)
                {
                    cbo.Visibility = System.Windows.Visibility.Visible;

                    // The item ids "0" and "1" line up with intSelectedIndex, so the configured
                    // default is selected through SelectedValue rather than by position.
                    lst.Add(new IDTextClass { id = "0", text = gFun.ReadTextFromLanguage("10572") });
                    lst.Add(new IDTextClass { id = "1", text = gFun.ReadTextFromLanguage("10571") });

                    cbo.ItemsSource = lst;
                    cbo.SelectedValue = intSelectedIndex;

                }
                else
                {
                    // A hidden control keeps its earlier ItemsSource and selection; only its
                    // visibility changes.
                    cbo.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks up the display text of a price level in gVar.lstPriceType by comparing each string
        /// id with intID.ToString(). The first match wins, and the method returns "" when nothing
        /// matches or the lookup fails. For example, 3 matches the id "3" but not "03".
        /// </summary>
        public static string GetPriceLevelText(int intID)
        {
            string strRlt = "";

            try
            {
                for (int intI = 0; intI < gVar.lstPriceType.Count; intI++)
                {
                    if (gVar.lstPriceType[intI].id != null && (gVar.lstPriceType[intI]).id.Equals(intID.ToString()))
                    {
                        strRlt = gVar.lstPriceType[intI].text;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strRlt;
        }

        /// <summary>
        /// Seeds the default print settings for the current owner in a single multi-row INSERT. The
        /// columns are owner_id, msg_id, allow_fix_rows, is_fix_rows, number_of_rows,
        /// is_insert_blank_rows, is_autofit_row_height and remark. Row counts for some document
        /// types come from the local ini file. Returns true when at least one row was inserted and
        /// then records that in the ini file.
        /// </summary>
        private static async Task<bool> InsertSysParaPrint()
        {
            bool success = false;
            try
            {
                string sql = "insert into sys_para_print (owner_id,msg_id,allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height,remark) values ";
                sql = sql + "(@owner_id," + ((int)MsgId.Quotation).ToString() + ",1,0,16,0,1,'Quotation')";
                sql = sql + ",(@owner_id," + ((int)MsgId.SalesOrder).ToString() + ",1,0,16,0,1,'sales order')";
                sql = sql + ",(@owner_id," + ((int)MsgId.CashSale).ToString() + ",1,0,16,0,1,'invoice')";
                // Reads the per-page row count stored under the BillOfSale id; 0 means unset, so
                // the "sb" key is tried next with 16 as its default. When neither key exists the
                // count is 16.
                int intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.BillOfSale).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", "sb", 16);
                }

                int intIsUseBlankRowWhenPrint = 0;
                intIsUseBlankRowWhenPrint = gVar.giniLocal.ReadInt("use_blank_row", ((int)MsgId.BillOfSale).ToString(), 0);

                // For this document type the fixed row count and the blank-row flag come from the
                // ini file, while the other documents use literal values.
                sql = sql + ",(@owner_id," + ((int)MsgId.BillOfSale).ToString()
                    + ",1,1," + intRows.ToString() + "," + intIsUseBlankRowWhenPrint.ToString() + ",1,'bill of sale')";
                // The receipt row stores 0 in every flag column, so fixed rows are neither allowed
                // nor used for it.
                sql = sql + ",(@owner_id," + ((int)MsgId.Receipt).ToString() + ",0,0"
                    + ",0,0,0,'sales receipts')";


                // The sales-return row reads the same BillOfSale keys again, so it gets the same
                // row count and blank-row flag as the bill of sale.
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.BillOfSale).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", "sb", 16);
                }

                intIsUseBlankRowWhenPrint = gVar.giniLocal.ReadInt("use_blank_row", ((int)MsgId.BillOfSale).ToString(), 0);

                sql = sql + ",(@owner_id," + ((int)MsgId.SaleReturn).ToString() + ",1,1," + intRows.ToString() + "," + intIsUseBlankRowWhenPrint.ToString() + ",1,'Sales Return')";

                // Picking reads its own key twice, with default 0 and then 16; the second read
                // only changes the result when the key is absent. A stored 0 stays 0.
                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.Picking).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.Picking).ToString(), 16);
                }
                sql = sql + ",(@owner_id," + ((int)MsgId.Picking).ToString() + ",1,1," + intRows.ToString() + ",0,1,'picking')";

                sql = sql + ",(@owner_id," + ((int)MsgId.PurchaseOrder).ToString() + ",1,0,0,0,1,'PO')";
                sql = sql + ",(@owner_id," + ((int)MsgId.WarehouseReceipt).ToString() + ",1,0,16,0,1,'Receive items')";
                sql = sql + ",(@owner_id," + ((int)MsgId.PurchaseReturn).ToString() + ",1,0,16,0,1,'Purchase Return')";
                sql = sql + ",(@owner_id," + ((int)MsgId.ReceivePayment).ToString() + ",1,0,0,0,1,'receive payment')";
                sql = sql + ",(@owner_id," + ((int)MsgId.MakePayment).ToString() + ",1,0,0,0,1,'make payment')";

                sql = sql + ",(@owner_id," + ((int)MsgId.CustomerStatement).ToString() + ",0,0,0,0,1,'customer statement')";
                sql = sql + ",(@owner_id," + ((int)MsgId.SupplierStatement).ToString() + ",0,0,0,0,1,'supplier statement')";

                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.EmployeeReturnsGoods).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.EmployeeReturnsGoods).ToString(), 16);
                }
                sql = sql + ",(@owner_id," + ((int)MsgId.EmployeeReturnsGoods).ToString() + ",1,1," + intRows.ToString() + ",0,1,'Internal Stock In')";

                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.GoodsRequisition).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.GoodsRequisition).ToString(), 16);
                }
                sql = sql + ",(@owner_id," + ((int)MsgId.GoodsRequisition).ToString() + ",1,1," + intRows.ToString() + ",0,1,'Internal Stock Out')";

                intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.InventoryTransfer).ToString(), 0);
                if (intRows == 0)
                {
                    intRows = gVar.giniLocal.ReadInt("print_rows_of_goods_each_page", ((int)MsgId.InventoryTransfer).ToString(), 16);
                }
                sql = sql + ",(@owner_id," + ((int)MsgId.InventoryTransfer).ToString() + ",1,1," + intRows.ToString() + ",0,1,'inventory transfter')";


                // Only owner_id is bound as a parameter; every other value is an integer or fixed
                // text written straight into the statement.
                int i = await MySqlUtil.ExecuteNonQueryAsync(sql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                // Success means the database reported affected rows; a failed statement lands in
                // the catch and leaves success false.
                success = (i > 0);

                if (success)
                {
                    // The flag is written per owner id, and only after a successful insert.
                    gVar.giniLocal.WriteInt("ALREADY_INSERT_SYS_PARA_PRINT", gVar.gstrOwnerID, 1);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Order of calls: read the owner's rows, and if none were loaded insert the defaults and
        /// read again. If the insert reports failure, gcolPrintParas stays empty.
        /// LoadPrintParaFromDB catches its own errors, so a failed read also leaves the collection
        /// empty and leads to an insert attempt.
        /// </summary>
        public static async Task LoadSysParaPrint()
        {
            try
            {
                await LoadPrintParaFromDB();
                if (gVar.gcolPrintParas.Count <= 0)
                {
                    bool success = await InsertSysParaPrint();
                    if (!success)
                    {
                        return;
                    }
                    await LoadPrintParaFromDB();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds gVar.gcolPrintParas from sys_para_print for the current owner, giving each row
        /// a 1-based SN in sort order. Some message ids are always or conditionally left out of the
        /// query.
        /// </summary>
        private static async Task LoadPrintParaFromDB()
        {
            int intI = 0;
            string sql;

            try
            {
                // Clearing first keeps a reload from duplicating entries. If a read fails partway,
                // the rows read before the error stay in the collection.
                gVar.gcolPrintParas.Clear();
                // Receive-payment and make-payment rows are always excluded, even though
                // InsertSysParaPrint seeds them.
                sql = "select  * from sys_para_print where owner_id=@owner_id"
                    + " and msg_id!=" + ((int)MsgId.ReceivePayment).ToString()
                    + " and msg_id!=" + ((int)MsgId.MakePayment).ToString();

                // The picking row is dropped when there is no license, when the license does not
                // allow pickup, or when picking is turned off in the system settings.
                if (gVar.gLicense == null || gVar.gLicense.CanUsePickup == 0 || !gVar.SysPara.EnabledPicking)
                {
                    sql = sql + " and  msg_id!= " + ((int)MsgId.Picking).ToString();
                }
                // The cash-sale row is only listed when gblnIsInstalledInternationalSW is true.
                if (!gVar.gblnIsInstalledInternationalSW)
                {
                    sql = sql + " and  msg_id!= " + ((int)MsgId.CashSale).ToString();
                }

                // SN below follows this order, sort_id first and then row_id.
                sql = sql + " order by sort_id asc,row_id asc ";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                intI = intI + 1;

                                PrintParaClass rec = new PrintParaClass();
                                rec.RowID = int.Parse(dr["row_id"].ToString());
                                // SN is a running position in the result set, not a database
                                // column, so it changes whenever the filters above drop rows.
                                rec.SN = intI;
                                rec.MsgID = int.Parse(dr["msg_id"].ToString());
                                rec.DocTypeName = GetDocTypeNameByMsgID(rec.MsgID);
                                rec.AllowFixRows = int.Parse(dr["allow_fix_rows"].ToString());
                                rec.IsFixRows = int.Parse(dr["is_fix_rows"].ToString());

                                // NumberOfRowsOrginal always keeps the stored count, while
                                // NumberOfRows below is filled only when fixed rows are both
                                // allowed and switched on. For example, allow 1, fixed 0 and 16
                                // rows give NumberOfRows "" and NumberOfRowsOrginal 16.
                                rec.NumberOfRowsOrginal = int.Parse(dr["number_of_rows"].ToString());

                                if (rec.AllowFixRows == 1)
                                {
                                    if (rec.IsFixRows == 1)
                                    {
                                        rec.NumberOfRows = dr["number_of_rows"].ToString();
                                        rec.IsInsertBlankRows = int.Parse(dr["is_insert_blank_rows"].ToString());
                                    }
                                    else
                                    {
                                        // Without fixed rows the blank-row flag is forced to 0,
                                        // whatever the table holds.
                                        rec.NumberOfRows = "";
                                        rec.IsInsertBlankRows = 0;
                                    }
                                }
                                else
                                {
                                    rec.NumberOfRows = "";
                                    rec.IsInsertBlankRows = 0;
                                }

                                rec.IsAutoFitRowHeight = int.Parse(dr["is_autofit_row_height"].ToString());

                                gVar.gcolPrintParas.Add(rec);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps two cached tables in gVar: every salesperson, and only those on the job. Each
        /// starts with an empty row that gives a blank choice. Both are rebuilt when blnRefershData
        /// is set or the cache is missing or empty, and otherwise reused across calls and combo
        /// boxes.
        /// </summary>
        public static async Task cboLoadSalespersons(int msgId, ComboBox cbo, int intOpType, bool blnRefershData = false)
        {
            string strOldValue = null;
            try
            {
                if (blnRefershData || gVar.dtblSalespersons == null || gVar.dtblSalespersons.Rows.Count <= 0)
                {
                    if (gVar.dtblSalespersons != null)
                    {
                        gVar.dtblSalespersons = null;
                    }

                    if (gVar.dtblActiveSalespersons != null)
                    {
                        gVar.dtblActiveSalespersons = null;
                    }

                    // The current selection is captured only on the reload path. When the cache is
                    // reused, strOldValue stays null and the selection is replaced by the saved
                    // default below.
                    if (cbo.SelectedValue != null)
                    {
                        strOldValue = cbo.SelectedValue.ToString();
                    }

                    // Builds the display name as fullname followed by the code in brackets when
                    // code is not NULL. For example, fullname X and code S01 give "X (S01)", and a
                    // NULL code gives just "X". Employees on the job sort first.
                    string strSql = "select row_id as user_id,concat_ws('',fullname,if(isnull(code),'',concat_ws('',' (',code,')') )) as fullname ,dept_id,on_job "
                        + " from employee  "
                        + " where owner_id=@owner_id and is_salesperson=1 " //  ==1 表示是销售员
                        + " order by on_job desc,fullname asc ";

                    gVar.dtblSalespersons = await MySqlUtil.GetDataTableAsync(strSql, null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));

                    DataRow dr = gVar.dtblSalespersons.NewRow();
                    // The blank row goes in at index 0, which is why the copy loop below starts at
                    // 1.
                    gVar.dtblSalespersons.Rows.InsertAt(dr, 0);

                    // Clone copies only the schema, so dtblActiveSalespersons starts empty and
                    // ImportRow then copies the qualifying rows into it.
                    gVar.dtblActiveSalespersons = gVar.dtblSalespersons.Clone();
                    for (int i = 1; i < gVar.dtblSalespersons.Rows.Count; i++)
                    {
                        DataRow row = gVar.dtblSalespersons.Rows[i];

                        // A NULL on_job counts as not on the job, so that person appears only in
                        // the full list.
                        if (row["on_job"] != System.DBNull.Value && System.Convert.ToInt32(row["on_job"]) != 0)
                        {
                            gVar.dtblActiveSalespersons.ImportRow(row);
                        }
                    }

                    // The active list gets its own blank first row, matching the full list.
                    DataRow drAll = gVar.dtblActiveSalespersons.NewRow();
                    gVar.dtblActiveSalespersons.Rows.InsertAt(drAll, 0);
                }

                // View and edit operations bind the full list, which also holds people no longer
                // on the job; any other operation type binds only on-job rows.
                if (intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY || intOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    cbo.ItemsSource = gVar.dtblSalespersons.DefaultView;
                }
                else
                {
                    cbo.ItemsSource = gVar.dtblActiveSalespersons.DefaultView;
                }


                if (strOldValue != null)
                {
                    cbo.SelectedValue = strOldValue;
                }
                else
                {
                    // With no earlier selection, the default comes from the per-document setting
                    // read by ReadIniByMsgIDAndUser under the key SALESMAN.
                    cbo.SelectedValue = ReadIniByMsgIDAndUser(msgId, "SALESMAN");
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
