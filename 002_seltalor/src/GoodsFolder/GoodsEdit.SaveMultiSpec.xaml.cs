/*
 * Saves every row of the multi-spec list mlstSpecSource as its own goods record, with all rows
 * sharing one group ID, inside the transaction passed in by the caller. Header values such as
 * name, model, units, brand, currency and tracking come in as parameters, while per-row values
 * (codes, prices, spec IDs, UDFs) come from the list. New rows are appended to one multi-row
 * INSERT and existing rows to a chain of UPDATE statements joined by semicolons; each kind is
 * flushed at 500 rows and once more after the loop. The saved codes are then looked up to get
 * goods_id values, and the resulting table goes with the transaction to the initial-stock and
 * picture steps. Any failed step or exception returns false; the transaction is neither committed
 * nor rolled back here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.GoodsFolder {
    public partial class GoodsEdit : UserControl {

        /// <summary>
        /// Returns true only when every step ran to the end. mintOpType 1 treats all rows as new,
        /// and 2 edits existing goods while inserting any rows that have no GoodsID yet.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SaveMultiSpec(MySqlConnector.MySqlTransaction tran, string strGoodsName, string strModel, string strBrandID, string strSmallUnitID, int intEnableDualUnits, string strLargeUnitID, string strConversionRate, int intCurrrencyIDPurchase, decimal decExRatePurchase, int intNeedTrackInventory) {
            bool blnRet = false;
            try {
                // An empty list shows a message and writes nothing.
                if (mlstSpecSource.Count <= 0) {
                    System.Windows.MessageBox.Show(seltalor.Util.gFun.ReadTextFromLanguage("30064"));
                    return false;
                }
                // The code and barcode check runs before anything is written; when it reports true
                // the save stops with no changes made.
                if (await this.ExistGoodsCodeAndBarcodeMSpec()) {
                    return false;
                }
                // A new save always gets a fresh group ID. An edit keeps the current one and
                // creates it only when it is null, so every row stays in one group. Any other op
                // type stops the save.
                if (this.mintOpType == 1) {
                    this.mstrCurGroupID = await this.CreateGroupID(strGoodsName, strModel);
                } else if (this.mintOpType == 2) {
                    if (this.mstrCurGroupID == null) {
                        this.mstrCurGroupID = await this.CreateGroupID(strGoodsName, strModel);
                    }
                } else {
                    return false;
                }
                // Must succeed before any row is written; if it fails, the save stops here.
                if (!await this.DeleteGoodsForNoNeedForEdit(tran)) {
                    return false;
                }
                int intEnableInventoryAlert = 0;
                // A null IsChecked (indeterminate) compares unequal to true and so counts as
                // unchecked.
                bool? checkState = this.chkEnableInventoryAlert.IsChecked;
                if (seltalor.Util.sysFun.CanUseInventoryAlert() && checkState == true) {
                    intEnableInventoryAlert = 1;
                }
                // A missing category ID, or a category at level 0, is replaced by the ID from
                // GetOtherCategoryID, which is looked up within the same transaction.
                if (mstrCurCategoryID == null || mstrCurCategoryID.Length <= 0 || mintCurCategoryLevel == 0) {
                    mstrCurCategoryID = await seltalor.Util.GoodsClass.GetOtherCategoryID(seltalor.Util.gVar.gstrOwnerID, tran, null);
                }
                // Despite its name, cmd holds the current row's minimum-stock value.
                string cmd = "";
                string strGoodsID = "";
                int intEnableBatchNo = 0;
                // Batch numbers are enabled for the goods only when the system setting and the
                // checkbox both allow them.
                if (seltalor.Util.gVar.SysPara.EnabledBatchNo && this.chkEnableBatchNo.IsChecked == true) {
                    intEnableBatchNo = 1;
                }

                // These are declared outside the loop. With dual units off they are never read
                // from the rows, so they start null, become "0" on the first row, and every row is
                // written with zero large-unit prices. With dual units on, each row overwrites
                // them.
                string strPurchasePriceLU = null;
                string strRetailPriceLU = null;
                string strWholesalePriceLU = null;
                // These count rows in the current pending batch, not in the whole save; they go
                // back to 0 after each flush.
                int intCountInsert = 0;
                int intCountUpdate = 0;
                string strSqlInsert = "";
                string strSqlUpdate = "";
                // Collects every row's code, each passed through SngQuote and joined with commas,
                // for the IN list of the goods_id lookup after all writes.
                string strAllGoodsCode = "";
                // The order of values in each row built below must match this column list exactly;
                // adding a column means adding its value at the same position.
                string strHeadInsert = "insert into goods(goods_name,goods_code,barcode,model,category_id,currency_id_purchase,ex_rate_purchase,purchase_price,retail_price,wholesale_price,small_unit_id,big_unit_id,unit_conversion_rate,remark,udf1,udf2,udf3,udf4,udf5,is_multi_spec,spec,enabled_double_units,purchase_price_big_unit,retail_price_big_unit,wholesale_price_big_unit,group_id,has_spec_id_1,spec_type_id_1,spec_id_1,has_spec_id_2,spec_type_id_2,spec_id_2,has_spec_id_3,spec_type_id_3,spec_id_3,brand_id,udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit,owner_id,enabled_batch_no,enabled_inventory_alert,min_stock,limit_price,limit_price_big_unit,track_inventory)values ";

                for (int intI = 0; intI < mlstSpecSource.Count; intI++) {
                    // Spec slots default to "0" for the flag, type and ID, and keep those values
                    // when the row has no ID for that slot.
                    string strHasSpecId1 = "0";
                    string strHasSpecId2 = "0";
                    string strHasSpecId3 = "0";
                    string strSpecTypeId1 = "0";
                    string strSpecTypeId2 = "0";
                    string strSpecTypeId3 = "0";
                    string strSpecId1 = "0";
                    string strSpecId2 = "0";
                    string strSpecId3 = "0";
                    string strRemark = mlstSpecSource[intI].Remark;
                    if (strRemark == null) {
                        strRemark = "";
                    }

                    string strGoodsCodeCur = mlstSpecSource[intI].GoodsCode;
                    // A comma goes only between entries, never before the first one.
                    if (strAllGoodsCode.Length > 0) {
                        strAllGoodsCode += ",";
                    }
                    strAllGoodsCode += seltalor.Util.gFun.SngQuote(strGoodsCodeCur);

                    string strBarcodeCur = mlstSpecSource[intI].Barcode;
                    if (strBarcodeCur == null) {
                        strBarcodeCur = "";
                    }

                    if (strModel == null) {
                        strModel = "";
                    }

                    string strCustomPropery1 = "";
                    string strCustomPropery2 = "";
                    string strCustomPropery3 = "";
                    string strCustomPropery4 = "";
                    string strCustomPropery5 = "";
                    // A UDF value is copied only when both the master UDF switch and that field's
                    // own switch are on. Otherwise the empty string is written, on update as well,
                    // replacing whatever was stored.
                    if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF) {
                        if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF1) {
                            strCustomPropery1 = mlstSpecSource[intI].Udf1;
                            if (strCustomPropery1 == null) {
                                strCustomPropery1 = "";
                            }
                        }
                        if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF2) {
                            strCustomPropery2 = mlstSpecSource[intI].Udf2;
                            if (strCustomPropery2 == null) {
                                strCustomPropery2 = "";
                            }
                        }
                        if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF3) {
                            strCustomPropery3 = mlstSpecSource[intI].Udf3;
                            if (strCustomPropery3 == null) {
                                strCustomPropery3 = "";
                            }
                        }
                        if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF4) {
                            strCustomPropery4 = mlstSpecSource[intI].Udf4;
                            if (strCustomPropery4 == null) {
                                strCustomPropery4 = "";
                            }
                        }
                        if (seltalor.Util.gVar.SysPara.EnabledGoodsUDF5) {
                            strCustomPropery5 = mlstSpecSource[intI].Udf5;
                            if (strCustomPropery5 == null) {
                                strCustomPropery5 = "";
                            }
                        }
                    }

                    // A null or empty price becomes "0" before it passes through StandardSQLNumber
                    // into the SQL.
                    string strPurchasePrice = mlstSpecSource[intI].PurchasePrice;
                    if (strPurchasePrice == null || strPurchasePrice.Length <= 0) {
                        strPurchasePrice = "0";
                    }
                    string strRetailPrice = mlstSpecSource[intI].RetailPrice;
                    if (strRetailPrice == null || strRetailPrice.Length <= 0) {
                        strRetailPrice = "0";
                    }
                    string strWholeSalePrice = mlstSpecSource[intI].WholeSalePrice;
                    if (strWholeSalePrice == null || strWholeSalePrice.Length <= 0) {
                        strWholeSalePrice = "0";
                    }
                    string strLimitPrice = mlstSpecSource[intI].LimitPrice;
                    if (strLimitPrice == null || strLimitPrice.Length <= 0) {
                        strLimitPrice = "0";
                    }
                    string strLimitPriceLU = mlstSpecSource[intI].LimitPriceLU;
                    if (strLimitPriceLU == null || strLimitPriceLU.Length <= 0) {
                        strLimitPriceLU = "0";
                    }
                    // GetMultiSpecText supplies the text stored in the spec column for this row.
                    string strMultiSpec = GetMultiSpecText(intI);

                    if (intEnableDualUnits == 1) {
                        strPurchasePriceLU = mlstSpecSource[intI].PurchasePriceLU;
                        strRetailPriceLU = mlstSpecSource[intI].RetailPriceLU;
                        strWholesalePriceLU = mlstSpecSource[intI].WholeSalePriceLU;
                    }

                    if (strPurchasePriceLU == null || strPurchasePriceLU.Length <= 0) {
                        strPurchasePriceLU = "0";
                    }
                    if (strRetailPriceLU == null || strRetailPriceLU.Length <= 0) {
                        strRetailPriceLU = "0";
                    }
                    if (strWholesalePriceLU == null || strWholesalePriceLU.Length <= 0) {
                        strWholesalePriceLU = "0";
                    }

                    // A non-null SpecIDn sets that slot's flag to 1 and copies its type and ID.
                    // For example, a row with SpecID1 and SpecID2 set and SpecID3 null gets flags
                    // 1, 1, 0, and slot 3 keeps type 0 and ID 0.
                    if (mlstSpecSource[intI].SpecID1 != null) {
                        strHasSpecId1 = "1";
                        strSpecTypeId1 = mlstSpecSource[intI].SpecTypeID1;
                        strSpecId1 = mlstSpecSource[intI].SpecID1;
                    }
                    if (mlstSpecSource[intI].SpecID2 != null) {
                        strHasSpecId2 = "1";
                        strSpecTypeId2 = mlstSpecSource[intI].SpecTypeID2;
                        strSpecId2 = mlstSpecSource[intI].SpecID2;
                    }
                    if (mlstSpecSource[intI].SpecID3 != null) {
                        strHasSpecId3 = "1";
                        strSpecTypeId3 = mlstSpecSource[intI].SpecTypeID3;
                        strSpecId3 = mlstSpecSource[intI].SpecID3;
                    }

                    string strCustomPrice1 = mlstSpecSource[intI].CustomPrice1;
                    if (strCustomPrice1 == null || strCustomPrice1.Length <= 0) {
                        strCustomPrice1 = "0";
                    }
                    string strCustomPrice2 = mlstSpecSource[intI].CustomPrice2;
                    if (strCustomPrice2 == null || strCustomPrice2.Length <= 0) {
                        strCustomPrice2 = "0";
                    }
                    string strCustomPrice3 = mlstSpecSource[intI].CustomPrice3;
                    if (strCustomPrice3 == null || strCustomPrice3.Length <= 0) {
                        strCustomPrice3 = "0";
                    }
                    string strCustomPrice4 = mlstSpecSource[intI].CustomPrice4;
                    if (strCustomPrice4 == null || strCustomPrice4.Length <= 0) {
                        strCustomPrice4 = "0";
                    }
                    string strCustomPrice5 = mlstSpecSource[intI].CustomPrice5;
                    if (strCustomPrice5 == null || strCustomPrice5.Length <= 0) {
                        strCustomPrice5 = "0";
                    }

                    string strCustomPrice1LU = mlstSpecSource[intI].CustomPrice1LU;
                    if (strCustomPrice1LU == null || strCustomPrice1LU.Length <= 0) {
                        strCustomPrice1LU = "0";
                    }
                    string strCustomPrice2LU = mlstSpecSource[intI].CustomPrice2LU;
                    if (strCustomPrice2LU == null || strCustomPrice2LU.Length <= 0) {
                        strCustomPrice2LU = "0";
                    }
                    string strCustomPrice3LU = mlstSpecSource[intI].CustomPrice3LU;
                    if (strCustomPrice3LU == null || strCustomPrice3LU.Length <= 0) {
                        strCustomPrice3LU = "0";
                    }
                    string strCustomPrice4LU = mlstSpecSource[intI].CustomPrice4LU;
                    if (strCustomPrice4LU == null || strCustomPrice4LU.Length <= 0) {
                        strCustomPrice4LU = "0";
                    }
                    string strCustomPrice5LU = mlstSpecSource[intI].CustomPrice5LU;
                    if (strCustomPrice5LU == null || strCustomPrice5LU.Length <= 0) {
                        strCustomPrice5LU = "0";
                    }

                    cmd = "0";
                    // Minimum stock is taken per row only when inventory alerts are usable and not
                    // kept per sub-warehouse; otherwise it stays "0". The update below still
                    // writes it whenever alerts are usable, so with sub-warehouse alerts an
                    // updated row gets min_stock 0.
                    if (seltalor.Util.sysFun.CanUseInventoryAlert() && !seltalor.Util.gVar.SysPara.IsSubWarehouseAlert) {
                        cmd = mlstSpecSource[intI].MinStock;
                        if (cmd == null || cmd.Length <= 0) {
                            cmd = "0";
                        }
                    }

                    bool blnInsert;
                    // A new save inserts every row even if it carries a GoodsID; an edit inserts
                    // only rows without one and updates the rest.
                    if (mintOpType == 1) {
                        blnInsert = true;
                    } else if (mlstSpecSource[intI].GoodsID == null) {
                        blnInsert = true;
                    } else {
                        blnInsert = false;
                    }

                    if (blnInsert) {
                        intCountInsert++;
                        // The first pending row starts the statement with the column header; later
                        // rows are appended after a comma.
                        if (strSqlInsert.Length <= 0) {
                            strSqlInsert = strHeadInsert;
                        } else {
                            strSqlInsert += ",";
                        }
                        // Category, currency, unit, group, spec, brand and owner IDs are
                        // concatenated unquoted. is_multi_spec is the literal 1, and text values
                        // pass through SngQuote while numbers pass through StandardSQLNumber.
                        strSqlInsert += "(" + seltalor.Util.gFun.SngQuote(strGoodsName) + "," + seltalor.Util.gFun.SngQuote(strGoodsCodeCur) + "," + seltalor.Util.gFun.SngQuote(strBarcodeCur)
                             + "," + seltalor.Util.gFun.SngQuote(strModel) + "," + mstrCurCategoryID + "," + intCurrrencyIDPurchase.ToString() + "," + seltalor.Util.gFun.StandardSQLNumber(decExRatePurchase.ToString()) + ","
                            + seltalor.Util.gFun.StandardSQLNumber(strPurchasePrice) + "," + seltalor.Util.gFun.StandardSQLNumber(strRetailPrice) + "," + seltalor.Util.gFun.StandardSQLNumber(strWholeSalePrice) + "," + strSmallUnitID + "," + strLargeUnitID + ","
                            + seltalor.Util.gFun.StandardSQLNumber(strConversionRate) + "," + seltalor.Util.gFun.SngQuote(strRemark) + "," + seltalor.Util.gFun.SngQuote(strCustomPropery1) + "," + seltalor.Util.gFun.SngQuote(strCustomPropery2)
                            + "," + seltalor.Util.gFun.SngQuote(strCustomPropery3) + "," + seltalor.Util.gFun.SngQuote(strCustomPropery4) + "," + seltalor.Util.gFun.SngQuote(strCustomPropery5) + ",1,"
                            + seltalor.Util.gFun.SngQuote(strMultiSpec) + "," + intEnableDualUnits.ToString() + "," + seltalor.Util.gFun.StandardSQLNumber(strPurchasePriceLU) + "," + seltalor.Util.gFun.StandardSQLNumber(strRetailPriceLU) + ","
                            + seltalor.Util.gFun.StandardSQLNumber(strWholesalePriceLU) + "," + mstrCurGroupID + "," + strHasSpecId1 + "," + strSpecTypeId1 + "," + strSpecId1 + "," + strHasSpecId2 + "," + strSpecTypeId2 + "," + strSpecId2
                            + "," + strHasSpecId3 + "," + strSpecTypeId3 + "," + strSpecId3 + "," + strBrandID + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice1) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice2) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice3) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice4) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice5)
                            + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice1LU) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice2LU) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice3LU) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice4LU) + "," + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice5LU)
                            + "," + seltalor.Util.gVar.gstrOwnerID + "," + intEnableBatchNo.ToString() + "," + intEnableInventoryAlert.ToString() + "," + seltalor.Util.gFun.StandardSQLNumber(cmd) + "," +
                            seltalor.Util.gFun.StandardSQLNumber(strLimitPrice) + "," + seltalor.Util.gFun.StandardSQLNumber(strLimitPriceLU) + "," + intNeedTrackInventory.ToString() + ")";

                        // Every 500 rows the batch runs, and the affected-row count must equal the
                        // rows in it, otherwise the save fails. For example, 1,200 new rows flush
                        // after the 500th and 1,000th rows, and the remaining 200 flush after the
                        // loop.
                        if (intCountInsert >= 500) {
                            if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null) != intCountInsert) {
                                return false;
                            }
                            intCountInsert = 0;
                            strSqlInsert = "";
                        }
                    } else {
                        intCountUpdate++;
                        if (strSqlUpdate.Length > 0) {
                            strSqlUpdate += ";";
                        }
                        // The row's own GoodsID picks the record to change in the WHERE clause.
                        strGoodsID = mlstSpecSource[intI].GoodsID;

                        // The base update covers names, codes, category, sale prices, units, UDFs,
                        // spec slots, brand, tracking and batch flag. Purchase price, currency,
                        // exchange rate, limit prices and alert fields are added below only when
                        // allowed.
                        strSqlUpdate += "update goods set  goods_name=" + seltalor.Util.gFun.SngQuote(strGoodsName) + ", goods_code =" + seltalor.Util.gFun.SngQuote(strGoodsCodeCur) + ", barcode =" + seltalor.Util.gFun.SngQuote(strBarcodeCur) +
                                ", model=" + seltalor.Util.gFun.SngQuote(strModel) + ", category_id=" + mstrCurCategoryID +
                                ", retail_price =" + seltalor.Util.gFun.StandardSQLNumber(strRetailPrice) + ", wholesale_price=" + seltalor.Util.gFun.StandardSQLNumber(strWholeSalePrice) +
                                ", small_unit_id=" + strSmallUnitID + ", big_unit_id=" + strLargeUnitID +
                                ", unit_conversion_rate =" + seltalor.Util.gFun.StandardSQLNumber(strConversionRate) + ", remark=" + seltalor.Util.gFun.SngQuote(strRemark) + ", udf1=" + seltalor.Util.gFun.SngQuote(strCustomPropery1) +
                                ", udf2=" + seltalor.Util.gFun.SngQuote(strCustomPropery2) + ", udf3=" + seltalor.Util.gFun.SngQuote(strCustomPropery3) +
                                ", udf4=" + seltalor.Util.gFun.SngQuote(strCustomPropery4) + ", udf5=" + seltalor.Util.gFun.SngQuote(strCustomPropery5) + ", is_multi_spec=1, spec=" + seltalor.Util.gFun.SngQuote(strMultiSpec) +
                                ",has_spec_id_1 =" + strHasSpecId1 + ",spec_type_id_1 = " + strSpecTypeId1 + ",spec_id_1 = " + strSpecId1 +
                                ",has_spec_id_2 =" + strHasSpecId2 + ",spec_type_id_2 = " + strSpecTypeId2 + ",spec_id_2 = " + strSpecId2 +
                                ",has_spec_id_3 =" + strHasSpecId3 + ",spec_type_id_3 = " + strSpecTypeId3 + ",spec_id_3 = " + strSpecId3 +
                                ", enabled_double_units=" + intEnableDualUnits.ToString() + ", retail_price_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strRetailPriceLU) + ", wholesale_price_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strWholesalePriceLU) +
                                ",brand_id=" + strBrandID + ",udf_price1=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice1) + ",udf_price2=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice2) + ",udf_price3=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice3) +
                                ",udf_price4=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice4) + ",udf_price5=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice5) +
                                ",udf_price1_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice1LU) + ",udf_price2_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice2LU) + ",udf_price3_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice3LU) +
                                ",udf_price4_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice4LU) + ",udf_price5_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strCustomPrice5LU) +
                                ",remark=" + seltalor.Util.gFun.SngQuote(strRemark) + ",track_inventory=" + intNeedTrackInventory.ToString() + ",enabled_batch_no=" + intEnableBatchNo.ToString();

                        // Users without the min-price or cost right leave those stored columns
                        // untouched on update, whereas an insert always writes them.
                        if (seltalor.Util.sysFun.CanUseInventoryAlert()) {
                            strSqlUpdate += " ,enabled_inventory_alert=" + intEnableInventoryAlert.ToString() + ",min_stock=" + seltalor.Util.gFun.StandardSQLNumber(cmd);
                        }
                        if (seltalor.Util.gVar.gUser.CanViewMinPrice()) {
                            strSqlUpdate += " ,limit_price=" + seltalor.Util.gFun.StandardSQLNumber(strLimitPrice) + ", limit_price_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strLimitPriceLU);
                        }
                        if (seltalor.Util.gVar.gUser.CanViewCost()) {
                            strSqlUpdate += ",currency_id_purchase=" + intCurrrencyIDPurchase.ToString() + ",ex_rate_purchase=" +
                                seltalor.Util.gFun.StandardSQLNumber(decExRatePurchase.ToString()) +
                                ",purchase_price =" + seltalor.Util.gFun.StandardSQLNumber(strPurchasePrice) + ",purchase_price_big_unit=" + seltalor.Util.gFun.StandardSQLNumber(strPurchasePriceLU);
                        }
                        // The update is limited to this goods ID within the current owner.
                        strSqlUpdate += " where goods_id=" + strGoodsID + " and owner_id=" + seltalor.Util.gVar.gstrOwnerID;

                        // The update batch also flushes at 500 statements, but only a negative
                        // result is treated as failure, not a count mismatch.
                        if (intCountUpdate >= 500) {
                            if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null) < 0) {
                                return false;
                            }
                            intCountUpdate = 0;
                            strSqlUpdate = "";
                        }
                    }
                }

                // The leftover batches of fewer than 500 rows run here, and both checks treat only
                // a negative result as failure.
                if (strSqlInsert.Length > 0) {
                    if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSqlInsert, tran, null) < 0) {
                        return false;
                    }
                }

                if (strSqlUpdate.Length > 0) {
                    if (await seltalor.Util.MySqlUtil.ExecuteNonQueryAsync(strSqlUpdate, tran, null) < 0) {
                        return false;
                    }
                }

                System.Data.DataTable dtblAllGoods = null;
                // The lookup runs inside the same transaction, so rows inserted above are visible;
                // it returns IDs for both inserted and updated codes. The table stays null when no
                // code was collected.
                if (strAllGoodsCode.Length > 0) {
                    dtblAllGoods = await seltalor.Util.MySqlUtil.GetDataTableAsync("select distinct goods_id,goods_code from goods where owner_id=" + seltalor.Util.gVar.gstrOwnerID + " and goods_code in (" + strAllGoodsCode + ")", tran, null);
                }

                // Initial stock data is saved only for goods that track inventory.
                if (intNeedTrackInventory == 1) {
                    if (!await SaveInitDataMSpec(tran, dtblAllGoods)) {
                        return false;
                    }
                }

                // Pictures go through SavePicMSpec when there is no license, or when the license's
                // CanUseMultiProductPic is not 1.
                if (seltalor.Util.gVar.gLicense == null || seltalor.Util.gVar.gLicense.CanUseMultiProductPic != 1) {
                    if (!await SavePicMSpec(tran, dtblAllGoods)) {
                        return false;
                    }
                }
                // When editing tracked goods, the IDs from GetAllGoodsIDForInitDataForMultiSpec
                // are passed to CostClass.UpdateFlagWhenChangeInitialData, and an empty string
                // skips that call.
                if (intNeedTrackInventory == 1 && this.mintOpType == 2) {
                    string strGoodsID2 = GetAllGoodsIDForInitDataForMultiSpec();
                    if (strGoodsID2.Length > 0) {
                        if (!await seltalor.Util.CostClass.UpdateFlagWhenChangeInitialData(tran, strGoodsID2)) {
                            return false;
                        }
                    }
                }
                blnRet = true;
            } catch (Exception e) {
                System.Windows.MessageBox.Show(e.Message);
            }
            return blnRet;
        }

        /// <summary>
        /// Scans the rows in order and returns the goods_id of the first row whose goods_code
        /// equals the given code (exact, case-sensitive), or null when none matches. A null table
        /// throws inside the try, so the message is shown and null is returned.
        /// </summary>
        private string GetGoodsIDFromDataTable(System.Data.DataTable dtblAllGoods, string strGoodsCode) {
            string strRet = null;
            try {
                for (int intI = 0; intI < dtblAllGoods.Rows.Count; intI++) {
                    if (dtblAllGoods.Rows[intI]["goods_code"].ToString().Equals(strGoodsCode)) {
                        strRet = dtblAllGoods.Rows[intI]["goods_id"].ToString();
                        break;
                    }
                }
            } catch (Exception e) {
                System.Windows.MessageBox.Show(e.Message);
            }
            return strRet;
        }

    }
}
