/*
 * Loads the owner's system settings from MySQL into the shared gVar.SysPara object and rebuilds
 * the shared gVar.lstPriceType list of id/text pairs. LoadSysParameters opens one connection and
 * reads a single sys_para row for gVar.gstrOwnerID. It turns that row's integer flags,
 * decimal-place counts, tax rates and custom-field names into SysPara properties, gating several
 * of them on gVar.gLicense, the online-trial flags and CanUseVIPFeature. Two startup options are
 * also copied to an INI file when the stored value differs. The same connection then reads the
 * enabled customer_price_level rows and appends them after a blank entry and three fixed levels;
 * any exception is shown in a message box and swallowed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using MySqlConnector;


namespace seltalor.Util
{
    partial class sysFun
    {
        /// <summary>
        /// Runs as one pass with no return value, so its whole result is what it leaves in
        /// gVar.SysPara and gVar.lstPriceType. Both queries share one open connection, and the
        /// sys_para reader is disposed before the price-level command runs, since a MySQL
        /// connection carries one open reader at a time. Callers should await the task before
        /// reading either shared value, because every step after the first await runs later.
        /// </summary>
        public static async Task LoadSysParameters()
        {
            // One try block covers both queries and the list rebuild, so a failure at any step
            // stops all later steps. SysPara then holds only the fields assigned before the
            // failing line. If the failure comes before the price list is cleared,
            // gVar.lstPriceType keeps its previous contents.
            try
            {
                

                // The VIP check is made once, before the row is read, and the result is reused for
                // multi-currency and batch numbers. A call with the same arguments is made again
                // further down for creating SB from multiple SO. What the arguments select is
                // decided inside CanUseVIPFeature.
                bool blnAltimateOnly = CanUseVIPFeature(1, false, false, false, false);

                // A new object replaces the previous settings instead of updating them. Any
                // property this method doesn't assign keeps the value a new sysParaClass instance
                // has, and an empty sys_para result leaves SysPara entirely at those values.
                // Because awaits follow, code that runs in the meantime can see this partly filled
                // instance.
                gVar.SysPara = new sysParaClass();
                // Only the first matching row is used, and the owner id goes in as a parameter.
                // Columns are read by name below, so a column missing from the result makes the
                // indexer throw, which ends the load in the catch block.
                string sql = "select *  from sys_para where owner_id=@owner_id limit 0,1";

                
                // This one connection serves both the sys_para query and the price-level query,
                // and it is disposed only when this block ends, after both have been read.
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    // CommandTimeout is measured in seconds, so the query may run up to 100
                    // seconds; a timeout throws into the catch block.
                    cmd.CommandTimeout = 100;
                    // The owner id is bound as a parameter here and again for the price-level
                    // query, so both reads are scoped to the same owner.
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        // At most one row is read. If none exists, this block is skipped, SysPara
                        // keeps its new-instance values, and the price list below is still
                        // rebuilt.
                        if (await dr.ReadAsync())
                        {
                            // Every value in this block is read as int.Parse(value.ToString()). A
                            // NULL column turns into an empty string, and that or any non-integer
                            // text throws, ending the whole load in the catch block. Tests written
                            // as == 1 treat only 1 as on, so a stored 2 counts as off for flags
                            // like these two.
                            gVar.SysPara.AutoUpdatePP = int.Parse(dr["auto_update_pp"].ToString()) == 1;
                            gVar.SysPara.AutoUpdatePurchasePrice = int.Parse(dr["auto_update_purchase_price"].ToString()) == 1;

                            // Decimal-place counts are copied as read, with no range check.
                            // TaxRateDP in particular must be assigned before the purchase tax
                            // rate is rounded further down, which this order guarantees.
                            gVar.SysPara.QtyDP = int.Parse(dr["qty_decimal_places"].ToString());
                            gVar.SysPara.ConversationRateDP = int.Parse(dr["conversation_rate_decimal_places"].ToString());
                            gVar.SysPara.UnitCostDP = int.Parse(dr["unitcost_decimal_places"].ToString());
                            gVar.SysPara.PriceDP = int.Parse(dr["price_decimal_places"].ToString());
                            gVar.SysPara.AmountDP = int.Parse(dr["amount_decimal_places"].ToString());
                            gVar.SysPara.TaxRateDP = int.Parse(dr["tax_rate_decimal_places"].ToString());
                            gVar.SysPara.ExchangeRateDP = int.Parse(dr["ex_rate_decimal_places"].ToString());
                            // Discount rates use a fixed 6 decimal places; no column is read for
                            // this one.
                            gVar.SysPara.DiscRateDP = 6;



                            // The three minus-quantity flags are independent of each other, one
                            // per column suffix qtn, so and inv, and each uses the == 1 test.
                            gVar.SysPara.AllowMinusQtyQtn = (int.Parse(dr["allow_minus_qty_qtn"].ToString()) == 1);
                            gVar.SysPara.AllowMinusQtySo = (int.Parse(dr["allow_minus_qty_so"].ToString()) == 1);
                            gVar.SysPara.AllowMinusQtyInv = (int.Parse(dr["allow_minus_qty_inv"].ToString()) == 1);

                            // All three multi-currency flags start false so the row can only
                            // switch them on when the VIP check passed. Without that check the two
                            // multi-currency columns aren't even parsed.
                            gVar.SysPara.EnableMCurrencyPurchase = false;
                            gVar.SysPara.EnableMCurrencySales = false;
                            gVar.SysPara.EnableMCurrency = false;
                            if (blnAltimateOnly)
                            {
                                if (int.Parse(dr["enabled_multicurrency_purchase"].ToString()) == 1)
                                {
                                    gVar.SysPara.EnableMCurrencyPurchase = true;
                                }
                                if (int.Parse(dr["enabled_multicurrency_sales"].ToString()) == 1)
                                {
                                    gVar.SysPara.EnableMCurrencySales = true;
                                }

                            }
                            // EnableMCurrency is derived, not read. It is true when either side is
                            // on. For example, purchase 1 and sales 0 with the VIP check passing
                            // gives true, while the same row without the VIP check leaves all
                            // three flags false.
                            if (gVar.SysPara.EnableMCurrencyPurchase || gVar.SysPara.EnableMCurrencySales)
                            {
                                gVar.SysPara.EnableMCurrency = true;
                            }
                            else
                            {
                                gVar.SysPara.EnableMCurrency = false;
                            }

                            
                            
                            // Only a stored 1 shows the currency symbol on prints; 0, 2 or any
                            // other integer hides it.
                            if (int.Parse(dr["show_currency_symbol_for_print"].ToString())==1)
                            {
                                    gVar.SysPara.ShowCurrencySymbolForPrint = true;
                            }
                            else
                            {
                                gVar.SysPara.ShowCurrencySymbolForPrint = false;
                            }
                    
                            // Both alert flags start false. IsSubWarehouseAlert stays false
                            // whatever the row holds. EnabledInventoryAlert needs the column set
                            // to 1 and also the VIP check with its fourth argument true.
                            gVar.SysPara.EnabledInventoryAlert = false;
                            gVar.SysPara.IsSubWarehouseAlert = false;

                            if (int.Parse(dr["enabled_inventory_alert"].ToString()) == 1)
                            {
                                // The VIP call here is made only when the column is already 1, so
                                // with the column at 0 this check is skipped entirely.
                                if (CanUseVIPFeature(1, false, false, true, false))
                                {
                                    gVar.SysPara.EnabledInventoryAlert = true;
                                    
                                }
                            }

                            // This setting ignores the row. An online trial, or the same VIP check
                            // used for blnAltimateOnly, turns it on; otherwise it is off.
                            if (gVar.gblnIsUsingOnlineTrial || CanUseVIPFeature(1, false, false, false, false))
                            {
                                gVar.SysPara.AllowCreateSBFromMultipleSO = true;
  
                            }
                            else
                            {
                                gVar.SysPara.AllowCreateSBFromMultipleSO = false;
                            }

                            // Where this flag comes from depends on the mode. In an online trial
                            // only the enabled_multi_product_pic column decides. Otherwise only
                            // the license decides: the column is ignored, and a null gLicense
                            // leaves the flag false.
                            gVar.SysPara.EnabledMultiProductPic = false;
                            if (gVar.gblnIsUsingOnlineTrial)
                            {
                                if (int.Parse(dr["enabled_multi_product_pic"].ToString()) == 1)
                                {
                                    gVar.SysPara.EnabledMultiProductPic = true;
                                }
                            }
                            else
                            {
                                // The null test comes first, so a missing license is read as no
                                // permission instead of throwing.
                                if(gVar.gLicense!=null && gVar.gLicense.CanUseMultiProductPic==1)
                                {
                                    gVar.SysPara.EnabledMultiProductPic = true;
                                }

                            }



                            //隐藏商品信息，名称、规格型号、描述
                            if (int.Parse(dr["enabled_goods_details"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledGoodsDetails = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsDetails = false;
                            }


                            //是否允许输入型号规格的配方
                            if (int.Parse(dr["enabled_multiple_spec"].ToString()) == 0)
                            {
                                // This test is written as == 0, so any non-zero value turns the
                                // feature on. A stored 2 enables multiple specs, while a 2 in
                                // enabled_goods_details above leaves that flag off.
                                gVar.SysPara.EnabledMultipleSpec = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledMultipleSpec = true;
                            }


                            //是否需要使用大单位，与单位换算
                            if (int.Parse(dr["enabled_double_units"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledDoubleUnits = false;

                                // With double units off, the three default-large-unit settings are
                                // forced to 0 and their columns aren't parsed, so a NULL in them
                                // causes no failure in this case.
                                gVar.SysPara.IsDefaultLUSales = 0;
                                gVar.SysPara.IsDefaultLUPurchase = 0;
                                gVar.SysPara.IsDefaultLUInventory = 0;

                            }
                            else
                            {
                                gVar.SysPara.EnabledDoubleUnits = true;

                                // With double units on, each default is copied as the integer
                                // stored; for example, default_large_unit_sales 1 gives
                                // IsDefaultLUSales 1. The value is not limited to 0 or 1 here.
                                gVar.SysPara.IsDefaultLUSales = int.Parse(dr["default_large_unit_sales"].ToString());
                                gVar.SysPara.IsDefaultLUPurchase = int.Parse(dr["default_large_unit_purchase"].ToString());
                                gVar.SysPara.IsDefaultLUInventory = int.Parse(dr["default_large_unit_inventory"].ToString());

                            }

                            if (int.Parse(dr["default_full_payment_for_sales_bill"].ToString()) == 0)
                            {
                                // Because this is an == 0 test, any non-zero stored value makes
                                // full payment the default for sales bills.
                                gVar.SysPara.DefaultFullPaymentForSaleBill = false;
                            }
                            else
                            {
                                gVar.SysPara.DefaultFullPaymentForSaleBill = true;
                            }

                            // Only a stored 1 turns this prohibition on.
                            if (int.Parse(dr["enabled_prohibit_non_order_item"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledProhibitNonOrderItem = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledProhibitNonOrderItem = false;
                            }

                            //是否允许一行一个折扣，即明细中的折扣
                            if (int.Parse(dr["enabled_single_row_discount"].ToString()) == 0)
                            {
                                // Any non-zero value enables row discounts.
                                gVar.SysPara.EnabledSingleRowDiscount = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledSingleRowDiscount = true;
                            }


                            //是否需要使用全单折扣与调整费用
                            if (int.Parse(dr["enabled_whole_discount"].ToString()) == 0)
                            {
                                // The enabled_whole_discount column is what drives
                                // EnabledAdjustment; no property named for whole discount is set
                                // from it here.
                                gVar.SysPara.EnabledAdjustment = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledAdjustment = true;
                            }

                                    

                            // Both purchase-side flags start false. EnabledPurchaseWholeDiscount
                            // is not set from the row anywhere in this method. Tax-inclusive
                            // purchase prices can only be switched on inside the purchase tax
                            // branch below.
                            gVar.SysPara.EnabledPurchaseWholeDiscount = false;
                            gVar.SysPara.IsPurchasePriceTaxInclusive = false;


                            //如果使用采购税的话
                            if (int.Parse(dr["enabled_purchase_tax"].ToString()) == 1)
                            {
                                // is_purchase_price_tax_inclusive is only consulted when purchase
                                // tax is on, so a stored 1 there has no effect while purchase tax
                                // is off.
                                if (int.Parse(dr["is_purchase_price_tax_inclusive"].ToString()) == 1)
                                {
                                    gVar.SysPara.IsPurchasePriceTaxInclusive = true;
                                }
                                gVar.SysPara.EnabledPurchaseTax = true;
                                // The rate is kept as a string built from gFun.MyRound with
                                // TaxRateDP as the places, which is why TaxRateDP must already be
                                // set. decimal.Parse uses the current culture's number format, and
                                // a NULL rate throws just as the integer columns do.
                                gVar.SysPara.PurchaseTaxRate = gFun.MyRound(decimal.Parse(dr["purchase_tax_rate"].ToString()), gVar.SysPara.TaxRateDP).ToString();
                            }
                            else
                            {
                                gVar.SysPara.EnabledPurchaseTax = false;
                                // With purchase tax off, the stored rate column is not read at all
                                // and the text "0" is kept instead.
                                gVar.SysPara.PurchaseTaxRate = "0";
                            }

                            

                            // Only a stored 1 lets purchases be created by SO.
                            if (int.Parse(dr["enabled_purchased_by_so"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledPurchaseBySO = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledPurchaseBySO = false;
                            }


                            //销售是否具有低于底价限制功能
                            if (int.Parse(dr["enabled_sales_limit_price"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledMinPrice = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledMinPrice = false;
                            }

                            if (int.Parse(dr["enabled_other_fees_sales"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledOtherFeesSales = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledOtherFeesSales = false;
                            }

                            //是否允许库存小于0
                            if (int.Parse(dr["allow_negative_inventory"].ToString()) == 0)
                            {
                                // This is an == 0 test, so any non-zero value allows stock to go
                                // below zero.
                                gVar.SysPara.AllowNegativeInventory = false;
                            }
                            else
                            {
                                gVar.SysPara.AllowNegativeInventory = true;
                            }

                            //是否需要输入条码
                            if (int.Parse(dr["enabled_barcode"].ToString()) == 0)
                            {
                                // The barcode, brand, model and spec flags all use the == 0 test:
                                // 0 turns the field off and any other integer turns it on.
                                gVar.SysPara.EnabledBarcode = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledBarcode = true;
                            }



                            //是否需要输入商品品牌
                            if (int.Parse(dr["enabled_brand"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledBrand = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledBrand = true;
                            }

                            //是否需要输入商品model
                            if (int.Parse(dr["enabled_model"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledModel = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledModel = true;
                            }

                            //是否需要输入商品规格
                            if (int.Parse(dr["enabled_spec"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledSpec = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledSpec = true;
                            }

                            // Goods location is switched off here, and no column is read for it.
                            gVar.SysPara.EnabledGoodsLocation = false;

                            // Taxed sales price starts false and can only turn true inside the
                            // sales-tax branch, so with enabled_sales_tax 0 it stays false.
                            // EnabledSalesTax itself is only assigned true here, so with the
                            // column at 0 it keeps its new-instance value.
                            gVar.SysPara.EnabledSalesTaxedPrice = false;

                            //如果启用了销售税
                            if (int.Parse(dr["enabled_sales_tax"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledSalesTax = true;


                                // With the taxed-price column set to 1, either of two paths turns
                                // the flag on. One is a non-null license whose EditionType is 5 or
                                // whose CanUseTaxedPrice is 1. The other is an online trial that
                                // hasn't expired, which skips the license check; for example, a
                                // trial with gLicense null and gblnHasExpired false still gets
                                // taxed prices.
                                if (int.Parse(dr["enabled_taxed_price"].ToString()) == 1)
                                {
                                    if (gVar.gLicense != null)
                                    {
                                        if (gVar.gLicense.EditionType == 5 || gVar.gLicense.CanUseTaxedPrice == 1)
                                        {
                                            gVar.SysPara.EnabledSalesTaxedPrice = true;
                                        }
                                    }


                                    //in online trial, not care about license
                                    if (gVar.gblnIsUsingOnlineTrial && !gVar.gblnHasExpired)
                                    {
                                        if (int.Parse(dr["enabled_taxed_price"].ToString()) == 1)
                                        {
                                            gVar.SysPara.EnabledSalesTaxedPrice = true;
                                        }
                                    }

                                }
                                else
                                {
                                    if (gVar.gLicense != null)
                                    {
                                        if ( gVar.gLicense.CanUseTaxedPrice == 1)
                                        {
                                            gVar.SysPara.EnabledSalesTaxedPrice = true;
                                        }
                                    }
                                }
                            }

                           // IsSalesPriceTaxInclusive depends on the taxed-price result computed
                           // just above, so this must stay after that block. With taxed prices
                           // off, the inclusive column is not consulted and the flag stays false.
                           gVar.SysPara.IsSalesPriceTaxInclusive = false;

                            if (gVar.SysPara.EnabledSalesTaxedPrice)
                            {
                                if (int.Parse(dr["is_tax_inclusive_for_items_sales_price"].ToString()) == 1)
                                {
                                    gVar.SysPara.IsSalesPriceTaxInclusive = true;
                                }

                            }
                
                                
                            // dp2 comes from the same tax_rate_decimal_places column as TaxRateDP,
                            // so the sales rate is rounded to the same places as the purchase
                            // rate. It is read even when sales tax is off, so a NULL tax_rate
                            // throws whatever that flag says.
                            int dp2 = int.Parse(dr["tax_rate_decimal_places"].ToString());
                            gVar.SysPara.SalesTaxRate = gFun.MyRound(decimal.Parse(dr["tax_rate"].ToString()), dp2).ToString();




                            // This permission is copied whether or not sales tax is enabled.
                            if (int.Parse(dr["can_modify_tax_rate_when_billing"].ToString()) == 1)
                            {
                                gVar.SysPara.CanModifySalesTaxRate = true;
                            }
                            else
                            {
                                gVar.SysPara.CanModifySalesTaxRate = false;
                            }



                            //是否需要在销售帐中输入快递
                            if (int.Parse(dr["enabled_sales_shipping"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledShippingInSales = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledShippingInSales = false;
                            }
                            
                            
                            //是否需要使用批号
                            if (blnAltimateOnly && int.Parse(dr["enabled_batch_no"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledBatchNo = true;
                                gVar.SysPara.EnabledExpirationDate = (int.Parse(dr["enabled_expiration_date"].ToString()) == 1);


                                // The four expiration-date display settings are read only while
                                // expiration dates are on; otherwise they are not assigned and
                                // keep their new-instance values. The separator is copied as the
                                // stored text, with no parsing, and a NULL separator becomes an
                                // empty string.
                                if (gVar.SysPara.EnabledExpirationDate)
                                {
                                    gVar.SysPara.enabledGs1DatabarExpandedComposite = int.Parse(dr["enabled_gs1_databar_expanded_composite"].ToString()) == 1;
                                    // The year length is copied as the stored integer without any
                                    // range check.
                                    gVar.SysPara.displayed_year_length = int.Parse(dr["displayed_year_length"].ToString());
                                    gVar.SysPara.show_day_of_expiration_date = int.Parse(dr["show_day_of_expiration_date"].ToString()) == 1;
                                    gVar.SysPara.expiration_date_separator =  dr["expiration_date_separator"].ToString();
                                }
                                
                            }
                            else
                            {
                                gVar.SysPara.EnabledBatchNo = false;
                                gVar.SysPara.EnabledExpirationDate = false;
                            }
                            
                            // A stored 0 is replaced with -3, so this default never ends up as
                            // zero. Any other value, for example -6 or 12, is kept exactly as
                            // read.
                            gVar.SysPara.DefaultShowRecentMonthsForQuery = int.Parse(dr["default_show_recent_months_for_query"].ToString());
                            if (gVar.SysPara.DefaultShowRecentMonthsForQuery == 0)
                            {
                                gVar.SysPara.DefaultShowRecentMonthsForQuery = -3;
                            }

                        

                            //是否是否需要分别输入发货日志
                            if (int.Parse(dr["so_separate_ship_date"].ToString()) == 0)
                            {
                                // This is an == 0 test, so any non-zero value makes SO ship dates
                                // separate.
                                gVar.SysPara.SeparateShipDateSO = false;
                            }
                            else
                            {
                                gVar.SysPara.SeparateShipDateSO = true;
                            }

                            //是否需要在采购帐中输入快递
                            if (int.Parse(dr["enabled_freight"].ToString()) == 0)
                            {
                                // The enabled_freight column is what drives the purchasing
                                // shipping flag; any non-zero value turns it on.
                                gVar.SysPara.EnabledShippingInPurchasing = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledShippingInPurchasing = true;
                            }
                            //是否需要商品自定义字段

                            int nEnabledUDFNum = 0;

                            // Each of the five goods UDF slots follows the same rule. A slot is on
                            // when its column is non-zero, and only then is its display name read
                            // and the counter raised. A disabled slot's name is not assigned, so
                            // it keeps its new-instance value.
                            if (int.Parse(dr["enabled_goods_udf1"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF1 = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF1 = true;
                                gVar.SysPara.GoodsUDFName1 = dr["goods_udf_name1"].ToString();
                                nEnabledUDFNum++;
                            }



                            if (int.Parse(dr["enabled_goods_udf2"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF2 = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF2 = true;
                                gVar.SysPara.GoodsUDFName2 = dr["goods_udf_name2"].ToString();
                                nEnabledUDFNum++;
                            }


                            if (int.Parse(dr["enabled_goods_udf3"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF3 = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF3 = true;
                                gVar.SysPara.GoodsUDFName3 = dr["goods_udf_name3"].ToString();
                                nEnabledUDFNum++;
                            }

                            if (int.Parse(dr["enabled_goods_udf4"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF4 = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF4 = true;
                                gVar.SysPara.GoodsUDFName4 = dr["goods_udf_name4"].ToString();
                                nEnabledUDFNum++;
                            }


                            if (int.Parse(dr["enabled_goods_udf5"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF5 = false;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF5 = true;
                                gVar.SysPara.GoodsUDFName5 = dr["goods_udf_name5"].ToString();
                                nEnabledUDFNum++;
                            }

                            // EnabledGoodsUDF summarizes the five slots. For example, slots 2 and
                            // 5 on gives nEnabledUDFNum 2 and true; no slot on gives 0 and false.
                            if (nEnabledUDFNum > 0)
                            {
                                gVar.SysPara.EnabledGoodsUDF = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledGoodsUDF = false;
                            }




                            //是否需要使用报价单自定义字段
                            if (int.Parse(dr["enabled_qtn_custom_fields"].ToString()) == 0)
                            {
                                // The custom-field sections for qtn, so, sb, po and ri share one
                                // shape: a master flag, five per-field flags assigned only when
                                // the master is non-zero, and five names that are always read.
                                gVar.SysPara.EnabledQtnCustomFileds = false;
                            }
                            else
                            {
                                // When the master flag is 0, none of the five per-field flags is
                                // assigned and each keeps its new-instance value, so the per-field
                                // flags only carry meaning together with the master flag.
                                gVar.SysPara.EnabledQtnCustomFileds = true;

                                if (int.Parse(dr["enabled_qtn_custom_field1"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled1 = false;

                                }
                                else
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled1 = true;
                                }

                                if (int.Parse(dr["enabled_qtn_custom_field2"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled2 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled2 = true;
                                }
                                if (int.Parse(dr["enabled_qtn_custom_field3"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled3 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled3 = true;
                                }
                                if (int.Parse(dr["enabled_qtn_custom_field4"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled4 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled4 = true;
                                }
                                if (int.Parse(dr["enabled_qtn_custom_field5"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled5 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledQtnCustomFiled5 = true;
                                }
                            }

                            // These names are read whether or not the section is enabled. A NULL
                            // name is not a parse failure here, because DBNull.ToString() gives an
                            // empty string.
                            gVar.SysPara.QtnCustomFiledName1 = dr["qtn_custom_field_name1"].ToString();
                            gVar.SysPara.QtnCustomFiledName2 = dr["qtn_custom_field_name2"].ToString();
                            gVar.SysPara.QtnCustomFiledName3 = dr["qtn_custom_field_name3"].ToString();
                            gVar.SysPara.QtnCustomFiledName4 = dr["qtn_custom_field_name4"].ToString();
                            gVar.SysPara.QtnCustomFiledName5 = dr["qtn_custom_field_name5"].ToString();





                            //是否需要使用销售单自定义字段
                            if (int.Parse(dr["enabled_so_custom_fields"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledSoCustomFileds = false;
                            }
                            else
                            {
                                // The same master-then-fields layout as the qtn section, reading
                                // the so_ columns; each per-field test is == 0, so any non-zero
                                // value turns that field on.
                                gVar.SysPara.EnabledSoCustomFileds = true;



                                if (int.Parse(dr["enabled_so_custom_field1"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSoCustomFiled1 = false;

                                }
                                else
                                {
                                    gVar.SysPara.EnabledSoCustomFiled1 = true;
                                }

                                if (int.Parse(dr["enabled_so_custom_field2"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSoCustomFiled2 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSoCustomFiled2 = true;
                                }
                                if (int.Parse(dr["enabled_so_custom_field3"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSoCustomFiled3 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSoCustomFiled3 = true;
                                }
                                if (int.Parse(dr["enabled_so_custom_field4"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSoCustomFiled4 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSoCustomFiled4 = true;
                                }
                                if (int.Parse(dr["enabled_so_custom_field5"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSoCustomFiled5 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSoCustomFiled5 = true;
                                }
                            }

                            // The so names are copied unconditionally, just as the qtn names are.
                            gVar.SysPara.SoCustomFiledName1 = dr["so_custom_field_name1"].ToString();
                            gVar.SysPara.SoCustomFiledName2 = dr["so_custom_field_name2"].ToString();
                            gVar.SysPara.SoCustomFiledName3 = dr["so_custom_field_name3"].ToString();
                            gVar.SysPara.SoCustomFiledName4 = dr["so_custom_field_name4"].ToString();
                            gVar.SysPara.SoCustomFiledName5 = dr["so_custom_field_name5"].ToString();



                            //是否需要使用送货单自定义字段
                            if (int.Parse(dr["enabled_sb_custom_fields"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledSbCustomFileds = false;
                            }
                            else
                            {
                                // The sb section repeats the same layout, and its per-field flags
                                // stay unassigned while the master flag is 0.
                                gVar.SysPara.EnabledSbCustomFileds = true;



                                if (int.Parse(dr["enabled_sb_custom_field1"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSbCustomFiled1 = false;

                                }
                                else
                                {
                                    gVar.SysPara.EnabledSbCustomFiled1 = true;
                                }

                                if (int.Parse(dr["enabled_sb_custom_field2"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSbCustomFiled2 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSbCustomFiled2 = true;
                                }
                                if (int.Parse(dr["enabled_sb_custom_field3"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSbCustomFiled3 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSbCustomFiled3 = true;
                                }
                                if (int.Parse(dr["enabled_sb_custom_field4"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSbCustomFiled4 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSbCustomFiled4 = true;
                                }
                                if (int.Parse(dr["enabled_sb_custom_field5"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledSbCustomFiled5 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledSbCustomFiled5 = true;
                                }
                            }

                            // The sb names are read even when the section is off, so they are
                            // available if the section is later turned on without a reload.
                            gVar.SysPara.SbCustomFiledName1 = dr["sb_custom_field_name1"].ToString();
                            gVar.SysPara.SbCustomFiledName2 = dr["sb_custom_field_name2"].ToString();
                            gVar.SysPara.SbCustomFiledName3 = dr["sb_custom_field_name3"].ToString();
                            gVar.SysPara.SbCustomFiledName4 = dr["sb_custom_field_name4"].ToString();
                            gVar.SysPara.SbCustomFiledName5 = dr["sb_custom_field_name5"].ToString();



                            //是否需要使用采购单自定义字段
                            if (int.Parse(dr["enabled_po_custom_fields"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledPoCustomFileds = false;
                            }
                            else
                            {
                                // The po section follows the same layout; the five per-field tests
                                // are independent, so any mix of fields can be on.
                                gVar.SysPara.EnabledPoCustomFileds = true;



                                if (int.Parse(dr["enabled_po_custom_field1"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledPoCustomFiled1 = false;

                                }
                                else
                                {
                                    gVar.SysPara.EnabledPoCustomFiled1 = true;
                                }

                                if (int.Parse(dr["enabled_po_custom_field2"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledPoCustomFiled2 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledPoCustomFiled2 = true;
                                }
                                if (int.Parse(dr["enabled_po_custom_field3"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledPoCustomFiled3 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledPoCustomFiled3 = true;
                                }
                                if (int.Parse(dr["enabled_po_custom_field4"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledPoCustomFiled4 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledPoCustomFiled4 = true;
                                }
                                if (int.Parse(dr["enabled_po_custom_field5"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledPoCustomFiled5 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledPoCustomFiled5 = true;
                                }
                            }

                            // The po names are copied unconditionally; a NULL name gives an empty
                            // string rather than an exception.
                            gVar.SysPara.PoCustomFiledName1 = dr["po_custom_field_name1"].ToString();
                            gVar.SysPara.PoCustomFiledName2 = dr["po_custom_field_name2"].ToString();
                            gVar.SysPara.PoCustomFiledName3 = dr["po_custom_field_name3"].ToString();
                            gVar.SysPara.PoCustomFiledName4 = dr["po_custom_field_name4"].ToString();
                            gVar.SysPara.PoCustomFiledName5 = dr["po_custom_field_name5"].ToString();




                            //是否需要使用入库单自定义字段
                            if (int.Parse(dr["enabled_ri_custom_fields"].ToString()) == 0)
                            {
                                gVar.SysPara.EnabledRiCustomFileds = false;
                            }
                            else
                            {
                                // The ri section is the last of the five custom-field sections and
                                // follows the same master-then-fields rule.
                                gVar.SysPara.EnabledRiCustomFileds = true;



                                if (int.Parse(dr["enabled_ri_custom_field1"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledRiCustomFiled1 = false;

                                }
                                else
                                {
                                    gVar.SysPara.EnabledRiCustomFiled1 = true;
                                }

                                if (int.Parse(dr["enabled_ri_custom_field2"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledRiCustomFiled2 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledRiCustomFiled2 = true;
                                }
                                if (int.Parse(dr["enabled_ri_custom_field3"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledRiCustomFiled3 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledRiCustomFiled3 = true;
                                }
                                if (int.Parse(dr["enabled_ri_custom_field4"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledRiCustomFiled4 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledRiCustomFiled4 = true;
                                }
                                if (int.Parse(dr["enabled_ri_custom_field5"].ToString()) == 0)
                                {
                                    gVar.SysPara.EnabledRiCustomFiled5 = false;
                                }
                                else
                                {
                                    gVar.SysPara.EnabledRiCustomFiled5 = true;
                                }
                            }

                            // The ri names are read regardless of the ri master flag.
                            gVar.SysPara.RiCustomFiledName1 = dr["ri_custom_field_name1"].ToString();
                            gVar.SysPara.RiCustomFiledName2 = dr["ri_custom_field_name2"].ToString();
                            gVar.SysPara.RiCustomFiledName3 = dr["ri_custom_field_name3"].ToString();
                            gVar.SysPara.RiCustomFiledName4 = dr["ri_custom_field_name4"].ToString();
                            gVar.SysPara.RiCustomFiledName5 = dr["ri_custom_field_name5"].ToString();



                            //是否需要使用客户订单号 
                            if (int.Parse(dr["enabled_customer_po_no"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledCustomerPONo = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledCustomerPONo = false;
                            }




                            //是否需要使用付款条件 
                            if (int.Parse(dr["enabled_payment_terms"].ToString()) == 1)
                            {
                                // The enabled_payment_terms column drives the sales-side payment
                                // terms flag.
                                gVar.SysPara.EnabledSalesPaymentTerms = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledSalesPaymentTerms = false;
                            }



                            //是否需要在销售单中打印是否打印送货单的功能
                            if (int.Parse(dr["print_sb_when_inv_enabled"].ToString()) == 1)
                            {
                                // The print_sb_when_inv_enabled column drives EnabledPrintSB, and
                                // print_dn below drives EnabledPrintDN, both with the == 1 test.
                                gVar.SysPara.EnabledPrintSB = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledPrintSB = false;
                            }

                            //是否需要在送货单中打印是否打印欠货单的功能
                            if (int.Parse(dr["print_dn"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledPrintDN = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledPrintDN = false;
                            }

                            

                            //选单后是否允许选择相同商品的行
                            if (int.Parse(dr["allow_new_row_when_select_same_item"].ToString()) == 1)
                            {
                                // The allow_new_row_when_select_same_item column decides
                                // AllowSameItemOnList; only 1 allows it.
                                gVar.SysPara.AllowSameItemOnList = true;
                            }
                            else
                            {
                                gVar.SysPara.AllowSameItemOnList = false;
                            }

                            // Small change starts false and needs two things. First, either a
                            // non-null license with CanUseSmallChange 1 or the VIP check with its
                            // last argument true. Second, the enabled_small_change column set to
                            // 1. The column is parsed only when the first condition holds.
                            gVar.SysPara.EnabledSmallChange = false;
                            if ((gVar.gLicense != null && gVar.gLicense.CanUseSmallChange == 1) || CanUseVIPFeature(1, false, false, false, true))
                            {
                                if (int.Parse(dr["enabled_small_change"].ToString()) == 1)
                                {
                                    gVar.SysPara.EnabledSmallChange = true;
                                }

                            }

                            // Only a stored 1 enables delivery status.
                            if (int.Parse(dr["enabled_delivery_status"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledDeliveryStatus = true;
                            }
                            else
                            {
                                gVar.SysPara.EnabledDeliveryStatus = false;
                            }




                            // The database value is the source of truth for this option. The flag
                            // is set from it, and then the INI file is rewritten only when its
                            // value differs: database 0 with INI 1 writes 0, while equal values
                            // leave the file untouched.
                            int autoCheckNewVersionFromDB = int.Parse(dr["auto_check_new_version_when_startup"].ToString());
                            if (autoCheckNewVersionFromDB == 1)
                            {
                                gVar.SysPara.AutoCheckNewVersionWhenStartup = true;
                            }
                            else
                            {
                                gVar.SysPara.AutoCheckNewVersionWhenStartup = false;
                            }

                            //按数据库的为准，写入到INI文件
                            if (autoCheckNewVersionFromDB != GetAutoCheckNewVersionFromINI())
                            {
                                WriteAutoCheckNewVersionFromINI(autoCheckNewVersionFromDB);
                            }



                            //是否show升级按钮在关于窗口
                            int showUpgradeBtnOnAboutFromDB = int.Parse(dr["show_upgrade_btn_on_about"].ToString());

                            // This option is synced the same way as the auto-check option: the
                            // flag comes from the database, and the INI file is written only when
                            // the values don't match.
                            if (showUpgradeBtnOnAboutFromDB == 1)
                            {
                                gVar.SysPara.ShowUpgradeBtnOnAbout = true;
                            }
                            else
                            {
                                gVar.SysPara.ShowUpgradeBtnOnAbout = false;
                            }

                            //按数据库的为准，写入到INI文件
                            if (showUpgradeBtnOnAboutFromDB != GetShowUpgradeBtnFromINI())
                            {
                                WriteShowUpgradeBtnFromINI(showUpgradeBtnOnAboutFromDB);
                            }


                            // Picking needs a non-null license with CanUsePickup 1 and the column
                            // set to 1. Unlike several flags above, it has no online-trial path,
                            // so a trial without a license keeps it off.
                            gVar.SysPara.EnabledPicking = false;
                            if (gVar.gLicense != null)
                            {
                                if (gVar.gLicense.CanUsePickup == 1 && int.Parse(dr["enabled_picking"].ToString()) == 1)
                                {
                                    gVar.SysPara.EnabledPicking = true;
                                }
                            }

                            // Only a stored 1 enables the delivery way.
                            if (int.Parse(dr["enabled_delivery_way"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledDeliveryWay = true;
                            }
                            else
                            {

                                gVar.SysPara.EnabledDeliveryWay = false;

                            }


                            // This is the last setting read from sys_para. The reader closes when
                            // this block ends, before the price-level command runs on the same
                            // connection.
                            if (int.Parse(dr["enabled_delivery_date_on_invoice"].ToString()) == 1)
                            {
                                gVar.SysPara.EnabledDeliveryDateOnInvoice = true;
                            }
                            else
                            {

                                gVar.SysPara.EnabledDeliveryDateOnInvoice = false;

                            }





                        }



                    }
                }

                    

                    //载入价格列表


                    gVar.lstPriceType.Clear();

                    //空
                    gVar.lstPriceType.Add(new IDTextClass { id = null, text = "" });

                    //默认下拉选项
                    gVar.lstPriceType.Add(new IDTextClass { id = ((int)gVar.enumPriceLevel.PRICE_RETAIL).ToString(), text = gFun.ReadTextFromLanguage("10017") });
                    // The list order is fixed: a blank entry with a null id, then retail,
                    // wholesale and special with texts looked up by language key, then any custom
                    // levels. Ids are the enum values written as strings, matching how the custom
                    // ids are written below.
                    gVar.lstPriceType.Add(new IDTextClass { id = ((int)gVar.enumPriceLevel.PRICE_WHOLESALE).ToString(), text = gFun.ReadTextFromLanguage("10018") });
                    gVar.lstPriceType.Add(new IDTextClass { id = ((int)gVar.enumPriceLevel.PRICE_SPECIAL).ToString(), text = gFun.ReadTextFromLanguage("20418") });


                    // All custom price-type flags are reset before the query, so a level that is
                    // disabled in the database reads as off after a reload. The custom level names
                    // are not reset here.
                    gVar.SysPara.EnabledCustomPriceType = false;
                    gVar.SysPara.EnabledCustomPriceType1 = false;
                    gVar.SysPara.EnabledCustomPriceType2 = false;
                    gVar.SysPara.EnabledCustomPriceType3 = false;
                    gVar.SysPara.EnabledCustomPriceType4 = false;
                    gVar.SysPara.EnabledCustomPriceType5 = false;

                    // The lower bound is an enum value built into the SQL text, and only the owner
                    // id is a parameter. Rows come back by ascending price_level_id, which fixes
                    // their order in the list.
                    sql = "select * from customer_price_level  where owner_id=@owner_id and is_enabled=1  and price_level_id>=" + ((int)gVar.enumPriceLevel.PRICE_LEVEL_A).ToString() + " order by price_level_id asc ";

                // This command reuses the open connection. The sys_para reader has already been
                // disposed, which a second command on the same connection requires.
                using (var cmd = new MySqlCommand(sql, conn))
                {
                    // This query has the same 100-second limit as the sys_para query.
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (var dr = await cmd.ExecuteReaderAsync())
                    {
                        string strTempName = null;
                        int nPriceLevelID;
                        while (await dr.ReadAsync())
                        {
                        
                        // price_level_id must be integer text. A NULL or non-integer value throws
                        // and stops the list part-way, keeping the entries added so far.
                        nPriceLevelID = int.Parse(dr["price_level_id"].ToString());
                        strTempName = dr["price_level_name"].ToString();

                        // Levels A to E map to slots 1 to 5 and turn on EnabledCustomPriceType.
                        // Any id above those still gets a list entry but fills no slot. If two
                        // rows share an id, the later name overwrites the slot name and both rows
                        // are added to the list.
                        switch (nPriceLevelID)
                        {
                            case ((int)gVar.enumPriceLevel.PRICE_LEVEL_A):
                                gVar.SysPara.EnabledCustomPriceType1 = true;
                                // The guard only ever sets the summary flag to true, so once any
                                // level matches it stays true for the rest of the loop.
                                if (!gVar.SysPara.EnabledCustomPriceType)
                                {
                                    gVar.SysPara.EnabledCustomPriceType = true;
                                }
                                gVar.SysPara.CustomPriceTypeName1 = strTempName;
                                break;
                            case ((int)gVar.enumPriceLevel.PRICE_LEVEL_B):
                                gVar.SysPara.EnabledCustomPriceType2 = true;
                                if (!gVar.SysPara.EnabledCustomPriceType)
                                {
                                    gVar.SysPara.EnabledCustomPriceType = true;
                                }
                                gVar.SysPara.CustomPriceTypeName2 = strTempName;
                                break;
                            case ((int)gVar.enumPriceLevel.PRICE_LEVEL_C):
                                gVar.SysPara.EnabledCustomPriceType3 = true;
                                if (!gVar.SysPara.EnabledCustomPriceType)
                                {
                                    gVar.SysPara.EnabledCustomPriceType = true;
                                }
                                gVar.SysPara.CustomPriceTypeName3 = strTempName;
                                    break;
                            case ((int)gVar.enumPriceLevel.PRICE_LEVEL_D):
                                gVar.SysPara.EnabledCustomPriceType4 = true;
                                if (!gVar.SysPara.EnabledCustomPriceType)
                                {
                                        gVar.SysPara.EnabledCustomPriceType = true;
                                }
                                    gVar.SysPara.CustomPriceTypeName4 = strTempName;
                                    break;
                            case ((int)gVar.enumPriceLevel.PRICE_LEVEL_E):
                                    gVar.SysPara.EnabledCustomPriceType5 = true;
                                    if (!gVar.SysPara.EnabledCustomPriceType)
                                        {
                                        gVar.SysPara.EnabledCustomPriceType = true;
                                    }
                                    gVar.SysPara.CustomPriceTypeName5 = strTempName;
                                    break;
                            }



                            // Every row read is added, whether or not it matched a slot. For
                            // example, rows for A and C give two entries after the three fixed
                            // levels, in that order, with slots 1 and 3 on and slots 2, 4 and 5
                            // off.
                            gVar.lstPriceType.Add(new IDTextClass { id = nPriceLevelID.ToString(), text = strTempName });


                        }
                    }
                }
                }
            }// end of try
            catch (Exception e)
            {

                // Errors are shown in a message box with the exception message and then swallowed.
                // The returned task completes normally, so callers can't tell a failed load from a
                // good one.
                System.Windows.MessageBox.Show(e.Message);
            }




        }

        

    }//end of class




}
