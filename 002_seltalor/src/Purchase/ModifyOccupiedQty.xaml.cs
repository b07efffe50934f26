/*
 * Lets the user change how much of an item's existing stock is reserved against one sales-order
 * detail row, taken from one entry of a collection supplied by the caller. InitAsync must be
 * called with that collection and a row index before Save, because Save reads the row only through
 * the stored reference and index. Save checks the entered quantity against stock and writes it to
 * so_detail for the current owner. On success it updates the same row object, so the caller's
 * collection shows the new reserved, unpurchased and this-time purchase quantities without
 * reloading.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Purchase
{
    /// <summary>
    /// ModifyOccupiedQty.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyOccupiedQty : Window
    {
        /// <summary>
        /// Holds the caller's collection itself, so edits made by Save show up there. Until
        /// InitAsync runs, this is null and mintIndex is -1, so a Save before then fails inside its
        /// try block and only shows the error message.
        /// </summary>
        ObservableCollection<Util.PurchaseToSOClass> mcol;
        int mintIndex = -1;

        public ModifyOccupiedQty()
        {
            try
            {
                InitializeComponent();
                Permission();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// Only hides the brand, model and spec panels when the matching system parameter is off;
        /// InitAsync still fills their text boxes.
        /// </summary>
        private void Permission()
        {
            if (!Util.gVar.SysPara.EnabledBrand)
            {
                spBrand.Visibility = Visibility.Collapsed;
            }
            if (!Util.gVar.SysPara.EnabledModel)
            {
                spModel.Visibility = Visibility.Collapsed;
            }
            if (!Util.gVar.SysPara.EnabledSpec)
            {
                spSpec.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs synchronously and copies the row's values into the text boxes. mcol and mintIndex
        /// are stored before the row is indexed, so an out-of-range index still leaves them set;
        /// the error is only shown in a message box.
        /// </summary>
        public void InitAsync(ObservableCollection<Util.PurchaseToSOClass> col, int intIndex)
        {
            try
            {
                mcol = col;
                mintIndex = intIndex;

                this.txtGoodsCode.Text = col[intIndex].GoodsCode;
                this.txtBrand.Text = col[intIndex].BrandName;
                this.txtGoodsName.Text = col[intIndex].GoodsName;
                this.txtModel.Text = col[intIndex].Model;
                this.txtSpec.Text = col[intIndex].Spec;
                this.txtOrderQty.Text = col[intIndex].OrderQty.ToString();
                this.txtPurchaedQty.Text = col[intIndex].PurchasedQty.ToString();
                this.txtUnpurchasedQty.Text = col[intIndex].UnpurchasedQty.ToString();
                this.txtInventory.Text = col[intIndex].Inventory.ToString();
                this.txtUnitName.Text = col[intIndex].UnitName.ToString();
                this.txtUseInventoryQty.Text = col[intIndex].UseInventoryQTY.ToString();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string strUseInventoryQty = this.txtUseInventoryQty.Text.Trim();
                if (strUseInventoryQty.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30209"));//{预留数量}不能为空
                    return;
                }

                // Rounded to QtyDP places. This rounded value is the one saved and used in the
                // stock-unit comparison, while the displayed-inventory check below compares the
                // unrounded text. decimal.Parse throws on text that is not a number, and the catch
                // block reports it.
                decimal decUseInventoryQty = Util.gFun.MyRound(decimal.Parse(strUseInventoryQty), Util.gVar.SysPara.QtyDP);

                string strInventory = this.txtInventory.Text;
                // When the inventory box holds a number, the quantities are compared as shown.
                // Otherwise current stock is read for the goods and the reserved quantity is first
                // scaled by ConversionRate: for example, 2 units at rate 12 need at least 24 in
                // stock.
                if (Util.gFun.IsDecimal(strInventory))
                {
                    if (decimal.Parse(strUseInventoryQty) > decimal.Parse(strInventory))
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("30210"));//预留数量大于现有库存
                        return;
                    }
                }
                else
                {
                    string strResideQty = await Util.InventoryClass.ReadInventory(mcol[mintIndex].GoodsID);
                    if (decUseInventoryQty * mcol[mintIndex].ConversionRate > decimal.Parse(strResideQty))
                    {
                        MessageBox.Show(Util.gFun.ReadTextFromLanguage("30210"));//预留数量大于现有库存
                        return;
                    }
                }

                // Without the detail row id the update would have no row to target.
                if (mcol[mintIndex].RowIDOfSODetail == null || mcol[mintIndex].RowIDOfSODetail.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30211"));//订购单明细标识无效,保存失败
                    return;
                }


                // owner_id limits the update to rows belonging to the current owner.
                string sql = "update so_detail set use_inventory_qty=@use_inventory_qty"
                            + " where row_id=@row_id"
                            + " and owner_id=@owner_id";
                int rtn = await Util.MySqlUtil.ExecuteNonQueryAsync(sql, null, null,
                    new MySqlConnector.MySqlParameter("@use_inventory_qty", decUseInventoryQty),
                    new MySqlConnector.MySqlParameter("@row_id", mcol[mintIndex].RowIDOfSODetail),
                    new MySqlConnector.MySqlParameter("@owner_id", Util.gVar.gstrOwnerID));
                // If no row matched, nothing in memory changes and no message is shown.
                if (rtn > 0)
                {
                    mcol[mintIndex].UseInventoryQTY = decUseInventoryQty;
                    // For example, order 10, reserved 3 and purchased 2 gives unpurchased 5, which
                    // also becomes the default quantity to purchase this time.
                    mcol[mintIndex].UnpurchasedQty =
                        Util.gFun.MyRound(mcol[mintIndex].OrderQty - mcol[mintIndex].UseInventoryQTY - mcol[mintIndex].PurchasedQty, Util.gVar.SysPara.QtyDP);
                    mcol[mintIndex].ThisTimePurchaseQTY = mcol[mintIndex].UnpurchasedQty.ToString();
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30014"));//保存成功
                }


            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        private void txtUseInventoryQty_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled rejects the key; AllowTextBoxDecimal decides this, allowing QtyDP
            // decimal places.
            e.Handled = Util.gFun.AllowTextBoxDecimal(sender, e, Util.gVar.SysPara.QtyDP, false);
        }
    }
}
