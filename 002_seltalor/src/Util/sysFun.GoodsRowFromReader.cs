/*
 * Fills one goods row object from the current row of a MySqlDataReader, choosing editability, the
 * unit in use, minimum prices, user-defined fields, tax-rate editability and batch-number support
 * from the operation type, document category and switches in gVar.SysPara. The reader must already
 * be positioned on a row, and which columns it must contain depends on those switches: brand,
 * barcode, double-unit, limit-price, UDF and batch columns are only read when the matching setting
 * is on. NeedShowBatchNo separately decides, from the message id, whether a document shows batch
 * numbers.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using MySqlConnector;
using AutoUpdaterDotNET;
using System.Printing;
using System.Windows.Controls.Primitives;

namespace seltalor.Util
{
    partial class sysFun
    {
        //从数据集设置商品的基本信息
        private static void SetGoodsBaseInfoFromDR(int intDocCategory,int msgId,GoodsChoseClass oGoods,MySqlDataReader dr, int intOpType, int intSN, int intMaxLengthQty, int intMaxLengthPrice, int intMaxLengthAmount, bool blnSpecifyUnit, int intIsUsingSU = (int)gVar.YesNo.No , int intCurUnitID = -1)
        {
            // Stays 0 (small unit) unless the add branch picks a category default; only used when
            // no unit is specified.
            int intIsUseLastUnit = 0;
            
            try
            {
                // View-only and edit rows come from a saved document, so they are not new; any
                // other operation type, including add, counts as a new row.
                if (intOpType == (int)(gVar.ENUM_OP_TYPE.OP_TYPE_VIEW_ONLY)|| intOpType == (int)(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {
                    oGoods.IsNewAdded = false;
                }
                else
                {
                    oGoods.IsNewAdded = true;
                }

                // Only edit locks the row; view-only and add both leave it enabled here.
                if (intOpType == (int)(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {
                    oGoods.IsEnabled = false;
                }
                else
                {
                    oGoods.IsEnabled = true;
                }

                // The remove button follows IsEnabled, so edit rows cannot be removed.
                oGoods.IsVisibleRemove = oGoods.IsEnabled;
                // Runs after IsEnabled and IsVisibleRemove are set, with the document category.
                SetEnabledPrice(oGoods, intDocCategory);
                
                //==========各文件都不会写到的字段========
                oGoods.DiscountRate = "100";
                // Discount rate and off amount always start at 100 and 0, whatever the reader
                // holds.
                oGoods.Off = "0";

                // SN and RowNo both take the caller's sequence number, so a row passed 5 shows "5"
                // in both.
                oGoods.SN = intSN.ToString();
                oGoods.RowNo = intSN.ToString();

                //==========公共字段==============                                        
                oGoods.GoodsID = dr["goods_id"].ToString();

                // brand_name is only read when brands are enabled, so a query without that column
                // still works while the setting is off.
                if (gVar.SysPara.EnabledBrand)
                {
                    oGoods.BrandName = dr["brand_name"].ToString();
                }
                oGoods.GoodsCode = dr["goods_code"].ToString();
                if (gVar.SysPara.EnabledBarcode)
                {
                    oGoods.Barcode = dr["barcode"].ToString();
                }
                oGoods.GoodsName = dr["goods_name"].ToString();
                oGoods.Model = dr["model"].ToString();
                oGoods.Spec = dr["spec"].ToString();
                oGoods.Category = dr["category_name"].ToString();
                // int.Parse throws on a DBNull or non-numeric value; the catch below then stops
                // filling the rest of the row.
                oGoods.TrackInventory = int.Parse(dr["track_inventory"].ToString());
                oGoods.Remark = dr["remark"].ToString();
                oGoods.MaxLengthQty = intMaxLengthQty;
                oGoods.MaxLengthPrice = intMaxLengthPrice;
                oGoods.MaxLengthAmount = intMaxLengthAmount;

                //单位类字段
                oGoods.SmallUnitID = dr["small_unit_id"].ToString();
                oGoods.SmallUnitName = dr["small_unit_name"].ToString();

                // Double units need both the system switch and the goods flag; either one off
                // falls to the single-unit branch.
                if (gVar.SysPara.EnabledDoubleUnits && int.Parse(dr["enabled_double_units"].ToString()) == 1)
                {
                    oGoods.EnabledDoubleUnits = true;
                    oGoods.BigUnitID = dr["big_unit_id"].ToString();
                    oGoods.BigUnitName = dr["big_unit_name"].ToString();
                    // The reader value is parsed and rounded to ConversationRateDP decimal places.
                    oGoods.UnitConversionRate = gFun.MyRound(decimal.Parse(dr["unit_conversion_rate"].ToString()), gVar.SysPara.ConversationRateDP);
                }
                else
                {
                    oGoods.EnabledDoubleUnits = false;
                    oGoods.BigUnitID = null;
                    oGoods.BigUnitName = null;
                    // A rate of 1 with null big-unit fields marks a single-unit goods.
                    oGoods.UnitConversionRate = 1;
                }

                SetVisiblePriceHistoryIcon(oGoods, intDocCategory);


                //用商品自带的值初始化 UnitID ，UnitName ，UsingSmallUnit 字段的值
                //往来类单据需要从单据里读取；其他单据从商品上读取
                //从商品取行数据，或者新增的时候取行数据需要下面的初始化
                if (intOpType == (int)(gVar.ENUM_OP_TYPE.OP_TYPE_ADD))
                {
                    oGoods.DetailID = null;
                    switch (intDocCategory)
                    {
                        case (int)gVar.enumDocCategory.SALES://销售 IsDefaultLUSales
                            intIsUseLastUnit = gVar.SysPara.IsDefaultLUSales;
                            break;
                        case (int)gVar.enumDocCategory.PURCHASE://采购
                            intIsUseLastUnit = gVar.SysPara.IsDefaultLUPurchase;
                            break;
                        // Inventory documents use the inventory default, except message id 352,
                        // which always starts on the small unit.
                        case (int)gVar.enumDocCategory.INVENTORY:
                            //库存
                            if (msgId == 352)
                            {
                                intIsUseLastUnit = 0;
                            }
                            else
                            {
                                intIsUseLastUnit = gVar.SysPara.IsDefaultLUInventory;
                            }

                            break;
                        default:
                            intIsUseLastUnit = 0;
                            break;
                    }


                    if (oGoods.EnabledDoubleUnits)
                    {
                        // An explicit unit wins over the category default. Example: blnSpecifyUnit
                        // true and intIsUsingSU Yes gives the big unit; blnSpecifyUnit false on a
                        // sales document with IsDefaultLUSales 1 also gives the big unit;
                        // blnSpecifyUnit true with intIsUsingSU No gives the small unit, ignoring
                        // the default.
                        if ((blnSpecifyUnit && intIsUsingSU == (int)gVar.YesNo.Yes) || (!blnSpecifyUnit && (intIsUseLastUnit == 1)))
                        {
                            //大单位用 bu
                            oGoods.UnitID = oGoods.BigUnitID;
                            oGoods.UnitName = oGoods.BigUnitName;
                            oGoods.UsingSmallUnit = false;
                        }
                        else
                        {
                            oGoods.UnitID = oGoods.SmallUnitID;
                            oGoods.UnitName = oGoods.SmallUnitName;
                            oGoods.UsingSmallUnit = true;
                        }

                    }
                    else
                    {
                        oGoods.UnitID = oGoods.SmallUnitID;
                        oGoods.UnitName = oGoods.SmallUnitName;
                        oGoods.UsingSmallUnit = true;
                    }


                }
                else
                {
                    // Saved rows carry their own row id and unit, so the unit comes from the
                    // document line, not from the goods defaults.
                    oGoods.DetailID = dr["row_id"].ToString();
                    oGoods.UnitID = dr["unit_id"].ToString();


                    // Both ids are parsed as integers, so unit_id 3 against small_unit_id 3
                    // selects the small unit; any other value is treated as the big unit and takes
                    // BigUnitName, which is null when double units are off.
                    if (int.Parse(oGoods.UnitID) == int.Parse(oGoods.SmallUnitID))
                    {
                        oGoods.UnitName = oGoods.SmallUnitName;
                        oGoods.UsingSmallUnit = true;
                    }
                    else
                    {
                        oGoods.UnitName = oGoods.BigUnitName;
                        oGoods.UsingSmallUnit = false;
                    }
                }

                

                //商品的最低售价=====
                if (intDocCategory == (int)(gVar.enumDocCategory.SALES) && (gVar.SysPara.EnabledMinPrice))
                {
                    // Minimum prices are only loaded for sales documents with the minimum-price
                    // switch on, rounded to PriceDP places; the big-unit limit is read only for
                    // double-unit goods.
                    oGoods.LimitPriceSmallUnit = gFun.MyRound(decimal.Parse(dr["limit_price"].ToString()), gVar.SysPara.PriceDP).ToString();

                    if (oGoods.EnabledDoubleUnits)
                    {
                        oGoods.LimitPriceBigUnit = gFun.MyRound(decimal.Parse(dr["limit_price_big_unit"].ToString()), gVar.SysPara.PriceDP).ToString();
                    }
                }
                //===============================



                //如果用了商品扩展字段功能，就取用
                if (gVar.SysPara.EnabledGoodsUDF)
                {
                    // Each UDF needs both the general switch and its own switch, and DBNull values
                    // are skipped so the property keeps its previous value.
                    if (gVar.SysPara.EnabledGoodsUDF1 && !(dr["goods_udf1"] is System.DBNull))
                    {
                        oGoods.UDF1 = dr["goods_udf1"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF2 && !(dr["goods_udf2"] is System.DBNull))
                    {
                        oGoods.UDF2 = dr["goods_udf2"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF3 && !(dr["goods_udf3"] is System.DBNull))
                    {
                        oGoods.UDF3 = dr["goods_udf3"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF4 && !(dr["goods_udf4"] is System.DBNull))
                    {
                        oGoods.UDF4 = dr["goods_udf4"].ToString();
                    }

                    if (gVar.SysPara.EnabledGoodsUDF5 && !(dr["goods_udf5"] is System.DBNull))
                    {
                        oGoods.UDF5 = dr["goods_udf5"].ToString();
                    }

                }


                //加在最后
                if (intOpType == (int)(gVar.ENUM_OP_TYPE.OP_TYPE_EDIT))
                {
                    // Recomputed with the same rule as above; the tax-rate and switch-unit
                    // settings below read this value.
                    oGoods.IsEnabled = false;
                }
                else
                {
                    oGoods.IsEnabled = true;
                }


                //税率是否可用的设置
                if (intDocCategory == (int)(gVar.enumDocCategory.SALES))
                {

                    // Sales rows allow tax-rate edits only when the row is enabled and the system
                    // permits changing sales tax; purchase rows follow IsEnabled alone; every
                    // other category locks the tax rate.
                    if (oGoods.IsEnabled && gVar.SysPara.CanModifySalesTaxRate)
                    {
                        oGoods.IsEnabledTaxRate = true;
                    }
                    else
                    {
                        oGoods.IsEnabledTaxRate = false;
                    }
                }
                else if (intDocCategory == (int)(gVar.enumDocCategory.PURCHASE))
                {
                    oGoods.IsEnabledTaxRate = oGoods.IsEnabled;
                }
                else
                {
                    oGoods.IsEnabledTaxRate = false;
                }

                //显示 切换单位的icon 的设置====
                if (oGoods.EnabledDoubleUnits && oGoods.IsEnabled)
                {
                    // The unit-switch icon shows only on enabled double-unit rows, so edit rows
                    // and single-unit goods never show it.
                    oGoods.IsVisibleForSwitchUnitIcon = true;
                }
                else
                {
                    oGoods.IsVisibleForSwitchUnitIcon = false;
                }


                //如果启用了批号
                oGoods.EnabledBatchNo = false;
                
                // Batch numbers are off by default and only turned on when both the system switch
                // and the goods column enabled_batch_no equal 1.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (int.Parse(dr["enabled_batch_no"].ToString())==1)
                    {
                        oGoods.EnabledBatchNo = true;
                    }
                }
                
            }
            catch (Exception e)
            {
                // Any failure is only shown to the user; the method returns normally with whatever
                // fields were set before the error.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 判断单据需要不需显示批号
        /// </summary>
        /// <param name="msgId">单据类型</param>
        /// <returns>需要显示：true；不需要显示：false</returns>
        public static bool NeedShowBatchNo(int msgId)
        {
            bool blnNeedShow = false;
            // With batch numbers disabled system-wide, no document shows them regardless of msgId.
            if (!gVar.SysPara.EnabledBatchNo)
            {
                return false;
            }

            // Only message ids 10, 11, 20, 105, 354 and 356 show batch numbers; any other id,
            // including 352, returns false.
            switch (msgId)
            {
                case 10:
                case 11:
                case 20:
                case 105:
                case 354:
                case 356:
                    blnNeedShow = true;
                    break;
                default:
                    break;
            }

            return blnNeedShow;
        }
        //============end===============
    }
}
