/*
 * A WPF settings panel that shows a set of clickable tiles, such as spUser or spCurrency, and
 * decides when it is built which ones the current user may see. Visibility comes from the
 * permission flags in gVar.gUser and the feature switches in gVar.SysPara. Clicking a tile does
 * one of two things: it asks the hosting MainWindow to open a tab identified by a number, or it
 * opens a modal dialog owned by that window. The code reads its state from gVar and keeps none of
 * its own, so the permission check reflects whatever user is logged in when the control is
 * created.
 */
using seltalor.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// SettingsMain.xaml 的交互逻辑
    /// </summary>
    public partial class SettingsMain : UserControl
    {
        /// <summary>
        /// Builds the panel and applies permissions once; tiles are not re-evaluated later if
        /// gVar.gUser changes while this control stays alive.
        /// </summary>
        public SettingsMain()
        {
            try
            {
                // InitializeComponent must run before Permission, because it creates the named sp*
                // elements that Permission writes to; reversing the order would dereference null
                // fields.
                InitializeComponent();
                Permission();
            }
            catch (Exception ex)
            {
                // Any construction failure is only reported in a message box, so the control is
                // still returned and shown, possibly with tiles left at their XAML default
                // visibility.
                MessageBox.Show(ex.Message);
            }
        }

        #region 权限
        /// <summary>
        /// Sets each tile's Visibility from two kinds of input: per-user view flags, with IsAdmin
        /// == 1 overriding them, and system-wide switches that can hide a tile even from an admin.
        /// </summary>
        private void Permission()
        {
            try
            {
                // Show-pattern check: the tile becomes visible only when the flag or IsAdmin is
                // exactly 1, and any other value, including 2, collapses it.
                if (gVar.gUser.CompanyInfoView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spCompanySettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spCompanySettings.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.SysParaView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spSysParaSettings.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spSysParaSettings.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.VoucherStartLettlersView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spStartLetters.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spStartLetters.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.UserView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spUser.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spUser.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.PrintTemplateEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spPrintTemplate.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPrintTemplate.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Hide-pattern check, the mirror of the one above: the tile is collapsed only when
                // both WarehouseView and IsAdmin are exactly 0, so any other value shows it. For
                // example, with WarehouseView = 2 and IsAdmin = 0 this tile is shown, while a tile
                // using the show pattern with the same values would be hidden.
                if (gVar.gUser.WarehouseView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spWarehouse.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spWarehouse.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.CurrencyView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spCurrency.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spCurrency.Visibility = System.Windows.Visibility.Visible;
                }
                // Collapsed first so the tile stays hidden by default and only the nested
                // condition below can reveal it; no else branch is needed.
                spSpecType.Visibility = System.Windows.Visibility.Collapsed;
                // Multiple specs must be enabled system-wide and the user needs SpecView == 1 or
                // admin; with the switch off, even an admin does not see the tile.
                if (gVar.SysPara.EnabledMultipleSpec)
                {
                    if (gVar.gUser.SpecView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spSpecType.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                if (gVar.gUser.DeptView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spDept.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spDept.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.EmployeeView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spEmployee.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spEmployee.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.EPView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spEP.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spEP.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.UnitView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spUnit.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spUnit.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.PaymentModeView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spPaymentMethod.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spPaymentMethod.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.PaymentTermsView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spPaymentTerms.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spPaymentTerms.Visibility = System.Windows.Visibility.Collapsed;
                }
                // The delivery-method tile, like the delivery-status tile below, is gated by the
                // system switch first, so when EnabledDeliveryWay is false it is collapsed
                // whatever the user's rights.
                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    if (gVar.gUser.DeliveryMethodsView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spDeliveryMethods.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        spDeliveryMethods.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    spDeliveryMethods.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    if (gVar.gUser.DeliveryStatusView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spDeliveryStatus.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        spDeliveryStatus.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    spDeliveryStatus.Visibility = System.Windows.Visibility.Collapsed;
                }
                if (gVar.gUser.IncomeCategoryView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spIncomeCategory.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spIncomeCategory.Visibility = System.Windows.Visibility.Visible;
                }
                if (gVar.gUser.ExpenseCategoryView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spExpenseCategory.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    spExpenseCategory.Visibility = System.Windows.Visibility.Visible;
                }
                // The route tile depends only on the picking switch; no user permission flag is
                // checked for it.
                if (gVar.SysPara.EnabledPicking)
                {
                    spRoute.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    spRoute.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // An exception partway through, for example a null gVar.gUser or gVar.SysPara,
                // stops the remaining assignments, so later tiles keep their XAML default
                // visibility.
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 员工管理
        private void spEP_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The cast requires this control to be hosted inside a MainWindow; a different
                // host window throws InvalidCastException, which the catch below reports.
                MainWindow mWindow = (MainWindow)Window.GetWindow(this);
                mWindow.OpenTab(sender, e, 33, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 商品管理
        private void spGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Goes through the local OpenTab helper, which disables the tile and shows a wait
            // cursor around the call, unlike the other tab-opening handlers that call
            // MainWindow.OpenTab directly.
            OpenTab(sender, e, 200);
        }
        #endregion

        #region 分类管理
        /// <summary>
        /// async void because it is an event handler; the await lets the UI thread keep running
        /// while the category dialog loads its data.
        /// </summary>
        private async void spCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoodsFolder.GoodsCategoryWindow oWindow = new GoodsFolder.GoodsCategoryWindow();
            oWindow.Owner = (MainWindow)Window.GetWindow(this);
            // The dialog is loaded before ShowDialog, so it is already populated when the modal
            // loop starts. Any exception from InitAsync is not caught here.
            await oWindow.InitAsync(199);
            oWindow.ShowDialog();
        }
        #endregion

        #region 规格管理
        private void spSpecType_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same dialog pattern as the handlers below: create the window, make the main window
            // its owner so it stays on top and centred, then block in ShowDialog until it is
            // closed.
            GoodsFolder.GoodsVariantsWindow gvWindow = new GoodsFolder.GoodsVariantsWindow();
            gvWindow.Owner = (MainWindow)Window.GetWindow(this);
            gvWindow.ShowDialog();
        }
        #endregion

        #region 客户管理
        private void spCustomer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            // Like the other direct tab handlers, passes its own tab number and -1 to
            // MainWindow.OpenTab, with no try/catch, so a failure goes to the dispatcher.
            mWindow.OpenTab(sender, e, 30, -1);
        }
        #endregion

        #region 供应商管理
        private void spSupplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 100, -1);
        }
        #endregion

        #region 仓库管理
        private void spWarehouse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WarehouseWindow wWindow = new WarehouseWindow();
            wWindow.Owner = (MainWindow)Window.GetWindow(this);
            wWindow.ShowDialog();
        }
        #endregion

        #region 店铺管理
        /// <summary>
        /// The handler has an empty body, so clicking the shop tile has no effect.
        /// </summary>
        private void spShop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        #region 其它收入类型
        private void spIncomeCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IncomeCategoryWindow iWindow = new IncomeCategoryWindow();
            iWindow.Owner = (MainWindow)Window.GetWindow(this);
            iWindow.ShowDialog();
        }
        #endregion

        #region 其它支出类型
        private void spExpenseCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExpenseCategoryWindow eWindow = new ExpenseCategoryWindow();
            eWindow.Owner = (MainWindow)Window.GetWindow(this);
            eWindow.ShowDialog();
        }
        #endregion

        #region 付款方式
        private void spPaymentMethod_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PaymentMethodsWindow pWindow = new PaymentMethodsWindow();
            pWindow.Owner = (MainWindow)Window.GetWindow(this);
            pWindow.ShowDialog();
        }
        #endregion

        #region 员工管理
        private void spEmployee_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 210, -1);
        }
        #endregion

        #region 物流路线
        private void spRoute_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeliveryRouteWindow pWindow = new DeliveryRouteWindow();
            pWindow.Owner = (MainWindow)Window.GetWindow(this);
            pWindow.ShowDialog();
        }
        #endregion

        #region 付款条件
        private void spPaymentTerms_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PaymentTermsWindow tWindow = new PaymentTermsWindow();
            tWindow.Owner = (MainWindow)Window.GetWindow(this);
            tWindow.ShowDialog();
        }
        #endregion

        #region 单位设置
        private void spUnit_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UnitWindow uWindow = new UnitWindow();
            uWindow.Owner = (MainWindow)Window.GetWindow(this);
            uWindow.ShowDialog();
        }
        #endregion

        #region 货币设置
        private void spCurrency_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Edition choice: in online-trial mode or when gLicense.EditionType equals 5, the
                // full currency window is used; every other case opens
                // CurrencyPrimaryForPROWindow.
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    CurrencyWindow cWindow = new CurrencyWindow();
                    cWindow.Owner = (MainWindow)Window.GetWindow(this);
                    cWindow.ShowDialog();
                }
                else
                {
                    // A null gVar.gLicense outside trial mode would throw in the condition above;
                    // that exception is caught and shown in the message box.
                    CurrencyPrimaryForPROWindow cWindow = new CurrencyPrimaryForPROWindow();
                    cWindow.Owner = (MainWindow)Window.GetWindow(this);
                    cWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region 送货状态
        private void spDeliveryStatus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeliveryStatusWindow dWindow = new DeliveryStatusWindow();
            dWindow.Owner = (MainWindow)Window.GetWindow(this);
            dWindow.ShowDialog();
        }
        #endregion

        #region 送货方式
        /// <summary>
        /// This name lacks the sp prefix, so the XAML event hookup has to use this exact name.
        /// </summary>
        private void DeliveryMethods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DeliveryMethodsWindow dWindow = new DeliveryMethodsWindow();
            dWindow.Owner = (MainWindow)Window.GetWindow(this);
            dWindow.ShowDialog();
        }
        #endregion

        #region 用户管理
        private void spUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 300, -1);
        }
        #endregion

        #region 系统参数设置
        private void spSysParaSettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 302, -1);
        }
        #endregion

        #region 公司信息
        private void spCompanySettings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CompanySettingsWindow cWindow = new CompanySettingsWindow();
            // The owner is taken without casting to MainWindow, so this dialog, like the
            // field-settings one below, works under any host window.
            cWindow.Owner = Window.GetWindow(this);
            cWindow.ShowDialog();
        }
        #endregion

        #region 系统字段设置
        private void spBizFiled_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FiledSettingsWindow fWindow = new FiledSettingsWindow();
            fWindow.Owner = Window.GetWindow(this);
            fWindow.ShowDialog();
        }
        #endregion

        #region 单据模版设置
        private void spPrintTemplate_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 303, -1);
        }
        #endregion

        #region 单据起始字母设置
        private void spStartLetters_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 304, -1);
        }
        #endregion

        #region 部门管理
        private void spDept_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MainWindow mWindow = (MainWindow)Window.GetWindow(this);
            mWindow.OpenTab(sender, e, 213, -1);
        }
        #endregion

        #region 通用方法
        /// <summary>
        /// Shared helper for tab-opening tiles. The sender must be a StackPanel, because it is cast
        /// with as and dereferenced at once. The tile is disabled and the wait cursor set while
        /// MainWindow.OpenTab runs, which blocks repeat clicks during the call.
        /// </summary>
        private void OpenTab(object sender, MouseButtonEventArgs e, int msgId)
        {
            try
            {
                (sender as StackPanel).IsEnabled = false;
                // Mouse.OverrideCursor applies to the whole application, so it has to be cleared
                // in finally or the wait cursor would remain after an error.
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow mWindow = (MainWindow)Window.GetWindow(this);
                mWindow.OpenTab(sender, e, msgId, -1);
                // The finally block still runs after this return, so the tile is re-enabled and
                // the cursor restored on both the success path and the exception path.
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                (sender as StackPanel).IsEnabled = true;
                // Setting null returns cursor control to the individual elements instead of
                // forcing the arrow cursor.
                Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
