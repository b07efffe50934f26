/*
 * Configures the goods editing control from the system parameters, the current user's rights and
 * the operation mode in mintOpType, and helps restore spec selections and look up goods rows.
 * Permission sets language-based labels, grid column headers, visibility and enabled states;
 * CheckSpecType and CheckSpec tick the checkbox whose Tag matches an ID and lock it when the goods
 * is in use. The two async helpers query the goods table on a caller-supplied MySqlConnection and
 * return comma-joined goods_id strings, or null. Permission reads the current state of several
 * controls (inventory tracking, dual units, spec mode, currency, mlstSpecSource), so it must run
 * again after they change. Errors are shown in a message box, not thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MaterialDesignThemes.Wpf;
using MySqlConnector;

namespace seltalor.GoodsFolder
{
    public partial class GoodsEdit : UserControl
    {
        /// <summary>
        /// Applies every display and permission rule in one pass. Most settings are reassigned on
        /// each call, but the price panels, the limit price boxes and the spec-mode radios are only
        /// ever disabled further down, so a later call never re-enables them once those branches
        /// have run.
        /// </summary>
        void Permission()
        {
            try
            {
                string strPriceType;

                // The same tax-inclusive or tax-exclusive label text is chosen here for sales
                // prices and below for purchase prices, each from its own system flag.
                if (Util.gVar.SysPara.IsSalesPriceTaxInclusive)
                {
                    strPriceType = Util.gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strPriceType = Util.gFun.ReadTextFromLanguage("10572");
                }
                txtIsSalesPriceTaxInclusiveSU.Text = strPriceType;
                txtIsSalesPriceTaxInclusiveLU.Text = strPriceType;

                string strPurchasePriceType;

                if (Util.gVar.SysPara.IsPurchasePriceTaxInclusive)
                {
                    strPurchasePriceType = Util.gFun.ReadTextFromLanguage("10571");
                }
                else
                {
                    strPurchasePriceType = Util.gFun.ReadTextFromLanguage("10572");
                }
                txtIsPurchasePriceTaxInclusive.Text = strPurchasePriceType;

                // The labels gain parentheses only after they have been written to the text boxes,
                // so the grid headers built from here on read as a name, a line break and then
                // "(label)". Moving this step earlier would also bracket the text box labels.
                strPriceType = "(" + strPriceType + ")";
                strPurchasePriceType = "(" + strPurchasePriceType + ")";
                // grdMSpec columns are addressed by fixed positions (7 purchase, 8 and 9 sales, 10
                // to 14 custom prices, 15 minimum price, 16 and INDEX_INITIAL_UNIT_COST cost
                // data), so reordering the XAML columns would put headers and visibility on the
                // wrong columns.
                grdMSpec.Columns[7].Header = Util.gFun.ReadTextFromLanguage("10019") + "\n" + strPurchasePriceType;
                grdMSpec.Columns[8].Header = Util.gFun.ReadTextFromLanguage("10017") + "\n" + strPriceType;
                grdMSpec.Columns[9].Header = Util.gFun.ReadTextFromLanguage("10018") + "\n" + strPriceType;

                // The cost icon needs all three conditions: the user may view cost, mintOpType is
                // not 1, and single-spec mode is selected.
                if (Util.gVar.gUser.CanViewCost() && mintOpType != 1 && rdoSingleSpec.IsChecked==true)
                {
                    imgViewCost.Visibility = Visibility.Visible;
                }
                else
                {
                    imgViewCost.Visibility = Visibility.Collapsed;
                }

                // Edit rights come from any one of GoodsEdit, GoodsAdd or IsAdmin being 1. Even
                // then mintOpType 3 turns every editing control off. The save button and the
                // spec-type icon use Hidden, which keeps their layout space, while the other
                // controls use Collapsed.
                if (Util.gVar.gUser.GoodsEdit == 1 || Util.gVar.gUser.GoodsAdd == 1 || Util.gVar.gUser.IsAdmin == 1)
                {
                    if (mintOpType != 3)
                    {
						btnSave.Visibility = Visibility.Visible;
						
						imgAddSpecType.Visibility = Visibility.Visible;
						btnGenerateMSpec.IsEnabled = true;
                        imgAddSpec1.Visibility = Visibility.Visible;
                        imgAddSpec2.Visibility = Visibility.Visible;
                        imgAddSpec3.Visibility = Visibility.Visible;
                        btnSelectCategory.Visibility = Visibility.Visible;

                        rdoMultiSpec.IsEnabled = true;
                        rdoSingleSpec.IsEnabled = true;
                    }
                    else
                    {
						btnSave.Visibility = Visibility.Hidden;
						
						imgAddSpecType.Visibility = Visibility.Hidden;
						btnGenerateMSpec.IsEnabled = false;
                        imgAddSpec1.Visibility = Visibility.Collapsed;
                        imgAddSpec2.Visibility = Visibility.Collapsed;
                        imgAddSpec3.Visibility = Visibility.Collapsed;
                        btnSelectCategory.Visibility = Visibility.Collapsed;

                        rdoMultiSpec.IsEnabled = false;
                        rdoSingleSpec.IsEnabled = false;
                    }
                }
                else
                {
					btnSave.Visibility = Visibility.Hidden;
					
					imgAddSpecType.Visibility = Visibility.Hidden;
					btnGenerateMSpec.IsEnabled = false;
                    imgAddSpec1.Visibility = Visibility.Collapsed;
                    imgAddSpec2.Visibility = Visibility.Collapsed;
                    imgAddSpec3.Visibility = Visibility.Collapsed;
                    btnSelectCategory.Visibility = Visibility.Collapsed;
                    rdoMultiSpec.IsEnabled = false;
                    rdoSingleSpec.IsEnabled = false;
                }

                // The dual-unit checkbox appears only when the system enables double units and
                // inventory tracking is ticked, and the dual-unit panel then follows that
                // checkbox's own state.
                if (Util.gVar.SysPara.EnabledDoubleUnits && chkTrackInventory.IsChecked == true)
                {
                    chkEnabledDualUnits.Visibility = Visibility.Visible;

                    if (chkEnabledDualUnits.IsChecked == true)
                    {
                        spDualUnits.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spDualUnits.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    chkEnabledDualUnits.Visibility = Visibility.Collapsed;
                    spDualUnits.Visibility = Visibility.Collapsed;
                }

                // chkPurchasePriceSame is set here but collapsed again further down, and it is
                // shown again only inside the cost-viewing block, so its final state depends on
                // cost rights and not on mintOpType.
                if (mintOpType != 3)
                {
                    chkPurchasePriceSame.Visibility = Visibility.Visible;
                    chkRetailPriceSame.Visibility = Visibility.Visible;
                    chkWholeSalesPriceSame.Visibility = Visibility.Visible;
                }
                else
                {
                    chkPurchasePriceSame.Visibility = Visibility.Collapsed;
                    chkRetailPriceSame.Visibility = Visibility.Collapsed;
                    chkWholeSalesPriceSame.Visibility = Visibility.Collapsed;
                }

                // The five custom price blocks share one pattern: the type name becomes the hint
                // on both the SU and LU text boxes and heads grid columns 10 to 14. Its "same"
                // checkbox is labelled with language text plus the name in parentheses and is
                // shown unless mintOpType is 3.
                if (Util.gVar.SysPara.EnabledCustomPriceType1)
                {
                    HintAssist.SetHint(txtCustomPrice1,Util.gVar.SysPara.CustomPriceTypeName1);
                    HintAssist.SetHint(txtCustomPrice1LU,Util.gVar.SysPara.CustomPriceTypeName1);
                    grdMSpec.Columns[10].Visibility = Visibility.Visible;

                    grdMSpec.Columns[10].Header = Util.gVar.SysPara.CustomPriceTypeName1 + "\n" + strPriceType;
                    if (mintOpType != 3)
                    {
                        chkCustomPrice1Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkCustomPrice1Same.Visibility = Visibility.Collapsed;
                    }
                    chkCustomPrice1Same.Content = Util.gFun.ReadTextFromLanguage("11018") + "(" + Util.gVar.SysPara.CustomPriceTypeName1 + ")";
                }
                else
                {
                    grdMSpec.Columns[10].Visibility = Visibility.Collapsed;
                    chkCustomPrice1Same.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.SysPara.EnabledCustomPriceType2)
                {
                    HintAssist.SetHint(txtCustomPrice2, Util.gVar.SysPara.CustomPriceTypeName2);
                    HintAssist.SetHint(txtCustomPrice2LU, Util.gVar.SysPara.CustomPriceTypeName2);
                    grdMSpec.Columns[11].Visibility = Visibility.Visible;

                    grdMSpec.Columns[11].Header = Util.gVar.SysPara.CustomPriceTypeName2 + "\n" + strPriceType;
                    if (mintOpType != 3)
                    {
                        chkCustomPrice2Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkCustomPrice2Same.Visibility = Visibility.Collapsed;
                    }
                    chkCustomPrice2Same.Content = Util.gFun.ReadTextFromLanguage("11018") + "(" + Util.gVar.SysPara.CustomPriceTypeName2 + ")";
                }
                else
                {
                    grdMSpec.Columns[11].Visibility = Visibility.Collapsed;
                    chkCustomPrice2Same.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.SysPara.EnabledCustomPriceType3)
                {
                    HintAssist.SetHint(txtCustomPrice3, Util.gVar.SysPara.CustomPriceTypeName3);
                    HintAssist.SetHint(txtCustomPrice3LU, Util.gVar.SysPara.CustomPriceTypeName3);
                    grdMSpec.Columns[12].Visibility = Visibility.Visible;

                    grdMSpec.Columns[12].Header = Util.gVar.SysPara.CustomPriceTypeName3 + "\n" + strPriceType;
                    if (mintOpType != 3)
                    {
                        chkCustomPrice3Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkCustomPrice3Same.Visibility = Visibility.Collapsed;
                    }
                    chkCustomPrice3Same.Content = Util.gFun.ReadTextFromLanguage("11018") + "(" + Util.gVar.SysPara.CustomPriceTypeName3 + ")";
                }
                else
                {
                    grdMSpec.Columns[12].Visibility = Visibility.Collapsed;
                    chkCustomPrice3Same.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.SysPara.EnabledCustomPriceType4)
                {
                    HintAssist.SetHint(txtCustomPrice4, Util.gVar.SysPara.CustomPriceTypeName4);
                    HintAssist.SetHint(txtCustomPrice4LU, Util.gVar.SysPara.CustomPriceTypeName4);
                    grdMSpec.Columns[13].Visibility = Visibility.Visible;

                    grdMSpec.Columns[13].Header = Util.gVar.SysPara.CustomPriceTypeName4 + "\n" + strPriceType;
                    if (mintOpType != 3)
                    {
                        chkCustomPrice4Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkCustomPrice4Same.Visibility = Visibility.Collapsed;
                    }
                    chkCustomPrice4Same.Content = Util.gFun.ReadTextFromLanguage("11018") + "(" + Util.gVar.SysPara.CustomPriceTypeName4 + ")";
                }
                else
                {
                    grdMSpec.Columns[13].Visibility = Visibility.Collapsed;
                    chkCustomPrice4Same.Visibility = Visibility.Collapsed;
                }

                if (Util.gVar.SysPara.EnabledCustomPriceType5)
                {
                    HintAssist.SetHint(txtCustomPrice5, Util.gVar.SysPara.CustomPriceTypeName5);
                    HintAssist.SetHint(txtCustomPrice5LU, Util.gVar.SysPara.CustomPriceTypeName5);
                    grdMSpec.Columns[14].Visibility = Visibility.Visible;

                    grdMSpec.Columns[14].Header = Util.gVar.SysPara.CustomPriceTypeName5 + "\n" + strPriceType;
                    if (mintOpType != 3)
                    {
                        chkCustomPrice5Same.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        chkCustomPrice5Same.Visibility = Visibility.Collapsed;
                    }

                    chkCustomPrice5Same.Content = Util.gFun.ReadTextFromLanguage("11018") + "(" + Util.gVar.SysPara.CustomPriceTypeName5 + ")";
                }
                else
                {
                    grdMSpec.Columns[14].Visibility = Visibility.Collapsed;
                    chkCustomPrice5Same.Visibility = Visibility.Collapsed;
                }

                // When mintOpType is 2 and the user has no right to edit sales prices, both sales
                // price panels are disabled.
                if (mintOpType == 2 && Util.gVar.gUser.EditSalesPrices == 0)
                {
                    spPriceSU.IsEnabled = false;
                    spPriceForLU.IsEnabled = false;
                }

                // The minimum price header is set only for users who may view it. Its inputs are
                // disabled for a non-admin who may not sell below the limit price when mintOpType
                // is 2. The visibility of column 15 is not changed here.
                if (Util.gVar.gUser.CanViewMinPrice())
                {
                    if (Util.gVar.gUser.IsAdmin == 0 && Util.gVar.gUser.AllowBelowLimitPriceSales == 0 && mintOpType == 2)
                    {
                        txtLimitPrice.IsEnabled = false;
                        txtLimitPriceLU.IsEnabled = false;
                    }

                    grdMSpec.Columns[15].Header = Util.gFun.ReadTextFromLanguage("11062") + "\n" + strPriceType;
                }

                // Once mintOpType is not 1 and mlstSpecSource holds more than one entry, the
                // spec-mode radios are locked. This runs after the permission block, so it
                // overrides the enabling done there.
                if (mintOpType != 1 && mlstSpecSource.Count > 1)
                {
                    rdoSingleSpec.IsEnabled = false;
                    rdoMultiSpec.IsEnabled = false;
                }

                // Every cost-related control is collapsed first, and the block below re-shows them
                // only when cost viewing is allowed. This check uses Util.sysFun.CanViewCost, a
                // different call from the gUser.CanViewCost used for the cost icon.
                spPurchaseMain.Visibility = Visibility.Collapsed;
                chkSameCostSingleSpec.Visibility = Visibility.Collapsed;
                grdInitDataSSpec.Columns[7].Visibility = Visibility.Collapsed;
                grdInitDataSSpec.Columns[8].Visibility = Visibility.Collapsed;
                chkPurchasePriceSame.Visibility = Visibility.Collapsed;
                txtSameUnitCost.Visibility = Visibility.Collapsed;
                btnSameUnitCost_MultiSpecs.Visibility = Visibility.Collapsed;
                grdMSpec.Columns[7].Visibility = Visibility.Collapsed;
                grdMSpec.Columns[16].Visibility = Visibility.Collapsed;
                grdMSpec.Columns[INDEX_INITIAL_UNIT_COST].Visibility = Visibility.Collapsed;
                spPurchasePrice.Visibility= Visibility.Collapsed;
                spPurchasePriceLU.Visibility = Visibility.Collapsed;

                if (Util.sysFun.CanViewCost())
                {
                    spPurchaseMain.Visibility = Visibility.Visible;
                    if (Util.gVar.SysPara.EnableMCurrencyPurchase)
                    {
                        spWholeExRate.Visibility = Visibility.Visible;

                        // SelectedValue is parsed as an int and compared with the primary currency
                        // ID, so the primary-currency price box appears only when another currency
                        // is selected. In this branch it is not collapsed when the primary
                        // currency is chosen.
                        if (cboCurrency.SelectedValue != null && int.Parse(cboCurrency.SelectedValue.ToString()) != Util.gVar.PrimaryCurrency.CurrencyID)
                        {
                            txtPurchasePriceSUInPrimaryCurrency.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        spWholeExRate.Visibility = Visibility.Collapsed;
                        txtPurchasePriceSUInPrimaryCurrency.Visibility = Visibility.Collapsed;
                    }

                    chkSameCostSingleSpec.Visibility = Visibility.Visible;
                    grdInitDataSSpec.Columns[7].Visibility = Visibility.Visible;
                    grdInitDataSSpec.Columns[8].Visibility = Visibility.Visible;
                    chkPurchasePriceSame.Visibility = Visibility.Visible;
                    txtSameUnitCost.Visibility = Visibility.Visible;
                    btnSameUnitCost_MultiSpecs.Visibility = Visibility.Visible;
                    grdMSpec.Columns[7].Visibility = Visibility.Visible;
                    // The initial stock and initial unit cost columns apply only to goods that
                    // track inventory.
                    if (chkTrackInventory.IsChecked == true)
                    {
                        grdMSpec.Columns[16].Visibility = Visibility.Visible;
                        grdMSpec.Columns[INDEX_INITIAL_UNIT_COST].Visibility = Visibility.Visible;
                    }

                    spPurchasePrice.Visibility = Visibility.Visible;
                    // The large-unit purchase price needs double units enabled, the dual-unit box
                    // ticked and inventory tracked.
                    if (Util.gVar.SysPara.EnabledDoubleUnits && chkEnabledDualUnits.IsChecked == true && chkTrackInventory.IsChecked == true)
                    {
                        spPurchasePriceLU.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        spPurchasePriceLU.Visibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the pass at the failing line, so later settings keep whatever
                // state they had before.
                MessageBox.Show(ex.Message);
            }
        }

        //在组合时勾选上的规格类别
        void CheckSpecType(string strSpecTypeID, bool blnIsGoodsUsed)
        {
            // Each child of spSpecType is cast to CheckBox and its Tag read, so every child must
            // be a CheckBox with a non-null Tag.
            for (int i = 0; i < spSpecType.Children.Count; i++)
            {
                // string.Compare returning 0 means the texts are equal. Only the first match is
                // handled because of the break below.
                if (string.Compare(strSpecTypeID, ((CheckBox)spSpecType.Children[i]).Tag.ToString()) == 0)
                {
                    ((CheckBox)spSpecType.Children[i]).IsChecked = true;

                    // For goods already in use, the box is also disabled and given a tooltip, so
                    // the user cannot untick that spec type.
                    if (blnIsGoodsUsed == true)
                    {
                        ((CheckBox)spSpecType.Children[i]).IsEnabled = false;
                        ((CheckBox)spSpecType.Children[i]).ToolTip = Util.gFun.ReadTextFromLanguage("11056");
                    }
                    break;
                }
            }
        }

        // 勾上规格
        void CheckSpec(WrapPanel oWP, string strSpecID, bool blnIsGoodsUsed)
        {
            // Unlike CheckSpecType, children with a null Tag are skipped here rather than read.
            for (int i = 0; i < oWP.Children.Count; i++)
            {
                if (((CheckBox)oWP.Children[i]).Tag == null)
                {
                    continue;
                }
				// The Tag holds a '-'-separated value, and only the part that SeparateStr returns
				// for index 1 is compared with strSpecID.
				string strSpecID2=Util.gFun.SeparateStr(((CheckBox)oWP.Children[i]).Tag.ToString(), 1, '-');
                if (string.Compare(strSpecID, strSpecID2) == 0)
                {
                    ((CheckBox)oWP.Children[i]).IsChecked = true;
					
                    // Goods in use lock the spec checkbox, but unlike CheckSpecType no tooltip is
                    // set.
                    if (blnIsGoodsUsed == true)
                    {
                        ((CheckBox)oWP.Children[i]).IsEnabled = false;
                    }
                    break;
                }
            }
        }


        /// <summary>
        /// Returns the distinct goods IDs of one group as a single comma-joined string built by the
        /// database. On an exception the message is shown and null is returned.
        /// </summary>
        async Task<string> GetAllGoodsIDByGroupID(MySqlConnection conn, string strGroupID)
        {
            string strAllGoodsIDs = null;
            try
            {
                // The group ID is passed as a parameter. The joined result passes through
                // RemoveExtraChar with "," before it is returned, and the server's
                // group_concat_max_len setting limits the length of a group_concat value.
                strAllGoodsIDs = Util.gFun.RemoveExtraChar(await Util.MySqlUtil.GetSingleValueAsync("select group_concat(distinct goods_id separator ',') from goods where group_id=@group_id",null,conn,new MySqlParameter("@group_id", strGroupID)),",");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return strAllGoodsIDs;
        }


        /// <summary>
        /// Returns the distinct goods in the group whose first, second or third spec slot equals
        /// strSpecID, joined with commas on the client. If no row matches, null is returned.
        /// </summary>
        async Task<string> GetAllGoodsIDBySpecID(MySqlConnection conn, string strGroupID, string strSpecID)
        {
            string strsql;
            string strAllGoodsIDs = null;
            try
            {
                strsql="select distinct goods_id from goods where group_id=@group_id and (spec_id_1="
				+ "@spec_id or spec_id_2=@spec_id or spec_id_3=@spec_id)";
                // The connection is supplied by the caller and must already be open for the
                // command to run. The command timeout is 100 seconds.
                using (MySqlCommand cmd = new MySqlCommand(strsql, conn))
                {
                    cmd.Parameters.AddWithValue("@group_id", strGroupID);
                    cmd.Parameters.AddWithValue("@spec_id", strSpecID);
                    cmd.CommandTimeout = 100;
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            // The first row starts the string without a separator, and later rows
                            // append "," and their ID, so rows 5 and 8 give "5,8".
                            if (strAllGoodsIDs == null)
                            {
                                strAllGoodsIDs = dr["goods_id"].ToString();
                            }
                            else
                            {
                                strAllGoodsIDs = strAllGoodsIDs + "," + dr["goods_id"].ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If reading fails partway, the IDs gathered so far are still returned after the
                // message is shown.
                MessageBox.Show(ex.Message);
            }
            return strAllGoodsIDs;
        }
    }
}
