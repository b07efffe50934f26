/*
 * Assigns barcodes in bulk to the current owner's goods that have none. The window shows how many
 * goods lack a barcode and previews the next code. Each code is a four-digit prefix (the current
 * year from gFun.GetCurYear, or a stored fixed prefix) followed by the stored max_number plus one,
 * padded to nine digits. Generating reloads the stored parameters, reads the existing barcodes and
 * the goods rows without one, and runs updates in batches of up to 500 inside one transaction,
 * skipping codes already in use. On success it also records the new maximum and prefix choice in
 * max_barcode, so the next run continues from there.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class BarcodeGen : Window
    {
        public BarcodeGen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call after construction and before showing the window. The wait cursor covers the whole
        /// load and is cleared in finally; any error is shown as a message.
        /// </summary>
        public async Task InitAsync()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                await InitCtrls();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Counts this owner's goods whose barcode is NULL or empty and puts the count in
        /// txtTotalNonExistent; on error the message is shown and the text is left as it was.
        /// </summary>
        private async Task GetTotalNonExistent()
        {
            string strSql;

            try
            {
                strSql = "select count(goods_id) from goods where owner_id=" + gVar.gstrOwnerID +
                    " and (barcode is null or length(barcode)=0)";
                txtTotalNonExistent.Text = await MySqlUtil.GetSingleValueAsync(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Order matters: the parameters must be loaded before the radio button is chosen and
        /// before GetNextBarcode reads max_number.
        /// </summary>
        private async Task InitCtrls()
        {
            try
            {
                await GetTotalNonExistent();
                await sysFun.LoadBarcodeParameters();
                // prefix_type 0 selects year mode; any other stored value selects fixed mode.
                if (gVar.BarcodePara.prefix_type == 0)
                {
                    rdoYear.IsChecked = true;
                }
                else
                {
                    rdoFix.IsChecked = true;
                }
                // Setting IsChecked raises Checked only when the value changes, so the prefix is
                // filled here explicitly in case that radio button was already checked.
                HandlePrefixType();
                txtNextBarcode.Text = GetNextBarcode();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Preview only; nothing is reserved. Example: prefix "8800" and max_number 41 give
        /// "8800000000042". The format only pads, so counters above 999999999 produce more than
        /// nine digits.
        /// </summary>
        private string GetNextBarcode()
        {
            return txtPrefix.Text + (gVar.BarcodePara.max_number + 1).ToString("000000000");
        }
        /// <summary>
        /// Year mode fills the prefix with the current year and locks the box; fixed mode loads the
        /// stored fixed_prefix and allows editing. Setting Text raises txtPrefix_TextChanged, which
        /// refreshes the preview.
        /// </summary>
        private void HandlePrefixType()
        {
            try
            {
                if (rdoYear.IsChecked == true)
                {
                    txtPrefix.Text = gFun.GetCurYear();
                    txtPrefix.IsEnabled = false;
                }
                else
                {
                    txtPrefix.Text = gVar.BarcodePara.fixed_prefix;
                    txtPrefix.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Returns the IDs of goods with no barcode, ordered by goods_code, so codes are handed out
        /// in that order. On error it shows the message and returns null.
        /// </summary>
        private async Task<DataTable> GetDataTableOfNonExistent()
        {
            DataTable dt = null;
            string strSql;

            try
            {
                strSql = "select distinct goods_id from goods where owner_id=" +
                    gVar.gstrOwnerID + " and (barcode is null or length(barcode)=0)" +
                    " order by goods_code asc";
                dt = await MySqlUtil.GetDataTableAsync(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Returns null on error, and btnGen_Click stops when it sees null.
        /// </summary>
        private async Task<DataTable> GetDataTableOfExistingBarcode()
        {
            DataTable dt = null;
            string strSql;

            try
            {
                strSql = "select distinct goods_id,barcode from goods where owner_id=" +
                    gVar.gstrOwnerID + " and (length(barcode)>0)" +
                    " order by barcode asc";
                dt = await MySqlUtil.GetDataTableAsync(strSql);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Linear scan with an exact, case-sensitive string match; returns false for an empty table
        /// or on error. It runs once per candidate code, so the cost grows with existing codes
        /// times generated codes.
        /// </summary>
        private bool ExistBarcode(string strBarcode, DataTable dtExist)
        {
            int intI;
            bool blnResult = false;

            try
            {
                for (intI = 0; intI < dtExist.Rows.Count; intI++)
                {
                    if (strBarcode.Equals(dtExist.Rows[intI]["barcode"].ToString()))
                    {
                        blnResult = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnResult;
        }
        private async void btnGen_Click(object sender, RoutedEventArgs e)
        {
            bool blnResult = false;
            bool blnFailed = false;
            bool blnExists;
            string strWhere;
            int intI;
            DataTable dtExist;
            DataTable dtNonExistent;
            int intTotalResult;
            int intBatch;
            int intBatchResult;
            string strSql;
            string strSqlBatch;
            int intMax;
            string strBarcode;
            int intPrefixType;
            string strPrefix;

            // The button is disabled and the wait cursor set for the whole run, and finally
            // restores both, so the handler cannot start again while it is awaiting.
            try
            {
                ((Button)sender).IsEnabled = false;
                Mouse.OverrideCursor = Cursors.Wait;
                intTotalResult = 0;
                intBatch = 0;
                strSqlBatch = "";

                // The stored prefix type uses the same encoding InitCtrls reads: 0 for year, 1 for
                // fixed.
                if (rdoYear.IsChecked == true)
                {
                    intPrefixType = 0;
                }
                else
                {
                    intPrefixType = 1;
                }
                strPrefix = txtPrefix.Text;
                // The prefix must be exactly four characters and pass gFun.IsInt, which makes a
                // full barcode 13 characters while the counter stays within nine digits.
                if (strPrefix.Length != 4 || !gFun.IsInt(strPrefix))
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11672"));
                    return;
                }
                // Reloaded right before use, so the counter starts from the value stored now, not
                // from when the window opened.
                await sysFun.LoadBarcodeParameters();
                intMax = gVar.BarcodePara.max_number;
                dtExist = await GetDataTableOfExistingBarcode();
                if (dtExist == null)
                {
                    return;
                }
                dtNonExistent = await GetDataTableOfNonExistent();
                if (dtNonExistent.Rows.Count == 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("11671"));
                    return;
                }
                // All barcode updates and the max_barcode write share one connection and
                // transaction, so either the codes and the new maximum are committed together or
                // none are.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            intBatch = 0;
                            for (intI = 0; intI < dtNonExistent.Rows.Count; intI++)
                            {
                                intBatch += 1;
                                // Statements are joined with semicolons and sent as one
                                // multi-statement command per batch.
                                if (strSqlBatch.Length > 0)
                                {
                                    strSqlBatch += ";";
                                }

                                // Advances the counter until the candidate is not among the
                                // existing barcodes. Example: max 41 with 8800000000042 already
                                // taken tries 42, then uses 43. Skipped numbers stay consumed.
                                do
                                {
                                    intMax += 1;
                                    strBarcode = strPrefix + intMax.ToString("000000000");
                                } while (ExistBarcode(strBarcode, dtExist) == true);

                                strSqlBatch = strSqlBatch + "update goods set barcode=" +
                                       gFun.SngQuote(strBarcode) + " where goods_id=" +
                                       dtNonExistent.Rows[intI]["goods_id"].ToString() +
                                       " and owner_id=" + gVar.gstrOwnerID;
                                // Every 500 statements the batch is executed and cleared. A
                                // negative result marks failure and stops the loop, which leads to
                                // a rollback.
                                if (intBatch >= 500)
                                {
                                    intBatchResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran);
                                    if (intBatchResult < 0)
                                    {
                                        blnFailed = true;
                                        break;
                                    }
                                    intTotalResult += intBatchResult;
                                    intBatch = 0;
                                    strSqlBatch = "";
                                }
                            }
                            // Sends the remaining statements, fewer than 500, left over after the
                            // loop.
                            if (!blnFailed && strSqlBatch.Length > 0)
                            {
                                intBatchResult = await MySqlUtil.ExecuteNonQueryAsync(strSqlBatch, tran);
                                if (intBatchResult < 0)
                                {
                                    blnFailed = true;
                                }
                                else
                                {
                                    intTotalResult += intBatchResult;
                                }
                            }
                            // max_barcode is written only when the affected-row total equals the
                            // number of goods fetched. If the totals differ and no batch returned
                            // a negative result, the barcode updates still commit, and max_barcode
                            // keeps its old value.
                            if (!blnFailed && intTotalResult == dtNonExistent.Rows.Count)
                            {
                                strWhere = " where owner_id=" + gVar.gstrOwnerID;
                                strSql = "select owner_id from max_barcode" + strWhere;
                                // Decides between updating the owner's existing max_barcode row
                                // and inserting a new one.
                                blnExists = await MySqlUtil.ExistsAsync(strSql);
                                if (blnExists)
                                {
                                    strSql = "update max_barcode set " +
                                        "max_number=" + intMax.ToString() +
                                        ",prefix_type=" + intPrefixType.ToString();
                                    // fixed_prefix is written only in fixed mode; year mode leaves
                                    // any stored fixed prefix unchanged.
                                    if (intPrefixType == 1)
                                    {
                                        strSql += ",fixed_prefix=" + gFun.SngQuote(strPrefix);
                                    }
                                    strSql += strWhere;
                                }
                                else
                                {
                                    strSql = "insert into max_barcode(" +
                                        "owner_id,max_number,prefix_type";
                                    if (intPrefixType == 1)
                                    {
                                        strSql += ",fixed_prefix";
                                    }
                                    strSql += ") values(" +
                                        gVar.gstrOwnerID + "," +
                                        intMax.ToString() + "," +
                                        intPrefixType.ToString();
                                    if (intPrefixType == 1)
                                    {
                                        strSql += "," + gFun.SngQuote(strPrefix);
                                    }
                                    strSql += ")";
                                }
                                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran) < 0)
                                {
                                    blnFailed = true;
                                }
                            }

                            blnResult = !blnFailed;
                            if (blnResult)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch
                        {
                            // Any exception rolls back and is rethrown to the outer catch, which
                            // shows the message.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }

                // After a commit: flag the goods list for refresh, recount, and reload the
                // parameters so the preview follows the new maximum. The reported count is the
                // number of rows fetched for update.
                if (blnResult)
                {
                    gVar.NeedRefreshGoods_Goods = true;
                    await GetTotalNonExistent();
                    await sysFun.LoadBarcodeParameters();
                    txtNextBarcode.Text = GetNextBarcode();
                    MessageBox.Show(gFun.ReadTextFromLanguage("11673") + dtNonExistent.Rows.Count.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Checked can fire while InitializeComponent is still building the window, before
        /// txtPrefix is assigned, hence the null check.
        /// </summary>
        private void rdoYear_Checked(object sender, RoutedEventArgs e)
        {
            if (txtPrefix == null)
            {
                return;
            }
            HandlePrefixType();
        }

        private void rdoFix_Checked(object sender, RoutedEventArgs e)
        {
            if (txtPrefix == null)
            {
                return;
            }
            HandlePrefixType();
        }

        /// <summary>
        /// Keeps the preview in step with typing. The guard skips updates before the parameters are
        /// loaded or before txtNextBarcode exists during initialization.
        /// </summary>
        private void txtPrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (gVar.BarcodePara != null && txtNextBarcode != null)
            {
                txtNextBarcode.Text = GetNextBarcode();
            }
        }

        /// <summary>
        /// When gFun.AllowTextBoxDecimal returns true the key is marked handled, which keeps it out
        /// of the box.
        /// </summary>
        private void txtPrefix_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, 0, false); 
        }
    }
}
