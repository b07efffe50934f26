/*
 * Builds the invoice editor's entire visual tree in code and wires every control to its event
 * handler. InitializeComponent creates the controls bottom-up: leaf controls first, then the small
 * Row panels that group them, then the larger panels. The bottom area holds the totals, payment
 * fields and action buttons. The main area holds the voucher numbers, the header fields, the goods
 * search bar and the grid. Handlers shared between controls mean one method serves several inputs,
 * and it must tell them apart by the sender.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using MaterialDesignThemes.Wpf;
using MySqlConnector;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataGridCell = System.Windows.Controls.DataGridCell;
using MessageBox = System.Windows.MessageBox;

namespace seltalor.Sale
{
    public partial class Invoice : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Root content of the control. srcBottom is docked to the bottom, and scrMain, added last,
        /// fills what remains.
        /// </summary>
        internal DockPanel dockMain;
        /// <summary>
        /// Scrolls a vertical stack of five parts, top to bottom: description, totals row,
        /// fast-payment row, payment-mode row and buttons row.
        /// </summary>
        internal ScrollViewer srcBottom;
        internal TextBox txtDesc;
        /// <summary>
        /// A single horizontal row holding every total, from row count to balance due, in the order
        /// they are passed to Row.
        /// </summary>
        internal StackPanel spTotalAmount;
        internal TextBlock txtTotalRows;
        internal TextBlock txtTotalQty;
        internal StackPanel spSubtotal;
        internal TextBlock txtSymbolSubtotal;
        internal TextBlock txtSubtotal;
        internal StackPanel spTaxAndRate;
        /// <summary>
        /// Holds only txtTaxRate and sits nested inside spTaxAndRate, so it can be shown or hidden
        /// apart from the tax amount.
        /// </summary>
        internal StackPanel spTaxRate;
        /// <summary>
        /// The only tax input, with TextChanged, KeyDown, GotFocus and LostFocus handlers.
        /// </summary>
        internal TextBox txtTaxRate;
        internal TextBlock txtSymbolTax;
        internal TextBlock txtTotalTax;
        internal StackPanel spTaxedSubtotal;
        internal TextBlock txtSymbolTaxedSubtotal;
        internal TextBlock txtTaxedSubtotal;
        internal StackPanel spShipping;
        internal TextBlock txtSymbolShipping;
        internal TextBox txtShipping;
        internal StackPanel spOtherFees;
        internal TextBlock txtSymbolOtherFees;
        /// <summary>
        /// Shares txtShipping_KeyDown with the shipping box, so a change there applies to both
        /// fees.
        /// </summary>
        internal TextBox txtOtherFees;
        internal TextBlock txtCodeAndSymbolTotalAmount;
        internal TextBlock txtTotalAmount;
        internal StackPanel spAdjustment;
        internal TextBlock txtSymbolAdjustment;
        internal TextBox txtAdjustment;
        internal TextBlock txtCodeAndSymbolTotalAmountAfterDiscount;
        internal TextBlock txtTotalAmountAfterDiscount;
        internal StackPanel spDeposit;
        internal TextBlock txtSymbolDeposit;
        internal TextBlock txtDepositBalance;
        internal StackPanel spDepositDeduction;
        internal TextBlock txtSymbolDepositDeduction;
        /// <summary>
        /// Reuses the key handler of txtThisPayment, and txtPaymentReceived reuses its focus and
        /// key handlers too. These three boxes respond to keys the same way.
        /// </summary>
        internal TextBox txtDepositDeduction;
        internal StackPanel spTotalPaid;
        internal TextBlock txtSymbolTotalPaid;
        internal TextBlock txtTotalPaid;
        internal StackPanel spBalanceDue;
        internal TextBlock txtSymbolBalanceDue;
        internal TextBlock txtBalanceDue;
        internal StackPanel spFastPayment;
        internal StackPanel spWholeSmallChange;
        internal TextBlock txtSymbolActualPaid;
        /// <summary>
        /// Has its own TextChanged handler, unlike its focus and key handlers, which are shared.
        /// </summary>
        internal TextBox txtPaymentReceived;
        internal StackPanel spSmallChange;
        internal TextBlock txtSymbolSmallChange;
        internal TextBlock txtSmallChange;
        internal StackPanel spThisPayment;
        internal TextBlock txtSymbolPayment;
        internal TextBox txtThisPayment;
        /// <summary>
        /// Placed in the same row as txtThisPayment and handled by btnPayInFull_Click.
        /// </summary>
        internal Button btnPayInFull;
        internal StackPanel spOtherPaymentInfo;
        internal ComboBox cboPaymentMode;
        internal Image imgEditPayment;
        internal Image imgAddPayment;
        internal StackPanel spButtons;
        internal Button btnSaveAndNew;
        internal Button btnSave;
        internal StackPanel spPrint;
        /// <summary>
        /// btnPrint, btnPreview and btnExport all raise btnPrint_Click, so any difference in
        /// behaviour has to come from the sender. The SB and DN button rows follow the same
        /// pattern.
        /// </summary>
        internal Button btnPrint;
        internal Button btnPreview;
        internal Button btnExport;
        internal Button btnPrinter;
        /// <summary>
        /// Its popup content stacks spPrintSB above spPrintDN, so those two button rows appear only
        /// when the popup is opened.
        /// </summary>
        internal PopupBox ppMore;
        internal StackPanel spPrintSB;
        internal Button btnPrintSB;
        internal Button btnPreviewSB;
        internal Button btnExportSB;
        internal Button btnPrinterSB;
        internal StackPanel spPrintDN;
        internal Button btnPrintDN;
        internal Button btnPreviewDN;
        internal Button btnExportDN;
        internal Button btnPrinterDN;
        internal Button btnQuery;
        internal Button btnNew;
        /// <summary>
        /// PreviewMouseWheel tunnels from the outer element inward, so this handler runs before
        /// grd_PreviewMouseWheel. If it marks the event handled, the grid's handler is not called.
        /// </summary>
        internal ScrollViewer scrMain;
        internal StackPanel spMain;
        /// <summary>
        /// Row of the invoice number, bill number and order voucher number panels.
        /// </summary>
        internal StackPanel spNo;
        internal StackPanel spInvoiceNo;
        /// <summary>
        /// Uses the same click and mouse-leave handlers as txtVoucherNo.
        /// </summary>
        internal TextBlock txtInvoiceNo;
        internal StackPanel spBillNo;
        internal TextBlock txtSBNoTitle;
        internal TextBlock txtVoucherNo;
        internal StackPanel spOrderVoucherNo;
        internal TextBlock txtOrderVoucherNo;
        /// <summary>
        /// Carries its own context menu with the refresh item, plus selection, key-up,
        /// preview-click and focus handlers.
        /// </summary>
        internal ComboBox cboCustomer;
        internal MenuItem mnuitemRefreshCS;
        internal Image imgAddCustomer;
        internal StackPanel spPriceType;
        internal TextBlock txtPriceType;
        /// <summary>
        /// Shows the currency code beside the exchange-rate group. imgModifyExRate is its only
        /// interactive part.
        /// </summary>
        internal StackPanel spWholeExRate;
        internal StackPanel spCSCurrencyCode;
        internal TextBlock txtCSCurrencyCode1;
        internal StackPanel spExRateAndEdit;
        internal TextBlock txtCSCurrencyCode2;
        internal TextBlock txtExRate;
        internal TextBlock txtPrimary;
        internal Image imgModifyExRate;
        internal ComboBox cboSales;
        internal ComboBox cboDeliveryWay;
        internal ComboBox cboDeliveryStatus;
        /// <summary>
        /// No handlers are attached here. dateDelivery and cboDeliveryStatus also have none.
        /// </summary>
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
        internal ComboBox cboCustomerAddr;
        internal ComboBox cboCustomerContact;
        internal TextBox txtCustomerTel;
        internal TextBox txtCustomerFax;
        internal TextBox txtCustomerPONo;
        internal ComboBox cboPaymentTerms;
        internal ComboBox cboRoute;
        internal DatePicker dateDelivery;
        /// <summary>
        /// Search input whose KeyDown drives the goods search. popSearchGoods is positioned against
        /// this box.
        /// </summary>
        internal TextBox txtKeywords;
        internal Button btnSelectGoods;
        /// <summary>
        /// chkSynWarehouse, chkSynQTY, chkSynDiscountRate and chkSynBatchNo get no handlers here.
        /// Only chkShowInventory reacts to Checked and Unchecked.
        /// </summary>
        internal CheckBox chkSynWarehouse;
        internal CheckBox chkSynQTY;
        internal CheckBox chkSynDiscountRate;
        internal CheckBox chkSynBatchNo;
        internal CheckBox chkShowInventory;
        internal ComboBox cboIsTaxInclusive;
        /// <summary>
        /// Uses the shared context menu and handles preview wheel, preview key-down and
        /// mouse-leave.
        /// </summary>
        internal DataGrid grd;
        /// <summary>
        /// Attached only to grd; cboCustomer has its own menu.
        /// </summary>
        internal ContextMenu menu;
        internal MenuItem mnuitemCopyCell;
        internal MenuItem mnuitemClearList;
        /// <summary>
        /// Placed against txtKeywords so the results open by the search box, and also added to
        /// spMain.
        /// </summary>
        internal Popup popSearchGoods;
        internal Border border;
        internal StackPanel spResult;
        /// <summary>
        /// PreviewKeyDown runs before KeyDown. If lsv_PreviewKeyDown marks a key handled,
        /// lsv_KeyDown does not see it.
        /// </summary>
        internal ListView lsvSearchGoods;
        internal TextBlock txtTotalRecords;
        internal TextBlock txtCurPage;
        internal TextBlock txtTotalPage;
        /// <summary>
        /// Paging images handle left-click only. The page text blocks beside them have no handlers.
        /// </summary>
        internal Image imgPrevPage;
        internal Image imgNextPage;
        /// <summary>
        /// Lets the user close the search popup without picking a result.
        /// </summary>
        internal Button btnHidePopup;

        /// <summary>
        /// Horizontal row of the given elements, left to right. An element can have only one
        /// parent, so passing one that already sits in another panel throws.
        /// </summary>
        private static StackPanel Row(params UIElement[] children)
        {
            // StackPanel stacks vertically by default, so Orientation has to be set for a row.
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var child in children)
                panel.Children.Add(child);
            return panel;
        }

        /// <summary>
        /// Adds children in argument order, which is their visual order. For a DockPanel that order
        /// also decides which child fills the remaining space.
        /// </summary>
        private static void Fill(Panel panel, params UIElement[] children)
        {
            // Unlike Row, this creates no panel and sets no orientation. The caller's panel keeps
            // its own layout.
            foreach (var child in children)
                panel.Children.Add(child);
        }

        /// <summary>
        /// Builds the whole tree in code, so every field stays null until this runs. Handlers are
        /// attached before the controls are parented, so no event is missed once the control is
        /// loaded. The bottom ScrollViewer must be added to dockMain before scrMain: a DockPanel
        /// stretches its last child over the remaining space, and reversing the two would let the
        /// totals area fill the screen.
        /// </summary>
        public void InitializeComponent()
        {
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;

            // bottom area: totals, payment and buttons
            txtDesc = new TextBox();

            txtTotalRows = new TextBlock();
            txtTotalQty = new TextBlock();

            txtSymbolSubtotal = new TextBlock();
            txtSubtotal = new TextBlock();
            spSubtotal = Row(txtSymbolSubtotal, txtSubtotal);

            txtTaxRate = new TextBox();
            txtTaxRate.TextChanged += txtTaxRate_TextChanged;
            txtTaxRate.KeyDown += txtTaxRate_KeyDown;
            txtTaxRate.GotFocus += txtTaxRate_GotFocus;
            txtTaxRate.LostFocus += txtTaxRate_LostFocus;
            spTaxRate = Row(txtTaxRate);
            txtSymbolTax = new TextBlock();
            txtTotalTax = new TextBlock();
            spTaxAndRate = Row(spTaxRate, txtSymbolTax, txtTotalTax);

            txtSymbolTaxedSubtotal = new TextBlock();
            txtTaxedSubtotal = new TextBlock();
            spTaxedSubtotal = Row(txtSymbolTaxedSubtotal, txtTaxedSubtotal);

            txtSymbolShipping = new TextBlock();
            txtShipping = new TextBox();
            txtShipping.TextChanged += txtShipping_TextChanged;
            txtShipping.GotFocus += txtShipping_GotFocus;
            txtShipping.LostFocus += txtShipping_LostFocus;
            txtShipping.KeyDown += txtShipping_KeyDown;
            spShipping = Row(txtSymbolShipping, txtShipping);

            txtSymbolOtherFees = new TextBlock();
            txtOtherFees = new TextBox();
            txtOtherFees.TextChanged += txtOtherFees_TextChanged;
            txtOtherFees.KeyDown += txtShipping_KeyDown;
            txtOtherFees.GotFocus += txtOtherFees_GotFocus;
            txtOtherFees.LostFocus += txtOtherFees_LostFocus;
            spOtherFees = Row(txtSymbolOtherFees, txtOtherFees);

            txtCodeAndSymbolTotalAmount = new TextBlock();
            txtTotalAmount = new TextBlock();

            txtSymbolAdjustment = new TextBlock();
            txtAdjustment = new TextBox();
            txtAdjustment.GotFocus += txtAdjustment_GotFocus;
            txtAdjustment.LostFocus += txtAdjustment_LostFocus;
            txtAdjustment.KeyDown += txtAdjustment_KeyDown;
            txtAdjustment.TextChanged += txtAdjustment_TextChanged;
            spAdjustment = Row(txtSymbolAdjustment, txtAdjustment);

            txtCodeAndSymbolTotalAmountAfterDiscount = new TextBlock();
            txtTotalAmountAfterDiscount = new TextBlock();

            txtSymbolDeposit = new TextBlock();
            txtDepositBalance = new TextBlock();
            spDeposit = Row(txtSymbolDeposit, txtDepositBalance);

            txtSymbolDepositDeduction = new TextBlock();
            txtDepositDeduction = new TextBox();
            txtDepositDeduction.KeyDown += txtThisPayment_KeyDown;
            txtDepositDeduction.TextChanged += txtDepositDeduction_TextChanged;
            txtDepositDeduction.LostFocus += txtDepositDeduction_LostFocus;
            txtDepositDeduction.GotFocus += txtDepositDeduction_GotFocus;
            spDepositDeduction = Row(txtSymbolDepositDeduction, txtDepositDeduction);

            txtSymbolTotalPaid = new TextBlock();
            txtTotalPaid = new TextBlock();
            spTotalPaid = Row(txtSymbolTotalPaid, txtTotalPaid);

            txtSymbolBalanceDue = new TextBlock();
            txtBalanceDue = new TextBlock();
            spBalanceDue = Row(txtSymbolBalanceDue, txtBalanceDue);

            spTotalAmount = Row(txtTotalRows, txtTotalQty, spSubtotal, spTaxAndRate, spTaxedSubtotal,
                spShipping, spOtherFees, txtCodeAndSymbolTotalAmount, txtTotalAmount, spAdjustment,
                txtCodeAndSymbolTotalAmountAfterDiscount, txtTotalAmountAfterDiscount, spDeposit,
                spDepositDeduction, spTotalPaid, spBalanceDue);

            txtSymbolActualPaid = new TextBlock();
            txtPaymentReceived = new TextBox();
            txtPaymentReceived.TextChanged += txtPaymentReceived_TextChanged;
            txtPaymentReceived.LostFocus += txtThisPayment_LostFocus;
            txtPaymentReceived.KeyDown += txtThisPayment_KeyDown;
            txtPaymentReceived.GotFocus += txtThisPayment_GotFocus;
            txtSymbolSmallChange = new TextBlock();
            txtSmallChange = new TextBlock();
            spSmallChange = Row(txtSymbolSmallChange, txtSmallChange);
            spWholeSmallChange = Row(txtSymbolActualPaid, txtPaymentReceived, spSmallChange);

            txtSymbolPayment = new TextBlock();
            txtThisPayment = new TextBox();
            txtThisPayment.TextChanged += txtThisPayment_TextChanged;
            txtThisPayment.LostFocus += txtThisPayment_LostFocus;
            txtThisPayment.KeyDown += txtThisPayment_KeyDown;
            txtThisPayment.GotFocus += txtThisPayment_GotFocus;
            btnPayInFull = new Button();
            btnPayInFull.Click += btnPayInFull_Click;
            spThisPayment = Row(txtSymbolPayment, txtThisPayment, btnPayInFull);

            spFastPayment = Row(spWholeSmallChange, spThisPayment);

            cboPaymentMode = new ComboBox();
            cboPaymentMode.SelectionChanged += cboPaymentMode_SelectionChanged;
            imgEditPayment = new Image();
            imgEditPayment.MouseLeftButtonDown += imgEditPayment_MouseLeftButtonDown;
            imgAddPayment = new Image();
            imgAddPayment.MouseLeftButtonDown += imgAddPayment_MouseLeftButtonDown;
            spOtherPaymentInfo = Row(cboPaymentMode, imgEditPayment, imgAddPayment);

            btnSaveAndNew = new Button();
            btnSaveAndNew.Click += btnSaveAndNew_Click;
            btnSave = new Button();
            btnSave.Click += btnSave_Click;

            btnPrint = new Button();
            btnPrint.Click += btnPrint_Click;
            btnPreview = new Button();
            btnPreview.Click += btnPrint_Click;
            btnExport = new Button();
            btnExport.Click += btnPrint_Click;
            btnPrinter = new Button();
            btnPrinter.Click += btnPrinter_Click;
            spPrint = Row(btnPrint, btnPreview, btnExport, btnPrinter);

            btnPrintSB = new Button();
            btnPrintSB.Click += btnPrintSB_Click;
            btnPreviewSB = new Button();
            btnPreviewSB.Click += btnPrintSB_Click;
            btnExportSB = new Button();
            btnExportSB.Click += btnPrintSB_Click;
            btnPrinterSB = new Button();
            btnPrinterSB.Click += btnPrinterSB_Click;
            spPrintSB = Row(btnPrintSB, btnPreviewSB, btnExportSB, btnPrinterSB);

            btnPrintDN = new Button();
            btnPrintDN.Click += btnPrintDN_Click;
            btnPreviewDN = new Button();
            btnPreviewDN.Click += btnPrintDN_Click;
            btnExportDN = new Button();
            btnExportDN.Click += btnPrintDN_Click;
            btnPrinterDN = new Button();
            btnPrinterDN.Click += btnPrinterDN_Click;
            spPrintDN = Row(btnPrintDN, btnPreviewDN, btnExportDN, btnPrinterDN);

            var morePanel = new StackPanel();
            Fill(morePanel, spPrintSB, spPrintDN);
            ppMore = new PopupBox { PopupContent = morePanel };

            btnQuery = new Button();
            btnQuery.Click += btnQuery_Click;
            btnNew = new Button();
            btnNew.Click += btnNew_Click;

            spButtons = Row(btnSaveAndNew, btnSave, spPrint, ppMore, btnQuery, btnNew);

            var bottomPanel = new StackPanel();
            Fill(bottomPanel, txtDesc, spTotalAmount, spFastPayment, spOtherPaymentInfo, spButtons);
            srcBottom = new ScrollViewer { Content = bottomPanel };
            DockPanel.SetDock(srcBottom, Dock.Bottom);

            // main area: header fields, goods entry and grid
            txtInvoiceNo = new TextBlock();
            txtInvoiceNo.MouseLeftButtonDown += txtVoucherNo_MouseLeftButtonDown;
            txtInvoiceNo.MouseLeave += txtVoucherNo_MouseLeave;
            spInvoiceNo = Row(txtInvoiceNo);

            txtSBNoTitle = new TextBlock();
            txtVoucherNo = new TextBlock();
            txtVoucherNo.MouseLeftButtonDown += txtVoucherNo_MouseLeftButtonDown;
            txtVoucherNo.MouseLeave += txtVoucherNo_MouseLeave;
            spBillNo = Row(txtSBNoTitle, txtVoucherNo);

            txtOrderVoucherNo = new TextBlock();
            txtOrderVoucherNo.MouseLeftButtonDown += txtOrderVoucherNo_MouseLeftButtonDown;
            txtOrderVoucherNo.MouseLeave += txtOrderVoucherNo_MouseLeave;
            spOrderVoucherNo = Row(txtOrderVoucherNo);

            spNo = Row(spInvoiceNo, spBillNo, spOrderVoucherNo);

            mnuitemRefreshCS = new MenuItem();
            mnuitemRefreshCS.Click += mnuitemRefreshCS_Click;
            var customerMenu = new ContextMenu();
            customerMenu.Items.Add(mnuitemRefreshCS);
            cboCustomer = new ComboBox { ContextMenu = customerMenu };
            cboCustomer.SelectionChanged += cboCustomer_SelectionChanged;
            cboCustomer.KeyUp += cboCustomer_KeyUp;
            cboCustomer.PreviewMouseLeftButtonDown += cboCustomer_PreviewMouseLeftButtonDown;
            cboCustomer.GotFocus += cboCustomer_GotFocus;
            cboCustomer.LostFocus += cboCustomer_LostFocus;

            imgAddCustomer = new Image();
            imgAddCustomer.MouseLeftButtonDown += imgAddCustomer_MouseLeftButtonDown;

            txtPriceType = new TextBlock();
            spPriceType = Row(txtPriceType);

            txtCSCurrencyCode1 = new TextBlock();
            spCSCurrencyCode = Row(txtCSCurrencyCode1);
            txtCSCurrencyCode2 = new TextBlock();
            txtExRate = new TextBlock();
            txtPrimary = new TextBlock();
            imgModifyExRate = new Image();
            imgModifyExRate.MouseLeftButtonDown += imgModifyExRate_MouseLeftButtonDown;
            spExRateAndEdit = Row(txtCSCurrencyCode2, txtExRate, txtPrimary, imgModifyExRate);
            spWholeExRate = Row(spCSCurrencyCode, spExRateAndEdit);

            cboSales = new ComboBox();
            cboSales.SelectionChanged += cboSales_SelectionChanged;
            cboSales.PreviewMouseLeftButtonDown += cboSales_PreviewMouseLeftButtonDown;

            cboDeliveryWay = new ComboBox();
            cboDeliveryWay.SelectionChanged += cboDeliveryWay_SelectionChanged;

            cboDeliveryStatus = new ComboBox();
            dateVoucher = new DatePicker();

            cboHour = new ComboBox();
            cboMinute = new ComboBox();
            cboSecond = new ComboBox();
            spTime = Row(cboHour, cboMinute, cboSecond);

            txtCustomField1 = new TextBox();
            txtCustomField2 = new TextBox();
            txtCustomField3 = new TextBox();
            txtCustomField4 = new TextBox();
            txtCustomField5 = new TextBox();
            spCustomeFields = Row(txtCustomField1, txtCustomField2, txtCustomField3, txtCustomField4, txtCustomField5);

            cboCustomerAddr = new ComboBox();
            cboCustomerAddr.PreviewMouseLeftButtonDown += cboCustomerAddr_PreviewMouseLeftButtonDown;
            cboCustomerAddr.SelectionChanged += cboCustomerAddr_SelectionChanged;

            cboCustomerContact = new ComboBox();
            cboCustomerContact.SelectionChanged += cboCustomerContact_SelectionChanged;
            cboCustomerContact.PreviewMouseLeftButtonDown += cboCustomerContact_PreviewMouseLeftButtonDown;

            txtCustomerTel = new TextBox();
            txtCustomerFax = new TextBox();
            txtCustomerPONo = new TextBox();

            cboPaymentTerms = new ComboBox();
            cboPaymentTerms.PreviewMouseLeftButtonDown += cboPaymentTerms_PreviewMouseLeftButtonDown;

            cboRoute = new ComboBox();
            cboRoute.SelectionChanged += cboRoute_SelectionChanged;

            dateDelivery = new DatePicker();

            var headerPanel = new WrapPanel();
            Fill(headerPanel, cboCustomer, imgAddCustomer, spPriceType, spWholeExRate, cboSales, cboDeliveryWay,
                cboDeliveryStatus, dateVoucher, spTime, spCustomeFields, cboCustomerAddr, cboCustomerContact,
                txtCustomerTel, txtCustomerFax, txtCustomerPONo, cboPaymentTerms, cboRoute, dateDelivery);

            txtKeywords = new TextBox();
            txtKeywords.KeyDown += txtKeywords_KeyDown;
            btnSelectGoods = new Button();
            btnSelectGoods.Click += btnSelectGoods_Click;
            chkSynWarehouse = new CheckBox();
            chkSynQTY = new CheckBox();
            chkSynDiscountRate = new CheckBox();
            chkSynBatchNo = new CheckBox();
            chkShowInventory = new CheckBox();
            chkShowInventory.Checked += chkShowInventory_Checked;
            chkShowInventory.Unchecked += chkShowInventory_Unchecked;
            cboIsTaxInclusive = new ComboBox();
            cboIsTaxInclusive.SelectionChanged += cboIsTaxInclusive_SelectionChanged;
            var goodsBar = Row(txtKeywords, btnSelectGoods, chkSynWarehouse, chkSynQTY, chkSynDiscountRate,
                chkSynBatchNo, chkShowInventory, cboIsTaxInclusive);

            mnuitemCopyCell = new MenuItem();
            mnuitemCopyCell.Click += mnuitemCopyCell_Click;
            mnuitemClearList = new MenuItem();
            mnuitemClearList.Click += mnuitemClearList_Click;
            menu = new ContextMenu();
            menu.Items.Add(mnuitemCopyCell);
            menu.Items.Add(mnuitemClearList);

            grd = new DataGrid { ContextMenu = menu };
            grd.PreviewMouseWheel += grd_PreviewMouseWheel;
            grd.PreviewKeyDown += grd_PreviewKeyDown;
            grd.MouseLeave += grd_MouseLeave;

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
            btnHidePopup = new Button();
            btnHidePopup.Click += btnHidePopup_Click;
            var pager = Row(txtTotalRecords, txtCurPage, txtTotalPage, imgPrevPage, imgNextPage, btnHidePopup);

            spResult = new StackPanel();
            Fill(spResult, lsvSearchGoods, pager);
            border = new Border { Child = spResult };
            popSearchGoods = new Popup { Child = border, PlacementTarget = txtKeywords };

            spMain = new StackPanel();
            Fill(spMain, spNo, headerPanel, goodsBar, grd, popSearchGoods);

            scrMain = new ScrollViewer { Content = spMain };
            scrMain.PreviewMouseWheel += scrMain_PreviewMouseWheel;

            dockMain = new DockPanel();
            Fill(dockMain, srcBottom, scrMain);

            Content = dockMain;
        }
    }
}
