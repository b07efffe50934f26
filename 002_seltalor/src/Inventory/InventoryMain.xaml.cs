/*
 * Builds an inventory menu panel. When constructed, it shows or collapses its menu entries
 * according to the logged-in user's permission flags in gVar.gUser, and IsAdmin == 1 overrides
 * most of those flags. Each entry's left-click handler asks the hosting MainWindow to open a tab,
 * identified by a numeric id and a second argument of 1 or -1. Some handlers go through the local
 * OpenTab wrapper, others call MainWindow directly, and two open modal dialogs instead. Every
 * handler casts Window.GetWindow(this) to MainWindow, so the control must sit inside a MainWindow.
 */
using seltalor.GoodsFolder;
using seltalor.Util;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Inventory
{
    /// <summary>
    /// InventoryMain.xaml 的交互逻辑
    /// </summary>
    public partial class InventoryMain : UserControl
    {
        /// <summary>
        /// Permission runs after InitializeComponent because it reads the named panels and images
        /// that the XAML creates. Any exception from either step is shown in a message box rather
        /// than thrown out of the constructor.
        /// </summary>
        public InventoryMain()
        {
            try
            {
                InitializeComponent();
                Permission();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Each entry is shown only if the user has the matching flag at exactly 1 or is an admin.
        /// The spGoods check is built the other way round: it is hidden only when both GoodsView
        /// and IsAdmin are 0. So GoodsView = 2 still shows spGoods, while ItemTransferAdd = 2 hides
        /// spGoodsTransfer for a non-admin.
        /// </summary>
        void Permission()
        {
            try
            {
                if (gVar.gUser.GoodsView == 0 && gVar.gUser.IsAdmin == 0)
                {
                    spGoods.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spGoods.Visibility = Visibility.Visible;
                }

                if (gVar.gUser.ItemTransferAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spGoodsTransfer.Visibility = Visibility.Visible;
                }
                else
                {
                    spGoodsTransfer.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.ItemTransferView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spGoodsTransferQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spGoodsTransferQuery.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.StockCountAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spStockCount.Visibility = Visibility.Visible;
                }
                else
                {
                    spStockCount.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.StockCountView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spStockCountQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spStockCountQuery.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InternalStockInAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInternalStockIn.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockIn.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InternalStockInView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInternalStockInQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockInQuery.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InternalStockOutAdd == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInternalStockOut.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockOut.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InternalStockOutView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInternalStockOutQuery.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockOutQuery.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InternalStockInOutDetailsView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInternalStockInOutDetails.Visibility = Visibility.Visible;
                }
                else
                {
                    spInternalStockInOutDetails.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.InventoryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spInventoryReport.Visibility = Visibility.Visible;
                }
                else
                {
                    spInventoryReport.Visibility = Visibility.Collapsed;
                }

                if (gVar.gUser.StockInOutSummaryReportView == 1 || gVar.gUser.IsAdmin == 1)
                {
                    spStockInOutSummaryReport.Visibility = Visibility.Visible;
                }
                else
                {
                    spStockInOutSummaryReport.Visibility = Visibility.Collapsed;
                }

                // The batch-number entry and its icon are collapsed first and reopened only inside
                // the nested checks. When the system parameter EnabledBatchNo is off, they stay
                // hidden even for an admin.
                spBatchNoInventory.Visibility = Visibility.Collapsed;
                imgVIPBatchNoInventory.Visibility = Visibility.Collapsed;
                if (gVar.SysPara.EnabledBatchNo)
                {
                    if (gVar.gUser.BatchNoListView == 1 || gVar.gUser.IsAdmin == 1)
                    {
                        spBatchNoInventory.Visibility = Visibility.Visible;
                        // The icon is passed 1 only on the path where its panel becomes visible.
                        // In every other case it keeps the Collapsed state set above.
                        sysFun.VIPIconsVisible(imgVIPBatchNoInventory, 1);
                    }
                }

                // These three icons are passed 0 on every call, whatever the user's flags.
                sysFun.VIPIconsVisible(imgVIPGoodsTransfer, 0);
                sysFun.VIPIconsVisible(imgVIPStockInOutSummaryReport, 0);
                sysFun.VIPIconsVisible(imgVIPGoodsTransferQuery, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// This is the only handler in the file that opens id 200 through the wrapper.
        /// </summary>
        void spGoods_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 200);
        }
        /// <summary>
        /// The wrapper sets a wait cursor and disables the clicked panel while MainWindow.OpenTab
        /// runs. A disabled element receives no mouse input, so repeated clicks are ignored during
        /// that call. The wrapper always passes -1 as the last argument. The finally block restores
        /// the cursor and re-enables the panel even when OpenTab throws, so the entry is never left
        /// disabled. The handler must be attached to a StackPanel, because sender is cast with
        /// "as".
        /// </summary>
        void OpenTab(object sender, MouseButtonEventArgs e, int msgId)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                (sender as StackPanel).IsEnabled = false;
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, msgId, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                (sender as StackPanel).IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens GoodsVariantsWindow as a modal dialog owned by the main window. ShowDialog blocks
        /// this handler until the dialog closes.
        /// </summary>
        void spSepc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoodsVariantsWindow w = new GoodsVariantsWindow();
            w.Owner = (MainWindow)Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Works the same way as the variants entry, but for GoodsCategoryWindow.
        /// </summary>
        void spCategory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            GoodsCategoryWindow w = new GoodsCategoryWindow();
            w.Owner = (MainWindow)Window.GetWindow(this);
            w.ShowDialog();
        }

        /// <summary>
        /// Unlike the wrapper, this calls MainWindow directly: no wait cursor, no panel disabling
        /// and no local catch. It passes 1, as the other add or entry handlers here do, while query
        /// and report handlers pass -1.
        /// </summary>
        void spGoodsTransfer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 350, 1);
        }

        /// <summary>
        /// Transfer queries use the wrapper, so they get its cursor and click-blocking behaviour
        /// and the -1 argument.
        /// </summary>
        void spGoodsTransferQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 351);
        }

        /// <summary>
        /// The inventory report, id 360, also goes through the wrapper.
        /// </summary>
        void spInventoryReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenTab(sender, e, 360);
        }

        /// <summary>
        /// A new stock count opens with id 352 and 1. Its matching query, 353, uses -1.
        /// </summary>
        void spStockCount_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 352, 1);
        }

        void spStockCountQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 353, -1);
        }

        /// <summary>
        /// Internal stock-in entry and query use ids 354 and 355. Stock-out uses the next pair, 356
        /// and 357, with the same 1 and -1 split.
        /// </summary>
        void spInternalStockIn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 354, 1);
        }

        void spInternalStockOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 356, 1);
        }

        void spInternalStockInQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 355, -1);
        }

        void spInternalStockOutQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 357, -1);
        }

        /// <summary>
        /// Ids 105 and 106 follow the same direct-call pattern with 1. Permission sets no
        /// visibility for these entries, so whatever state the XAML gives them stays as is.
        /// </summary>
        void spPI_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 105, 1);
        }

        void spPurchaseReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 106, 1);
        }

        /// <summary>
        /// The try/catch turns any error from opening the sale bill tab into a message box instead
        /// of letting it escape the event handler.
        /// </summary>
        void spSaleBill_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 10, 1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The sale return passes two extra arguments to MainWindow.OpenTab: null and the string
        /// "-1", built from (-1).ToString().
        /// </summary>
        void spSaleReturn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 11, 1,null,(-1).ToString());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens id 107 with -1, like the other query entries.
        /// </summary>
        void spRIQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 107, -1);
        }

        /// <summary>
        /// Wrapped in a try/catch, like the sale bill and sale return handlers.
        /// </summary>
        void spSaleBillQuery_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 12, -1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens the summary report, id 362. Its panel's visibility is set by the
        /// StockInOutSummaryReportView check in Permission.
        /// </summary>
        void spInOutSumarryReport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 362, -1);
        }

        /// <summary>
        /// Can only be clicked when Permission made the panel visible, which requires
        /// EnabledBatchNo together with BatchNoListView or admin rights.
        /// </summary>
        void spBatchNoInventory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 363, -1);
        }

        /// <summary>
        /// Opens id 358 with -1. Its entry is gated by InternalStockInOutDetailsView or admin
        /// rights.
        /// </summary>
        void spInternalStockInOutDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 358, -1);
        }
    }
}
