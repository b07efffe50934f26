/*
 * Brings rows written under older data layouts up to date, one static step per method, all working
 * inside the MySqlTransaction the caller passes in; nothing here commits or rolls back. Most steps
 * first ask MySqlUtil.ExistsAsync whether any row still needs the change and skip their statements
 * when none does. The statements are also written so that rows they fix no longer match their own
 * filters, so running a step again usually finds nothing left to do. A step stops at the first
 * ExecuteNonQueryAsync call that returns a negative value and reports -1, and exceptions are shown
 * in a MessageBox instead of being rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using MySqlConnector;

namespace seltalor.Util
{
    internal partial class DBClass
    {
        /// <summary>
        /// Fills stock_io.poid and stock_io.row_id_of_po_detail for voucher type 12 rows by
        /// matching each pi header's piid and poid to the po_detail row with the same goods_id, and
        /// marks each filled row with is_updated_poid=1 so it is not touched again.
        /// </summary>
        public static async Task<int> UpdateOldDataPOID(MySqlTransaction tran)
        {
            // Starts at 1 so that a run with no pi rows (empty loop, empty strSql) still reports
            // success; after any batch it instead holds that batch's ExecuteNonQueryAsync result.
            int intResult = 1;
            int intCount = 0;
            DataTable dtAllPI;
            try
            {
                    // Only one pending row is needed to decide whether the whole pass must run,
                    // hence the limit 0,1.
                    string strSql = "select row_id from stock_io where voucher_type_id=12 and is_updated_poid=0 limit 0,1";
                    if (await MySqlUtil.ExistsAsync(strSql, tran))
                    {
                    // Only pi rows with poid greater than 0 are read, because a pi row without a
                    // linked po has no po_detail rows to match against.
                    dtAllPI = await MySqlUtil.GetDataTableAsync(" select distinct piid,poid from pi  where poid>0 ", tran);
                    strSql = "";
                    for (int intI = 0; intI < dtAllPI.Rows.Count; intI++)
                    {
                        intCount += 1;
                        // Statements are joined with semicolons into one multi-statement command,
                        // so a separator goes in front of every statement except the first in a
                        // batch.
                        if (strSql.Length > 0)
                        {
                            strSql += ";";
                        }
                        var lngPiid = dtAllPI.Rows[intI]["piid"].ToString();
                        var lngPoid = dtAllPI.Rows[intI]["poid"].ToString();

                        // The is_updated_poid=0 filter keeps rows already linked from being
                        // overwritten, including rows covered by an earlier batch or an earlier
                        // run.
                        strSql += " update stock_io  inner join po_detail on po_detail.goods_id=stock_io.goods_id "
                        + " set stock_io.poid=po_detail.poid,stock_io.row_id_of_po_detail=po_detail.row_id ,stock_io.is_updated_poid=1 "
                        + " where stock_io.voucher_id=" + lngPiid + " and stock_io.voucher_type_id=12 and po_detail.poid=" + lngPoid + " and stock_io.is_updated_poid=0";

                        // Sends the built-up text every 500 statements to keep each command a
                        // bounded size; for example 1,200 pi rows go out as batches of 500 and
                        // 500, and the last 200 are sent after the loop.
                        if (intCount >= 500)
                        {
                            intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                            if (intResult < 0)
                            {
                                return -1;
                            }

                            // Both the counter and the text are cleared so that the next batch
                            // starts with no leading semicolon.
                            intCount = 0;
                            strSql = "";
                        }
                    }//end for

                    // Sends the remaining statements that did not fill a complete batch of 500;
                    // strSql is empty when the row count is an exact multiple of 500.
                    if (strSql.Length > 0)
                    {
                        intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                        if (intResult < 0)
                        {
                            return -1;
                        }
                    }
                }
                else
                {
                    return 1;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Adds print settings rows for msg_id 11, 106 and 16 by copying each owner's layout
        /// settings from msg_id 10, 105 and 10, then gives each new row the sort_id of the row it
        /// was copied from.
        /// </summary>
        public static async Task<int> UpdateOldDataTempalteForReturn(MySqlTransaction tran)
        {
            int intResult = -1;
            bool blnNeedUpdateSortID = false;
            try
            {
                string strSql = "select owner_id from sys_para_print where msg_id=11";

                // The existence check is not per owner: if any owner already has a msg_id 11 row,
                // the insert is skipped for all owners.
                if (!await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    //sales return same to SO
                    strSql = "INSERT INTO sys_para_print(owner_id,msg_id,remark,allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height) "
                       + " select  owner_id,11," + gFun.SngQuote("Sales Return") + ",allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height from sys_para_print "
                       + " where msg_id=10";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                    // Set only when a row was actually inserted, so the sort_id rewrite below does
                    // not run on databases that already have all three messages.
                    blnNeedUpdateSortID = true;
                }

                strSql = "select owner_id from sys_para_print where msg_id=106";

                if (!await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    //purchase return same to PI return
                    strSql = "INSERT INTO sys_para_print(owner_id,msg_id,remark,allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height) "
                       + " select  owner_id,106," + gFun.SngQuote("Purchase Return") + ",allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height from sys_para_print "
                       + " where msg_id=105";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                    blnNeedUpdateSortID = true;
                }

                strSql = "select owner_id from sys_para_print where msg_id=16";

                if (!await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    //delivery note same to SO
                    strSql = "INSERT INTO sys_para_print(owner_id,msg_id,remark,allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height) "
                       + " select  owner_id,16," + gFun.SngQuote("Delivery Note") + ",allow_fix_rows,is_fix_rows,number_of_rows,is_insert_blank_rows,is_autofit_row_height from sys_para_print "
                       + " where msg_id=10";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                    blnNeedUpdateSortID = true;
                }

                if (blnNeedUpdateSortID)
                {
                    // Rewrites sort_id for every row from row_id first, so that the source rows
                    // have sort_id values before those values are copied onto the new rows.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update sys_para_print set sort_id=row_id ", tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }
                    // Gives each msg_id 11 row the sort_id of the same owner's msg_id 10 row. The
                    // new rows then sort with the row they were copied from rather than at the
                    // end.
                    strSql = "update sys_para_print as A  inner join   (select sort_id,owner_id from sys_para_print where msg_id=10) as B "
                       + " on A.owner_id=B.owner_id"
                       + " set A.sort_id=B.sort_id"
                       + " where A.msg_id=11";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Same sort_id copy for msg_id 106, taking the value from that owner's msg_id
                    // 105 row.
                    strSql = "update sys_para_print as A  inner join   (select sort_id,owner_id from sys_para_print where msg_id=105) as B "
                       + " on A.owner_id=B.owner_id"
                       + " set A.sort_id=B.sort_id"
                       + " where A.msg_id=106";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Same sort_id copy for msg_id 16, taking the value from msg_id 10 again, the
                    // same source that msg_id 16 was copied from.
                    strSql = "update sys_para_print as A  inner join   (select sort_id,owner_id from sys_para_print where msg_id=10) as B "
                       + " on A.owner_id=B.owner_id"
                       + " set A.sort_id=B.sort_id"
                       + " where A.msg_id=16";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                // Reached both when inserts ran and when nothing was missing, so either case
                // returns 1.
                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Turns on enabled_settings_m for every user who has enabled_base_data_m but not yet the
        /// settings flag. Once updated, those users no longer match the check on a later run.
        /// </summary>
        public static async Task<int> UpdateOldDataPermission(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                string strSql = "select owner_id from user where enabled_base_data_m=1 and enabled_settings_m=0  limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    strSql = "update user "
                        + " set enabled_settings_m = 1"
                        + " where enabled_base_data_m=1 and enabled_settings_m=0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
        /// <summary>
        /// Rebuilds taxed_price as the undiscounted price for sq_detail, so_detail and stock_io
        /// rows (voucher types 3 and 4) where taxed_price still equals the discounted price.
        /// </summary>
        public static async Task<int> UpdateOldDataSalesTaxedPrice(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // Rows with discount_rate 0 are excluded because the update divides by it, and
                // rows with discount_rate 100 are excluded because dividing by 1 would change
                // nothing.
                string strSql = "select owner_id from sq_detail where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price  limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // The update divides the discounted price by the rate as a fraction:
                    // taxed_disc_price 90 with discount_rate 90 gives 90 / 0.9 = 100. For a
                    // nonzero price the two columns then differ, so the row drops out of the
                    // filter.
                    strSql = "update sq_detail set taxed_price=taxed_disc_price/(discount_rate/100) "
                            + " where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price ";
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if(intResult<0)
                    {
                        return -1;
                    }
                }

                strSql = "select owner_id from so_detail where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price  limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    strSql = "update so_detail set taxed_price=taxed_disc_price/(discount_rate/100) "
                             +" where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price ";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }


                // Only stock_io rows with voucher_type_id 3 or 4 are checked and updated; other
                // voucher types keep their taxed_price.
                strSql = "select owner_id from stock_io where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price "
                            + " and voucher_type_id in (3,4) limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    strSql = "update stock_io set taxed_price=taxed_disc_price/(discount_rate/100) "
                             + " where discount_rate!=100 and discount_rate!=0 and tax_rate>0 and taxed_price=taxed_disc_price "
                             + " and voucher_type_id in (3,4)";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Fills missing dept_id values on internal_stockin and internal_stockout from the employee
        /// in handled_by, then, if either table changed, adjusts role permissions to match.
        /// </summary>
        public static async Task<int> UpdateOldDataInternalStockInOut(MySqlTransaction tran)
        {
            int intResult = -1;

            bool blnNeedUpdate = false;
            try
            {
                // The trigger is dept_id below 0, but the update below also refills rows whose
                // dept_id is 0. Rows at 0 are therefore fixed only when some negative row exists.
                string strSql = "select owner_id from internal_stockin where  dept_id<0 limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // The join requires both row_id and owner_id to match, so an employee of
                    // another owner is never used; rows with no matching employee keep their old
                    // value.
                    strSql = " update internal_stockin "
                                +" inner join employee on employee.row_id=internal_stockin.handled_by and employee.owner_id= internal_stockin.owner_id"
                                +" set internal_stockin.dept_id=employee.dept_id"
                                +" where internal_stockin.dept_id<=0 ";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Any row still negative after the join had no matching employee and is set to
                    // 0. This also stops the check above from firing again on the next run.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update internal_stockin set dept_id=0 "
                                      +" where dept_id<0 ", tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                    blnNeedUpdate = true;
                }//has

                // Same two-step fill for internal_stockout, using the same employee join.
                strSql = "select owner_id from internal_stockout where  dept_id <0 limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    strSql = " update internal_stockout "
                                +" inner join employee on employee.row_id=internal_stockout.handled_by and employee.owner_id= internal_stockout.owner_id"
                                +" set internal_stockout.dept_id=employee.dept_id"
                                +" where internal_stockout.dept_id<=0 ";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update internal_stockout set dept_id=0 "
                                      +" where dept_id<0 ", tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                    blnNeedUpdate = true;
                }//has

                if(blnNeedUpdate)
                {
                    // Clears the details-view permission on roles that can see neither internal
                    // stock-in nor stock-out.
                    intResult= await MySqlUtil.ExecuteNonQueryAsync("update role set internal_stock_in_out_details_view=0"
                                   + " where internal_stockin_view=0 and internal_stockout_view=0  and internal_stock_in_out_details_view=1", tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Copies the four employee permissions onto the dept permissions for every
                    // role, with no filter, overwriting any dept permissions set before.
                    intResult = await MySqlUtil.ExecuteNonQueryAsync("update role set dept_view=employee_view,dept_add=employee_add,dept_edit=employee_edit,dept_delete=employee_delete", tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Fills po_detail.warehouse_id where it is below 0, taking the warehouse of the voucher
        /// type 12 stock_io row linked to that detail row.
        /// </summary>
        public static async Task<int> UpdateOldDataWarehouseID(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                string strSql = "select owner_id from po_detail where warehouse_id<0  limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // The join matches only stock_io rows whose row_id_of_po_detail points at the
                    // detail row. UpdateOldDataPOID sets that column, so stock_io rows it has not
                    // yet linked are not found here.
                    strSql = " update po_detail "
                    + " inner join stock_io on po_detail.owner_id=stock_io.owner_id and po_detail.goods_id=stock_io.goods_id "
                    + "		and stock_io.row_id_of_po_detail=po_detail.row_id"
                    + "		and stock_io.voucher_type_id=12";

                    // Detail rows with no linked stock_io row keep their negative warehouse_id.
                    strSql += " set po_detail.warehouse_id=stock_io.warehouse_id "
                        + " where po_detail.warehouse_id<0";



                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
        /// <summary>
        /// Copies a supplier's payment_terms_id onto its po and pi documents that have none (below
        /// 0), using customer_supplier rows with type 2.
        /// </summary>
        public static async Task<int> UpdateOldDataPaymentTermsIDForPurchase(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // The check looks for any type 2 row with terms set, not for documents still
                // missing terms, so the updates can run even when no document needs them.
                string strSql = "select payment_terms_id from customer_supplier where type=2 and payment_terms_id>0 limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    strSql = " update po "
                    + " inner join customer_supplier on customer_supplier.row_id=po.supplier_id and customer_supplier.type=2"
                    +" set po.payment_terms_id = customer_supplier.payment_terms_id "
                    +" where customer_supplier.payment_terms_id>0 and po.payment_terms_id<0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Same copy for pi. Documents that already have terms of 0 or above are left
                    // alone.
                    strSql = " update pi "
                    + " inner join customer_supplier on customer_supplier.row_id=pi.supplier_id and customer_supplier.type=2"
                    +" set pi.payment_terms_id = customer_supplier.payment_terms_id "
                    +" where customer_supplier.payment_terms_id>0 and pi.payment_terms_id<0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }

        /// <summary>
        /// Makes due_added positive on money_io rows of voucher types 20 and 21 where both paid and
        /// due_added are negative. This step has no existence check and always runs both updates.
        /// </summary>
        public static async Task<int> UpdateOldDataReturnError(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // abs turns due_added -50 into 50, after which the row no longer matches
                // due_added<0 and a repeat run changes nothing.
                intResult = await MySqlUtil.ExecuteNonQueryAsync("update money_io set due_added=abs(due_added)"
                    + "  where voucher_type_id=20 and paid<0 and due_added<0", tran);

                if (intResult < 0)
                {
                    return -1;
                }

                intResult = await MySqlUtil.ExecuteNonQueryAsync("update money_io set due_added=abs(due_added)"
                    + "  where voucher_type_id=21 and paid<0 and due_added<0", tran);

                if (intResult < 0)
                {
                    return -1;
                }
                intResult = 1;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Seeds two delivery status rows for the owner in gVar.gstrOwnerID when that owner has
        /// none yet; other owners are not checked.
        /// </summary>
        public static async Task<int> InsertNewDataShippmentStatus(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // The owner id is inserted into the SQL text as it stands, without quoting, so it
                // has to be numeric text for the statement to parse.
                string strSql = "select owner_id from delivery_status where owner_id=" + gVar.gstrOwnerID + " limit 0,1";
                if (!await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // Both rows go in one multi-row INSERT, so for an owner either both are added
                    // or neither is.
                    strSql = "INSERT INTO delivery_status(owner_id,note) values(" + gVar.gstrOwnerID + "," + gFun.SngQuote("In preparation") + "),(" + gVar.gstrOwnerID + "," + gFun.SngQuote("Shipped") + ")";
                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }
                intResult = 1;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return intResult;
        }
        /// <summary>
        /// Recomputes adjustment on sq, so and sb headers as total_amount_after_discount minus
        /// total_amount. All three updates always run, without an existence check.
        /// </summary>
        public static async Task<int> UpdateOldDataAdjustment(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // Example: total_amount 1000 and total_amount_after_discount 950 give adjustment
                // -50. The where clause skips rows that already hold that value, and rows where
                // any of the three columns is NULL are skipped because the comparison yields NULL.
                intResult = await MySqlUtil.ExecuteNonQueryAsync("update sq set adjustment=total_amount_after_discount-total_amount"
                                               + " where adjustment!=total_amount_after_discount-total_amount", tran);

                if (intResult < 0)
                {
                    return -1;
                }

                intResult = await MySqlUtil.ExecuteNonQueryAsync("update so set adjustment=total_amount_after_discount-total_amount "
                                               + " where adjustment!=total_amount_after_discount-total_amount", tran);

                if (intResult < 0)
                {
                    return -1;
                }

                intResult = await MySqlUtil.ExecuteNonQueryAsync("update sb set adjustment=total_amount_after_discount-total_amount "
                                               + " where adjustment!=total_amount_after_discount-total_amount", tran);

                if (intResult < 0)
                {
                    return -1;
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Links stock_io rows of voucher type 3 to their so_detail row by owner, soid and
        /// goods_id, wherever row_id_of_so_detail is still -1.
        /// </summary>
        public static async Task<int> UpdateOldDataRowIDOfDetail(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                // The check counts a -1 row of any voucher type, while the update only changes
                // type 3 rows with soid of 0 or above. The update may therefore run and change
                // nothing.
                String strSql = "select row_id from stock_io where row_id_of_so_detail=-1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // A stock_io row with no so_detail row of the same owner, soid and goods_id
                    // keeps -1.
                    strSql = " update stock_io "
                    +" inner join  so_detail on  stock_io.owner_id=so_detail.owner_id "
                    +" and stock_io.soid=so_detail.soid "
                    +" and stock_io.goods_id=so_detail.goods_id "
                    +" set stock_io.row_id_of_so_detail=so_detail.row_id "
                    +" where stock_io.row_id_of_so_detail=-1 and stock_io.soid>=0 "
                    +" and stock_io.voucher_type_id =3";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);

                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            return intResult;
        }
        /// <summary>
        /// Moves deposits recorded against sb and pi documents into separate rows with
        /// from_doc_type_id 6, copies each deposit onto the document's deposit_deduction, and then
        /// detaches the original rows from the document.
        /// </summary>
        public static async Task<int> UpdateOldDataDepositeDedection(MySqlTransaction tran)
        {
            int intResult = -1;
            try
            {
                string strSql = "select row_id  from receive_payement_vs_invoice  where from_doc_type_id=23 and sbid>0 limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // Each copy gets rpid -1 and from_doc_type_id 6; because of the new type id,
                    // the later statements, which filter on 23, do not pick up the copies.
                    strSql = " insert into receive_payement_vs_invoice(owner_id,rpid,from_doc_type_id,sbid,currency_id,ex_rate,payment,soid,created_by) "
                                    +" select owner_id,-1,6,sbid,currency_id,ex_rate,payment,soid,created_by from receive_payement_vs_invoice where "
                                    +" from_doc_type_id=23 and sbid>0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Must run before sbid is cleared below, because the join finds the sb
                    // document through that sbid.
                    strSql = " update sb "
                        + " inner join  receive_payement_vs_invoice on  sb.sbid=receive_payement_vs_invoice.sbid "
                        + " set sb.deposit_deduction=receive_payement_vs_invoice.payment "
                        + " where receive_payement_vs_invoice.from_doc_type_id=23"
                        + " and receive_payement_vs_invoice.sbid>0 ";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Setting sbid to -1 detaches the original rows from the document, so the
                    // check above finds nothing on the next run and no second copy is inserted.
                    strSql = " update receive_payement_vs_invoice set sbid=-1"
                        + " where from_doc_type_id=23"
                        + " and sbid>0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }


                // Same three steps for purchases: rows with from_doc_type_id 22 and a piid are
                // copied, pi.deposit_deduction is set, and then piid is cleared.
                strSql = "select row_id  from make_payment_vs_receive_items  where from_doc_type_id=22 and piid>0 limit 0,1";

                if (await MySqlUtil.ExistsAsync(strSql, tran))
                {
                    // The copies take payment_id -1 and from_doc_type_id 6, matching the sales
                    // side above.
                    strSql = " insert into make_payment_vs_receive_items(owner_id,payment_id,from_doc_type_id,piid,currency_id,ex_rate,payment,poid,created_by) "
                        + " select owner_id,-1,6,piid,currency_id,ex_rate,payment,poid,created_by "
                        + " from make_payment_vs_receive_items where "
                        + " from_doc_type_id=22 and piid>0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    strSql = " update pi "
                                + " inner join  make_payment_vs_receive_items on  pi.piid=make_payment_vs_receive_items.piid "
                                + " set pi.deposit_deduction=make_payment_vs_receive_items.payment "
                                + " where make_payment_vs_receive_items.from_doc_type_id=22"
                                + " and make_payment_vs_receive_items.piid>0 ";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }

                    // Clearing piid has to come last, because both the insert and the pi update
                    // above select rows by piid>0.
                    strSql = " update make_payment_vs_receive_items set piid=-1"
                                + " where from_doc_type_id=22"
                                + " and piid>0";

                    intResult = await MySqlUtil.ExecuteNonQueryAsync(strSql, tran);
                    if (intResult < 0)
                    {
                        return -1;
                    }
                }

                intResult = 1;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                intResult = -1;
            }

            return intResult;
        }
        /// <summary>
        /// Reads the server version with select VERSION() and reports whether it is older than 5.7.
        /// The query is sent without a transaction, and an empty or null version string leaves the
        /// result false.
        /// </summary>
        private static async Task<bool> IsMySQLLessThan57()
        {
            bool blnIsLessThan57 = false;
            try
            {
                string strMySql,strVersion, strVer;
                strMySql = "select VERSION()";
                strVersion = await MySqlUtil.GetSingleValueAsync(strMySql);
                if(strVersion !=null && strVersion.Length>0)
                {
                    // The major and minor parts are compared with 5.7. A non-numeric part
                    // leaves the result false.
                    string[] arrVer = strVersion.Split('.');
                    // For example, "5.6.51-log" splits into 5 and 6, which gives true. "8.0.33"
                    // gives false, and so does "10.4.12-MariaDB", because its major part 10 is
                    // above 5.
                    strVer = arrVer[0];
                    if(arrVer.Length > 1 && gFun.IsInt(strVer) && gFun.IsInt(arrVer[1]))
                    {
                        int intMajor = int.Parse(strVer);
                        if (intMajor < 5 || (intMajor == 5 && int.Parse(arrVer[1]) < 7))
                        {
                            blnIsLessThan57 = true;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // On an error the message is shown and the method returns whatever blnIsLessThan57
                // holds at that point, false unless it was already set.
                MessageBox.Show(ex.Message);
            }

            return blnIsLessThan57;
        }
    }
}
