using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace seltalor.Purchase
{
    public partial class PurchaseReceipt : UserControl
    {
#if false // stand-in for the view; PurchaseReceipt.xaml builds it
        #region 界面元素

        /// <summary>
        /// Guards InitializeComponent so a second call returns at once; building again would create
        /// new controls and subscribe every handler twice.
        /// </summary>
        private bool _contentLoaded;

        internal ScrollViewer scrMain;
        internal StackPanel spBaseInfo;
        internal StackPanel spVoucherNo;
        internal StackPanel spSaleVoucherNo;
        internal TextBlock txtVoucherNoTitle;
        internal TextBlock txtVoucherNo;
        internal StackPanel spPONo;
        internal TextBlock txtPONo;
        internal ComboBox cboSupplier;
        internal MenuItem mnuitemRefreshCS;
        internal Image imgAddSupplier;
        internal StackPanel spCurrency;
        internal StackPanel spCSCurrencyCode;
        internal TextBlock txtCSCurrencyCode1;
        internal StackPanel spExRateAndEdit;
        internal TextBlock txtCSCurrencyCode2;
        internal TextBlock txtExRate;
        internal TextBlock txtPrimary;
        internal Image imgModifyExRate;
        internal ComboBox cboPaymentTerms;
        internal ComboBox cboPurchaser;
        internal DatePicker dateVoucher;
        internal StackPanel spTime;
        internal ComboBox cboHour;
        internal ComboBox cboMinute;
        internal ComboBox cboSecond;
        internal StackPanel spCustomeFields;
        internal TextBox txtCustomField1;
        internal TextBox txtCustomField2;
        internal TextBox txtCustomField3;
        internal TextBox txtCustomField4;
        internal TextBox txtCustomField5;
        internal TextBox txtKeywords;
        internal Button btnSelectGoods;
        internal CheckBox chkSynWarehouse;
        internal CheckBox chkSynQTY;
        internal CheckBox chkSameTaxRate;
        internal CheckBox chkSynBatchNo;
        internal CheckBox chkShowInventory;
        internal ComboBox cboIsTaxInclusive;
        internal StackPanel spExpressCompany;
        internal ComboBox cboExpressCompany;
        internal StackPanel spExchangeRateShipping;
        internal TextBlock txtCSCurrencyCode1Shipping;
        internal StackPanel spExRateAndEditShipping;
        internal TextBlock txtCSCurrencyCode2Shipping;
        internal TextBlock txtExRateShipping;
        internal TextBlock txtPrimaryShipping;
        internal Image imgModifyExRateShipping;
        internal CheckBox chkSynTackingNo;
        internal DataGrid grd;
        internal ContextMenu menu;
        internal MenuItem mnuitemCopyCell;
        internal Popup popSearchGoods;
        internal Border border;
        internal StackPanel spResult;
        internal ListView lsvSearchGoods;
        internal TextBlock txtTotalRecords;
        internal TextBlock txtCurPage;
        internal TextBlock txtTotalPage;
        internal Image imgPrevPage;
        internal Image imgNextPage;
        internal TextBox txtDesc;
        internal ScrollViewer srcBottom;
        internal TextBlock txtTotalRows;
        internal TextBlock txtTotalQty;
        internal StackPanel spAllAmount;
        internal StackPanel spSubtotal;
        internal TextBlock txtSymbolSubtotal;
        internal TextBlock txtSubtotal;
        internal StackPanel spTax;
        internal TextBlock txtSymbolTax;
        internal TextBlock txtTax;
        internal TextBlock txtCodeAndSymbolTotalAmount;
        internal TextBlock txtTotalAmount;
        internal StackPanel spDeposit;
        internal TextBlock txtSymbolDeposit;
        internal TextBlock txtDepositBalance;
        internal StackPanel spDepositDeduction;
        internal TextBlock txtSymbolDepositDeduction;
        internal TextBox txtDepositDeduction;
        internal StackPanel spTotalPaid;
        internal TextBlock txtSymbolTotalPaid;
        internal TextBlock txtTotalPaid;
        internal StackPanel spBalanceDue;
        internal TextBlock txtSymbolBalanceDue;
        internal TextBlock txtBalanceDue;
        internal StackPanel spFastPayment;
        internal TextBlock txtSymbolPayment;
        internal TextBox txtThisPayment;
        internal Button btnPayInFull;
        internal ComboBox cboPaymentMode;
        internal Image imgEditPayment;
        internal Image imgAddPayment;
        internal StackPanel spFreight;
        internal TextBlock txtCodeAndSymbolTotalShipping;
        internal TextBlock txtTotalShipping;
        internal TextBlock txtCodeAndSymbolTotalPaidFreight;
        internal TextBlock txtTotalPaidShipping;
        internal ComboBox cboPaymentModeShipping;
        internal Image imgPayShipping;
        internal Button btnSaveAndNew;
        internal Button btnSave;
        internal Button btnPrint;
        internal Button btnPreview;
        internal Button btnExport;
        internal Button btnPrinterSettings;
        internal Button btnQuery;
        internal Button btnNew;

        /// <summary>
        /// Builds the whole tree in code. Each panel is made after its children, because NewPanel
        /// attaches them at once. Every field used by the handlers stays null until this has run.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;

            this.Loaded += UserControl_Loaded;
            this.Unloaded += UserControl_Unloaded;

            // 基本信息
            txtVoucherNoTitle = new TextBlock();
            txtVoucherNo = new TextBlock();
            spSaleVoucherNo = NewPanel(Orientation.Horizontal, txtVoucherNoTitle, txtVoucherNo);
            txtPONo = new TextBlock();
            spPONo = NewPanel(Orientation.Horizontal, txtPONo);
            spVoucherNo = NewPanel(Orientation.Horizontal, spSaleVoucherNo, spPONo);

            cboSupplier = new ComboBox();
            cboSupplier.SelectionChanged += cboSupplier_SelectionChanged;
            cboSupplier.KeyUp += cboSupplier_KeyUp;
            cboSupplier.PreviewMouseLeftButtonDown += cboSupplier_PreviewMouseLeftButtonDown;
            cboSupplier.GotFocus += cboSupplier_GotFocus;
            cboSupplier.LostFocus += cboSupplier_LostFocus;
            mnuitemRefreshCS = new MenuItem();
            mnuitemRefreshCS.Click += mnuitemRefreshCS_Click;
            cboSupplier.ContextMenu = new ContextMenu();
            cboSupplier.ContextMenu.Items.Add(mnuitemRefreshCS);

            imgAddSupplier = new Image();
            imgAddSupplier.MouseLeftButtonDown += imgAddSupplier_MouseLeftButtonDown;

            txtCSCurrencyCode1 = new TextBlock();
            spCSCurrencyCode = NewPanel(Orientation.Horizontal, txtCSCurrencyCode1);
            txtCSCurrencyCode2 = new TextBlock();
            txtExRate = new TextBlock();
            txtPrimary = new TextBlock();
            imgModifyExRate = new Image();
            imgModifyExRate.MouseLeftButtonDown += imgModifyExRate_MouseLeftButtonDown;
            spExRateAndEdit = NewPanel(Orientation.Horizontal, txtCSCurrencyCode2, txtExRate, txtPrimary, imgModifyExRate);
            spCurrency = NewPanel(Orientation.Horizontal, spCSCurrencyCode, spExRateAndEdit);

            cboPaymentTerms = new ComboBox();
            cboPurchaser = new ComboBox();
            cboPurchaser.SelectionChanged += cboPurchaser_SelectionChanged;
            dateVoucher = new DatePicker();
            cboHour = new ComboBox();
            cboMinute = new ComboBox();
            cboSecond = new ComboBox();
            spTime = NewPanel(Orientation.Horizontal, cboHour, cboMinute, cboSecond);

            spBaseInfo = NewPanel(Orientation.Horizontal, spVoucherNo, cboSupplier, imgAddSupplier, spCurrency, cboPaymentTerms, cboPurchaser, dateVoucher, spTime);

            // 自定义字段
            txtCustomField1 = new TextBox();
            txtCustomField2 = new TextBox();
            txtCustomField3 = new TextBox();
            txtCustomField4 = new TextBox();
            txtCustomField5 = new TextBox();
            spCustomeFields = NewPanel(Orientation.Horizontal, txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);

            // 商品工具栏
            txtKeywords = new TextBox();
            txtKeywords.KeyDown += txtKeywords_KeyDown;
            btnSelectGoods = new Button();
            btnSelectGoods.Click += btnSelectGoods_Click;
            chkSynWarehouse = new CheckBox();
            chkSynQTY = new CheckBox();
            chkSameTaxRate = new CheckBox();
            chkSameTaxRate.Checked += chkSameTaxRate_Checked;
            chkSameTaxRate.Unchecked += chkSameTaxRate_Unchecked;
            chkSynBatchNo = new CheckBox();
            chkShowInventory = new CheckBox();
            chkShowInventory.Checked += chkShowInventory_Checked;
            chkShowInventory.Unchecked += chkShowInventory_Unchecked;
            cboIsTaxInclusive = new ComboBox();
            cboIsTaxInclusive.SelectionChanged += cboIsTaxInclusive_SelectionChanged;

            cboExpressCompany = new ComboBox();
            cboExpressCompany.SelectionChanged += cboExpressCompany_SelectionChanged;
            cboExpressCompany.GotFocus += cboExpressCompany_GotFocus;
            cboExpressCompany.LostFocus += cboExpressCompany_LostFocus;
            txtCSCurrencyCode1Shipping = new TextBlock();
            txtCSCurrencyCode2Shipping = new TextBlock();
            txtExRateShipping = new TextBlock();
            txtPrimaryShipping = new TextBlock();
            imgModifyExRateShipping = new Image();
            imgModifyExRateShipping.MouseLeftButtonDown += imgModifyExRateShipping_MouseLeftButtonDown;
            spExRateAndEditShipping = NewPanel(Orientation.Horizontal, txtCSCurrencyCode2Shipping, txtExRateShipping, txtPrimaryShipping, imgModifyExRateShipping);
            spExchangeRateShipping = NewPanel(Orientation.Horizontal, txtCSCurrencyCode1Shipping, spExRateAndEditShipping);
            spExpressCompany = NewPanel(Orientation.Horizontal, cboExpressCompany, spExchangeRateShipping);
            chkSynTackingNo = new CheckBox();

            StackPanel spToolbar = NewPanel(Orientation.Horizontal, txtKeywords, btnSelectGoods, chkSynWarehouse, chkSynQTY, chkSameTaxRate, chkSynBatchNo, chkShowInventory, cboIsTaxInclusive, spExpressCompany, chkSynTackingNo);

            // 商品明细
            grd = new DataGrid();
            grd.PreviewMouseWheel += grd_PreviewMouseWheel;
            grd.PreviewKeyDown += grd_PreviewKeyDown;
            grd.MouseLeave += grd_MouseLeave;
            menu = new ContextMenu();
            mnuitemCopyCell = new MenuItem();
            mnuitemCopyCell.Click += mnuitemCopyCell_Click;
            menu.Items.Add(mnuitemCopyCell);
            grd.ContextMenu = menu;

            // 商品搜索弹出框
            lsvSearchGoods = new ListView();
            lsvSearchGoods.PreviewKeyDown += lsv_PreviewKeyDown;
            lsvSearchGoods.MouseDoubleClick += lsv_MouseDoubleClick;
            lsvSearchGoods.SelectionChanged += lsv_SelectionChanged;
            lsvSearchGoods.KeyDown += lsv_KeyDown;
            txtTotalRecords = new TextBlock();
            txtCurPage = new TextBlock();
            txtTotalPage = new TextBlock();
            imgPrevPage = new Image();
            imgPrevPage.MouseLeftButtonDown += imgPrevPage_MouseLeftButtonDown;
            imgNextPage = new Image();
            imgNextPage.MouseLeftButtonDown += imgNextPage_MouseLeftButtonDown;
            StackPanel spPaging = NewPanel(Orientation.Horizontal, txtTotalRecords, txtCurPage, txtTotalPage, imgPrevPage, imgNextPage);
            spResult = NewPanel(Orientation.Vertical, lsvSearchGoods, spPaging);
            border = new Border { Child = spResult };
            popSearchGoods = new Popup { Child = border };

            txtDesc = new TextBox();

            StackPanel spMain = NewPanel(Orientation.Vertical, spBaseInfo, spCustomeFields, spToolbar, grd, popSearchGoods, txtDesc);
            scrMain = new ScrollViewer { Content = spMain };
            scrMain.PreviewMouseWheel += scrMain_PreviewMouseWheel;

            // 合计与付款
            txtTotalRows = new TextBlock();
            txtTotalQty = new TextBlock();

            txtSymbolSubtotal = new TextBlock();
            txtSubtotal = new TextBlock();
            spSubtotal = NewPanel(Orientation.Horizontal, txtSymbolSubtotal, txtSubtotal);
            txtSymbolTax = new TextBlock();
            txtTax = new TextBlock();
            spTax = NewPanel(Orientation.Horizontal, txtSymbolTax, txtTax);
            txtCodeAndSymbolTotalAmount = new TextBlock();
            txtTotalAmount = new TextBlock();
            txtSymbolDeposit = new TextBlock();
            txtDepositBalance = new TextBlock();
            spDeposit = NewPanel(Orientation.Horizontal, txtSymbolDeposit, txtDepositBalance);
            txtSymbolDepositDeduction = new TextBlock();
            txtDepositDeduction = new TextBox();
            txtDepositDeduction.KeyDown += txtThisPayment_KeyDown;
            txtDepositDeduction.TextChanged += txtDepositDeduction_TextChanged;
            txtDepositDeduction.LostFocus += txtDepositDeduction_LostFocus;
            txtDepositDeduction.GotFocus += txtDepositDeduction_GotFocus;
            spDepositDeduction = NewPanel(Orientation.Horizontal, txtSymbolDepositDeduction, txtDepositDeduction);
            txtSymbolTotalPaid = new TextBlock();
            txtTotalPaid = new TextBlock();
            spTotalPaid = NewPanel(Orientation.Horizontal, txtSymbolTotalPaid, txtTotalPaid);
            txtSymbolBalanceDue = new TextBlock();
            txtBalanceDue = new TextBlock();
            spBalanceDue = NewPanel(Orientation.Horizontal, txtSymbolBalanceDue, txtBalanceDue);

            txtSymbolPayment = new TextBlock();
            txtThisPayment = new TextBox();
            txtThisPayment.TextChanged += txtThisPayment_TextChanged;
            txtThisPayment.LostFocus += txtThisPayment_LostFocus;
            txtThisPayment.KeyDown += txtThisPayment_KeyDown;
            txtThisPayment.GotFocus += txtThisPayment_GotFocus;
            btnPayInFull = new Button();
            btnPayInFull.Click += btnPayInFull_Click;
            cboPaymentMode = new ComboBox();
            cboPaymentMode.SelectionChanged += cboPaymentMode_SelectionChanged;
            imgEditPayment = new Image();
            imgEditPayment.MouseLeftButtonDown += imgEditPayment_MouseLeftButtonDown;
            imgAddPayment = new Image();
            imgAddPayment.MouseLeftButtonDown += imgAddPayment_MouseLeftButtonDown;
            spFastPayment = NewPanel(Orientation.Horizontal, txtSymbolPayment, txtThisPayment, btnPayInFull, cboPaymentMode, imgEditPayment, imgAddPayment);

            txtCodeAndSymbolTotalShipping = new TextBlock();
            txtTotalShipping = new TextBlock();
            txtCodeAndSymbolTotalPaidFreight = new TextBlock();
            txtTotalPaidShipping = new TextBlock();
            cboPaymentModeShipping = new ComboBox();
            imgPayShipping = new Image();
            imgPayShipping.MouseLeftButtonDown += imgPayShipping_MouseLeftButtonDown;
            spFreight = NewPanel(Orientation.Horizontal, txtCodeAndSymbolTotalShipping, txtTotalShipping, txtCodeAndSymbolTotalPaidFreight, txtTotalPaidShipping, cboPaymentModeShipping, imgPayShipping);

            spAllAmount = NewPanel(Orientation.Horizontal, spSubtotal, spTax, txtCodeAndSymbolTotalAmount, txtTotalAmount, spDeposit, spDepositDeduction, spTotalPaid, spBalanceDue, spFastPayment, spFreight);

            StackPanel spBottom = NewPanel(Orientation.Horizontal, txtTotalRows, txtTotalQty, spAllAmount);
            srcBottom = new ScrollViewer { Content = spBottom };

            // 操作按钮
            btnSaveAndNew = new Button();
            btnSaveAndNew.Click += btnSaveAndNew_Click;
            btnSave = new Button();
            btnSave.Click += btnSave_Click;
            btnPrint = new Button();
            btnPrint.Click += btnPrint_Click;
            btnPreview = new Button();
            btnPreview.Click += btnPreview_Click;
            btnExport = new Button();
            btnExport.Click += btnExport_Click;
            btnPrinterSettings = new Button();
            btnPrinterSettings.Click += btnPrinterSettings_Click;
            btnQuery = new Button();
            btnQuery.Click += btnQuery_Click;
            btnNew = new Button();
            btnNew.Click += btnNew_Click;
            StackPanel spButtons = NewPanel(Orientation.Horizontal, btnSaveAndNew, btnSave, btnPrint, btnPreview, btnExport, btnPrinterSettings, btnQuery, btnNew);

            Grid grdRoot = new Grid();
            grdRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grdRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grdRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(scrMain, 0);
            Grid.SetRow(srcBottom, 1);
            Grid.SetRow(spButtons, 2);
            grdRoot.Children.Add(scrMain);
            grdRoot.Children.Add(srcBottom);
            grdRoot.Children.Add(spButtons);

            this.Content = grdRoot;
        }

        /// <summary>
        /// Adds children in argument order. A WPF element can have only one logical parent, so
        /// passing an element that is already placed elsewhere throws.
        /// </summary>
        private static StackPanel NewPanel(Orientation orientation, params UIElement[] children)
        {
            StackPanel panel = new StackPanel { Orientation = orientation };
            foreach (UIElement child in children)
            {
                panel.Children.Add(child);
            }
            return panel;
        }

        #endregion
#endif

        #region 业务逻辑方法

        /// <summary>
        /// The flag is cleared before formatting, so any text change made while formatting is
        /// ignored by txtDisplayedAmount_TextChanged and does not recalculate the line.
        /// </summary>
        private void txtDisplayedAmount_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                mblnFocusAmount = false;
                Util.gFun.ShowNumberGroupSeparatorOnTextBox(sender, Util.gVar.SysPara.AmountDP);
                UpdateTotal(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDisplayedAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Only edits made while the box has focus recalculate; text set by code while
                // unfocused passes through untouched.
                if (!mblnFocusAmount) return;
                Util.DispalyedPriceClass.txtDisplayedAmount_TextChanged(sender, ref mcolGoodsChose, false, mintIsTaxInclusive, 2);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void txtDisplayedPrice_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Same rule as the amount box: price text changes recalculate only while
                // mblnFocusUnitPrice is set.
                if (!mblnFocusUnitPrice) return;
                Util.DispalyedPriceClass.txtDiplayedPrice_TextChanged(sender, ref mcolGoodsChose, mintIsTaxInclusive, 2);
                UpdateTotal(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true at the first listed combo box that is open. It returns false when none is
        /// open, and also when reading them throws.
        /// </summary>
        private bool IsDropDownOpen()
        {
            bool blnIsOpened = false;
            try
            {
                if (this.cboSupplier.IsDropDownOpen) return true;
                if (this.cboPurchaser.IsDropDownOpen) return true;
                if (this.cboHour.IsDropDownOpen) return true;
                if (this.cboMinute.IsDropDownOpen) return true;
                if (this.cboSecond.IsDropDownOpen) return true;
                if (this.cboExpressCompany.IsDropDownOpen) return true;
                if (this.cboPaymentMode.IsDropDownOpen) return true;
                if (this.cboPaymentModeShipping.IsDropDownOpen) return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnIsOpened;
        }

        private void txtGoodsName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys in a goods name box are ignored until the supplier and exchange rate are valid.
            if (!IsValidCSAndExRate()) return;
            // Tag must be set, since it is the key that finds this row in mcolGoodsChose.
            int intIndexOfmcolGoods = Util.sysFun.GetIndexOfmcolGoods(mcolGoodsChose, (sender as TextBox).Tag.ToString());
            Util.GridClass.HandletxtGoodsNamePreviewDown(sender, e, this.grd, intIndexOfmcolGoods, this.popSearchGoods, this.lsvSearchGoods, this.spResult, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, false);
        }

        private void txtGoodsName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFoucusGoodsName = true;
            this.mtxtCurGoodsName = (sender as TextBox);
            // Tag must hold integer text, otherwise int.Parse throws. An untagged box gives -1.
            if ((sender as TextBox).Tag != null)
            {
                this.mintSNPopup = int.Parse((sender as TextBox).Tag.ToString());
            }
            else
            {
                this.mintSNPopup = -1;
            }
            Util.GridClass.SelectAllText(sender, e);
        }

        private void txtGoodsName_LostFocus(object sender, RoutedEventArgs e)
        {
            this.mblnFoucusGoodsName = false;
        }

        /// <summary>
        /// Does nothing when no goods are selected in the list.
        /// </summary>
        private async System.Threading.Tasks.Task HandleConfirmGoodsPopup()
        {
            bool blnReplaceOldData = false;
            try
            {
                if (this.mstrGoodsIDOnListView != null)
                {
                    string strTagValue = this.mtxtCurGoodsName.Tag.ToString();
                    int intIndexOfmcolGoods = Util.sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, strTagValue);
                    blnReplaceOldData = (this.mcolGoodsChose[intIndexOfmcolGoods].GoodsID != null);
                    // IDs are compared as integers, so "07" and "7" match. Non-numeric IDs throw
                    // and are reported by the catch below.
                    if (blnReplaceOldData && int.Parse(this.mstrGoodsIDOnListView) == int.Parse(this.mcolGoodsChose[intIndexOfmcolGoods].GoodsID))
                    {
                        this.popSearchGoods.IsOpen = false;
                        // If the name box is empty or still matches the stored name, the stored
                        // name is restored. Otherwise the typed text is kept.
                        if (this.mtxtCurGoodsName.Text.Trim().Length <= 0 || this.mcolGoodsChose[intIndexOfmcolGoods].GoodsName.Equals(this.mtxtCurGoodsName.Text.Trim()))
                        {
                            this.mtxtCurGoodsName.Text = this.mcolGoodsChose[intIndexOfmcolGoods].GoodsName;
                        }
                        this.mtxtCurGoodsName.Focus();
                    }
                    else
                    {
                        if (await this.AddToCart(this.mstrGoodsIDOnListView, true, decimal.One, false, 1, true, this.mintSNPopup, true, null))
                        {
                            // Only filling a blank row appends a new empty row. Replacing the
                            // goods on an existing row keeps focus on its name box.
                            if (!blnReplaceOldData && this.mcolGoodsChose[this.mcolGoodsChose.Count - 1].GoodsID != null)
                            {
                                // The index is looked up before AddEmptyGoodsItem, which receives
                                // mintSN by ref and may change it.
                                intIndexOfmcolGoods = Util.sysFun.GetIndexOfmcolGoods(this.mcolGoodsChose, this.mintSN.ToString());
                                Util.sysFun.AddEmptyGoodsItem(this.mcolGoodsChose, ref this.mintSN, 2, this.txtTotalRows, 1, this.mblnIsReturn);
                                Util.sysFun.FocusTextBoxOnGrid(this.grd, intIndexOfmcolGoods, "txtQty");
                            }
                            else
                            {
                                this.mtxtCurGoodsName.Focus();
                            }
                            // Row numbers are renumbered after every insert or replace.
                            Util.sysFun.UpdateAllRowNo(this.mcolGoodsChose);
                            this.lsvSearchGoods.ItemsSource = null;
                            this.popSearchGoods.IsOpen = false;
                            return;
                        }
                        // When AddToCart returns false, the popup stays open on the first row so
                        // the user can pick again.
                        this.popSearchGoods.IsOpen = true;
                        Util.GridClass.ListViewScrollIntoRow(this.lsvSearchGoods, 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lsv_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Util.GridClass.ListViewPreviewKeyDown(this.lsvSearchGoods, this.popSearchGoods, this.mtxtCurGoodsName, e);
        }

        /// <summary>
        /// Exceptions from HandleConfirmGoodsPopup are caught inside it, so this async void handler
        /// does not let them escape.
        /// </summary>
        private async void lsv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            await HandleConfirmGoodsPopup();
        }

        private async void lsv_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await HandleConfirmGoodsPopup();
            }
        }

        private void lsv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.mstrGoodsIDOnListView = Util.GridClass.lsv_SelectionChanged(sender);
        }

        private void imgPrevPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Prev and next differ only in the first argument. Paging reuses the current goods
            // name text as the search term.
            Util.GridClass.ListViewPaging(2, sender, this.lsvSearchGoods, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, this.mtxtCurGoodsName.Text);
        }

        private void imgNextPage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Util.GridClass.ListViewPaging(3, sender, this.lsvSearchGoods, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords, this.mtxtCurGoodsName.Text);
        }

        private void grd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // While the search popup is open, grid key handling is skipped so the keys go to
                // the popup list.
                if (!this.popSearchGoods.IsOpen)
                {
                    Util.GridClass.HandleGridPreviewKeyDown(sender, e);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnHidePopup_Click(object sender, RoutedEventArgs e)
        {
            this.popSearchGoods.IsOpen = false;
        }

        private void imgPic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Util.GridClass.ShowPic(sender as Image, this.popSearchGoods, this.lsvSearchGoods, this.mtxtCurGoodsName.Text, this.txtCurPage, this.txtTotalPage, this.txtTotalRecords);
        }

        #endregion
    }
}
