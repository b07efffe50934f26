/*
 * Loads the goods of one multi-spec group from MySQL into mlstSpecSource, one SpecSourceClass row
 * per goods, and sets which spec columns and checkboxes are shown and ticked. Each row gets up to
 * three spec type and value pairs, prices rounded to the configured decimals, and edit flags taken
 * from mintOpType and the current user's rights. CopySpecSource keeps a deep copy of the rows in
 * mlstSpecSourceOldData. GetAllGoodsIDForInitDataForMultiSpec and DeleteGoodsForNoNeedForEdit
 * compare the current rows with that copy, so their results depend on when the copy was taken. The
 * key and text handlers limit grid input to the configured decimal places, and multi-currency
 * purchase prices are converted by the exchange rate.
 */
using seltalor.Util;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsEdit.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsEdit : UserControl
    {
        #region cbx_GoodsGroup
        /// <summary>
        /// 加载多规格-编辑
        /// </summary>
        /// <param name="strGroupID"></param>
        /// <returns></returns>
        private async Task LoadMultiSpecsForEditFromDB(string strGroupID, string strSmallUnitName)
        {
            // Counts the goods rows as they are read and becomes each row's Index. It is reset to
            // 0 and used again as the loop counter when the spec checkboxes are ticked.
            int intI = 0;

            // Copied into every row's CanEdit: 0 in view-only mode, 1 in add or edit mode.
            int intCanEdit = 0;

            // The three slot type ids stay null unless the distinct query below finds that slot
            // flagged. A null id skips both CheckSpecType and the checkbox pass for that slot.
            string strSpecTypeID1 = null;

            string strSpecTypeID2 = null;

            string strSpecTypeID3 = null;

            string strCurSpecTypeOrID;

            // Shared holder for each formatted price. It is an empty string when the column is DB
            // NULL, so the cell shows blank rather than 0; otherwise it holds the value rounded to
            // PriceDP.
            string R;

           string strSql;

            try
            {
                //查询不可编辑
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                {
                    intCanEdit = 0;
                }
                else
                {
                    intCanEdit = 1;
                }

                // Cleared before reading, so a reload replaces the rows instead of appending to
                // them. The same collection instance is bound to grdMSpec at the end.
                mlstSpecSource.Clear();

                // Left joins keep every goods row of the group and owner even when its spec type,
                // spec or picture row is missing; those names then come back as NULL. Ordering by
                // goods_id fixes the order that Index follows.
                strSql = @"select goods.*, " +
                                                                  @"spec_type1.spec_type_name as  spec_type_name_1," +
                                                                  @"spec_type2.spec_type_name as spec_type_name_2," +
                                                                  @"spec_type3.spec_type_name as spec_type_name_3, " +
                                                                  @"spec1.spec_name as spec_name_1," +
                                                                  @"spec2.spec_name as spec_name_2," +
                                                                  @"spec3.spec_name as spec_name_3, " +
                                                                  @"goods_pic.small_pic as small_pic_new  " +
                                                       @" from goods " +
                                                       @"  left join goods_spec_type as spec_type1 on spec_type1.spec_type_id=goods.spec_type_id_1 " +
                                                       @"left join goods_spec_type as spec_type2 on spec_type2.spec_type_id=goods.spec_type_id_2 " +
                                                       @"left join goods_spec_type as spec_type3 on spec_type3.spec_type_id=goods.spec_type_id_3 " +
                                                       @"left join goods_spec as spec1 on spec1.spec_id=goods.spec_id_1 " +
                                                       @"left join goods_spec as spec2 on spec2.spec_id=goods.spec_id_2 " +
                                                       @"left join goods_spec as spec3 on spec3.spec_id=goods.spec_id_3 " +
                                                       @"left join goods_pic on goods_pic.goods_id =goods.goods_id " +
                                                       @"  where goods.group_id=@group_id and goods.owner_id=@owner_id" +
                                                       @" order by goods.goods_id ";
                // This one connection serves every query and GoodsIsUsed call below, and is
                // disposed when the try block is left.
                using var conn = await MySqlUtil.GetOpenConnectionAsync();

                using (var cmd = new MySqlCommand(strSql, conn))
                {
                // CommandTimeout is in seconds, so each query may run up to 100 seconds.
                cmd.CommandTimeout = 100;
                cmd.Parameters.AddWithValue("@group_id", strGroupID);
                cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                using var dr = await cmd.ExecuteReaderAsync();
                while (await dr.ReadAsync())
                {
                    var x = new SpecSourceClass();
                    //是否可以编辑
                    x.CanEdit = intCanEdit;

                    // The flag is read through int.Parse of its text. A NULL flag gives an empty
                    // string, int.Parse throws, and the outer catch shows the message before the
                    // grid is bound. A slot whose flag is not 1 keeps the defaults of
                    // SpecSourceClass.
                    if ((int.Parse(dr["has_spec_id_1"].ToString()) == 1))
                    {
                        x.SpecTypeID1 = dr["spec_type_id_1"].ToString();
                        x.SpecTypeName1 = dr["spec_type_name_1"].ToString();

                        x.SpecID1 = dr["spec_id_1"].ToString();
                        x.SpecValue1 = dr["spec_name_1"].ToString();
                    }
                    if (int.Parse(dr["has_spec_id_2"].ToString()) == 1)
                    {
                        x.SpecTypeID2 = dr["spec_type_id_2"].ToString();
                        x.SpecTypeName2 = dr["spec_type_name_2"].ToString();

                        x.SpecID2 = dr["spec_id_2"].ToString();
                        x.SpecValue2 = dr["spec_name_2"].ToString();
                    }
                    if (int.Parse(dr["has_spec_id_3"].ToString()) == 1)
                    {
                        x.SpecTypeID3 = dr["spec_type_id_3"].ToString();
                        x.SpecTypeName3 = dr["spec_type_name_3"].ToString();

                        x.SpecID3 = dr["spec_id_3"].ToString();
                        x.SpecValue3 = dr["spec_name_3"].ToString();
                    }

                    // Reset for every row. It becomes 1 only when a picture exists and the mode is
                    // not view-only.
                    x.ExistedPic = 0;
                    // The picture bytes are kept in every mode, including view-only. Only the
                    // ExistedPic marker depends on the mode.
                    if (!(dr["small_pic_new"] is System.DBNull)) {	// image
                        x.bytesPicSmall = (byte[])dr["small_pic_new"];
           
                        if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                        {
                            //如果原来有图片，就设置上
                            x.ExistedPic = 1;
                        }
                    } else {
                        // A goods without a picture goes through SetEmptyPic in add or edit mode.
                        // In view-only mode it is left with no picture data.
                        if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)
                        {
                            //如果不是查看商品，那么就设置为空
                            SetEmptyPic(x);
   
                        }
                    }

                    x.GoodsID = dr["goods_id"].ToString();
               

                    x.GoodsCode = dr["goods_code"].ToString();

                    // Barcode is read only when the barcode feature is enabled; otherwise the
                    // property keeps its default.
                    if (gVar.SysPara.EnabledBarcode)
                    {
                        x.Barcode = dr["barcode"].ToString();
                    }
                   

                    x.Remark = dr["remark"].ToString();

                    //单位
                    x.SmallUnitName = strSmallUnitName;

                    //小单位的
                    if (dr["purchase_price"] is System.DBNull)
                    {
                       R = "";
                    }
                    else
                    {
                       R = gFun.MyRound(decimal.Parse(dr["purchase_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                    // Prices are held as strings, so the NULL-to-empty rule above reaches the grid
                    // unchanged.
                    x.PurchasePrice = R;

                    if (dr["retail_price"] is System.DBNull)
                    {
                        R = "";
                    }
                    else
                    {
                        R = gFun.MyRound(decimal.Parse(dr["retail_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                    x.RetailPrice = R;

                    if (dr["wholesale_price"] is System.DBNull)
                    {
                       R = "";
                        
                    }
                    else
                    {
                        R = gFun.MyRound(decimal.Parse(dr["wholesale_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                    x.WholeSalePrice = R;


                    //自定义价格类型
                    if (gVar.SysPara.EnabledCustomPriceType1)
                    {
                        // A custom price is read only when its custom price type is enabled.
                        // Disabled types leave CustomPriceN at its default, even if the column has
                        // a value.
                        if (dr["udf_price1"] is System.DBNull)
                        {
                            R = "";

                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price1"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice1 = R;
                    }

                    if (gVar.SysPara.EnabledCustomPriceType2)
                    {
                        if (dr["udf_price2"] is System.DBNull)
                        {
                            R = "";

                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price2"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice2 = R;
                    }
          


                    if (gVar.SysPara.EnabledCustomPriceType3)
                    {
                        if (dr["udf_price3"] is System.DBNull)
                        {
                            R = "";

                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price3"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice3 = R;
                    }


                    if (gVar.SysPara.EnabledCustomPriceType4)
                    {
                        if (dr["udf_price4"] is System.DBNull)
                        {
                            R = "";

                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price4"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice4 = R;
                    }



                    if (gVar.SysPara.EnabledCustomPriceType5)
                    {
                        if (dr["udf_price5"] is System.DBNull)
                        {
                            R = "";

                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price5"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice5 = R;
                    }

                    //自定义栏
                    if (gVar.SysPara.EnabledGoodsUDF)
                    {
                        // Each user-defined field needs both EnabledGoodsUDF and its own flag;
                        // with the master switch off, none of the five is read.
                        if (gVar.SysPara.EnabledGoodsUDF1)
                        {
                            x.Udf1 = dr["udf1"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF2)
                        {
                            x.Udf2 = dr["udf2"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF3)
                        {
                            x.Udf3 = dr["udf3"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF4)
                        {
                            x.Udf4 = dr["udf4"].ToString();
                        }
                        if (gVar.SysPara.EnabledGoodsUDF5)
                        {
                            x.Udf5 = dr["udf5"].ToString();
                        }
                    }
       
                    //可否编辑
                    if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                    {
                        //编辑操作下
                        x.IsEnabledSalesPrices = gVar.gUser.EditSalesPrices == 1 || gVar.gUser.IsAdmin == 1;
                    }
                    else
                    {
                        //新增或查看操作下
                        x.IsEnabledSalesPrices = mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY;
                    }

                    // IsEnabledSalesPrices was set just above: in edit mode it needs
                    // EditSalesPrices == 1 or admin; in add mode it is true; in view-only it is
                    // false. The limit price is read only when sales prices are enabled and the
                    // user can view minimum prices. When sales prices are enabled but the user
                    // cannot view minimum prices, neither LimitPrice nor IsEnabledLimitPrice is
                    // assigned here.
                    if (x.IsEnabledSalesPrices)
                    {
                        if (gVar.gUser.CanViewMinPrice())
                        {
                            if (dr["limit_price"] is System.DBNull)
                            {
                                R = "";
                            }
                            else
                            {
                                R = gFun.MyRound(decimal.Parse(dr["limit_price"].ToString()), gVar.SysPara.PriceDP).ToString();
                            }
                            x.LimitPrice = R;

                            //是否允许销售价格低于批发价
                            if (gVar.gUser.IsAdmin == 0 && gVar.gUser.AllowBelowLimitPriceSales == 0 && mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                            {
                                // In edit mode, a non-admin without AllowBelowLimitPriceSales sees
                                // the limit price locked. In add mode the limit price is always
                                // editable once shown.
                                x.IsEnabledLimitPrice = false;
                            }
                            else
                            {
                                x.IsEnabledLimitPrice = true;
                            }
                        }
                    }
                    else
                    {
                        // Without sales price rights the limit price is not read and stays
                        // disabled.
                        x.IsEnabledLimitPrice = false;
                    }


                    // Big-unit prices are read only for goods with enabled_double_units = 1.
                    // Unlike the small-unit custom prices, all five big-unit custom prices are
                    // read whatever EnabledCustomPriceType says.
                    if (int.Parse(dr["enabled_double_units"].ToString()) == 1)
                    {
                        if (dr["purchase_price_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["purchase_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.PurchasePriceLU = R;


                        if (dr["retail_price_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["retail_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.RetailPriceLU = R;

                        if (dr["wholesale_price_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["wholesale_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.WholeSalePriceLU = R;


                        if (dr["udf_price1_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price1_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice1LU = R;


                        if (dr["udf_price2_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price2_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice2LU = R;


                        if (dr["udf_price3_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price3_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice3LU = R;


                        if (dr["udf_price4_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price4_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice4LU = R;


                        if (dr["udf_price5_big_unit"] is System.DBNull)
                        {
                            R = "";
                        }
                        else
                        {
                            R = gFun.MyRound(decimal.Parse(dr["udf_price5_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                        }
                        x.CustomPrice5LU = R;

                        // The big-unit limit price needs only CanViewMinPrice, not
                        // IsEnabledSalesPrices as the small-unit limit price does.
                        if (gVar.gUser.CanViewMinPrice())
                        {
                            if (dr["limit_price_big_unit"] is System.DBNull)
                            {
                                R = "";
                            }
                            else
                            {
                                R = gFun.MyRound(decimal.Parse(dr["limit_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                            }
                            x.LimitPriceLU = R;
                        }
                    }

                    // Rows are added in read order, so a row's Index equals its position in
                    // mlstSpecSource.
                    x.Index = intI;

                    // Pictures loaded from the database are not marked for saving; only a later
                    // change would set this.
                    x.NeedToSavePic = false;

                    // Cost is hidden in add mode even for users who may view cost.
                    x.CanViewCost = gVar.gUser.CanViewCost() && mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD;
                    // MinStock defaults to "0", so a NULL or empty min_stock shows as 0 rather
                    // than blank, unlike the prices. It is rounded to QtyDP, not PriceDP.
                    if (sysFun.CanUseInventoryAlert())
                    {
                        x.MinStock = "0";
                        if (dr["min_stock"]!=null && dr["min_stock"] is not System.DBNull && dr["min_stock"].ToString().Length > 0)
                        {
                            x.MinStock = gFun.MyRound(decimal.Parse(dr["min_stock"].ToString()), gVar.SysPara.QtyDP).ToString();
                        }
                    }



                    mlstSpecSource.Add(x);

                    intI++;
                }
                }


                //检测下商品组是否已有单据使用了
                var blnIsGoodsUsedForSpecType = await sysFun.GoodsIsUsed(await GetAllGoodsIDByGroupID(conn, strGroupID), false, conn);

                //检测下商品组下用的规格
                strSql = @"select distinct  " +
                                                      @"has_spec_id_1,spec_type_id_1," +
                                                      @"has_spec_id_2,spec_type_id_2," +
                                                      @"has_spec_id_3,spec_type_id_3 " +
                                       @" from goods " +
                                       @" where group_id=@group_id and (has_spec_id_1=1 or has_spec_id_2=1 or has_spec_id_3=1 ) " +
                                       @" order by has_spec_id_1,has_spec_id_2,has_spec_id_3 ";
                // Only the first distinct row is read. The ascending order puts unflagged slots
                // first, so if the group holds (1,0,0) and (1,1,0) layouts, (1,0,0) is read and
                // slot 2's type id stays null.
                using (var cmd2 = new MySqlCommand(strSql, conn))
                {
                    cmd2.CommandTimeout = 100;
                    cmd2.Parameters.AddWithValue("@group_id", strGroupID);

                    using var dr = await cmd2.ExecuteReaderAsync();
                    if (await dr.ReadAsync())
                    {
                        if (int.Parse(dr["has_spec_id_1"].ToString()) == 1)
                        {
                            strSpecTypeID1 = dr["spec_type_id_1"].ToString();
                        }

                        if (int.Parse(dr["has_spec_id_2"].ToString()) == 1)
                        {
                            strSpecTypeID2 = dr["spec_type_id_2"].ToString();
                        }

                        if (int.Parse(dr["has_spec_id_3"].ToString()) == 1)
                        {
                            strSpecTypeID3 = dr["spec_type_id_3"].ToString();
                        }
                    }
                }

                // mintGridColNoForLoadingEdit is set just before each CheckSpecType call, so each
                // call sees its own slot number: 1, 2 or 3.
                if (strSpecTypeID1 != null)
                {
                    mintGridColNoForLoadingEdit = 1;
                    CheckSpecType(strSpecTypeID1, blnIsGoodsUsedForSpecType);
                }
                if (strSpecTypeID2 != null)
                {
                    mintGridColNoForLoadingEdit = 2;
                    CheckSpecType(strSpecTypeID2, blnIsGoodsUsedForSpecType);
                }
                if (strSpecTypeID3 != null)
                {
                    mintGridColNoForLoadingEdit = 3;
                    CheckSpecType(strSpecTypeID3, blnIsGoodsUsedForSpecType);
                }

                //选中规格
                mlstSpecChecked.Clear();

                // One pass per slot in order 1, 2, 3; a slot with a null type id is skipped.
                for (var intType = 1; intType <= 3; intType++)
                {
                    if (intType == 1)
                    {
                        strCurSpecTypeOrID = strSpecTypeID1;
                    }
                    else if (intType == 2)
                    {
                        strCurSpecTypeOrID = strSpecTypeID2;
                    }
                    else
                    {
                        strCurSpecTypeOrID = strSpecTypeID3;
                    }

                    if (strCurSpecTypeOrID != null)
                    {
                        //只联合不重复的记录
                        strSql = "select spec_id_1 as spec_id from goods where group_id=@group_id and spec_type_id_1 = @spec_type_id" +
                                 " union " +
                                 " select spec_id_2 as spec_id from goods where group_id=@group_id and spec_type_id_2 = @spec_type_id" +
                                 " union " +
                                 " select spec_id_3 as spec_id from goods where group_id=@group_id and spec_type_id_3 = @spec_type_id";

                        // A spec of the given type may sit in any of the three spec columns, so
                        // all three are searched. UNION drops repeated spec ids, giving each spec
                        // once.
                        using (var cmd2 = new MySqlCommand(strSql,conn))
                        {
                            cmd2.CommandTimeout = 100;
                            cmd2.Parameters.AddWithValue("@group_id", strGroupID);
                            cmd2.Parameters.AddWithValue("@spec_type_id", strCurSpecTypeOrID);

                            //选中
                            using var dr = await cmd2.ExecuteReaderAsync();
                            // Each spec id found becomes a SpecClass entry tagged with the current
                            // slot's type id.
                            while (await dr.ReadAsync())
                            {
             
                                var dt = new SpecClass();

                                dt.SpecTypeID = strCurSpecTypeOrID;
                                dt.SpecID = dr["spec_id"].ToString();

                                dt.SN = intI;

                                mlstSpecChecked.Add(dt);
                            }
                        }
                     

                        //判断是否已使用
                        intI = 0;

                        // mlstSpecChecked is cleared only once before the slot loop, so on later
                        // passes this loop also walks the entries added by earlier slots.
                        // GoodsIsUsed is asked separately for the goods that carry each spec id.
                        while (intI < mlstSpecChecked.Count)
                        {
                            string strCurSpecID = mlstSpecChecked[intI].SpecID;

                            var blnIsGoodsUsed = await sysFun.GoodsIsUsed(await GetAllGoodsIDBySpecID(conn, strGroupID, strCurSpecID), false, conn);


                            WrapPanel objWrapPanel;
                            // The target panel is the one whose Tag equals the spec type id.
                            // string.Equals(object) is true only when the Tag is a string with the
                            // same characters.
                            if (mlstSpecChecked[intI].SpecTypeID != null && mlstSpecChecked[intI].SpecTypeID.Equals(wpCheckBoxGroup1.Tag))
                            {
                                objWrapPanel = wpCheckBoxGroup1;
                            }
                            else if (mlstSpecChecked[intI].SpecTypeID != null && mlstSpecChecked[intI].SpecTypeID.Equals(wpCheckBoxGroup2.Tag))
                            {
                                objWrapPanel = wpCheckBoxGroup2;
                            }
                            else if (mlstSpecChecked[intI].SpecTypeID != null && mlstSpecChecked[intI].SpecTypeID.Equals(wpCheckBoxGroup3.Tag))
                            {
                                objWrapPanel = wpCheckBoxGroup3;
                            }
                            else
                            {
                                // No panel matched the type id. After the message the method
                                // returns with the grid not bound and txtTotalRec not updated,
                                // although mlstSpecSource is already filled.
                                MessageBox.Show(gFun.ReadTextFromLanguage("30041"));
                                return;
                            }

                            CheckSpec(objWrapPanel, strCurSpecID, blnIsGoodsUsed);

                            intI++;
                        }
                    }
                }

                // The grid is bound and the count shown only after all three slots were ticked
                // without an early return.
                grdMSpec.ItemsSource = mlstSpecSource;
                txtTotalRec.Text = mlstSpecSource.Count.ToString();
            }

            catch (Exception ex)
            {
                // Every failure, parse errors included, ends here as a message. The method still
                // completes normally, so the caller cannot tell it failed.
                MessageBox.Show(ex.Message);
            }

            return;
        }

        /// <summary>
        /// Shows grid columns 1 to 3 only for the spec slots some row uses, with headers taken from
        /// the first row that has that slot's type id. Column 0 is never touched.
        /// </summary>
        private void UpdateColVisibleMultispecEdit()
        {
            int intI;

            bool blnHasSpecType1 = false;

            bool blnHasSpecType2 = false;

            bool blnHasSpecType3 = false;


            string strCol1 = null;

            string strCol2 = null;

            string strCol3 = null;

            try
            {
                //修改操作下
                if (mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD)
                {
                    // In add mode the column visibility is left as it is.
                    return;
                }

                //检查下有几种规格
                for (intI = 0; intI < mlstSpecSource.Count; intI++)
                {
                    // Each slot's header is taken once, from the first row with a non-null type id
                    // for that slot. Later rows cannot change it.
                    if (!blnHasSpecType1)
                    {
                        if (mlstSpecSource[intI].SpecTypeID1 != null)
                        {
                            blnHasSpecType1 = true;
                            strCol1 = mlstSpecSource[intI].SpecTypeName1;
                        }
                    }

                    if (!blnHasSpecType2)
                    {
                        if (mlstSpecSource[intI].SpecTypeID2 != null)
                        {
                            blnHasSpecType2 = true;
                            strCol2 = mlstSpecSource[intI].SpecTypeName2;
                        }
                    }

                    if (!blnHasSpecType3)
                    {
                        if (mlstSpecSource[intI].SpecTypeID3 != null)
                        {
                            blnHasSpecType3 = true;
                            strCol3 = mlstSpecSource[intI].SpecTypeName3;
                        }
                    }

                    // The scan stops early once all three slots are found; otherwise it reads
                    // every row.
                    if ((blnHasSpecType1 && blnHasSpecType2 && blnHasSpecType3))
                    {
                        //已可以判断
                        break;
                    }
                }


                //先设置为不可见，然后再设置为可见
                grdMSpec.Columns[1].Visibility = Visibility.Collapsed;
                // Collapsing all three first hides slots that earlier rows showed but the current
                // rows no longer use.
                grdMSpec.Columns[2].Visibility = Visibility.Collapsed;
                grdMSpec.Columns[3].Visibility= Visibility.Collapsed;

                if (blnHasSpecType1)
                {
                    grdMSpec.Columns[1].Header = strCol1;
                    grdMSpec.Columns[1].Visibility = Visibility.Visible;
                }
                if (blnHasSpecType2)
                {
                    grdMSpec.Columns[2].Header = strCol2;
                    grdMSpec.Columns[2].Visibility = Visibility.Visible;
                }
                if (blnHasSpecType3)
                {
                    grdMSpec.Columns[3].Header = strCol3;
                    grdMSpec.Columns[3].Visibility = Visibility.Visible;
                }
            }

            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds a parenthesized, comma-separated list of goods ids whose initial quantity or
        /// average cost needs writing. A current row qualifies when no snapshot row has its
        /// GoodsID, or when the snapshot row differs in InitialTotalQty or AvgUnitCost. Example:
        /// current A(qty 5) and new B against snapshot A(qty 3) gives "(A,B)". Rows with a null
        /// GoodsID are skipped.
        /// </summary>
        private string GetAllGoodsIDForInitDataForMultiSpec()
        {
            int intI;

            int intJ;


            string strGoodsIDList = "";

            try
            {
                // With no current rows, every snapshot goods id is listed instead. Old and new
                // rows are compared only when current rows exist.
                if (mlstSpecSource.Count > 0)
                {
                    for (intI = 0; intI < mlstSpecSource.Count; intI++)
                    {
                        string strGoodsID = mlstSpecSource[intI].GoodsID;
                        if (strGoodsID != null)
                        {
                            bool blnIsContained = false;

                            for (intJ = 0; intJ < mlstSpecSourceOldData.Count; intJ++)
                            {
                                // The inner loop stops only on a difference. A matching GoodsID
                                // with equal values lets the scan go on through the rest of the
                                // snapshot.
                                if (strGoodsID == mlstSpecSourceOldData[intJ].GoodsID)
                                {
                                    blnIsContained = true;
                                    if ((mlstSpecSource[intI].InitialTotalQty != mlstSpecSourceOldData[intJ].InitialTotalQty) ||
                                                      (mlstSpecSource[intI].AvgUnitCost != mlstSpecSourceOldData[intJ].AvgUnitCost))
                                    {
                                        //如果不同，那么退出
                                        if (strGoodsIDList.Length > 0)
                                        {
                                            strGoodsIDList += ",";
                                        }
                                        strGoodsIDList += strGoodsID;

                                        break;
                                    }
                                }
                            }

                            if (!blnIsContained)
                            {
                                //似乎是在旧的数据里面查找不到
                                if (strGoodsIDList.Length > 0)
                                {
                                    strGoodsIDList += ",";
                                }
                                strGoodsIDList += strGoodsID;
                            }
                        }
                    }
                }
                else
                {
                    //修改的时候删除掉所有
                    for (intJ = 0; intJ < mlstSpecSourceOldData.Count; intJ++)
                    {
                        // The comma goes in only after the first id, so the list never starts with
                        // a separator.
                        if (strGoodsIDList.Length > 0)
                        {
                            strGoodsIDList += ",";
                        }
                        strGoodsIDList += mlstSpecSourceOldData[intJ].GoodsID;
                    }
                }

                // An empty result stays an empty string; it never becomes "()".
                if (strGoodsIDList.Length > 0)
                {
                    strGoodsIDList = "(" + strGoodsIDList + ")";
                }
            }

            catch (Exception ex)
            {
                // On an exception the ids gathered so far are returned, without the parentheses if
                // the wrap was not reached.
                System.Windows.MessageBox.Show(ex.Message);
            }

            return strGoodsIDList;
        }
        #endregion

        #region Datagrid式多规格
        /// <summary>
        /// 分配对象
        /// </summary>
        private void CopySpecSource()
        {
            try
            {
                // A DataContractSerializer round trip gives a deep copy, so later edits to
                // mlstSpecSource rows do not reach the snapshot. Only the members the serializer
                // writes for SpecSourceClass are carried into the copy.
                var streamm = new MemoryStream();
                var serializer = new DataContractSerializer(typeof(ObservableCollection<SpecSourceClass>));
                serializer.WriteObject(streamm, mlstSpecSource);

                // The stream is rewound after writing; otherwise ReadObject would start at its
                // end.
                streamm.Position = 0;

               mlstSpecSourceOldData = (ObservableCollection<SpecSourceClass>)(serializer.ReadObject(streamm));
           
            }
            catch (Exception ex)
            {
                // On failure mlstSpecSourceOldData keeps whatever it held before.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 删除上次的数据
        /// </summary>
        /// <param name="tran"></param>
        /// <returns></returns>
        private async Task<bool> DeleteGoodsForNoNeedForEdit(MySqlTransaction tran)
        {
            // Stays true unless an exception is caught; skipped deletions do not count as
            // failures.
            bool success = true;
            string strGoodsID;
            try
            {
                //修改操作下
                if (mintOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_EDIT)
                {
                    // Only edit mode can have snapshot rows to remove, so add and view-only return
                    // true without touching the database.
                    return true;
                }

                int intI = 0;
                while (intI < mlstSpecSourceOldData.Count)
                {
                    int intJ;

                    string strSpecID1 = mlstSpecSourceOldData[intI].SpecID1;
                    string strSpecID2 = mlstSpecSourceOldData[intI].SpecID2;
                    string strSpecID3 = mlstSpecSourceOldData[intI].SpecID3;
                    string strCurSpecID1;

                    string strCurSpecID2;

                    string strCurSpecID3;

                    bool blnIsContained = false;
                    // A snapshot row survives when some current row has the same three spec ids,
                    // whatever its GoodsID. string.Compare treats two nulls as equal, so unused
                    // slots match each other.
                    for (intJ = 0; intJ < mlstSpecSource.Count; intJ++)
                    {
                        strCurSpecID1 = mlstSpecSource[intJ].SpecID1;
                        strCurSpecID2 = mlstSpecSource[intJ].SpecID2;
                        strCurSpecID3 = mlstSpecSource[intJ].SpecID3;
                        if ((string.Compare(strSpecID1, strCurSpecID1) == 0) && (string.Compare(strSpecID2, strCurSpecID2) == 0) && (string.Compare(strSpecID3, strCurSpecID3) == 0))
                        {
                            //已找到数据
                            blnIsContained = true;
                            break;
                        }
                    }

                    // A variant gone from the current rows is deleted only when GoodsIsUsed says
                    // its goods is unused. A used goods is left in every table.
                    if (!blnIsContained)
                    {
                        //如果没有找到
                        strGoodsID = mlstSpecSourceOldData[intI].GoodsID;
                        //检查此商品是否未使用过，如果未使用过，那么可以删除掉此商品
                        if (!await sysFun.GoodsIsUsed(strGoodsID, false))
                        {
                            //未使用过那么可以删除掉此商品
                            // Deleted in the save's transaction, so a rollback undoes it too. The
                            // goods_group row stays, as the remaining variants still use the group.
                            await MySqlUtil.ExecuteNonQueryAsync("delete from goods_initial where goods_id=@goodsId;delete from goods_inventory_alert where goods_id=@goodsId;delete from goods_batch_no where goods_id=@goodsId;delete from goods_pic where goods_id=@goodsId;delete from goods_detail where goods_id=@goodsId;delete from goods where goods_id=@goodsId;", tran, null, new MySqlParameter("@goodsId", strGoodsID));
                        }
                    }

                    // Each snapshot row is visited exactly once. The deletes do not change
                    // mlstSpecSourceOldData, so the index simply steps forward.
                    intI++;
                }
            }

            catch (Exception ex)
            {
                // Returning false after the message tells the caller the cleanup did not finish.
                success = false;
                System.Windows.MessageBox.Show(ex.Message);
            }

            return success;
        }
        #endregion

        #region 输入校验
        private void txtPurchasePriceSingleSpecSU_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // e.Handled takes the result of AllowTextBoxDecimal, so a true result blocks the key.
            // Purchase price input is limited by PriceDP.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }
        private void txtConversionRate_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The conversion rate uses its own ConversationRateDP setting, not PriceDP.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.ConversationRateDP);
        }
        private void txtPurchasePriceMSpec_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.PriceDP);
        }


        private void txtPurchasePriceMSpec_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The TextBox Tag holds the row position in mlstSpecSource, which matches that
                // row's Index. A box without a Tag is ignored.
                if ((sender as TextBox).Tag != null)
                {
                    int intI = int.Parse((sender as TextBox).Tag.ToString()); string strV = (sender as TextBox).Text.Trim();

                    // The converted price is written only when purchase prices are not shared
                    // across specs, multi-currency purchase is on, and both the price and the
                    // exchange rate are non-empty. Example: price 10 and rate 7.1 give 71.0,
                    // formatted by gFun.Thousands to PriceDP.
                    if (chkPurchasePriceSame.IsChecked == false && gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        //从价格转换到原价,保留SysPara.PriceDP小数位
                        if (strV != null && strV.Length > 0 && txtExRate.Text.Trim().Length > 0)
                        {
                            // Text that is not a valid decimal throws here. The catch then shows
                            // the message and MultiSpecsSamePrice is skipped for this change.
                            decimal dbl汇率 = decimal.Parse(txtExRate.Text);
                            mlstSpecSource[intI].PurchasePriceInPrimaryCurrency = gFun.Thousands(decimal.Parse(strV) * dbl汇率,gVar.SysPara.PriceDP);
                        }
                    }

                    // Runs even when no conversion was done, as long as the box has a Tag.
                    MultiSpecsSamePrice(sender, 1);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        private void txtMinStock_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Minimum stock and initial quantity are quantities, so they use QtyDP instead of
            // PriceDP.
            e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
        }
        private void txtInitialQty_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                // Unlike the other key handlers, this one catches errors and shows them instead of
                // letting them propagate.
                e.Handled = gFun.AllowTextBoxDecimal(sender, e, gVar.SysPara.QtyDP);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        #endregion
    }
}
