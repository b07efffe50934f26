/*
 * Fills the role-editing form from one row of the role table. LoadRole takes a role id, runs a
 * parameterized query on an open connection from MySqlUtil and, if a row comes back, copies the
 * name, the description and each permission column into its checkbox. Permission columns hold
 * integers, and only the exact value 1 checks a box. Some flags also drive layout: module master
 * flags show or collapse whole panels, summary-view flags show export boxes, and view_cost gates
 * the supplier statement boxes. Global settings in gVar and the current visibility of two panels
 * decide whether some columns are read at all.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using seltalor.Util;
using MySqlConnector;
using System.Windows.Media;

namespace seltalor.Settings
{
    /// <summary>
    /// UserRoleEdit.xaml 的交互逻辑
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        /// <summary>
        /// Loads the role whose role_id equals strRoleID into the form's controls. It awaits the
        /// connection, the reader and the first row, then sets WPF control properties directly. WPF
        /// controls throw InvalidOperationException when touched from another thread, so the awaits
        /// must resume on the UI thread; no await here uses ConfigureAwait. If no row matches, no
        /// control is touched and the form keeps what it showed before. Errors are caught and
        /// shown, not rethrown, so a caller awaiting this task sees it complete normally even when
        /// loading stopped part way.
        /// </summary>
        private async Task LoadRole(string strRoleID)
        {
            int intCount = 0;
            string sql;
            // One try covers everything from opening the connection to the last checkbox. A
            // failure at any column ends the whole fill there. Controls set before that point keep
            // their new values, and controls after it keep whatever they held before the call.
            try
            {

                // select * returns every column of the role row. The code below reads columns by
                // name, so column order in the table does not matter. Each named column must
                // exist, though, or the reader's indexer throws IndexOutOfRangeException, which
                // ends up in the catch at the bottom.
                sql = "select * from role where role_id=@role_id";

                // The nested using blocks dispose the reader, then the command, then the
                // connection. This also happens when an exception propagates: those disposals run
                // before the catch body, so the connection is released before the error message
                // box appears.
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // CommandTimeout is measured in seconds. The query may run for up to 100
                        // seconds before the driver aborts it with an exception, which the catch
                        // reports like any other failure.
                        cmd.CommandTimeout = 100;
                        // The role id is bound as a parameter, not pasted into the SQL text, so
                        // any quotes or other characters in strRoleID are compared as part of the
                        // value and never parsed as SQL.
                        cmd.Parameters.AddWithValue("@role_id", strRoleID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first row is read. If several rows shared this role_id,
                            // only the first would reach the form. If no row matches, the whole
                            // block is skipped and every control keeps its previous value.
                            if (await dr.ReadAsync())
                            {
                                // Name and description are copied as text without parsing. A NULL
                                // column comes back as DBNull, whose ToString does not throw, so
                                // these two lines cannot fail on unusual content the way the
                                // permission lines below can.
                                txtRoleName.Text = dr["role_name"].ToString();
                                txtDescription.Text = dr["description"].ToString();

                                //能查看进价
                                if (int.Parse(dr["view_cost"].ToString()) == 1)
                                {
                                    // Every permission column below follows one rule: the value is
                                    // turned into text, parsed as int, and only exactly 1 checks
                                    // the box. For example 1 checks it, while 0, 2 or -1 all take
                                    // the else branch and clear it. NULL or non-numeric text makes
                                    // int.Parse throw FormatException, which stops the fill at
                                    // that column.
                                    chkViewCost.IsChecked = true;

                                }
                                else
                                {
                                    // The else branch matters when the same form is reused for
                                    // another role: without it, a box checked for the previously
                                    // loaded role would stay checked even though this row holds 0.
                                    chkViewCost.IsChecked = false;
                                }
                                //能查看贏利
                                if (int.Parse(dr["view_profit"].ToString()) == 1)
                                {
                                    // view_profit is loaded on its own and is not tied to
                                    // view_cost by this method. A row with view_cost=0 and
                                    // view_profit=1 shows cost unchecked and profit checked.
                                    chkViewProfit.IsChecked = true;

                                }
                                else
                                {
                                    chkViewProfit.IsChecked = false;
                                }
                                //能重新计算进价
                                if (int.Parse(dr["can_recalculate_cost"].ToString()) == 1)
                                {
                                    // Values are converted through ToString before parsing, so a
                                    // column of any numeric type works as long as its text is a
                                    // plain integer. A decimal column whose text is 1.0, or a
                                    // value the driver returns as bool (text True or False), would
                                    // make int.Parse throw.
                                    chkRecalculateCost.IsChecked = true;

                                }
                                else
                                {
                                    chkRecalculateCost.IsChecked = false;
                                }
                                //能修改他人的单子
                                if (int.Parse(dr["edit_other_voucher"].ToString()) == 1)
                                {
                                    // Each box this method touches is given true or false, never
                                    // null. A box that allows three states therefore always ends
                                    // in a definite checked or unchecked state after a successful
                                    // load.
                                    chkEditVoucherCreatedByOthers.IsChecked = true;

                                }
                                else
                                {
                                    chkEditVoucherCreatedByOthers.IsChecked = false;
                                }

                                //在销售时修改商品价格(包括修改销售报价单，销售订单，销售发货单，销售出口发票的商品价格)
                                chkAllowBelowMinPrice.IsChecked = false;
                                // The below-minimum-price box is reset to unchecked and collapsed
                                // before the price-editing test. Every path that does not show it
                                // again later therefore leaves it hidden and off, including roles
                                // loaded after one that had it visible.
                                chkAllowBelowMinPrice.Visibility = Visibility.Collapsed;
                                // Worked cases: edit_sales_prices=0 gives the edit box off and the
                                // below-minimum box hidden and off. edit_sales_prices=1 with
                                // EnabledMinPrice false gives the edit box on, the below-minimum
                                // box still hidden and off, and allow_below_limit_price_sales is
                                // never read. With both true, the box is shown and loaded from its
                                // column.
                                if (int.Parse(dr["edit_sales_prices"].ToString()) == 1)
                                {
                                    chkEditSalesPrices.IsChecked = true;

                                    //销售时修改商品价格低于最低售价
                                    if (gVar.SysPara.EnabledMinPrice == true)
                                    {
                                        // Visibility is set before allow_below_limit_price_sales
                                        // is parsed. If that column fails to parse, the box is
                                        // already visible, but it keeps the unchecked state from
                                        // the reset, when the error message appears.
                                        chkAllowBelowMinPrice.Visibility = Visibility.Visible;
                                        if (int.Parse(dr["allow_below_limit_price_sales"].ToString()) == 1)
                                        {
                                            // A stored 1 checks the box only on this nested path.
                                            // The same column value is not shown at all when price
                                            // editing or the minimum-price setting is off.
                                            chkAllowBelowMinPrice.IsChecked = true;
                                        }
                                        else
                                        {
                                            chkAllowBelowMinPrice.IsChecked = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // This branch only clears the edit box. The below-minimum box
                                    // keeps the hidden, unchecked state from the reset above, so
                                    // nothing else has to be undone here.
                                    chkEditSalesPrices.IsChecked = false;
                                }
                                //可查看最低售价
                                chkViewMinPrice.IsChecked = false;
                                // The && short-circuits: when EnabledMinPrice is false,
                                // view_min_price is not parsed at all, so a bad value in that
                                // column cannot raise an error while the feature is off. The box
                                // starts unchecked and turns on only when both conditions hold,
                                // for example EnabledMinPrice true and view_min_price 1.
                                if (gVar.SysPara.EnabledMinPrice == true && int.Parse(dr["view_min_price"].ToString()) == 1)
                                {
                                    chkViewMinPrice.IsChecked = true;
                                }
                                //销售
                                //销售权限总
                                if (int.Parse(dr["enabled_sales_m"].ToString()) == 1)
                                {
                                    // Setting IsChecked raises the box's Checked or Unchecked
                                    // event when the value changes, so any handler attached to
                                    // chkSalesM runs during the load. This method also sets
                                    // spAllSaleM directly in the same branch.
                                    chkSalesM.IsChecked = true;

                                    // With the sales master flag at 1, the panel holding the
                                    // detailed sales boxes is shown, so the checks loaded below
                                    // become visible to the user.
                                    spAllSaleM.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkSalesM.IsChecked = false;

                                    // Collapsing the panel hides the detailed sales boxes but does
                                    // not clear them. The code below still loads each one from its
                                    // own column, so a role with enabled_sales_m=0 can carry
                                    // checked sales boxes that are simply not visible.
                                    spAllSaleM.Visibility = Visibility.Collapsed;
                                }


                                //能查看出口发票
                                if (int.Parse(dr["ep_view"].ToString()) == 1)
                                {
                                    // The export-invoice view, edit and delete flags are read
                                    // independently. A role with ep_view=0 and ep_edit=1 loads
                                    // edit checked and view unchecked, because no dependency
                                    // between them is applied here.
                                    chkViewEP.IsChecked = true;

                                }
                                else
                                {
                                    chkViewEP.IsChecked = false;
                                }
                                //允许修改出口发票
                                if (int.Parse(dr["ep_edit"].ToString()) == 1)
                                {
                                    // ep_edit is read whatever ep_view held. Its result comes only
                                    // from its own column, so changing the view logic above does
                                    // not affect this box.
                                    chkEditEP.IsChecked = true;

                                }
                                else
                                {
                                    chkEditEP.IsChecked = false;
                                }
                                //允许删除出口发票
                                if (int.Parse(dr["ep_delete"].ToString()) == 1)
                                {
                                    // ep_delete has no print or add counterpart in this group;
                                    // only three export-invoice columns are read, and each must
                                    // exist in the row or the reader throws.
                                    chkDeleteEP.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteEP.IsChecked = false;
                                }



                                //能查看销售报价单
                                if (int.Parse(dr["sq_view"].ToString()) == 1)
                                {
                                    // The quote group reads five columns, sq_view, sq_add,
                                    // sq_edit, sq_delete and sq_print, each into its own box. For
                                    // a row with sq_view=1, sq_add=0 and sq_edit=1, view and edit
                                    // end checked and add ends cleared.
                                    chkViewSq.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSq.IsChecked = false;
                                }
                                //能添加销售报价单
                                if (int.Parse(dr["sq_add"].ToString()) == 1)
                                {
                                    // Adding quotes is not made to depend on viewing them. Any mix
                                    // of the five quote flags stored in the row is shown exactly
                                    // as stored.
                                    chkAddSq.IsChecked = true;

                                }
                                else
                                {
                                    chkAddSq.IsChecked = false;
                                }
                                //允许修改销售报价单
                                if (int.Parse(dr["sq_edit"].ToString()) == 1)
                                {
                                    chkEditSq.IsChecked = true;

                                }
                                else
                                {
                                    chkEditSq.IsChecked = false;
                                }
                                //允许删除销售报价单
                                if (int.Parse(dr["sq_delete"].ToString()) == 1)
                                {
                                    // Delete is read with the same exact-1 rule. A stored 2 would
                                    // clear this box even though it is nonzero.
                                    chkDeleteSq.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteSq.IsChecked = false;
                                }
                                //能打印销售报价单
                                if (int.Parse(dr["sq_print"].ToString()) == 1)
                                {
                                    // Print is the last of the five per-document quote flags. The
                                    // summary and export flags that follow are handled with their
                                    // own visibility rule.
                                    chkPrintSq.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintSq.IsChecked = false;
                                }



                                // The quote-list export box is collapsed first and shown again
                                // only when sq_summary_view is 1, so its visibility always follows
                                // the summary-view flag of the row being loaded.
                                chkExportSqList.Visibility = Visibility.Collapsed;
                                //能查看销售报价汇总单
                                if (int.Parse(dr["sq_summary_view"].ToString()) == 1)
                                {
                                    chkViewSqListSummary.IsChecked = true;
                                    // This line depends on the collapse at the top of the group.
                                    // Without that reset, an export box shown for a previously
                                    // loaded role would stay visible for a role whose summary flag
                                    // is 0.
                                    chkExportSqList.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkViewSqListSummary.IsChecked = false;
                                }
                                //允许导出销售报价汇总单
                                if (int.Parse(dr["sq_list_export"].ToString()) == 1)
                                {
                                    // sq_list_export is loaded whatever sq_summary_view held. With
                                    // sq_summary_view=0 and sq_list_export=1, the export box ends
                                    // checked but collapsed, so the stored grant stays on the form
                                    // without being shown.
                                    chkExportSqList.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSqList.IsChecked = false;
                                }

                                //能查看销售订单
                                if (int.Parse(dr["so_view"].ToString()) == 1)
                                {
                                    // The sales order group mirrors the quote group: five
                                    // per-document columns (so_view, so_add, so_edit, so_delete,
                                    // so_print), then a summary flag that controls the visibility
                                    // of an export box.
                                    chkViewSalesOrder.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSalesOrder.IsChecked = false;
                                }
                                //能添加销售订单
                                if (int.Parse(dr["so_add"].ToString()) == 1)
                                {
                                    chkAddSalesOrder.IsChecked = true;

                                }
                                else
                                {
                                    chkAddSalesOrder.IsChecked = false;
                                }
                                //允许修改销售订单
                                if (int.Parse(dr["so_edit"].ToString()) == 1)
                                {
                                    // so_edit is independent of so_view and so_add. For example a
                                    // row with so_view=1, so_add=1 and so_edit=0 leaves edit
                                    // cleared while the other two are checked.
                                    chkEditSalesOrder.IsChecked = true;

                                }
                                else
                                {
                                    chkEditSalesOrder.IsChecked = false;
                                }
                                //允许删除销售订单
                                if (int.Parse(dr["so_delete"].ToString()) == 1)
                                {
                                    chkDeleteSalesOrder.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteSalesOrder.IsChecked = false;
                                }
                                //能打印销售订单
                                if (int.Parse(dr["so_print"].ToString()) == 1)
                                {
                                    // Printing orders is read last among the per-order flags. A
                                    // NULL here stops the load before the order-list summary boxes
                                    // are updated.
                                    chkPrintSalesOrder.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintSalesOrder.IsChecked = false;
                                }



                                // The order-list export box gets the same collapse-then-show
                                // treatment as the quote list. It is visible only when
                                // so_summary_view is 1 for the current row.
                                chkExportSoList.Visibility = Visibility.Collapsed;
                                //能查看销售订单汇总单
                                if (int.Parse(dr["so_summary_view"].ToString()) == 1)
                                {
                                    chkViewSoListSummary.IsChecked = true;
                                    // Visibility is switched on in the same branch that checks the
                                    // summary box, so the view and export boxes appear together or
                                    // the export box stays hidden.
                                    chkExportSoList.Visibility = Visibility.Visible;

                                }
                                else
                                {
                                    chkViewSoListSummary.IsChecked = false;
                                }
                                //允许导出销售订单汇总单
                                if (int.Parse(dr["so_list_export"].ToString()) == 1)
                                {
                                    // As with the quote list, so_list_export is read even when the
                                    // summary flag is 0. Then the box is checked but collapsed,
                                    // and it shows only once the summary flag is 1.
                                    chkExportSoList.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSoList.IsChecked = false;
                                }


                                //销售订单跟单
                                chkViewSalesOrderFollowUp.IsChecked = false;
                                // Both follow-up boxes are cleared before the visibility test.
                                // When the follow-up panel is not visible they end unchecked
                                // whatever the row holds.
                                chkExportSalesOrderFollowUp.IsChecked = false;
                                // spSalesOrderFollowUp.Visibility is an input here: this method
                                // never sets it, so its value must already be decided before
                                // LoadRole runs. If the panel is Collapsed or Hidden,
                                // so_follow_up_view and so_follow_up_export are not read, and a
                                // bad value in them cannot cause an error.
                                if (spSalesOrderFollowUp.Visibility == Visibility.Visible)
                                {
                                    //能查看销售订单跟单
                                    if (int.Parse(dr["so_follow_up_view"].ToString()) == 1)
                                    {
                                        // There is no else because the reset above already cleared
                                        // this box. Any value other than 1 simply leaves it off.
                                        chkViewSalesOrderFollowUp.IsChecked = true;

                                    }

                                    //允许导出销售订单跟单
                                    if (int.Parse(dr["so_follow_up_export"].ToString()) == 1)
                                    {
                                        // Export is checked independently of view inside the
                                        // visible panel. A row with so_follow_up_view=0 and
                                        // so_follow_up_export=1 gives view off and export on.
                                        chkExportSalesOrderFollowUp.IsChecked = true;

                                    }

                                }



                                //能查看销售出库单
                                if (int.Parse(dr["sb_view"].ToString()) == 1)
                                {
                                    // The sales bill group repeats the five-flag pattern with
                                    // columns prefixed sb_. Each box is set from its own column
                                    // with no cross-check between them.
                                    chkViewSalesBill.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSalesBill.IsChecked = false;
                                }
                                //能添加销售出库单
                                if (int.Parse(dr["sb_add"].ToString()) == 1)
                                {
                                    chkAddSalesBill.IsChecked = true;

                                }
                                else
                                {
                                    chkAddSalesBill.IsChecked = false;
                                }
                                //允许修改销售出库单
                                if (int.Parse(dr["sb_edit"].ToString()) == 1)
                                {
                                    // sb_edit follows the same exact-1 rule. A missing sb_edit
                                    // column throws from the reader's indexer, and the catch ends
                                    // the load with the sales bill view and add boxes already
                                    // updated.
                                    chkEditSalesBill.IsChecked = true;

                                }
                                else
                                {
                                    chkEditSalesBill.IsChecked = false;
                                }
                                //允许删除销售出库单
                                if (int.Parse(dr["sb_delete"].ToString()) == 1)
                                {
                                    chkDeleteSalesBill.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteSalesBill.IsChecked = false;
                                }
                                //能打印销售出库单
                                if (int.Parse(dr["sb_print"].ToString()) == 1)
                                {
                                    // Print is the last per-bill flag. The summary and export
                                    // flags below repeat the collapse-then-show rule used for
                                    // quotes and orders.
                                    chkPrintSalesBill.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintSalesBill.IsChecked = false;
                                }


                                // The bill-list export box starts collapsed for every load and
                                // becomes visible only through the summary branch below.
                                chkExportSbList.Visibility = Visibility.Collapsed;
                                //能查看销售出库汇总单
                                if (int.Parse(dr["sb_summary_view"].ToString()) == 1)
                                {
                                    chkViewSbListSummary.IsChecked = true;
                                    // The box is shown together with checking the summary-view
                                    // box. With sb_summary_view=0 it stays collapsed from the line
                                    // above.
                                    chkExportSbList.Visibility = Visibility.Visible;

                                }
                                else
                                {
                                    chkViewSbListSummary.IsChecked = false;
                                }
                                //允许导出销售出库汇总单
                                if (int.Parse(dr["sb_list_export"].ToString()) == 1)
                                {
                                    // sb_list_export is loaded without regard to the summary flag.
                                    // A row with sb_summary_view=0 and sb_list_export=1 leaves the
                                    // export box checked but hidden.
                                    chkExportSbList.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSbList.IsChecked = false;
                                }
                                //销售统计
                                if (spSalesDetails.Visibility == Visibility.Visible)
                                {
                                    //能查看销售明细表
                                    if (int.Parse(dr["sales_details_view"].ToString()) == 1)
                                    {
                                        // This test again reads a panel's visibility that this
                                        // method does not set. When spSalesDetails is visible,
                                        // both sales-details boxes load from their columns.
                                        chkViewSalesDetails.IsChecked = true;

                                    }
                                    else
                                    {
                                        chkViewSalesDetails.IsChecked = false;
                                    }
                                    //允许导出销售明细表
                                    if (int.Parse(dr["sales_details_export"].ToString()) == 1)
                                    {
                                        // Export of sales details is read independently of view
                                        // inside the visible panel. For example view 0 and export
                                        // 1 leaves export checked.
                                        chkExportSalesDetails.IsChecked = true;

                                    }
                                    else
                                    {
                                        chkExportSalesDetails.IsChecked = false;
                                    }
                                }
                                else
                                {
                                    // When spSalesDetails is not visible, both boxes are cleared
                                    // and their columns are not read. This gives the same result
                                    // as the follow-up rule, but with an explicit else instead of
                                    // a reset first.
                                    chkViewSalesDetails.IsChecked = false;
                                    chkExportSalesDetails.IsChecked = false;
                                }
                                //能查看商品销售统计表
                                if (int.Parse(dr["sales_statistics_by_goods_view"].ToString()) == 1)
                                {
                                    // The goods statistics, performance, picking and batch-receipt
                                    // flags are outside the spSalesDetails test, so they load
                                    // whether or not that panel is shown.
                                    chkViewSSByGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSSByGoods.IsChecked = false;
                                }
                                //允许导出商品销售统计表
                                if (int.Parse(dr["sales_statistics_by_goods_export"].ToString()) == 1)
                                {
                                    chkExportSSByGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSSByGoods.IsChecked = false;
                                }
                                //能查看销售业绩统计表
                                if (int.Parse(dr["sales_performance_view"].ToString()) == 1)
                                {
                                    // The sales performance pair is read as view then export, each
                                    // exact-1. Neither box is hidden or disabled by this method.
                                    chkViewSalesPerformance.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSalesPerformance.IsChecked = false;
                                }
                                //允许导出销售业绩统计表
                                if (int.Parse(dr["sales_performance_export"].ToString()) == 1)
                                {
                                    chkExportSalesPerformance.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSalesPerformance.IsChecked = false;
                                }
                                //能查看拣货清单
                                if (int.Parse(dr["picking_view"].ToString()) == 1)
                                {
                                    // The picking list has view and print flags only; no export or
                                    // edit column is read for it.
                                    chkViewPicking.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPicking.IsChecked = false;
                                }
                                //能打印拣货清单
                                if (int.Parse(dr["picking_print"].ToString()) == 1)
                                {
                                    chkPrintPicking.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintPicking.IsChecked = false;
                                }

                                //能批量收款
                                if (int.Parse(dr["receive_money_in_batch"].ToString()) == 1)
                                {
                                    // Batch money receipt is a single flag in the sales section.
                                    // It is not tied to the receipt permissions loaded later in
                                    // the fund section.
                                    chkReceiveMoneyInBatch.IsChecked = true;

                                }
                                else
                                {
                                    chkReceiveMoneyInBatch.IsChecked = false;
                                }


                                //采购
                                //采购权限总
                                if (int.Parse(dr["enabled_purchase_m"].ToString()) == 1)
                                {
                                    // The purchase master flag sets its own box and the
                                    // spAllPurchase panel in one branch, like the sales master
                                    // flag above.
                                    chkPurchaseM.IsChecked = true;

                                    spAllPurchase.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkPurchaseM.IsChecked = false;

                                    // Collapsing the purchase panel does not clear the purchase
                                    // boxes. They are still loaded below from their own columns
                                    // and keep those values while hidden.
                                    spAllPurchase.Visibility = Visibility.Collapsed;
                                }


                                //能查看采购单
                                if (int.Parse(dr["po_view"].ToString()) == 1)
                                {
                                    // The purchase order group reads po_view, po_add, po_edit,
                                    // po_delete and po_print, each into its own box with the
                                    // exact-1 rule.
                                    chkViewPO.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPO.IsChecked = false;
                                }
                                //能添加采购单
                                if (int.Parse(dr["po_add"].ToString()) == 1)
                                {
                                    chkAddPO.IsChecked = true;

                                }
                                else
                                {
                                    chkAddPO.IsChecked = false;
                                }
                                //允许修改采购单
                                if (int.Parse(dr["po_edit"].ToString()) == 1)
                                {
                                    // po_edit is set without regard to po_view. A row with
                                    // po_view=0 and po_edit=1 shows edit checked and view cleared.
                                    chkEditPO.IsChecked = true;

                                }
                                else
                                {
                                    chkEditPO.IsChecked = false;
                                }
                                //允许删除采购单
                                if (int.Parse(dr["po_delete"].ToString()) == 1)
                                {
                                    chkDeletePO.IsChecked = true;

                                }
                                else
                                {
                                    chkDeletePO.IsChecked = false;
                                }
                                //能打印采购单
                                if (int.Parse(dr["po_print"].ToString()) == 1)
                                {
                                    // po_print ends the purchase order group. A failure to parse
                                    // it leaves every later purchase box with its value from the
                                    // previously loaded role.
                                    chkPrintPO.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintPO.IsChecked = false;
                                }

                                //采购备货
                                chkAddPOFromSO.IsChecked = false;
                                //可查看生成采购备货条
                                if (int.Parse(dr["purchase_adviser_view"].ToString()) == 1)
                                {
                                    // chkAddPOFromSO was reset just above, so generation rights
                                    // appear only when both flags are 1. View 1 with edit 1 checks
                                    // both boxes; view 1 with edit 0 checks only view; view 0
                                    // leaves both off and purchase_adviser_edit unread.
                                    chkViewCreatePOFromSO.IsChecked = true;
                                    //允许生成采购单
                                    if (int.Parse(dr["purchase_adviser_edit"].ToString()) == 1)
                                    {
                                        // There is no else: the reset above leaves the generate
                                        // box off when purchase_adviser_edit is not 1.
                                        chkAddPOFromSO.IsChecked = true;
                                    }

                                }
                                else
                                {
                                    // With the view flag off, the generate box keeps its reset
                                    // value even if purchase_adviser_edit is 1 in the row, so that
                                    // stored value is not shown on the form.
                                    chkViewCreatePOFromSO.IsChecked = false;
                                }


                                //能查看采购入库单
                                if (int.Parse(dr["pi_view"].ToString()) == 1)
                                {
                                    // The purchase inbound group uses pi_ columns for view, add,
                                    // edit, delete and print, loaded with the same rule as
                                    // purchase orders.
                                    chkViewPI.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPI.IsChecked = false;
                                }
                                //能添加采购入库单
                                if (int.Parse(dr["pi_add"].ToString()) == 1)
                                {
                                    chkAddPI.IsChecked = true;

                                }
                                else
                                {
                                    chkAddPI.IsChecked = false;
                                }
                                //允许修改采购入库单
                                if (int.Parse(dr["pi_edit"].ToString()) == 1)
                                {
                                    // pi_edit is independent of the other pi_ flags. Each box
                                    // reflects only its own column.
                                    chkEditPI.IsChecked = true;

                                }
                                else
                                {
                                    chkEditPI.IsChecked = false;
                                }
                                //允许删除采购入库单
                                if (int.Parse(dr["pi_delete"].ToString()) == 1)
                                {
                                    chkDeletePI.IsChecked = true;

                                }
                                else
                                {
                                    chkDeletePI.IsChecked = false;
                                }
                                //能打印采购入库单
                                if (int.Parse(dr["pi_print"].ToString()) == 1)
                                {
                                    // pi_print closes the inbound group. The purchase details pair
                                    // after it is not gated by any panel visibility.
                                    chkPrintPI.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintPI.IsChecked = false;
                                }


                                //采购统计
                                //能查看采购明细表
                                if (int.Parse(dr["purchase_details_view"].ToString()) == 1)
                                {
                                    // Purchase details view and export load unconditionally.
                                    // Unlike sales details, no panel visibility decides whether
                                    // these columns are read.
                                    chkViewPurchaseDetails.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPurchaseDetails.IsChecked = false;
                                }
                                //允许导出采购明细表
                                if (int.Parse(dr["purchase_details_export"].ToString()) == 1)
                                {
                                    // Export is checked from its own column. View 0 with export 1
                                    // leaves export checked.
                                    chkExportPurchaseDetails.IsChecked = true;

                                }
                                else
                                {
                                    chkExportPurchaseDetails.IsChecked = false;
                                }


                                //库存
                                //库存权限总
                                if (int.Parse(dr["enabled_inventory_m"].ToString()) == 1)
                                {
                                    // The inventory master flag sets chkInventory and shows or
                                    // collapses spAllInventory in the same branch.
                                    chkInventory.IsChecked = true;

                                    spAllInventory.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkInventory.IsChecked = false;

                                    // As with the other master flags, a collapsed inventory panel
                                    // still holds the detailed boxes loaded below.
                                    spAllInventory.Visibility = Visibility.Collapsed;
                                }


                                //能查看调拨单
                                if (int.Parse(dr["stock_transfer_view"].ToString()) == 1)
                                {
                                    // Stock transfer uses five columns (view, add, edit, delete,
                                    // print), each exact-1. For example stock_transfer_view=1 and
                                    // stock_transfer_add=0 gives view checked and add cleared.
                                    chkViewInventoryTrans.IsChecked = true;

                                }
                                else
                                {
                                    chkViewInventoryTrans.IsChecked = false;
                                }
                                //能添加调拨单
                                if (int.Parse(dr["stock_transfer_add"].ToString()) == 1)
                                {
                                    chkAddInventoryTrans.IsChecked = true;

                                }
                                else
                                {
                                    chkAddInventoryTrans.IsChecked = false;
                                }
                                //允许修改调拨单
                                if (int.Parse(dr["stock_transfer_edit"].ToString()) == 1)
                                {
                                    // Transfer editing is not tied to viewing or adding in this
                                    // method.
                                    chkEditInventoryTrans.IsChecked = true;

                                }
                                else
                                {
                                    chkEditInventoryTrans.IsChecked = false;
                                }
                                //允许删除调拨单
                                if (int.Parse(dr["stock_transfer_delete"].ToString()) == 1)
                                {
                                    chkDeleteInventoryTrans.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteInventoryTrans.IsChecked = false;
                                }
                                //能打印调拨单
                                if (int.Parse(dr["stock_transfer_print"].ToString()) == 1)
                                {
                                    // Print ends the transfer group. The in/out details pair that
                                    // follows has view and export only.
                                    chkPrintInventoryTrans.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintInventoryTrans.IsChecked = false;
                                }




                                //能查看内部收发明细表
                                if (int.Parse(dr["internal_stock_in_out_details_view"].ToString()) == 1)
                                {
                                    // Internal stock in/out details load as a view/export pair
                                    // with no gating.
                                    chkViewStockInOutDetails.IsChecked = true;

                                }
                                else
                                {
                                    chkViewStockInOutDetails.IsChecked = false;
                                }
                                //允许导出内部收发明细表
                                if (int.Parse(dr["internal_stock_in_out_details_export"].ToString()) == 1)
                                {
                                    chkExportStockInOutDetails.IsChecked = true;

                                }
                                else
                                {
                                    chkExportStockInOutDetails.IsChecked = false;
                                }





                                //能查看盘点单
                                if (int.Parse(dr["stock_count_view"].ToString()) == 1)
                                {
                                    // The stock count group reads view, add, edit and delete, plus
                                    // import and export columns, so it sets six boxes.
                                    chkViewStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkViewStockCount.IsChecked = false;
                                }
                                //能添加盘点单
                                if (int.Parse(dr["stock_count_add"].ToString()) == 1)
                                {
                                    chkAddStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkAddStockCount.IsChecked = false;
                                }
                                //允许修改盘点单
                                if (int.Parse(dr["stock_count_edit"].ToString()) == 1)
                                {
                                    // stock_count_edit loads independently of the other stock
                                    // count flags.
                                    chkEditStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkEditStockCount.IsChecked = false;
                                }
                                //允许删除盘点单
                                if (int.Parse(dr["stock_count_delete"].ToString()) == 1)
                                {
                                    chkDeleteStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteStockCount.IsChecked = false;
                                }
                                //允许导入盘点商品
                                if (int.Parse(dr["stock_count_import"].ToString()) == 1)
                                {
                                    // The import flag is loaded with the same exact-1 rule into
                                    // chkImprotStockCount.
                                    chkImprotStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkImprotStockCount.IsChecked = false;
                                }

                                //允许导出盘点商品
                                if (int.Parse(dr["stock_count_export"].ToString()) == 1)
                                {
                                    // Export of counted goods is loaded independently of import.
                                    // Import 1 with export 0 checks only import.
                                    chkExportStockCount.IsChecked = true;

                                }
                                else
                                {
                                    chkExportStockCount.IsChecked = false;
                                }

                                //能查看内部入库单
                                if (int.Parse(dr["internal_stockin_view"].ToString()) == 1)
                                {
                                    // Internal stock-in uses five internal_stockin_ columns in the
                                    // same order as the other document groups.
                                    chkViewInternalStockIn.IsChecked = true;

                                }
                                else
                                {
                                    chkViewInternalStockIn.IsChecked = false;
                                }
                                //能添加内部入库单
                                if (int.Parse(dr["internal_stockin_add"].ToString()) == 1)
                                {
                                    chkAddInternalStockIn.IsChecked = true;

                                }
                                else
                                {
                                    chkAddInternalStockIn.IsChecked = false;
                                }
                                //允许修改内部入库单
                                if (int.Parse(dr["internal_stockin_edit"].ToString()) == 1)
                                {
                                    // Edit is read from its own column. No relation to view or add
                                    // is applied.
                                    chkEditInternalStockIn.IsChecked = true;

                                }
                                else
                                {
                                    chkEditInternalStockIn.IsChecked = false;
                                }
                                //允许删除内部入库单
                                if (int.Parse(dr["internal_stockin_delete"].ToString()) == 1)
                                {
                                    chkDeleteInternalStockIn.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteInternalStockIn.IsChecked = false;
                                }
                                //能打印内部入库单
                                if (int.Parse(dr["internal_stockin_print"].ToString()) == 1)
                                {
                                    // Print closes the internal stock-in group.
                                    chkPrintInternalStockIn.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintInternalStockIn.IsChecked = false;
                                }



                                //能查看内部出库单
                                if (int.Parse(dr["internal_stockout_view"].ToString()) == 1)
                                {
                                    // Internal stock-out mirrors stock-in with internal_stockout_
                                    // columns. A missing column here stops the load with the
                                    // stock-in boxes already updated.
                                    chkViewInternalStockOut.IsChecked = true;

                                }
                                else
                                {
                                    chkViewInternalStockOut.IsChecked = false;
                                }
                                //能添加内部出库单
                                if (int.Parse(dr["internal_stockout_add"].ToString()) == 1)
                                {
                                    chkAddInternalStockOut.IsChecked = true;

                                }
                                else
                                {
                                    chkAddInternalStockOut.IsChecked = false;
                                }
                                //允许修改内部出库单
                                if (int.Parse(dr["internal_stockout_edit"].ToString()) == 1)
                                {
                                    // internal_stockout_edit follows the same exact-1 rule.
                                    chkEditInternalStockOut.IsChecked = true;

                                }
                                else
                                {
                                    chkEditInternalStockOut.IsChecked = false;
                                }
                                //允许删除内部出库单
                                if (int.Parse(dr["internal_stockout_delete"].ToString()) == 1)
                                {
                                    chkDeleteInternalStockOut.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteInternalStockOut.IsChecked = false;
                                }
                                //能打印内部出库单
                                if (int.Parse(dr["internal_stockout_print"].ToString()) == 1)
                                {
                                    // Print ends the internal stock-out group.
                                    chkPrintInternalStockOut.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintInternalStockOut.IsChecked = false;
                                }


                                //能查看库存进销存报表
                                if (int.Parse(dr["stock_statistics_view"].ToString()) == 1)
                                {
                                    // The inventory report pair (view, export) loads without any
                                    // panel or setting check.
                                    chkViewInventoryReport.IsChecked = true;

                                }
                                else
                                {
                                    chkViewInventoryReport.IsChecked = false;
                                }
                                //允许导出库存进销存报表
                                if (int.Parse(dr["stock_statistics_export"].ToString()) == 1)
                                {
                                    chkExportInventoryReport.IsChecked = true;

                                }
                                else
                                {
                                    chkExportInventoryReport.IsChecked = false;
                                }



                                //能查看出入库日汇总表
                                if (int.Parse(dr["stock_in_out_summary_report_view"].ToString()) == 1)
                                {
                                    // The daily in/out summary pair is loaded the same way. Export
                                    // is independent of view.
                                    chkViewStockInOutSummaryReport.IsChecked = true;

                                }
                                else
                                {
                                    chkViewStockInOutSummaryReport.IsChecked = false;
                                }
                                //允许导出出入库日汇总表
                                if (int.Parse(dr["stock_in_out_summary_report_export"].ToString()) == 1)
                                {
                                    chkExportStockInOutSummaryReport.IsChecked = true;

                                }
                                else
                                {
                                    chkExportStockInOutSummaryReport.IsChecked = false;
                                }


                                //能查看批号清单
                                if (int.Parse(dr["batch_no_list_view"].ToString()) == 1)
                                {
                                    // The batch-number list pair is the last inventory item. Both
                                    // boxes load straight from their columns.
                                    chkViewBatchNoList.IsChecked = true;

                                }
                                else
                                {
                                    chkViewBatchNoList.IsChecked = false;
                                }
                                //允许导出批号清单
                                if (int.Parse(dr["batch_no_list_export"].ToString()) == 1)
                                {
                                    chkExportBatchNoList.IsChecked = true;

                                }
                                else
                                {
                                    chkExportBatchNoList.IsChecked = false;
                                }


                                //资金
                                //资金权限总
                                if (int.Parse(dr["enabled_fund_m"].ToString()) == 1)
                                {
                                    // The fund master flag sets chkFundM and shows or collapses
                                    // spAllFound in one branch.
                                    chkFundM.IsChecked = true;

                                    spAllFound.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkFundM.IsChecked = false;

                                    // A collapsed fund panel still receives every fund box below,
                                    // so hidden boxes may be checked.
                                    spAllFound.Visibility = Visibility.Collapsed;
                                }


                                //能查看收款单
                                if (int.Parse(dr["receipt_view"].ToString()) == 1)
                                {
                                    // Receipt permissions use five receipt_ columns with the
                                    // exact-1 rule. receipt_view=1 and receipt_add=1 with
                                    // receipt_delete=0 checks the first two and clears delete.
                                    chkViewReceipt.IsChecked = true;

                                }
                                else
                                {
                                    chkViewReceipt.IsChecked = false;
                                }
                                //能添加收款单
                                if (int.Parse(dr["receipt_add"].ToString()) == 1)
                                {
                                    chkAddReceipt.IsChecked = true;

                                }
                                else
                                {
                                    chkAddReceipt.IsChecked = false;
                                }
                                //允许修改收款单
                                if (int.Parse(dr["receipt_edit"].ToString()) == 1)
                                {
                                    // receipt_edit does not depend on receipt_view here.
                                    chkEditReceipt.IsChecked = true;

                                }
                                else
                                {
                                    chkEditReceipt.IsChecked = false;
                                }
                                //允许删除收款单
                                if (int.Parse(dr["receipt_delete"].ToString()) == 1)
                                {
                                    chkDeleteReceipt.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteReceipt.IsChecked = false;
                                }
                                //能打印收款单
                                if (int.Parse(dr["receipt_print"].ToString()) == 1)
                                {
                                    // Print ends the receipt group.
                                    chkPrintReceipt.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintReceipt.IsChecked = false;
                                }


                                //能查看付款单
                                if (int.Parse(dr["payment_view"].ToString()) == 1)
                                {
                                    // The payment group repeats the receipt pattern with payment_
                                    // columns feeding the PaymentBill boxes.
                                    chkViewPaymentBill.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPaymentBill.IsChecked = false;
                                }
                                //能添加付款单
                                if (int.Parse(dr["payment_add"].ToString()) == 1)
                                {
                                    chkAddPaymentBill.IsChecked = true;

                                }
                                else
                                {
                                    chkAddPaymentBill.IsChecked = false;
                                }
                                //允许修改付款单
                                if (int.Parse(dr["payment_edit"].ToString()) == 1)
                                {
                                    // payment_edit is read independently of the other payment
                                    // flags.
                                    chkEditPaymentBill.IsChecked = true;

                                }
                                else
                                {
                                    chkEditPaymentBill.IsChecked = false;
                                }
                                //允许删除付款单
                                if (int.Parse(dr["payment_delete"].ToString()) == 1)
                                {
                                    chkDeletePaymentBill.IsChecked = true;

                                }
                                else
                                {
                                    chkDeletePaymentBill.IsChecked = false;
                                }
                                //能打印付款单
                                if (int.Parse(dr["payment_print"].ToString()) == 1)
                                {
                                    // Print ends the payment group. The customer report pairs
                                    // follow.
                                    chkPrintPaymentBill.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintPaymentBill.IsChecked = false;
                                }


                                //能查看客户往来明细表
                                if (int.Parse(dr["customer_statement_view"].ToString()) == 1)
                                {
                                    // Customer statement view and export are not gated by
                                    // view_cost, unlike the supplier statement pair below.
                                    chkViewCustomerStatement.IsChecked = true;

                                }
                                else
                                {
                                    chkViewCustomerStatement.IsChecked = false;
                                }
                                //允许导出客户往来明细表
                                if (int.Parse(dr["customer_statement_export"].ToString()) == 1)
                                {
                                    chkExportCustomerStatement.IsChecked = true;

                                }
                                else
                                {
                                    chkExportCustomerStatement.IsChecked = false;
                                }
                                //能查看客户欠款统计表
                                if (int.Parse(dr["customer_due_view"].ToString()) == 1)
                                {
                                    // The customer due pair loads the same way, each box from its
                                    // own column.
                                    chkViewCustomerDue.IsChecked = true;

                                }
                                else
                                {
                                    chkViewCustomerDue.IsChecked = false;
                                }
                                //允许导出客户欠款统计表
                                if (int.Parse(dr["customer_due_export"].ToString()) == 1)
                                {
                                    chkExportCustomerDue.IsChecked = true;

                                }
                                else
                                {
                                    chkExportCustomerDue.IsChecked = false;
                                }


                                //能查看供应商往来明细表
                                if (int.Parse(dr["view_cost"].ToString()) == 1)
                                {
                                    // view_cost is read a second time here: the supplier statement
                                    // boxes depend on the role's cost-viewing flag, not on any
                                    // supplier-specific master flag. With view_cost=1, both boxes
                                    // are enabled, drawn in red, and loaded from their own
                                    // columns.
                                    chkViewSupplierStatement.IsEnabled = true;
                                    chkExportSupplierStatement.IsEnabled = true;
                                    // Foreground is set on both branches, red when enabled and
                                    // gray when disabled, so the color always matches the state
                                    // produced by the latest load and never carries over from a
                                    // previous role.
                                    chkViewSupplierStatement.Foreground = Brushes.Red;
                                    chkExportSupplierStatement.Foreground = Brushes.Red;

                                    // Inside the enabled branch, view and export are read
                                    // independently. For example supplier_statement_view=0 and
                                    // supplier_statement_export=1 gives export checked.
                                    if (int.Parse(dr["supplier_statement_view"].ToString()) == 1)
                                    {
                                        chkViewSupplierStatement.IsChecked = true;

                                    }
                                    else
                                    {
                                        chkViewSupplierStatement.IsChecked = false;
                                    }
                                    //允许导出供应商往来明细表
                                    if (int.Parse(dr["supplier_statement_export"].ToString()) == 1)
                                    {
                                        chkExportSupplierStatement.IsChecked = true;

                                    }
                                    else
                                    {
                                        chkExportSupplierStatement.IsChecked = false;
                                    }
                                }
                                else//如果没有查看进价的权限则不能查看供应商数据
                                {
                                    // With view_cost not equal to 1, the boxes are grayed,
                                    // disabled and unchecked, and supplier_statement_view and
                                    // supplier_statement_export are not read. view_cost=0 with
                                    // supplier_statement_view=1 still loads the view box
                                    // unchecked.
                                    chkViewSupplierStatement.Foreground = Brushes.Gray;
                                    chkExportSupplierStatement.Foreground = Brushes.Gray;
                                    chkViewSupplierStatement.IsEnabled = false;
                                    chkExportSupplierStatement.IsEnabled = false;
                                    // Disabling alone would keep a check mark left from an earlier
                                    // role. Clearing both boxes as well leaves them off and not
                                    // editable.
                                    chkViewSupplierStatement.IsChecked = false;
                                    chkExportSupplierStatement.IsChecked = false;
                                }

                                //能查看供应商欠款统计表
                                if (int.Parse(dr["supplier_due_view"].ToString()) == 1)
                                {
                                    // The supplier due boxes, unlike the supplier statement boxes,
                                    // are not gated by view_cost and load straight from their
                                    // columns.
                                    chkViewSupplierDue.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSupplierDue.IsChecked = false;
                                }
                                //允许导出供应商欠款统计表
                                if (int.Parse(dr["supplier_due_export"].ToString()) == 1)
                                {
                                    chkExportSupplierDue.IsChecked = true;

                                }
                                else
                                {
                                    chkExportSupplierDue.IsChecked = false;
                                }



                                //能查看其它收发单
                                if (int.Parse(dr["sa_view"].ToString()) == 1)
                                {
                                    // This group reads only view, add, edit and delete sa_
                                    // columns; there is no print flag, so four boxes are set.
                                    chkViewSA.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSA.IsChecked = false;
                                }
                                //能添加其它收发单
                                if (int.Parse(dr["sa_add"].ToString()) == 1)
                                {
                                    chkAddSA.IsChecked = true;

                                }
                                else
                                {
                                    chkAddSA.IsChecked = false;
                                }
                                //允许修改其它收发单
                                if (int.Parse(dr["sa_edit"].ToString()) == 1)
                                {
                                    // sa_edit loads independently of sa_view and sa_add.
                                    chkEditSA.IsChecked = true;

                                }
                                else
                                {
                                    chkEditSA.IsChecked = false;
                                }
                                //允许删除其它收发单
                                if (int.Parse(dr["sa_delete"].ToString()) == 1)
                                {
                                    chkDeleteSA.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteSA.IsChecked = false;
                                }


                                //付款账期
                                //能查看付款账期
                                if (int.Parse(dr["payment_terms_view"].ToString()) == 1)
                                {
                                    // Payment terms use four columns, view, add, edit and delete,
                                    // each exact-1 into its own box.
                                    chkViewPaymentTerms.IsChecked = true;

                                }
                                else
                                {
                                    chkViewPaymentTerms.IsChecked = false;
                                }
                                //能添加付款账期
                                if (int.Parse(dr["payment_terms_add"].ToString()) == 1)
                                {
                                    chkAddPaymentTerms.IsChecked = true;

                                }
                                else
                                {
                                    chkAddPaymentTerms.IsChecked = false;
                                }
                                //允许修改付款账期
                                if (int.Parse(dr["payment_terms_edit"].ToString()) == 1)
                                {
                                    // payment_terms_edit is not linked to the other payment terms
                                    // flags.
                                    chkEditPaymentTerms.IsChecked = true;

                                }
                                else
                                {
                                    chkEditPaymentTerms.IsChecked = false;
                                }
                                //允许删除付款账期
                                if (int.Parse(dr["payment_terms_delete"].ToString()) == 1)
                                {
                                    chkDeletePaymentTerms.IsChecked = true;

                                }
                                else
                                {
                                    chkDeletePaymentTerms.IsChecked = false;
                                }




                                //能查看其它收入单
                                if (int.Parse(dr["income_view"].ToString()) == 1)
                                {
                                    // Income vouchers use four income_ columns without print.
                                    // Expense vouchers after them repeat the same four.
                                    chkViewIncome.IsChecked = true;

                                }
                                else
                                {
                                    chkViewIncome.IsChecked = false;
                                }
                                //能添加其它收入单
                                if (int.Parse(dr["income_add"].ToString()) == 1)
                                {
                                    chkAddIncome.IsChecked = true;

                                }
                                else
                                {
                                    chkAddIncome.IsChecked = false;
                                }
                                //允许修改其它收入单
                                if (int.Parse(dr["income_edit"].ToString()) == 1)
                                {
                                    // income_edit is read on its own, so income_view=0 with
                                    // income_edit=1 still checks edit.
                                    chkEditIncome.IsChecked = true;

                                }
                                else
                                {
                                    chkEditIncome.IsChecked = false;
                                }
                                //允许删除其它收入单
                                if (int.Parse(dr["income_delete"].ToString()) == 1)
                                {
                                    chkDeleteIncome.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteIncome.IsChecked = false;
                                }
                                //能查看其它支出单
                                if (int.Parse(dr["expense_view"].ToString()) == 1)
                                {
                                    // The expense group reads expense_view, expense_add,
                                    // expense_edit and expense_delete in that order.
                                    chkViewExpense.IsChecked = true;

                                }
                                else
                                {
                                    chkViewExpense.IsChecked = false;
                                }
                                //能添加其它支出单
                                if (int.Parse(dr["expense_add"].ToString()) == 1)
                                {
                                    chkAddExpense.IsChecked = true;

                                }
                                else
                                {
                                    chkAddExpense.IsChecked = false;
                                }
                                //允许修改其它支出单
                                if (int.Parse(dr["expense_edit"].ToString()) == 1)
                                {
                                    // expense_edit follows the exact-1 rule like the rest.
                                    chkEditExpense.IsChecked = true;

                                }
                                else
                                {
                                    chkEditExpense.IsChecked = false;
                                }
                                //允许删除其它支出单
                                if (int.Parse(dr["expense_delete"].ToString()) == 1)
                                {
                                    chkDeleteExpense.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteExpense.IsChecked = false;
                                }




                                //能查看资金流水明细表
                                if (int.Parse(dr["running_account_view"].ToString()) == 1)
                                {
                                    // The running account pair loads without gating, view then
                                    // export.
                                    chkViewRunningAccount.IsChecked = true;

                                }
                                else
                                {
                                    chkViewRunningAccount.IsChecked = false;
                                }
                                //允许导出资金流水明细表
                                if (int.Parse(dr["running_account_export"].ToString()) == 1)
                                {
                                    chkExportRunningAccount.IsChecked = true;

                                }
                                else
                                {
                                    chkExportRunningAccount.IsChecked = false;
                                }




                                //仓库
                                //能查看仓库
                                if (int.Parse(dr["warehouse_view"].ToString()) == 1)
                                {
                                    // Warehouse permissions use four columns, view, add, edit and
                                    // delete.
                                    chkViewWarehouse.IsChecked = true;

                                }
                                else
                                {
                                    chkViewWarehouse.IsChecked = false;
                                }
                                //能添加仓库
                                if (int.Parse(dr["warehouse_add"].ToString()) == 1)
                                {
                                    chkAddWarehouse.IsChecked = true;

                                }
                                else
                                {
                                    chkAddWarehouse.IsChecked = false;
                                }
                                //允许修改仓库
                                if (int.Parse(dr["warehouse_edit"].ToString()) == 1)
                                {
                                    // warehouse_edit is read independently of the other warehouse
                                    // flags.
                                    chkEditWarehouse.IsChecked = true;

                                }
                                else
                                {
                                    chkEditWarehouse.IsChecked = false;
                                }
                                //允许删除仓库
                                if (int.Parse(dr["warehouse_delete"].ToString()) == 1)
                                {
                                    chkDeleteWarehouse.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteWarehouse.IsChecked = false;
                                }


                                //能查看币别
                                if (int.Parse(dr["currency_view"].ToString()) == 1)
                                {
                                    // Currency view and edit load for every role. Only add and
                                    // delete below depend on licensing state in gVar.
                                    chkViewCurrency.IsChecked = true;

                                }
                                else
                                {
                                    chkViewCurrency.IsChecked = false;
                                }
                                //允许修改币别
                                if (int.Parse(dr["currency_edit"].ToString()) == 1)
                                {
                                    chkEditCurrency.IsChecked = true;

                                }
                                else
                                {
                                    chkEditCurrency.IsChecked = false;
                                }

                                //企业版永久使用用户，或者使用在线云版用户才显示对外汇币种的修改
                                chkAddCurrency.IsChecked = false;
                                // The add and delete currency boxes are cleared first, so outside
                                // the condition below they end off regardless of the row.
                                chkDeleteCurrency.IsChecked = false;
                                // currency_add and currency_delete are read only when
                                // gVar.gblnIsUsingOnlineTrial is true or gVar.gLicense.EditionType
                                // equals 5. For example EditionType 3 with gblnIsUsingOnlineTrial
                                // false leaves both boxes off without parsing either column.
                                if (gVar.gblnIsUsingOnlineTrial == true || gVar.gLicense.EditionType == 5)
                                {
                                    //能添加币别
                                    if (int.Parse(dr["currency_add"].ToString()) == 1)
                                    {
                                        // There is no else: a value other than 1 leaves the box in
                                        // the cleared state set before the condition.
                                        chkAddCurrency.IsChecked = true;

                                    }


                                    //允许删除币别
                                    if (int.Parse(dr["currency_delete"].ToString()) == 1)
                                    {
                                        // Delete is read independently of add inside the allowed
                                        // case. Add 0 with delete 1 checks only delete.
                                        chkDeleteCurrency.IsChecked = true;

                                    }
                                }
                                //能查看商品
                                if (int.Parse(dr["goods_view"].ToString()) == 1)
                                {
                                    // The goods group sets nine boxes: view, add, edit, delete,
                                    // import, batch change on import, export, barcode
                                    // auto-generation and barcode printing.
                                    chkViewGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkViewGoods.IsChecked = false;
                                }
                                //能添加商品
                                if (int.Parse(dr["goods_add"].ToString()) == 1)
                                {
                                    chkAddGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkAddGoods.IsChecked = false;
                                }
                                //允许修改商品
                                if (int.Parse(dr["goods_edit"].ToString()) == 1)
                                {
                                    // goods_edit loads independently. A role can hold edit without
                                    // view if the row says so.
                                    chkEditGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkEditGoods.IsChecked = false;
                                }
                                //允许删除商品
                                if (int.Parse(dr["goods_delete"].ToString()) == 1)
                                {
                                    chkDeleteGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteGoods.IsChecked = false;
                                }

                                //允许导入商品
                                if (int.Parse(dr["goods_import"].ToString()) == 1)
                                {
                                    // Import and the batch-modify flag after it are separate
                                    // columns. goods_import=0 with
                                    // goods_modify_in_batch_when_import=1 checks only the batch
                                    // box.
                                    chkImportGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkImportGoods.IsChecked = false;
                                }
                                //允许批量修改导入的商品
                                if (int.Parse(dr["goods_modify_in_batch_when_import"].ToString()) == 1)
                                {
                                    chkEditGoodsInBatch.IsChecked = true;

                                }
                                else
                                {
                                    chkEditGoodsInBatch.IsChecked = false;
                                }

                                //允许导出商品
                                if (int.Parse(dr["goods_export"].ToString()) == 1)
                                {
                                    // goods_export is read with the same exact-1 rule.
                                    chkExportGoods.IsChecked = true;

                                }
                                else
                                {
                                    chkExportGoods.IsChecked = false;
                                }
                                //添加商品的时候，条码是否自动生成
                                if (int.Parse(dr["barcode_auto_gen"].ToString()) == 1)
                                {
                                    // barcode_auto_gen is loaded with the same exact-1 rule as the
                                    // access flags around it.
                                    chkAutoGenBarcode_Add.IsChecked = true;

                                }
                                else
                                {
                                    chkAutoGenBarcode_Add.IsChecked = false;
                                }
                                //允许打印商品条码
                                if (int.Parse(dr["barcode_print"].ToString()) == 1)
                                {
                                    // Barcode printing is the last goods flag. Goods categories
                                    // follow with four columns.
                                    chkPrintBarcode.IsChecked = true;

                                }
                                else
                                {
                                    chkPrintBarcode.IsChecked = false;
                                }


                                //能查看商品类别
                                if (int.Parse(dr["goods_category_view"].ToString()) == 1)
                                {
                                    // Goods categories read view, add, edit and delete, each
                                    // exact-1.
                                    chkViewGoodsCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkViewGoodsCategory.IsChecked = false;
                                }
                                //能添加商品类别
                                if (int.Parse(dr["goods_category_add"].ToString()) == 1)
                                {
                                    chkAddGoodsCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkAddGoodsCategory.IsChecked = false;
                                }
                                //允许修改商品类别
                                if (int.Parse(dr["goods_category_edit"].ToString()) == 1)
                                {
                                    // goods_category_edit does not depend on the other category
                                    // flags.
                                    chkEditGoodsCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkEditGoodsCategory.IsChecked = false;
                                }
                                //允许删除商品类别
                                if (int.Parse(dr["goods_category_delete"].ToString()) == 1)
                                {
                                    chkDeleteGoodsCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteGoodsCategory.IsChecked = false;
                                }

                                //能查看计量单位
                                if (int.Parse(dr["unit_view"].ToString()) == 1)
                                {
                                    // Units of measure read four columns in the same order as
                                    // categories.
                                    chkViewUnit.IsChecked = true;

                                }
                                else
                                {
                                    chkViewUnit.IsChecked = false;
                                }
                                //能添加计量单位
                                if (int.Parse(dr["unit_add"].ToString()) == 1)
                                {
                                    // unit_add=1 checks add; any other stored value clears it.
                                    chkAddUnit.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddUnit.IsChecked = false;
                                }
                                //允许修改计量单位
                                if (int.Parse(dr["unit_edit"].ToString()) == 1)
                                {
                                    // unit_edit is loaded independently of unit_add.
                                    chkEditUnit.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditUnit.IsChecked = false;
                                }
                                //允许删除计量单位
                                if (int.Parse(dr["unit_delete"].ToString()) == 1)
                                {
                                    chkDeleteUnit.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteUnit.IsChecked = false;
                                }

                                //能查看规格
                                if (int.Parse(dr["spec_view"].ToString()) == 1)
                                {
                                    // The spec group repeats the four-column pattern with spec_
                                    // columns.
                                    chkViewSpec.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSpec.IsChecked = false;
                                }
                                //能添加规格
                                if (int.Parse(dr["spec_add"].ToString()) == 1)
                                {
                                    chkAddSpec.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddSpec.IsChecked = false;
                                }
                                //允许修改规格
                                if (int.Parse(dr["spec_edit"].ToString()) == 1)
                                {
                                    // spec_edit follows the exact-1 rule.
                                    chkEditSpec.IsChecked = true;
                                }
                                else
                                {
                                    chkEditSpec.IsChecked = false;
                                }
                                //允许删除规格
                                if (int.Parse(dr["spec_delete"].ToString()) == 1)
                                {
                                    chkDeleteSpec.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteSpec.IsChecked = false;
                                }
                                //能查看客户
                                if (int.Parse(dr["customer_view"].ToString()) == 1)
                                {
                                    // The customer group sets six boxes: view, add, edit, delete,
                                    // import and export.
                                    chkViewCustomer.IsChecked = true;
                                }
                                else
                                {
                                    chkViewCustomer.IsChecked = false;
                                }
                                //能添加客户
                                if (int.Parse(dr["customer_add"].ToString()) == 1)
                                {
                                    chkAddCustomer.IsChecked = true;
                                }
                                else
                                {
                                    chkAddCustomer.IsChecked = false;
                                }
                                //允许修改客户
                                if (int.Parse(dr["customer_edit"].ToString()) == 1)
                                {
                                    chkEditCustomer.IsChecked = true;

                                }
                                else
                                {
                                    chkEditCustomer.IsChecked = false;
                                }
                                //允许删除客户
                                if (int.Parse(dr["customer_delete"].ToString()) == 1)
                                {
                                    chkDeleteCustomer.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteCustomer.IsChecked = false;
                                }

                                //允许导入客户
                                if (int.Parse(dr["customer_import"].ToString()) == 1)
                                {
                                    // Import and export of customers are separate flags. Import 1
                                    // with export 0 checks only import.
                                    chkImportCustomer.IsChecked = true;

                                }
                                else
                                {
                                    chkImportCustomer.IsChecked = false;
                                }
                                //允许导出客户
                                if (int.Parse(dr["customer_export"].ToString()) == 1)
                                {
                                    chkExportCustomer.IsChecked = true;

                                }
                                else
                                {
                                    chkExportCustomer.IsChecked = false;
                                }
                                //能查看配送方式
                                if (int.Parse(dr["delivery_methods_view"].ToString()) == 1)
                                {
                                    // Delivery methods read four columns, view, add, edit and
                                    // delete.
                                    chkViewDeliveryMethods.IsChecked = true;

                                }
                                else
                                {
                                    chkViewDeliveryMethods.IsChecked = false;
                                }
                                //能添加配送方式
                                if (int.Parse(dr["delivery_methods_add"].ToString()) == 1)
                                {
                                    chkAddDeliveryMethods.IsChecked = true;

                                }
                                else
                                {
                                    chkAddDeliveryMethods.IsChecked = false;
                                }
                                //允许修改配送方式
                                if (int.Parse(dr["delivery_methods_edit"].ToString()) == 1)
                                {
                                    chkEditDeliveryMethods.IsChecked = true;

                                }
                                else
                                {
                                    chkEditDeliveryMethods.IsChecked = false;
                                }
                                //允许删除配送方式
                                if (int.Parse(dr["delivery_methods_delete"].ToString()) == 1)
                                {
                                    chkDeleteDeliveryMethods.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteDeliveryMethods.IsChecked = false;
                                }
                                //能查看配送状态
                                if (int.Parse(dr["delivery_status_view"].ToString()) == 1)
                                {
                                    // Delivery statuses use the same four-column pattern as
                                    // delivery methods.
                                    chkViewDeliveryStatus.IsChecked = true;

                                }
                                else
                                {
                                    chkViewDeliveryStatus.IsChecked = false;
                                }
                                //能添加配送状态
                                if (int.Parse(dr["delivery_status_add"].ToString()) == 1)
                                {
                                    chkAddDeliveryStatus.IsChecked = true;

                                }
                                else
                                {
                                    chkAddDeliveryStatus.IsChecked = false;
                                }
                                //允许修改配送状态
                                if (int.Parse(dr["delivery_status_edit"].ToString()) == 1)
                                {
                                    chkEditDeliveryStatus.IsChecked = true;

                                }
                                else
                                {
                                    chkEditDeliveryStatus.IsChecked = false;
                                }
                                //允许删除配送状态
                                if (int.Parse(dr["delivery_status_delete"].ToString()) == 1)
                                {
                                    chkDeleteDeliveryStatus.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteDeliveryStatus.IsChecked = false;
                                }

                                //能查看供应商
                                if (int.Parse(dr["supplier_view"].ToString()) == 1)
                                {
                                    // Supplier master-data boxes load directly. Only the supplier
                                    // statement pair above is tied to view_cost.
                                    chkViewSupplier.IsChecked = true;
                                }
                                else
                                {
                                    chkViewSupplier.IsChecked = false;
                                }
                                //能添加供应商
                                if (int.Parse(dr["supplier_add"].ToString()) == 1)
                                {
                                    // supplier_add is read with the exact-1 rule like the other
                                    // supplier flags.
                                    chkAddSupplier.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddSupplier.IsChecked = false;
                                }
                                //允许修改供应商
                                if (int.Parse(dr["supplier_edit"].ToString()) == 1)
                                {
                                    chkEditSupplier.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditSupplier.IsChecked = false;
                                }
                                //允许删除供应商
                                if (int.Parse(dr["supplier_delete"].ToString()) == 1)
                                {
                                    chkDeleteSupplier.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkDeleteSupplier.IsChecked = false;
                                }


                                //允许导入供应商
                                if (int.Parse(dr["supplier_import"].ToString()) == 1)
                                {
                                    // Supplier import and export are separate columns, mirroring
                                    // the customer group.
                                    chkImportSupplier.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkImportSupplier.IsChecked = false;
                                }
                                //允许导出供应商
                                if (int.Parse(dr["supplier_export"].ToString()) == 1)
                                {
                                    chkExportSupplier.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkExportSupplier.IsChecked = false;
                                }
                                //能查看其它收入类别
                                if (int.Parse(dr["income_category_view"].ToString()) == 1)
                                {
                                    // Income categories read four columns into their own boxes.
                                    chkViewIncomeCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkViewIncomeCategory.IsChecked = false;
                                }
                                //能添加其它收入类别
                                if (int.Parse(dr["income_category_add"].ToString()) == 1)
                                {
                                    chkAddIncomeCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddIncomeCategory.IsChecked = false;
                                }
                                //允许修改其它收入类别
                                if (int.Parse(dr["income_category_edit"].ToString()) == 1)
                                {
                                    chkEditIncomeCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditIncomeCategory.IsChecked = false;
                                }
                                //允许删除其它收入类别
                                if (int.Parse(dr["income_category_delete"].ToString()) == 1)
                                {
                                    chkDeleteIncomeCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkDeleteIncomeCategory.IsChecked = false;
                                }
                                //能查看其它支出类别
                                if (int.Parse(dr["expense_category_view"].ToString()) == 1)
                                {
                                    // Expense categories mirror income categories with
                                    // expense_category_ columns.
                                    chkViewExpenseCategory.IsChecked = true;

                                }
                                else
                                {
                                    chkViewExpenseCategory.IsChecked = false;
                                }
                                //能添加其它支出类别
                                if (int.Parse(dr["expense_category_add"].ToString()) == 1)
                                {
                                    chkAddExpenseCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddExpenseCategory.IsChecked = false;
                                }
                                //允许修改其它支出类别
                                if (int.Parse(dr["expense_category_edit"].ToString()) == 1)
                                {
                                    chkEditExpenseCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditExpenseCategory.IsChecked = false;
                                }
                                //允许删除其它支出类别
                                if (int.Parse(dr["expense_category_delete"].ToString()) == 1)
                                {
                                    chkDeleteExpenseCategory.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkDeleteExpenseCategory.IsChecked = false;
                                }
                                //能查看职位
                                if (int.Parse(dr["employee_view"].ToString()) == 1)
                                {
                                    // The employee group reads employee_view, employee_add,
                                    // employee_edit and employee_delete.
                                    chkViewEmployee.IsChecked = true;

                                }
                                else
                                {
                                    chkViewEmployee.IsChecked = false;
                                }
                                //能添加职位
                                if (int.Parse(dr["employee_add"].ToString()) == 1)
                                {
                                    chkAddEmployee.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddEmployee.IsChecked = false;
                                }
                                //允许修改职位
                                if (int.Parse(dr["employee_edit"].ToString()) == 1)
                                {
                                    chkEditEmployee.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditEmployee.IsChecked = false;
                                }
                                //允许删除职位
                                if (int.Parse(dr["employee_delete"].ToString()) == 1)
                                {
                                    chkDeleteEmployee.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkDeleteEmployee.IsChecked = false;
                                }
                                //能查看部门
                                if (int.Parse(dr["dept_view"].ToString()) == 1)
                                {
                                    // Departments repeat the four-column pattern with dept_
                                    // columns.
                                    chkViewDept.IsChecked = true;

                                }
                                else
                                {
                                    chkViewDept.IsChecked = false;
                                }
                                //能添加部门
                                if (int.Parse(dr["dept_add"].ToString()) == 1)
                                {
                                    chkAddDept.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkAddDept.IsChecked = false;
                                }
                                //允许修改部门
                                if (int.Parse(dr["dept_edit"].ToString()) == 1)
                                {
                                    chkEditDept.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkEditDept.IsChecked = false;
                                }
                                //允许删除部门
                                if (int.Parse(dr["dept_delete"].ToString()) == 1)
                                {
                                    chkDeleteDept.IsChecked = true;
                                    intCount += 1;
                                }
                                else
                                {
                                    chkDeleteDept.IsChecked = false;
                                }


                                //设置权限总
                                if (int.Parse(dr["enabled_settings_m"].ToString()) == 1)
                                {
                                    // The settings master flag sets chkSettings and shows or
                                    // collapses spAllSettings in the same branch, like the other
                                    // master flags.
                                    chkSettings.IsChecked = true;

                                    spAllSettings.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    chkSettings.IsChecked = false;

                                    // A collapsed settings panel still gets every settings box
                                    // loaded below.
                                    spAllSettings.Visibility = Visibility.Collapsed;
                                }

                                //能查看公司资料
                                if (int.Parse(dr["company_info_view"].ToString()) == 1)
                                {
                                    // Company info, system parameters and voucher start letters
                                    // each load as a view/edit pair.
                                    chkViewCompanyInfo.IsChecked = true;

                                }
                                else
                                {
                                    chkViewCompanyInfo.IsChecked = false;
                                }
                                //允许修改公司资料
                                if (int.Parse(dr["company_info_edit"].ToString()) == 1)
                                {
                                    chkEditCompanyInfo.IsChecked = true;

                                }
                                else
                                {
                                    chkEditCompanyInfo.IsChecked = false;
                                }

                                //能查看其它初始化设置
                                if (int.Parse(dr["sys_para_view"].ToString()) == 1)
                                {
                                    // sys_para_edit is read independently of sys_para_view, so
                                    // edit can end checked while view is cleared.
                                    chkViewSysPara.IsChecked = true;

                                }
                                else
                                {
                                    chkViewSysPara.IsChecked = false;
                                }
                                //允许修改其它初始化设置
                                if (int.Parse(dr["sys_para_edit"].ToString()) == 1)
                                {
                                    chkEditSysPara.IsChecked = true;

                                }
                                else
                                {
                                    chkEditSysPara.IsChecked = false;
                                }

                                //能查看单据起始编号设置
                                if (int.Parse(dr["voucher_start_letters_view"].ToString()) == 1)
                                {
                                    // The start-letters pair loads the same way, from its own two
                                    // columns.
                                    chkViewStartLetters.IsChecked = true;

                                }
                                else
                                {
                                    chkViewStartLetters.IsChecked = false;
                                }
                                //允许修改单据起始编号设置
                                if (int.Parse(dr["voucher_start_letters_edit"].ToString()) == 1)
                                {
                                    chkEditStartLetters.IsChecked = true;

                                }
                                else
                                {
                                    chkEditStartLetters.IsChecked = false;
                                }


                                //用户管理
                                //能查看用户
                                if (int.Parse(dr["user_view"].ToString()) == 1)
                                {
                                    // User management reads four columns, view, add, edit and
                                    // delete, with no master flag of its own in this method.
                                    chkViewUser.IsChecked = true;
                                }
                                else
                                {
                                    chkViewUser.IsChecked = false;
                                }
                                //能添加用户
                                if (int.Parse(dr["user_add"].ToString()) == 1)
                                {
                                    chkAddUser.IsChecked = true;
                                }
                                else
                                {
                                    chkAddUser.IsChecked = false;
                                }
                                //允许修改用户
                                if (int.Parse(dr["user_edit"].ToString()) == 1)
                                {
                                    // user_edit is loaded independently of the other user flags.
                                    chkEditUser.IsChecked = true;

                                }
                                else
                                {
                                    chkEditUser.IsChecked = false;
                                }
                                //允许删除用户
                                if (int.Parse(dr["user_delete"].ToString()) == 1)
                                {
                                    chkDeleteUser.IsChecked = true;

                                }
                                else
                                {
                                    chkDeleteUser.IsChecked = false;
                                }

                                //多单位自定义模板编辑权限
                                if (int.Parse(dr["print_template_edit"].ToString()) == 1)
                                {
                                    // print_template_edit is the last column read. Only a load
                                    // that gets past this line has updated every control from the
                                    // row.
                                    chkEditPrintTemplateSettings.IsChecked = true;

                                }
                                else
                                {
                                    chkEditPrintTemplateSettings.IsChecked = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from opening the connection to a bad column value, is reported only
                // as ex.Message in a message box. The exception is not rethrown, the task
                // completes normally, and controls set before the failure keep their new values.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
