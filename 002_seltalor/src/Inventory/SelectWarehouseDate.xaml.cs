using System;
using System.Windows;

namespace seltalor.Inventory
{
    public partial class SelectWarehouseDate : Window
    {
        /// <summary>
        /// Errors are shown rather than thrown, so the window still opens with whatever loaded.
        /// </summary>
        public SelectWarehouseDate()
        {
            try
            {
                InitializeComponent();
                InitCtrls();
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
        }

        //初始加载数据
        private void InitCtrls()
        {
            try
            {
                //默认单据日期为系统当前日期
                dateVoucher.SelectedDate = DateTime.Now;

                //加载时间(小时,分钟,秒钟)数据
                Util.gFun.cboLoadTime(cboHour, cboMinute, cboSecond, false);

                //加载仓库数据
                Util.WarehouseUtil.cboLoadWarehouse(cboWarehouse, true, false, 0);
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
        }

        /// <summary>
        /// Call after construction: selecting by value only matches items already loaded in
        /// InitCtrls.
        /// </summary>
        public void InitAsync(string strWarehouseID, System.DateTime oDateTime)
        {
            bool bIsDefaultDateTime = false;
            try
            {
                //根据仓库ID,选中仓库
                cboWarehouse.SelectedValue = strWarehouseID;

                //如果现在还为未选中仓库,读取配置文件(配置文件:sys.ini)
                if (cboWarehouse.SelectedValue == null)
                {
                    //Key:DEFAULT_WAREHOUSE_ID
                    //读取默认仓库ID
                    string strDefaultWarehouseID = Util.sysFun.ReadIniByMsgIDAndUser(352, "DEFAULT_WAREHOUSE_ID", "-1");

                    //选中默认仓库ID
                    cboWarehouse.SelectedValue = strDefaultWarehouseID;

                    //如果还未选中给仓库ID,默认选中第二个仓库
                    if (cboWarehouse.SelectedValue == null)
                    {
                        // Index 1 is the second item. It is used only when neither the passed ID
                        // nor the remembered ID matches a loaded item.
                        cboWarehouse.SelectedIndex = 1;
                    }
                }

                //如果传入的时间数据为空,则设置时间为当前系统时间,并设置为选中24小时制的时间.
                if (oDateTime < new System.DateTime(2000, 1, 1))
                {
                    // Any date before 2000-01-01, such as DateTime.MinValue, counts as no date
                    // given; the flag makes the time 23:59:59 rather than the current time.
                    oDateTime = System.DateTime.Now;
                    bIsDefaultDateTime = true;
                }

                //初始化日期控件的为外部传入的日期时间
                dateVoucher.SelectedDate = oDateTime;

                //如果是使用默认日期时间,则设置其为选中24小时制时间
                if (bIsDefaultDateTime == true)
                {
                    // These must equal the time item values exactly to select anything.
                    cboHour.SelectedValue = "23";
                    cboMinute.SelectedValue = "59";
                    cboSecond.SelectedValue = "59";
                }
                else//否则,使用外部传入的日期时间来选中时间控件
                {
                    // Values are zero-padded to match the items, e.g. hour 7 selects "07".
                    cboHour.SelectedValue = string.Format("{0:D2}", int.Parse(oDateTime.Hour.ToString()));
                    cboMinute.SelectedValue = string.Format("{0:D2}", int.Parse(oDateTime.Minute.ToString()));
                    cboSecond.SelectedValue = string.Format("{0:D2}", int.Parse(oDateTime.Second.ToString()));
                }
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //检测数据
        private bool IsValid()
        {
            // Starts false, so an exception during the checks counts as invalid.
            bool bValid = false;
            try
            {
                //检测
                if (cboWarehouse.Text.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("30346"));
                    return false;//30,346==仓库不能为空
                }
                if (dateVoucher.Text.Length <= 0)
                {
                    MessageBox.Show(Util.gFun.ReadTextFromLanguage("10981"));
                    return false;//10,981==单据日期不能为空
                }

                bValid = true;
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
            return bValid;
        }


        /// <summary>
        /// The warehouse is remembered before UpdateFlag runs, so it is stored even if that call
        /// fails. The window closes only when every step succeeds.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //验证数据
                if (!IsValid())
                {
                    return;
                }

                //获取选中的仓库ID
                string strWarehouseID = cboWarehouse.SelectedValue.ToString();

                //获取选中的仓库名
                string strWarehouseName = cboWarehouse.Text.Trim();

                //保存默认仓库ID
                Util.sysFun.WriteIniByMsgIDAndUser(352, "DEFAULT_WAREHOUSE_ID", strWarehouseID);

                //获取日期控件的年月日
                int myear = dateVoucher.SelectedDate.Value.Year;
                int mMonth = dateVoucher.SelectedDate.Value.Month;
                int mDay = dateVoucher.SelectedDate.Value.Day;

                //获取时间控件的小时/分钟/秒钟
                int mHour = int.Parse(cboHour.SelectedValue.ToString());
                // If a time combo has no selection, this line or the one above throws. The catch
                // shows the message and the window stays open.
                int mMinute = int.Parse(cboMinute.SelectedValue.ToString());
                int mSecond = int.Parse(cboSecond.SelectedValue.ToString());

                //根据年月日/小时分钟/秒钟来构建一个日期时间
                System.DateTime mDateTime = new System.DateTime(myear, mMonth, mDay, mHour, mMinute, mSecond);

                //调用库存管理界面的UpdateFlag方法
                InventoryAdjustment.UpdateFlag(strWarehouseID, strWarehouseName, mDateTime);

                //关闭窗口
                Close();
            }
            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
        }
    }
}
