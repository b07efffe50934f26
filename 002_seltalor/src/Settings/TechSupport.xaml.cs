/*
 * Handles clicks on the support panel: one opens a messaging link built from a configured number,
 * and two pass a support email label's text to sysFun.CopyAndShowTooltip. Leaving a copy icon
 * closes the shared tooltip.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using seltalor.Util;
using System.Diagnostics;


namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for TechSupport.xaml
    /// </summary>
    public partial class TechSupport : UserControl
    {
        public TechSupport()
        {
            InitializeComponent();
        }

        private void spQQ_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads key "qq1" from section "qq", with a built-in default, and starts the
                // resulting URI so the system's registered handler opens it. Any failure is shown
                // in a message box.
                string strQQ = gVar.giniConfig.ReadString("qq", "qq1", "10000001");
                Process.Start("tencent://message/?uin=" + strQQ);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void imgCopyTechEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip(this.lblTechSupportEmail.Content.ToString());
        }

        private void imgCopySalesEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            sysFun.CopyAndShowTooltip(this.lblSalesSupportEmail.Content.ToString());
        }

        private void imgCopy_MouseLeave(object sender, MouseEventArgs e)
        {
            // Closes the shared gVar.SmallTooltip when the pointer leaves a copy icon.
            gVar.SmallTooltip.IsOpen = false;
        }
    }
}
