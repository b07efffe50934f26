/*
 * Edits the opening stock of one goods item, one row per warehouse and, when batch tracking
 * applies, per batch, kept in the goods_initial table. InitAsync must run after construction: it
 * reads the item header, applies user permissions, decides whether batches apply, and then fills
 * the static list mlstInitial that the grid binds to. Removing a row only flags it invisible, and
 * new rows carry RowID -1. On save, SaveData uses one transaction to insert new rows, update
 * existing ones and delete flagged ones. It then writes the totals back to the goods table, and
 * the window reloads the list from the database.
 */
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class GoodsInitialWindow : Window
    {
        /// <summary>
        /// Goods key set by InitAsync and reused by SaveData and by the reload after a save.
        /// </summary>
        string mstrGoodsID;
        /// <summary>
        /// Name of the goods' small unit, from the join on small_unit_id; stays null when the goods
        /// row is not found, and is copied onto each row as UnitName.
        /// </summary>
        string mstrSmallUnitName;
        /// <summary>
        /// 1 only when both the system batch option and the goods' enabled_batch_no column are on,
        /// otherwise 0; it drives batch column visibility, batch validation and whether batch_id is
        /// written.
        /// </summary>
        int mintEnableBatchNo;
        /// <summary>
        /// Static, so every instance of this window shares the same list; LoadInitialDataFromDB
        /// clears and refills it, and the grid's ItemsSource points at it.
        /// </summary>
        static ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// Quantity and amount totals as last loaded or saved; SaveData compares the new totals
        /// with these to decide whether cost data must be flagged for recalculation.
        /// </summary>
        decimal mdecOldTotalQTY;
        decimal mdecOldTotalAmount;

        /// <summary>
        /// Positions in grdInitialStock.Columns; they must match the column order declared for the
        /// grid, since Permission and SetVisible address columns only by these numbers.
        /// </summary>
        int INDEX_BATCH_NO = 3;
        int INDEX_EXPIRATION_DATE = 4;
        int INDEX_UNIT_COST = 7;
        int INDEX_AMOUNT = 8;

        public GoodsInitialWindow()
        {
            InitializeComponent();
        }

        public async Task InitAsync(string strGoodsID)
        {
            try
            {
                mstrGoodsID = strGoodsID;
                // Reset before the query so values from an earlier call do not survive when no
                // goods row matches the id.
                mstrSmallUnitName = null;
                mintEnableBatchNo = 0;
                // Permission runs before the rows load, so cost columns and the save button are
                // already set when data appears.
                Permission();
                InitCtrls();
                string sql;
                sql = "select goods_code,goods_name,model,spec,unit.unit_name ,brand.brand_name,enabled_batch_no ,initial_qty,initial_amount from goods " +
                  " inner join unit on unit.unit_id=goods.small_unit_id " +
                  " left join brand on brand.brand_id=goods.brand_id " +
                  " where goods_id=@goods_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                // Stored totals are rounded to the configured quantity and amount
                                // decimals through MyRound before they serve as the comparison
                                // baseline.
                                mdecOldTotalQTY = gFun.MyRound(decimal.Parse(dr["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                                mdecOldTotalAmount = gFun.MyRound(decimal.Parse(dr["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                                txtGoodsCode.Text = dr["goods_code"].ToString();
                                txtBrand.Text = dr["brand_name"].ToString();
                                txtGoodsName.Text = dr["goods_name"].ToString();
                                txtModel.Text = dr["model"].ToString();
                                txtSpec.Text = dr["spec"].ToString();
                                mstrSmallUnitName = dr["unit_name"].ToString();
                                // Both the system switch and the per-goods column must be on;
                                // either one off leaves mintEnableBatchNo at 0.
                                if (gVar.SysPara.EnabledBatchNo && int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                                    mintEnableBatchNo = 1;
                            }
                        }
                    }//using cmd
                }//using conn
                // Column visibility depends on the batch flag read above, so this must follow the
                // query.
                SetVisible(mintEnableBatchNo);
                // true asks for one blank row when the goods has no stored opening stock, so the
                // user has a row to type into.
                await LoadInitialDataFromDB(strGoodsID, mstrSmallUnitName, true);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        void InitCtrls()
        {
            try
            {
                txtCurrencyCode.Text = gVar.PrimaryCurrency.CurrencyCode;
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Cost and amount columns and the same-cost checkbox are shown only to admins or users
        /// with ViewCost; the save button only to admins or users with GoodsEdit.
        /// </summary>
        void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.ViewCost == 1)
                {
                    grdInitialStock.Columns[INDEX_UNIT_COST].Visibility = Visibility.Visible;
                    grdInitialStock.Columns[INDEX_AMOUNT].Visibility = Visibility.Visible;
                    chkSameCost.Visibility = Visibility.Visible;
                }
                else
                {
                    grdInitialStock.Columns[INDEX_UNIT_COST].Visibility = Visibility.Collapsed;
                    grdInitialStock.Columns[INDEX_AMOUNT].Visibility = Visibility.Collapsed;
                    chkSameCost.Visibility = Visibility.Collapsed;
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Soft removal: the row stays in the list with IsVisible false, so that SaveData can still
        /// see its RowID and delete the stored record; only the first row with the given SN is
        /// flagged.
        /// </summary>
        void RemoveData(int intSN)
        {
            try
            {
                for (int intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (mlstInitial[intI].SN == intSN)
                    {
                        mlstInitial[intI].IsVisible = false;
                        break;
                    }
                }//for
                // Renumbers the rows that remain, e.g. with SN 1, 2 and 3 and SN 2 removed, rows
                // SN 1 and SN 3 get RowNo 1 and 2.
                UpdateRowNo();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Gives visible rows consecutive RowNo values from 1 in list order; hidden rows keep
        /// whatever RowNo they had.
        /// </summary>
        void UpdateRowNo()
        {
            int intI;
            int intRowNo = 0;
            try
            {
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (mlstInitial[intI].IsVisible)
                    {
                        intRowNo += 1;
                        mlstInitial[intI].RowNo = intRowNo;
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Maps a sequence number held as text to the row number the user sees; returns 0 when no
        /// row has that SN, and int.Parse throws on non-numeric text.
        /// </summary>
        int GetRowNoFromSN(string strSN)
        {
            int intI;
            int intRowNo = 0;
            for (intI = 0; intI < mlstInitial.Count; intI++)
            {
                if (mlstInitial[intI].SN == int.Parse(strSN))
                {
                    intRowNo = mlstInitial[intI].RowNo;
                    break;
                }
            }
            return intRowNo;
        }

        private void imgRemove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The image's Tag holds the row's SN; the confirmation text shows the displayed
                // row number rather than the SN.
                string strSN = (sender as Image).Tag.ToString();
                if (strSN == null)
                    return;
                if (MessageBox.Show(gFun.ReadTextFromLanguage("10694") + "\n" + gFun.ReadTextFromLanguage("30089") +
                    GetRowNoFromSN(strSN).ToString(), "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    RemoveData(int.Parse(strSN));
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Checks only visible rows and stops at the first failure with a message: every row needs
        /// a warehouse, and a batch number is required when batches apply to this goods.
        /// </summary>
        bool ValidateData()
        {
            for (int intI = 0; intI < mlstInitial.Count; intI++)
            {
                InitialClass initialClass = mlstInitial[intI];
                if (initialClass.IsVisible)
                {
                    if (initialClass.WarehouseID == null)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30052") + "\n" + gFun.ReadTextFromLanguage("30089") + initialClass.SN.ToString());
                        return false;
                    }
                    if (mintEnableBatchNo == 1 && (string.IsNullOrEmpty(initialClass.BatchNo) ))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10691") + "\n" + gFun.ReadTextFromLanguage("30089") + (intI + 1).ToString());
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs inside the caller's transaction and returns false on any failed step, which makes
        /// btnSave_Click roll back. Visible rows are inserted (RowID -1) or updated. Hidden rows
        /// that exist in the database are deleted. Hidden rows never saved are skipped. The goods
        /// header totals are then rewritten.
        /// </summary>
        async Task<bool> SaveData(MySqlTransaction tran)
        {
            string sql;
            string strBatchNo;
            string strBatchID = null;
            decimal decTotalQTY = 0;
            string strInitialQty;
            string strUnitCost;
            string strAmount;
            decimal decTotalAmount = 0;
            decimal decUnitCost;
            bool success = false;
            try
            {
                for (int intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (mlstInitial[intI].IsVisible)
                    {
                        if (mintEnableBatchNo == 1)
                        {
                            strBatchNo = mlstInitial[intI].BatchNo;
                            string strExpDate;
                            if (gVar.SysPara.EnabledExpirationDate)
                            {
                                strExpDate = gFun.FormatDate(mlstInitial[intI].ExpirationDate);
                            }
                            else
                                strExpDate = "";
                            // Resolves or creates the batch record for this goods and batch number
                            // in the same transaction; a null id ends the save with false.
                            strBatchID = await sysFun.GetOrCreateBatchId(tran, mstrGoodsID, strBatchNo, true, strExpDate, mlstInitial[intI].DisplayedExpirationDate);
                            if (strBatchID == null)
                                return false;
                        }
                        else
                        {
                            // With batches off, the SQL built below never mentions @batch_id, so
                            // this value is bound but not used by the statement.
                            strBatchNo = "";
                            strBatchID = "-1";
                        }
                        // Empty quantity, cost or amount fields are stored as 0; present values
                        // pass through StandardSQLNumber first.
                        if (mlstInitial[intI].InitialQty == null)
                            strInitialQty = "0";
                        else
                            strInitialQty = gFun.StandardSQLNumber(mlstInitial[intI].InitialQty);
                        if (mlstInitial[intI].UnitCost == null)
                            strUnitCost = "0";
                        else
                            strUnitCost = gFun.StandardSQLNumber(mlstInitial[intI].UnitCost);
                        if (mlstInitial[intI].Amount == null)
                            strAmount = "0";
                        else
                            strAmount = gFun.StandardSQLNumber(mlstInitial[intI].Amount);

                        // One parameter set serves both the insert and the update; each statement
                        // uses only the names it mentions.
                        MySqlParameter[] rowParameters = new MySqlParameter[]
                        {
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                            new MySqlParameter("@goods_id", mstrGoodsID),
                            new MySqlParameter("@warehouse_id", mlstInitial[intI].WarehouseID),
                            new MySqlParameter("@initial_qty", strInitialQty),
                            new MySqlParameter("@initial_unit_cost", strUnitCost),
                            new MySqlParameter("@initial_amount", strAmount),
                            new MySqlParameter("@batch_id", strBatchID),
                            new MySqlParameter("@row_id", mlstInitial[intI].RowID)
                        };

                        if (mlstInitial[intI].RowID == -1)
                        {
                            // initial_qty_small_unit receives the same value as initial_qty, since
                            // quantities here are entered in the small unit shown in the row.
                            sql = "insert into goods_initial(owner_id,goods_id,warehouse_id,initial_qty,initial_qty_small_unit,initial_unit_cost,initial_amount";
                            if (mintEnableBatchNo == 1)
                                sql += ",batch_id";
                            sql += ") values(@owner_id,@goods_id,@warehouse_id,@initial_qty,@initial_qty,@initial_unit_cost,@initial_amount";
                            if (mintEnableBatchNo == 1)
                                sql += ",@batch_id";
                            sql += ")";
                        }
                        else
                        {
                            sql = "update goods_initial set " +
                                " warehouse_id=@warehouse_id," +
                                " initial_qty=@initial_qty," +
                                " initial_qty_small_unit=@initial_qty," +
                                " initial_unit_cost=@initial_unit_cost," +
                                " initial_amount=@initial_amount";
                            if (mintEnableBatchNo == 1)
                                sql += ",batch_id=@batch_id";
                            // The update is limited by owner, row id and goods id together, so a
                            // row_id is matched only within this owner and goods.
                            sql += " where owner_id=@owner_id and row_id=@row_id and goods_id=@goods_id";
                        }
                        // A negative result from ExecuteNonQueryAsync is treated as failure and
                        // aborts the save.
                        if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, rowParameters) < 0)
                            return false;

                        // decimal.Parse with its default number style accepts group separators of
                        // the current culture, so amounts formatted by Thousands, such as
                        // 1,234.50, still add up.
                        if (mlstInitial[intI].InitialQty != null)
                            decTotalQTY += decimal.Parse(mlstInitial[intI].InitialQty);
                        if (mlstInitial[intI].Amount != null)
                            decTotalAmount += decimal.Parse(mlstInitial[intI].Amount);
                    }
                    else
                    {
                        if (mlstInitial[intI].RowID != -1)
                        {
                            sql = "delete from goods_initial  where owner_id=@owner_id and goods_id=@goods_id and row_id=@row_id";
                            if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@goods_id", mstrGoodsID),
                                new MySqlParameter("@row_id", mlstInitial[intI].RowID)) < 0)
                                return false;
                        }
                    }
                }//for

                // Average unit cost for the header, e.g. total quantity 10 and total amount 250
                // give 25; a zero total quantity gives 0 instead of dividing by zero.
                if (decTotalQTY != 0)
                    decUnitCost = decTotalAmount / decTotalQTY;
                else
                    decUnitCost = 0;
                //store into goods table
                sql = "update goods set " +
                    "	initial_qty=@initial_qty" +
                    ",initial_unit_cost=@initial_unit_cost" +
                    ",initial_amount=@initial_amount" +
                    " where goods_id=@goods_id";
                if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null,
                    new MySqlParameter("@initial_qty", gFun.StandardSQLNumber(decTotalQTY.ToString())),
                    new MySqlParameter("@initial_unit_cost", gFun.StandardSQLNumber(decUnitCost.ToString())),
                    new MySqlParameter("@initial_amount", gFun.StandardSQLNumber(decTotalAmount.ToString())),
                    new MySqlParameter("@goods_id", mstrGoodsID)) < 0)
                    return false;

                // Cost flags are updated only when the total quantity or amount differs from the
                // baseline; the goods id is passed as a one-item parenthesised list.
                if (decTotalAmount != mdecOldTotalAmount || decTotalQTY != mdecOldTotalQTY)
                {
                    string strGoodsList = "(" + mstrGoodsID + ")";
                    if (!await CostClass.UpdateFlagWhenChangeInitialData(tran, strGoodsList))
                        return false;
                }

                success = true;
                // The baseline moves to the saved totals, so a later save from the same window
                // compares against these values.
                mdecOldTotalQTY = decTotalQTY;
                mdecOldTotalAmount = decTotalAmount;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return success;
        }

        /// <summary>
        /// Validates first, then saves in one transaction: it commits when SaveData returns true
        /// and rolls back otherwise. An exception rolls back and is rethrown to the outer catch,
        /// which shows its message. The finally block reloads and notifies only after a successful
        /// save.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            try
            {
                if (!ValidateData())
                    return;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            success = await SaveData(tran);
                            if (success)
                                await tran.CommitAsync();
                            else
                                await tran.RollbackAsync();
                        }
                        catch
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }//using
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            finally
            {
                if (success)
                {
                    // Reloading renumbers SN from 1, drops rows flagged as removed and gives newly
                    // inserted rows their database RowID, so a second save updates them instead of
                    // inserting them again; false means no blank row is added.
                    await LoadInitialDataFromDB(mstrGoodsID, mstrSmallUnitName, false);
                    // Sets the gVar refresh flags for goods and both inventory views after the
                    // save.
                    gVar.NeedRefreshGoods_Goods = true;
                    gVar.NeedRefresh_InventoryReport = true;
                    gVar.NeedRefresh_InventoryDetail = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
        }

        /// <summary>
        /// Hides the batch and expiration columns first, then shows the batch column only when
        /// batches apply, and the expiration column only if expiration dates are also enabled.
        /// </summary>
        void SetVisible(int intEnableBatchNo)
        {
            try
            {
                grdInitialStock.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Collapsed;
                grdInitialStock.Columns[INDEX_EXPIRATION_DATE].Visibility = System.Windows.Visibility.Collapsed;

                if (gVar.SysPara.EnabledBatchNo && intEnableBatchNo == 1)
                {
                    grdInitialStock.Columns[INDEX_BATCH_NO].Visibility = System.Windows.Visibility.Visible;
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        grdInitialStock.Columns[INDEX_EXPIRATION_DATE].Visibility = System.Windows.Visibility.Visible;
                    }
                }//if
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Rebuilds mlstInitial from goods_initial in row_id order, numbering SN and RowNo from 1.
        /// Batch and expiration columns are selected and read only when their system options are
        /// on, so the reader never asks for a column absent from the query. The remove button and
        /// add image follow the edit permission.
        /// </summary>
        async Task LoadInitialDataFromDB(string strGoodsID, string strSmallUnitName, bool blnNeedAddNewRowIfEmpty)
        {
            int intI = 0;
            bool blnIsVisibleRemoveBtn = true;
            string sql;
            try
            {
                mlstInitial.Clear();
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsEdit == 1)
                {
                    blnIsVisibleRemoveBtn = true;
                    imgNewRow.Visibility = Visibility.Visible;
                }
                else
                {
                    blnIsVisibleRemoveBtn = false;
                    imgNewRow.Visibility = Visibility.Collapsed;
                }
                sql = "select goods_initial.*,warehouse.warehouse_name ";
                if (gVar.SysPara.EnabledBatchNo)
                {
                    sql += ",goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledExpirationDate)
                    {
                        sql += ",goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                    }
                }

                sql+=" from goods_initial " +
                  " left join warehouse on warehouse.warehouse_id=goods_initial.warehouse_id " +
                  " left join goods_batch_no on goods_batch_no.batch_id=goods_initial.batch_id " +
                  " where goods_initial.goods_id=@goods_id" +
                  " order by goods_initial.row_id asc";
                intI = 0;
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                intI += 1;
                                InitialClass initialClass = new InitialClass();
                                initialClass.SN = intI;
                                initialClass.RowNo = intI;
                                initialClass.RowID = int.Parse(dr["row_id"].ToString());
                                initialClass.IsVisible = true;
                                initialClass.WarehouseID = dr["warehouse_id"].ToString();
                                initialClass.WarehouseName = dr["warehouse_name"].ToString();
                                if (gVar.SysPara.EnabledBatchNo)
                                {
                                    initialClass.BatchNo = dr["batch_no"].ToString();
                                    if (gVar.SysPara.EnabledExpirationDate)
                                    {
                                        // A null expiration date leaves ExpirationDate unset on
                                        // the row instead of failing the conversion.
                                        if (!(dr["expiration_date"] is DBNull))
                                            initialClass.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                                        initialClass.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                                    }
                                }
                                // Values are shown formatted by Thousands with the configured
                                // decimals; the text handlers and SaveData parse these strings
                                // back.
                                initialClass.InitialQty = gFun.Thousands(decimal.Parse(dr["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                                initialClass.UnitCost = gFun.Thousands(decimal.Parse(dr["initial_unit_cost"].ToString()), gVar.SysPara.UnitCostDP);
                                initialClass.Amount = gFun.Thousands(decimal.Parse(dr["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                                initialClass.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                                initialClass.PrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;

                                if (strSmallUnitName != null)
                                    initialClass.UnitName = strSmallUnitName;
                                initialClass.IsVisibleRemoveBtn = blnIsVisibleRemoveBtn;
                                mlstInitial.Add(initialClass);
                            }
                        }
                    }//using cmd
                }//using conn
                // Adds a blank row with SN 1 only when nothing was stored and the caller asked for
                // it: InitAsync passes true, the reload after saving passes false.
                if (mlstInitial.Count <= 0 & blnNeedAddNewRowIfEmpty)
                {
                    NewRow(1);
                }
                // Clearing ItemsSource before assigning the same list again makes the grid rebind
                // to it.
                grdInitialStock.ItemsSource = null;
                grdInitialStock.ItemsSource = mlstInitial; 
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Recomputes amounts when a unit cost changes; the text box Tag holds the row SN. With
        /// chkSameCost checked, every row that has a quantity, hidden rows included, gets this cost
        /// and amount = rounded quantity × cost, e.g. 3 × 2.5 = 7.5, formatted to AmountDP.
        /// Otherwise only the row with this SN gets a new amount.
        /// </summary>
        private void txtUnitCost_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI = 0;
            try
            {
                TextBox db = sender as TextBox;
                string strUnitCost = db.Text.Trim().ToString();
                if (strUnitCost.Length <= 0)
                    return;
                // Invalid text makes decimal.Parse throw, which the catch shows as a message;
                // empty text returns early.
                decimal decUnitCost = gFun.MyRound(decimal.Parse(strUnitCost), gVar.SysPara.UnitCostDP);
                string strSN = db.Tag.ToString();
                decimal decAmount;
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (chkSameCost.IsChecked == true)//same for all warehouse
                    {
                        if (mlstInitial[intI].InitialQty != null)
                        {
                            decAmount = gFun.MyRound(decimal.Parse(mlstInitial[intI].InitialQty), gVar.SysPara.QtyDP) * decUnitCost;
                            mlstInitial[intI].UnitCost = decUnitCost.ToString();//为防数据丢失精度，此处不使用格式化变量
                            mlstInitial[intI].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP); ;
                        }
                    }
                    else//for current warehouse
                    {
                        if (int.Parse(strSN) == mlstInitial[intI].SN)
                        {
                            if (mlstInitial[intI].InitialQty == null)
                            {
                                // A row without a quantity has no amount to recompute, so the loop
                                // stops here.
                                break;
                            }
                            decAmount = gFun.MyRound(decimal.Parse(mlstInitial[intI].InitialQty), gVar.SysPara.QtyDP) * decUnitCost;
                            mlstInitial[intI].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                            break;
                        }
                    }

                }//for
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        private void txtUnitCost_KeyDown(object sender, KeyEventArgs e)
        {
            // The result of AllowTextBoxDecimal is assigned to Handled; true stops the key from
            // reaching the box, and the decimals allowed follow UnitCostDP.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.UnitCostDP, false);
        }

        private void txtQty_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP, false);
        }

        /// <summary>
        /// Recomputes one row's amount as typed quantity × that row's stored unit cost, e.g. 4 ×
        /// 1.25 = 5, formatted to AmountDP. It returns early on empty or non-decimal text and stops
        /// when the row has no cost.
        /// </summary>
        private void txtQty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int intI = 0;
            try
            {
                TextBox db = sender as TextBox;
                string strQty = db.Text.Trim().ToString();
                if (strQty.Length <= 0)
                    return;
                if (!gFun.IsDecimal(strQty))
                {
                    return;
                }
                decimal decQty = decimal.Parse(strQty);
                string strSN = db.Tag.ToString();
                decimal decUnitCost;
                decimal decAmount;
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (int.Parse(strSN) == mlstInitial[intI].SN)
                    {
                        if (mlstInitial[intI].UnitCost == null)
                        {
                            break;
                        }
                        decUnitCost = decimal.Parse(mlstInitial[intI].UnitCost);
                        decAmount = decQty * decUnitCost;
                        mlstInitial[intI].Amount = gFun.Thousands(decAmount, gVar.SysPara.AmountDP);
                        break;
                    }
                }//for
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Group separators are shown when a box loses focus and removed on focus by the handlers
        /// below, so that the user edits plain digits.
        /// </summary>
        private void txtQty_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.QtyDP);
        }

        private void txtUnitCost_LostFocus(object sender, RoutedEventArgs e)
        {
            gFun.ShowNumberGroupSeparatorOnTextBox(sender, gVar.SysPara.UnitCostDP);
        }

        private void txtQty_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        private void txtUnitCost_GotFocus(object sender, RoutedEventArgs e)
        {
            gFun.RemoveNumberGroupSeparatorOnTextBox(sender);
        }

        /// <summary>
        /// Hands the picker and the shared list to sysFun, which updates the row's displayed
        /// expiration text.
        /// </summary>
        private void dateExpiration_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            sysFun.UpdateDisplayedExpirationToLstInitial(sender as DatePicker, mlstInitial);
        }

        /// <summary>
        /// On Enter, when GS1 DataBar Expanded Composite input is enabled, the typed text is parsed
        /// as a GS1 barcode. On success the box keeps only the batch number, and the row whose SN
        /// is in Tag gets the parsed expiration date; unparsed text is left as typed.
        /// </summary>
        private void txtBatchNo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && gVar.SysPara.enabledGs1DatabarExpandedComposite)
            {
                string strBarcode = (sender as TextBox).Text.Trim();
                if (strBarcode.Length <= 0)
                    return;
                GS1Class gs1Class = sysFun.ParseGS1(strBarcode);
                if (gs1Class != null)
                {
                    //为了保存数据后再不按回车键保存时，保持原始输入的值
                    (sender as TextBox).Text = gs1Class.BatchNo;

                    int intTag = int.Parse((sender as TextBox).Tag.ToString());
                    sysFun.UpdateExpirationDate(mlstInitial, intTag, gs1Class);
                }
            }
        }

        /// <summary>
        /// Adds an editable row: RowID -1 makes SaveData insert it, and the null warehouse makes
        /// ValidateData reject it until one is chosen; rows are renumbered afterwards.
        /// </summary>
        private void NewRow(int intSN)
        {
            try
            {
                InitialClass initialClass = new InitialClass();
                initialClass.SN = intSN;
                initialClass.RowID = -1;
                initialClass.IsVisible = true;
                initialClass.UnitName = mstrSmallUnitName;
                initialClass.WarehouseID = null;
                initialClass.WarehouseName = null;
                initialClass.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                initialClass.PrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                initialClass.IsVisibleRemoveBtn = true;
                mlstInitial.Add(initialClass);
                UpdateRowNo();
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The new SN is one more than the last row's SN, and rows flagged as removed stay in the
        /// list, so SNs stay unique: with SNs 1, 2 and 3 and SN 2 removed, the new row gets 4.
        /// </summary>
        private void imgAdd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                int intSN;
                if (mlstInitial.Count > 0)
                    intSN = mlstInitial[mlstInitial.Count - 1].SN + 1;
                else
                    intSN = 1;
                NewRow(intSN);
                // Scrolls the grid to the row just appended at the end of the list.
                sysFun.DatagridScrollIntoRow(grdInitialStock, mlstInitial.Count - 1, false);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Returns true as soon as one row is not flagged as removed, and false for an empty list
        /// or when every row is removed.
        /// </summary>
        bool ExistVisibleRows()
        {
            int intI;
            bool blnResult = false;
            try
            {
                for (intI = 0; intI < mlstInitial.Count; intI++)
                {
                    if (mlstInitial[intI].IsVisible == true)
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return blnResult;
        }
    }
}
