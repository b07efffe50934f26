/*
 * Saves goods records from this control's form fields to MySQL and checks goods codes and barcodes
 * for clashes before a save. SaveSingleSpec reads the single-spec inputs, fills defaults, applies
 * setting and permission rules, and runs one insert or update on the transaction the caller
 * supplies. ExistGoodsCodeAndBarcodeMSpec checks every row of mlstSpecSource against the other
 * rows and against stored goods. CreateGroupID adds a goods_group row on its own connection and
 * returns the newest group id for the owner. The field mintOpType picks the path, with 1 taking
 * the insert branches, and each method shows any exception in a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MySqlConnector;
using seltalor.Util;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Returns true only after the statement ran without an exception and reported a
        /// non-negative count; validation failures, clashes and exceptions give false, most of them
        /// after a message box. The caller owns tran: this method neither commits nor rolls back.
        /// The price and stock locals start at "0" so that any field the current settings or rights
        /// skip is still written as zero on insert.
        /// </summary>
        private async Task<bool> SaveSingleSpec(MySqlTransaction tran, string strGoodsName, string strModel, string strBrandID,
            string strCustomPropery1, string strCustomPropery2, string strCustomPropery3, string strCustomPropery4, string strCustomPropery5,
            int intEnabledBatchNo, string strSmallUnitID, int intEnableDualUnits, string strLargeUnitID, string strConversionRate,
            int intCurrrencyIDPurchase, decimal decExRatePurchase, int intNeedTrackInventory)
        {
            bool success = false;
            int intEnableInventoryAlert = 0;
            string strMinStock = "0";
            string strPurchasePriceLU = "0";
            string strRetailPriceLU = "0";
            string strWholesalePriceLU = "0";
            string strCustomPrice1 = "0"; string strCustomPrice2 = "0"; string strCustomPrice3 = "0";
            string strCustomPrice4 = "0"; string strCustomPrice5 = "0";
            string strCustomPrice1LU = "0"; string strCustomPrice2LU = "0"; string strCustomPrice3LU = "0";
            string strCustomPrice4LU = "0"; string strCustomPrice5LU = "0";
            string strLimitPrice = "0"; string strLimitPriceLU = "0";
            string strGoodsCode, strBarcode, strSpec, strExRatePurchase;
            try
            {
                strGoodsCode = txtGoodsCode.Text.Trim().ToString();
                // The code is trimmed before the test, so "   " becomes "" and stops the save
                // before any database call.
                if (strGoodsCode.Length <= 0) { MessageBox.Show(gFun.ReadTextFromLanguage("30065")); return false; }
                strBarcode = txtBarcode.Text.Trim().ToString();
                // The purchase exchange rate becomes text here so it can be bound as
                // @ex_rate_purchase together with the other numbers.
                strExRatePurchase = gFun.StandardSQLNumber(decExRatePurchase.ToString());

                // Duplicate checks differ by mode: 1 looks up the code and barcode with false and
                // no goods id, 2 passes true and the current goods id, and any other value skips
                // both checks.
                if (mintOpType == 1)
                {
                    if (await GoodsClass.ExistGoodsCode(strGoodsCode, false, null))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30044")); return false;
                    }
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        // An empty barcode short-circuits before the lookup, so goods without a
                        // barcode never clash; the check runs only when the barcode feature is on.
                        if (strBarcode.Length > 0 && await GoodsClass.ExistBarcode(strBarcode, false, null))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11344")); return false;
                        }
                    }
                }
                else if (mintOpType == 2)
                {
                    // Edit mode passes true and mstrCurGoodsID, unlike insert mode, so the lookup
                    // is given the record being edited.
                    if (await GoodsClass.ExistGoodsCode(strGoodsCode, true, mstrCurGoodsID))
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("30044")); return false;
                    }
                    if (strBarcode.Length > 0 && gVar.SysPara.EnabledBarcode)
                    {
                        if (await GoodsClass.ExistBarcode(strBarcode, true, mstrCurGoodsID))
                        {
                            MessageBox.Show(gFun.ReadTextFromLanguage("11344")); return false;
                        }
                    }
                }
                strSpec = txtSingleSpec.Text.Trim().ToString();
                // A missing category id or a level of 0 falls back to the id from
                // GoodsClass.GetOtherCategoryID, looked up inside the same transaction; the result
                // is stored back in mstrCurCategoryID, so later saves from this control reuse it.
                if (mstrCurCategoryID == null || mstrCurCategoryID.Length <= 0 || mintCurCategoryLevel == 0)
                {
                    mstrCurCategoryID = await GoodsClass.GetOtherCategoryID(gVar.gstrOwnerID, tran, null);
                }
                // read retail & wholesale
                string strRetailPrice = txtRetailPrice.Text.Trim();
                // Each blank price field becomes "0" so the number step below never receives an
                // empty string.
                if (strRetailPrice.Length <= 0) strRetailPrice = "0";
                string strWholesalePrice = txtWholesalePrice.Text.Trim();
                if (strWholesalePrice.Length <= 0) strWholesalePrice = "0";

                // Large-unit prices are read only when dual units are on; otherwise they keep the
                // "0" they were declared with.
                if (intEnableDualUnits == 1)
                {
                    strRetailPriceLU = txtRetailPriceLU.Text.Trim();
                    if (strRetailPriceLU.Length <= 0) strRetailPriceLU = "0";
                    strWholesalePriceLU = txtWholesalePriceLU.Text.Trim();
                    if (strWholesalePriceLU.Length <= 0) strWholesalePriceLU = "0";
                }
                // custom prices
                if (gVar.SysPara.EnabledCustomPriceType)
                {
                    // A custom price is read only when both the master custom-price switch and its
                    // own numbered switch are on, and its large-unit value only when dual units
                    // are on too; e.g. with type 2 off, @udf_price2 and @udf_price2_big_unit stay
                    // "0".
                    if (gVar.SysPara.EnabledCustomPriceType1)
                    {
                        strCustomPrice1 = txtCustomPrice1.Text.Trim();
                        if (strCustomPrice1.Length <= 0) strCustomPrice1 = "0";
                        if (intEnableDualUnits == 1) { strCustomPrice1LU = txtCustomPrice1LU.Text.Trim(); if (strCustomPrice1LU.Length <= 0) strCustomPrice1LU = "0"; }
                    }
                    if (gVar.SysPara.EnabledCustomPriceType2)
                    {
                        strCustomPrice2 = txtCustomPrice2.Text.Trim();
                        if (strCustomPrice2.Length <= 0) strCustomPrice2 = "0";
                        if (intEnableDualUnits == 1) { strCustomPrice2LU = txtCustomPrice2LU.Text.Trim(); if (strCustomPrice2LU.Length <= 0) strCustomPrice2LU = "0"; }
                    }
                    if (gVar.SysPara.EnabledCustomPriceType3)
                    {
                        strCustomPrice3 = txtCustomPrice3.Text.Trim();
                        if (strCustomPrice3.Length <= 0) strCustomPrice3 = "0";
                        if (intEnableDualUnits == 1) { strCustomPrice3LU = txtCustomPrice3LU.Text.Trim(); if (strCustomPrice3LU.Length <= 0) strCustomPrice3LU = "0"; }
                    }
                    if (gVar.SysPara.EnabledCustomPriceType4)
                    {
                        strCustomPrice4 = txtCustomPrice4.Text.Trim();
                        if (strCustomPrice4.Length <= 0) strCustomPrice4 = "0";
                        if (intEnableDualUnits == 1) { strCustomPrice4LU = txtCustomPrice4LU.Text.Trim(); if (strCustomPrice4LU.Length <= 0) strCustomPrice4LU = "0"; }
                    }
                    if (gVar.SysPara.EnabledCustomPriceType5)
                    {
                        strCustomPrice5 = txtCustomPrice5.Text.Trim();
                        if (strCustomPrice5.Length <= 0) strCustomPrice5 = "0";
                        if (intEnableDualUnits == 1) { strCustomPrice5LU = txtCustomPrice5LU.Text.Trim(); if (strCustomPrice5LU.Length <= 0) strCustomPrice5LU = "0"; }
                    }
                }
                // limit price
                if (gVar.gUser.CanViewMinPrice())
                {
                    // The limit price fields are read only for users whose CanViewMinPrice is
                    // true; for others they stay "0", and the update below leaves those columns
                    // out.
                    strLimitPrice = txtLimitPrice.Text.Trim().ToString();
                    if (strLimitPrice.Length <= 0) strLimitPrice = "0";
                    if (intEnableDualUnits == 1) { strLimitPriceLU = txtLimitPriceLU.Text.Trim(); if (strLimitPriceLU.Length <= 0) strLimitPriceLU = "0"; }
                }
                // purchase price
                string strPurchasePrice = txtPurchasePriceSingleSpecSU.Text.Trim();
                if (strPurchasePrice.Length <= 0) strPurchasePrice = "0";
                if (intEnableDualUnits == 1)
                {
                    strPurchasePriceLU = txtPurchasePriceSingleSpecLU.Text.Trim();
                    if (strPurchasePriceLU.Length <= 0) strPurchasePriceLU = "0";
                }
                // inventory alert
                if (sysFun.CanUseInventoryAlert())
                {
                    // The alert flag and minimum stock are read only when inventory alerts can be
                    // used; the minimum stock comes from this form only when IsSubWarehouseAlert
                    // is off, otherwise "0" is kept.
                    if (chkEnableInventoryAlert.IsChecked == true) intEnableInventoryAlert = 1;
                    if (!gVar.SysPara.IsSubWarehouseAlert)
                    {
                        strMinStock = txtMinStock.Text.Trim();
                        if (strMinStock.Length <= 0) strMinStock = "0";
                    }
                }
                // standardize numbers
                strPurchasePrice = gFun.StandardSQLNumber(strPurchasePrice);
                // Every price, the conversion rate and the minimum stock pass through
                // gFun.StandardSQLNumber after the empty-to-"0" defaults above, so each input here
                // is a non-empty string, and the results are bound as parameters rather than
                // spliced into the text.
                strRetailPrice = gFun.StandardSQLNumber(strRetailPrice);
                strWholesalePrice = gFun.StandardSQLNumber(strWholesalePrice);
                strCustomPrice1 = gFun.StandardSQLNumber(strCustomPrice1);
                strCustomPrice2 = gFun.StandardSQLNumber(strCustomPrice2);
                strCustomPrice3 = gFun.StandardSQLNumber(strCustomPrice3);
                strCustomPrice4 = gFun.StandardSQLNumber(strCustomPrice4);
                strCustomPrice5 = gFun.StandardSQLNumber(strCustomPrice5);
                strLimitPrice = gFun.StandardSQLNumber(strLimitPrice);
                strRetailPriceLU = gFun.StandardSQLNumber(strRetailPriceLU);
                strWholesalePriceLU = gFun.StandardSQLNumber(strWholesalePriceLU);
                strPurchasePriceLU = gFun.StandardSQLNumber(strPurchasePriceLU);
                strCustomPrice1LU = gFun.StandardSQLNumber(strCustomPrice1LU);
                strCustomPrice2LU = gFun.StandardSQLNumber(strCustomPrice2LU);
                strCustomPrice3LU = gFun.StandardSQLNumber(strCustomPrice3LU);
                strCustomPrice4LU = gFun.StandardSQLNumber(strCustomPrice4LU);
                strCustomPrice5LU = gFun.StandardSQLNumber(strCustomPrice5LU);
                strLimitPriceLU = gFun.StandardSQLNumber(strLimitPriceLU);
                strConversionRate = gFun.StandardSQLNumber(strConversionRate);
                strMinStock = gFun.StandardSQLNumber(strMinStock);

                string strRemark = txtRemark.Text.Trim();
                string strSql;
                // The insert writes every column, including purchase, limit and alert values
                // whatever the user's rights, so skipped inputs go in as "0". Category, brand,
                // unit ids, flags, currency and owner id are spliced into the text rather than
                // bound, so each must already be a valid SQL literal; an empty brand id would
                // leave ",," and the statement would fail.
                if (mintOpType == 1)
                {
                    strSql = "insert into goods(goods_name,goods_code,barcode,model,category_id,brand_id,small_unit_id,enabled_double_units,big_unit_id,unit_conversion_rate," +
                        "is_multi_spec,spec,owner_id,enabled_batch_no,remark,udf1,udf2,udf3,udf4,udf5,currency_id_purchase,ex_rate_purchase," +
                        "purchase_price,purchase_price_big_unit,retail_price,wholesale_price,retail_price_big_unit,wholesale_price_big_unit," +
                        "udf_price1,udf_price2,udf_price3,udf_price4,udf_price5,udf_price1_big_unit,udf_price2_big_unit,udf_price3_big_unit,udf_price4_big_unit,udf_price5_big_unit," +
                        "limit_price,limit_price_big_unit,enabled_inventory_alert,min_stock,track_inventory)" +
                        "values(@goods_name,@goods_code,@barcode,@model," + mstrCurCategoryID + "," + strBrandID + "," + strSmallUnitID + "," + intEnableDualUnits.ToString() + "," + strLargeUnitID + ",@unit_conversion_rate,0,@spec," + gVar.gstrOwnerID + "," + intEnabledBatchNo.ToString() + ",@remark,@udf1,@udf2,@udf3,@udf4,@udf5," + intCurrrencyIDPurchase.ToString() + ",@ex_rate_purchase,@purchase_price,@purchase_price_big_unit,@retail_price,@wholesale_price,@retail_price_big_unit,@wholesale_price_big_unit,@udf_price1,@udf_price2,@udf_price3,@udf_price4,@udf_price5,@udf_price1_big_unit,@udf_price2_big_unit,@udf_price3_big_unit,@udf_price4_big_unit,@udf_price5_big_unit,@limit_price,@limit_price_big_unit," + intEnableInventoryAlert.ToString() + ",@min_stock," + intNeedTrackInventory.ToString() + ")";
                }
                else
                {
                    // Any op type other than 1 updates the row in place and also forces
                    // is_multi_spec to 0. Columns guarded by rights are appended below only when
                    // allowed, so a user without a right keeps the stored value instead of
                    // overwriting it with the "0" default.
                    strSql = "update goods set  goods_name=@goods_name,goods_code =@goods_code,barcode =@barcode,model=@model,category_id=" + mstrCurCategoryID + ",small_unit_id=" + strSmallUnitID + ",enabled_double_units=" + intEnableDualUnits.ToString() + ",big_unit_id=" + strLargeUnitID + ",unit_conversion_rate =@unit_conversion_rate,brand_id=" + strBrandID + ",is_multi_spec=0" + ",spec=@spec,remark=@remark,enabled_batch_no=" + intEnabledBatchNo.ToString() + ",udf1=@udf1,udf2=@udf2,udf3=@udf3,udf4=@udf4,udf5=@udf5,retail_price =@retail_price,wholesale_price=@wholesale_price,retail_price_big_unit=@retail_price_big_unit,wholesale_price_big_unit=@wholesale_price_big_unit,udf_price1=@udf_price1,udf_price2=@udf_price2,udf_price3=@udf_price3,udf_price4=@udf_price4,udf_price5=@udf_price5,udf_price1_big_unit=@udf_price1_big_unit,udf_price2_big_unit=@udf_price2_big_unit,udf_price3_big_unit=@udf_price3_big_unit,udf_price4_big_unit=@udf_price4_big_unit,udf_price5_big_unit=@udf_price5_big_unit,track_inventory=" + intNeedTrackInventory.ToString();
                    if (gVar.gUser.CanViewMinPrice()) strSql += ",limit_price=@limit_price,limit_price_big_unit=@limit_price_big_unit";
                    if (sysFun.CanUseInventoryAlert()) strSql += ",enabled_inventory_alert=" + intEnableInventoryAlert.ToString() + " ,min_stock=@min_stock";
                    // Purchase currency, exchange rate and both purchase prices are written only
                    // for users allowed to view cost; the insert has no such guard.
                    if (sysFun.CanViewCost()) strSql += ",currency_id_purchase=" + intCurrrencyIDPurchase.ToString() + ",ex_rate_purchase=@ex_rate_purchase,purchase_price =@purchase_price,purchase_price_big_unit=@purchase_price_big_unit";
                    // The where clause ties the row to both the current goods id and the owner, so
                    // a row of another owner with the same id is not touched.
                    strSql += " where goods_id=" + mstrCurGoodsID + " and owner_id=" + gVar.gstrOwnerID;
                }
                // One array serves both statements; parameters such as @limit_price stay bound
                // even when the update text omits them.
                MySqlParameter[] arrParams = new MySqlParameter[]
                {
                    new MySqlParameter("@goods_name", strGoodsName),
                    new MySqlParameter("@goods_code", strGoodsCode),
                    new MySqlParameter("@barcode", strBarcode),
                    new MySqlParameter("@model", strModel),
                    new MySqlParameter("@spec", strSpec),
                    new MySqlParameter("@remark", strRemark),
                    new MySqlParameter("@udf1", strCustomPropery1),
                    new MySqlParameter("@udf2", strCustomPropery2),
                    new MySqlParameter("@udf3", strCustomPropery3),
                    new MySqlParameter("@udf4", strCustomPropery4),
                    new MySqlParameter("@udf5", strCustomPropery5),
                    new MySqlParameter("@unit_conversion_rate", strConversionRate),
                    new MySqlParameter("@ex_rate_purchase", strExRatePurchase),
                    new MySqlParameter("@purchase_price", strPurchasePrice),
                    new MySqlParameter("@purchase_price_big_unit", strPurchasePriceLU),
                    new MySqlParameter("@retail_price", strRetailPrice),
                    new MySqlParameter("@wholesale_price", strWholesalePrice),
                    new MySqlParameter("@retail_price_big_unit", strRetailPriceLU),
                    new MySqlParameter("@wholesale_price_big_unit", strWholesalePriceLU),
                    new MySqlParameter("@udf_price1", strCustomPrice1),
                    new MySqlParameter("@udf_price2", strCustomPrice2),
                    new MySqlParameter("@udf_price3", strCustomPrice3),
                    new MySqlParameter("@udf_price4", strCustomPrice4),
                    new MySqlParameter("@udf_price5", strCustomPrice5),
                    new MySqlParameter("@udf_price1_big_unit", strCustomPrice1LU),
                    new MySqlParameter("@udf_price2_big_unit", strCustomPrice2LU),
                    new MySqlParameter("@udf_price3_big_unit", strCustomPrice3LU),
                    new MySqlParameter("@udf_price4_big_unit", strCustomPrice4LU),
                    new MySqlParameter("@udf_price5_big_unit", strCustomPrice5LU),
                    new MySqlParameter("@limit_price", strLimitPrice),
                    new MySqlParameter("@limit_price_big_unit", strLimitPriceLU),
                    new MySqlParameter("@min_stock", strMinStock)
                };
                // A negative count is treated as failure without a message; zero rows affected
                // still counts as success, e.g. an update whose where clause matched nothing.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, null, arrParams) < 0) return false;
                success = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            // An exception lands here with success still false, after its message has been shown.
            return success;
        }

        /// <summary>
        /// Inserts a goods_group row whose remark is the name and model joined by one space, e.g.
        /// "Cup" and "500ml" give "Cup 500ml", then reads the largest group_id for the owner as the
        /// new id. It opens its own connection, so the row is written outside any transaction the
        /// caller holds. Returns null when the insert affects no row or an exception occurs.
        /// </summary>
        private async Task<string> CreateGroupID(string strGoodsName, string strModel)
        {
            string strGroupID = null;
            try
            {
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // The insert must report at least one affected row; zero or less returns null
                    // before any id is read.
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert goods_group(owner_id,remark) value(" + gVar.gstrOwnerID + ",@remark)", null, conn, new MySqlParameter("@remark", strGoodsName + " " + strModel)) <= 0)
                    {
                        return null;
                    }
                    // The id is read as max(group_id) over this owner's groups, on the same
                    // connection that just did the insert.
                    strGroupID = await MySqlUtil.GetSingleValueAsync("select max(group_id) as max_id from goods_group  where owner_id=" + gVar.gstrOwnerID, null, conn);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            return strGroupID;
        }

        /// <summary>
        /// Returns true when saving the multi-spec rows must stop: a row with no goods code, a
        /// barcode repeated within mlstSpecSource, or a code or barcode already stored for this
        /// owner; each case shows a message first. Returns false when nothing clashes, and also
        /// after an exception, whose message is shown.
        /// </summary>
        private async Task<bool> ExistGoodsCodeAndBarcodeMSpec()
        {
            bool blnExist = false;
            string strAllGoodsCode = "";
            string strExistGoodsCode = "";
            string strWhereGoodsCodeForEdit = "";
            string strAllBarcode = "";
            string strExistBarcode = "";
            string strWhereBarcodeForEdit = "";
            List<MySqlParameter> lstGoodsCodeParams = new List<MySqlParameter>();
            List<MySqlParameter> lstBarcodeParams = new List<MySqlParameter>();
            List<MySqlParameter> lstGoodsCodeEditParams = new List<MySqlParameter>();
            List<MySqlParameter> lstBarcodeEditParams = new List<MySqlParameter>();
            try
            {
                // The loop sorts each row into one of two query shapes: rows to be inserted go
                // into an IN list, rows already stored go into OR clauses that exclude their own
                // goods_id. Parameter names carry the row index i, so they stay unique even when
                // rows are skipped, e.g. rows 0 and 2 give "@goods_code0,@goods_code2".
                for (int i = 0; i < mlstSpecSource.Count; i++)
                {
                    // A row with a null or empty code stops the whole check and reports true, so
                    // the caller treats it like a clash.
                    if (mlstSpecSource[i].GoodsCode == null || mlstSpecSource[i].GoodsCode.Length <= 0) { MessageBox.Show(gFun.ReadTextFromLanguage("30065")); return true; }
                    // Null barcodes become "" when barcodes are enabled, so the Length tests below
                    // can run on every row.
                    if (gVar.SysPara.EnabledBarcode && mlstSpecSource[i].Barcode == null) mlstSpecSource[i].Barcode = "";
                    // In insert mode every row is new, so all codes join the IN list and only
                    // non-empty barcodes join theirs.
                    if (mintOpType == 1)
                    {
                        if (strAllGoodsCode.Length > 0) strAllGoodsCode += ",";
                        strAllGoodsCode += "@goods_code" + i;
                        lstGoodsCodeParams.Add(new MySqlParameter("@goods_code" + i, mlstSpecSource[i].GoodsCode));
                        if (gVar.SysPara.EnabledBarcode)
                        {
                            if (mlstSpecSource[i].Barcode.Length > 0)
                            {
                                if (strAllBarcode.Length > 0) strAllBarcode += ",";
                                strAllBarcode += "@barcode" + i;
                                lstBarcodeParams.Add(new MySqlParameter("@barcode" + i, mlstSpecSource[i].Barcode));
                            }
                        }
                    }
                    else // edit
                    {
                        // In edit mode a row with no GoodsID has not been stored yet, so it is
                        // checked the same way as in insert mode.
                        if (mlstSpecSource[i].GoodsID == null)
                        {
                            if (strAllGoodsCode.Length > 0) strAllGoodsCode += ",";
                            strAllGoodsCode += "@goods_code" + i;
                            lstGoodsCodeParams.Add(new MySqlParameter("@goods_code" + i, mlstSpecSource[i].GoodsCode));
                            if (gVar.SysPara.EnabledBarcode && mlstSpecSource[i].Barcode.Length > 0)
                            {
                                if (strAllBarcode.Length > 0) strAllBarcode += ",";
                                strAllBarcode += "@barcode" + i;
                                lstBarcodeParams.Add(new MySqlParameter("@barcode" + i, mlstSpecSource[i].Barcode));
                            }
                        }
                        else
                        {
                            if (strWhereGoodsCodeForEdit.Length > 0) strWhereGoodsCodeForEdit += " or ";
                            // A stored row may keep its own code, so each clause excludes its own
                            // id; e.g. row 1 with GoodsID 17 and code "B" adds
                            // "(goods_code=@goods_code_edit1 and goods_id!=17)", with the
                            // parameter bound to "B".
                            strWhereGoodsCodeForEdit += "(goods_code=@goods_code_edit" + i + " and goods_id!=" + mlstSpecSource[i].GoodsID + ")";
                            lstGoodsCodeEditParams.Add(new MySqlParameter("@goods_code_edit" + i, mlstSpecSource[i].GoodsCode));
                            if (gVar.SysPara.EnabledBarcode && mlstSpecSource[i].Barcode.Length > 0)
                            {
                                if (strWhereBarcodeForEdit.Length > 0) strWhereBarcodeForEdit += " or ";
                                strWhereBarcodeForEdit += "(barcode=@barcode_edit" + i + " and goods_id!=" + mlstSpecSource[i].GoodsID + ")";
                                lstBarcodeEditParams.Add(new MySqlParameter("@barcode_edit" + i, mlstSpecSource[i].Barcode));
                            }
                        }
                    }
                    // Compares this row's barcode with every other row in the list, so two specs
                    // in the same form cannot share a barcode; barcodes blank after trimming are
                    // skipped, but the equality test uses the untrimmed text.
                    if (gVar.SysPara.EnabledBarcode && mlstSpecSource[i].Barcode != null && mlstSpecSource[i].Barcode.Trim().Length > 0)
                    {
                        for (int j = 0; j < mlstSpecSource.Count; j++)
                        {
                            if (i != j && mlstSpecSource[i].Barcode == mlstSpecSource[j].Barcode)
                            {
                                blnExist = true;
                                MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + mlstSpecSource[i].Barcode);
                                return true;
                            }
                        }
                    }
                }
                // The database queries run in a fixed order: new codes, new barcodes, edited
                // codes, edited barcodes; the first one that returns a non-empty value ends the
                // check with true and shows that value under the message.
                if (strAllGoodsCode.Length > 0)
                {
                    strExistGoodsCode = await MySqlUtil.GetSingleValueAsync("select goods_code from goods where owner_id=" + gVar.gstrOwnerID + " and goods_code in (" + strAllGoodsCode + ")", null, null, lstGoodsCodeParams.ToArray());
                    if (strExistGoodsCode != null && strExistGoodsCode.Length > 0) { blnExist = true; MessageBox.Show(gFun.ReadTextFromLanguage("30048") + "\n" + strExistGoodsCode); return true; }
                }
                if (gVar.SysPara.EnabledBarcode && strAllBarcode.Length > 0)
                {
                    strExistBarcode = await MySqlUtil.GetSingleValueAsync("select barcode from goods where owner_id=" + gVar.gstrOwnerID + " and barcode in (" + strAllBarcode + ")", null, null, lstBarcodeParams.ToArray());
                    if (strExistBarcode != null && strExistBarcode.Length > 0) { blnExist = true; MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + strExistBarcode); return true; }
                }
                // The edit clauses are joined with "or" and wrapped in parentheses so the owner
                // filter applies to every clause at once.
                if (mintOpType == 2 && strWhereGoodsCodeForEdit.Length > 0)
                {
                    strExistGoodsCode = await MySqlUtil.GetSingleValueAsync("select goods_code from goods where owner_id=" + gVar.gstrOwnerID + " and (" + strWhereGoodsCodeForEdit + ")", null, null, lstGoodsCodeEditParams.ToArray());
                    if (strExistGoodsCode != null && strExistGoodsCode.Length > 0) { blnExist = true; MessageBox.Show(gFun.ReadTextFromLanguage("30048") + "\n" + strExistGoodsCode); return true; }
                }
                if (gVar.SysPara.EnabledBarcode && mintOpType == 2 && strWhereBarcodeForEdit.Length > 0)
                {
                    strExistBarcode = await MySqlUtil.GetSingleValueAsync("select barcode from goods where owner_id=" + gVar.gstrOwnerID + " and (" + strWhereBarcodeForEdit + ")", null, null, lstBarcodeEditParams.ToArray());
                    if (strExistBarcode != null && strExistBarcode.Length > 0) { blnExist = true; MessageBox.Show(gFun.ReadTextFromLanguage("30080") + "\n" + strExistBarcode); return true; }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            // blnExist is only set just before a return of true, so reaching this line always
            // gives false.
            return blnExist;
        }
    }
}
