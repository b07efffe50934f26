using seltalor.Util;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
namespace seltalor.Settings
{
    /// <summary>
    /// VersionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionWindow : Window
    {
        private delegate void ThreadDelegate();

        /// <summary>
        /// Passed by ref into the background verification, so that call can see the window closing
        /// while it runs.
        /// </summary>
        bool mblnClosing = false;
        public VersionWindow()
        {
            try
            {
                InitializeComponent();

                InitCtrls();
                InitVisible();
                GetEditionType();
                CheckIfNeedEndOfflineAuth();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// async void: any error is caught here and shown only if the window is still open.
        /// </summary>
        private async void CheckIfNeedEndOfflineAuth()
        {
            //离线授权版且电脑可联网时，在后台联网验证是否已不再是离线授权，若是则删除离线授权目录，下次启动按在线授权流程
            try
            {
                if (gVar.gLicense == null || gVar.gLicense.IsActived != 1 || gVar.gLicense.OfflineAuth != 1)
                    return;

                // The internet check and the verification run on a thread pool thread, so the
                // window stays responsive. A null result means no connection and skips the rest.
                int? retCode = await Task.Run<int?>(() =>
                {
                    if (!HttpHelper.IsConnectedInternet(true))
                        return null;
                    return HttpHelper.VerifyPCNew(ref mblnClosing,false);//为了避免很快打开再关闭窗口，这里还是会联网，放在后台处理

                });
                // Execution is back on the UI thread here, but the window may have closed during
                // the wait.
                if (mblnClosing == true) //若窗口已经关闭
                    return;
                if (retCode != null && (retCode == 1 || retCode == 402))//还是离线授权或者宽限期超时
                {
                    // The licence fields are checked again after the call, even though the guard
                    // at the top required both to be 1.
                    if (gVar.gLicense.OfflineAuth != 1 || gVar.gLicense.IsActived != 1)//已经不是离线授权啦
                    {
                        sysFun.DeleteOfflineAuthFile();//删除目录，下次启动软件则按在线流程启动
                        if (mblnClosing == true) //若窗口已经关闭
                            return;
                        // Runs again so the copy icon becomes visible once the offline directory
                        // is gone.
                        InitVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                if(!mblnClosing)
                    MessageBox.Show(ex.Message);
            }
        }
		
		private void InitVisible()
        {
            try
            {
                // Hidden rather than Collapsed, so the icon keeps its space in the layout either
                // way. It is shown only for an activated licence with no offline directory.
                imgCopy.Visibility = Visibility.Hidden;

                if (gVar.gLicense!=null && gVar.gLicense.IsActived==1)
				{
					if (!sysFun.ExistDirectoryOfflineAuth())//非离线授权版
					{
                        imgCopy.Visibility = Visibility.Visible;
                    }
                }					
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void GetEditionType()
        {
            string strEditionType = null;
            try
            {
                // The online trial takes precedence, so the licence edition below is used only
                // when no online trial is running.
                if (gVar.gblnIsUsingOnlineTrial) //在线试用
                {
                    strEditionType = gFun.ReadTextFromLanguage("10666"); //试用
                    if (gVar.gblnHasExpired)
                    {
                        strEditionType += " " + gFun.ReadTextFromLanguage("10661");//已到期
                    }
                    else
                    {
                        strEditionType += " " + gFun.ReadTextFromLanguage("20401");//{0}天
                        // The day count replaces every "?" in the text. Example: 5 days left turns
                        // "? days" into "5 days".
                        strEditionType = strEditionType.Replace("?", gVar.TrialDaysRemainning.ToString());
                        // With 1 or fewer days in language 2, "days" becomes "day", so 1 day left
                        // reads "1 day".
                        if (gVar.TrialDaysRemainning <= 1 && gVar.gintCurLanguageID == 2)// english need to add a s while more than 1 day
                            strEditionType = strEditionType.Replace("days", "day");
                    }
                }
                else if (gVar.gLicense != null)
                {
                    // Edition codes other than 1 to 5 leave the text null, so the edition box is
                    // blank.
                    switch (gVar.gLicense.EditionType)
                    {
                        case 1:
                            strEditionType = gFun.ReadTextFromLanguage("10667"); //永久版
                            break;
                        case 2:
                            strEditionType = gFun.ReadTextFromLanguage("10663");//年付版
                            break;
                        case 3:
                            strEditionType = gFun.ReadTextFromLanguage("10664");//专业版
                            break;
                        case 4:
                            strEditionType = gFun.ReadTextFromLanguage("10665");//类永久版
                            break;
                        case 5:
                            strEditionType = gFun.ReadTextFromLanguage("10666"); //试用
                            break;
                    }
                }
                txtEditionType.Text = strEditionType;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void InitCtrls()
        {
            try
            {
                this.txtSWName.Text = sysFun.GetAppName();
                this.txtVersion.Text = "V" + gFun.GetVersion();
               
                // Licence details are shown only when the licence is activated and has a code;
                // otherwise the panel is collapsed and every field gets the same fallback text.
                if (gVar.gLicense != null && gVar.gLicense.IsActived == 1 && gVar.gLicense.LicenceCode!=null) 
                {
                    this.spLicense.Visibility = Visibility.Visible;

                    // A local trial shows the fallback text in place of a company name.
                    if (gVar.gLicense.IsLocalTrial == 1)
                        this.txtLicensedCompany.Text = gFun.ReadTextFromLanguage("10378");
                    else
                        this.txtLicensedCompany.Text = gVar.gLicense.CompanyName;

                    this.txtActivatedDate.Text = gVar.gLicense.ActivatedTime;

						this.txtEndDate.Text = gVar.gLicense.AfterSalesServiceTime;
                    this.txtMachineCode.Text = gVar.gLicense.MachineCode;
                    this.txtLicenceCode.Text = gVar.gLicense.LicenceCode;
                }
                else
                {
                    this.spLicense.Visibility = Visibility.Collapsed;

                    this.txtLicensedCompany.Text = gFun.ReadTextFromLanguage("10378");//无
                    this.txtActivatedDate.Text = gFun.ReadTextFromLanguage("10378");//无
                    this.txtEndDate.Text = gFun.ReadTextFromLanguage("10378");//无
                    this.txtMachineCode.Text = gFun.ReadTextFromLanguage("10378");//无
                    this.txtLicenceCode.Text = gFun.ReadTextFromLanguage("10378");//无
                }
                  
                string strCopyRight;
                if (gVar.gintCurLanguageID == 0 || gVar.gintCurLanguageID == 1 || gVar.gintCurLanguageID == 14)
                    strCopyRight = "©示例软件公司";
                else
                    strCopyRight = "©Sample Software Company";
                this.txtCopyright.Text = strCopyRight;
                // The upgrade button needs both the system setting and permission for online
                // upgrades.
                if (gVar.SysPara.ShowUpgradeBtnOnAbout && sysFun.AllowOnlineGrade())
                {
                    this.btnUpgrade.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnUpgrade.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnWebsite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.jalletia.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //启动更新程序
                Util.Update.UpdateService.CheckUpdate(gVar.gintCurLanguageID, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mblnClosing = true;//作用是，在线更新检查时如果窗口关闭，则立刻结束线程
            gVar.gblnAlreadyShowUpgradePage = true;//作用是，关闭时先设置标记为已经显示，避免另外一个线程，后面如果再检测，还是再提示更新程序
        }

        private void btnAgreement_Click(object sender, RoutedEventArgs e)
        {
            sysFun.OpenAgreement();
        }

        private void txtSN_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CopyLicenceCode();
        }
        private void CopyLicenceCode()
        {
            // The same checks as the icon logic, so nothing is copied for an inactive licence or a
            // missing code.
            if (gVar.gLicense != null && gVar.gLicense.LicenceCode != null && gVar.gLicense.IsActived == 1)
            {
                sysFun.CopyAndShowTooltip(gVar.gLicense.LicenceCode);
            }
        }
        private void txtSN_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared small tooltip when the pointer leaves the licence text.
            gVar.SmallTooltip.IsOpen = false;
        }

        private void imgCopy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CopyLicenceCode();
        }

        private void imgCopy_MouseLeave(object sender, MouseEventArgs e)
        {
            gVar.SmallTooltip.IsOpen = false;
        }
    }
}
