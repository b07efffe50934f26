/*
 * Lets the user view and edit the current owner's company record in the owner table. On load it
 * applies permissions, then reads the row for gVar.gstrOwnerID into the text boxes and the logo
 * image. Clicking the logo picks a picture file, and clicking the remove icon restores the
 * placeholder; both set mblnNeedToSavePic so the next save also writes the logo column. Saving
 * checks three required fields and runs one parameterized update. It then copies a renamed company
 * to the primary server when needed and asks the owning MainWindow and sysFun to reload company
 * info.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using seltalor.Util;
using Microsoft.Win32;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Settings
{
    /// <summary>
    /// CompanySettingsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CompanySettingsWindow : Window
    {
        public CompanySettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Becomes true once the logo is picked or removed, and nothing here resets it. While it is
        /// true, btnSave_Click adds the logo column and its parameter to the update, so a logo the
        /// user never touched is left as stored.
        /// </summary>
        private bool mblnNeedToSavePic = false;
        /// <summary>
        /// Company name as read from the database; on save it is compared with the edited name to
        /// decide whether the primary server needs the rename too.
        /// </summary>
        private string mstrOldCompanyName = "";
        /// <summary>
        /// Controls are sized and permissions applied before data arrives. The wait cursor set here
        /// is cleared in finally even if loading fails.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                InitCtrls();
                Permission();
                await LoadDataFromDB();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {                
                Mouse.OverrideCursor = null;
            }
        }
        private void InitCtrls()
        {
            try
            {
                // Matches the DecodePixelHeight of 80 used when a new logo is chosen, so a picked
                // picture fills the same box.
                imgLogo.Height = 80;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void Permission()
        {
            try
            {
                // Either the company-info edit right or admin status shows the buttons. With
                // neither, there is no way to save, so the window only displays data.
                if (gVar.gUser.CompanyInfoEdit == 1 || gVar.gUser.IsAdmin == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                    btnCancel.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                    btnCancel.Visibility = Visibility.Collapsed;
                }

                if (gVar.gblnIsInstalledInternationalSW)
                {
                    txtBankAccount.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the box's layout space. Its loaded text
                    // is still sent back on save, so a stored bank account is kept.
                    txtBankAccount.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private async System.Threading.Tasks.Task LoadDataFromDB()
        {
            try
            {
                // Reads at most one row. If none matches, the boxes keep their defaults and
                // mstrOldCompanyName stays empty.
                string strSql = "select * from owner where owner_id=@owner_id";
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
                {
                    cmd.CommandTimeout = 100;
                    cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                    using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                    {
                        if (await dr.ReadAsync())
                        {
                            // A NULL logo leaves imgLogo showing what the XAML set. A non-null
                            // value is the byte array written by the save handler.
                            if (dr["logo"] is not System.DBNull)
                            {
                                byte[] blob = (byte[])dr["logo"];
                                gFun.ShowPicFromByteArray(imgLogo, blob);
                            }

                            // owner_name is read without a NULL check; a DBNull value would become
                            // an empty string through ToString.
                            txtCompanyName.Text = dr["owner_name"].ToString();
                            // Captured right after display so the save handler can detect a
                            // rename.
                            mstrOldCompanyName = txtCompanyName.Text;

                            if (dr["contact"] is not System.DBNull)
                            {
                                txtContact.Text = dr["contact"].ToString();
                            }
                            if (dr["tel"] is not System.DBNull)
                            {
                                txtTel.Text = dr["tel"].ToString();
                            }
                            if (dr["mobile"] is not System.DBNull)
                            {
                                txtMobile.Text = dr["mobile"].ToString();
                            }
                            if (dr["fax"] is not System.DBNull)
                            {
                                txtFax.Text = dr["fax"].ToString();
                            }
                            if (dr["address"] is not System.DBNull)
                            {
                                txtAddress.Text = dr["address"].ToString();
                            }
                            if (dr["email"] is not System.DBNull)
                            {
                                txtEmail.Text = dr["email"].ToString();
                            }
                            if (dr["bank_account"] is not System.DBNull)
                            {
                                txtBankAccount.Text = dr["bank_account"].ToString();
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closes without writing anything, so unsaved edits are discarded.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Company name, contact and address are required. A value made only of spaces
                // trims to length 0, which shows a localized message and stops before any database
                // work.
                string strCompanyName = txtCompanyName.Text.Trim().ToString();
                if (strCompanyName.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30253"));
                    return;
                }
                string strContact = txtContact.Text.Trim().ToString();
                if (strContact.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30254"));
                    return;
                }
                string strAddress = txtAddress.Text.Trim().ToString();
                if (strAddress.Length <= 0)
                {
                    MessageBox.Show(gFun.ReadTextFromLanguage("30255"));
                    return;
                }
                // The remaining fields are optional and are saved even when empty, replacing
                // stored values with empty strings.
                string strTel = txtTel.Text.Trim().ToString();
                string strMobile = txtMobile.Text.Trim().ToString();
                string strFax = txtFax.Text.Trim().ToString();
                string strEmail = txtEmail.Text.Trim().ToString();
                string strBankAccount = txtBankAccount.Text.Trim().ToString();
                // Stays -1 only if the update never ran. Failures throw into the catch, so any
                // completed update, even one matching zero rows, reaches the refresh step.
                int rowsAffected = -1;
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // The SET list follows the same order as the parameters added below, because
                    // values are later assigned by index rather than by name.
                    string strSql = "update owner set owner_name=@owner_name,contact=@contact,mobile=@mobile,tel=@tel,fax=@fax,address=@address,email=@email,bank_account=@bank_account";
                    if (mblnNeedToSavePic)
                    {
                        strSql += ",logo = @logo";
                    }
                    strSql += " where owner_id=@owner_id";
                    using (MySqlCommand cmd = new(strSql,conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.Add("@owner_name", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@contact", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@mobile", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@tel", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@fax", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@address", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@email", MySqlDbType.VarChar);
                        cmd.Parameters.Add("@bank_account", MySqlDbType.VarChar);
                        if (mblnNeedToSavePic)
                        {
                            cmd.Parameters.Add("@logo", MySqlDbType.LongBlob);
                        }
                        // Parameter positions with a logo change: 0–7 are the text fields, 8 is
                        // @logo and 9 is @owner_id, ten in all. Without a logo change, 8 is
                        // @owner_id and there are nine. The branches below assign values by these
                        // positions.
                        cmd.Parameters.Add("@owner_id", MySqlDbType.Int32);
                        cmd.Parameters[0].Value = strCompanyName;
                        cmd.Parameters[1].Value = strContact;
                        cmd.Parameters[2].Value = strMobile;
                        cmd.Parameters[3].Value = strTel;
                        cmd.Parameters[4].Value = strFax;
                        cmd.Parameters[5].Value = strAddress;
                        cmd.Parameters[6].Value = strEmail;
                        cmd.Parameters[7].Value = strBankAccount;
                        if (mblnNeedToSavePic)
                        {
                            // A path in Tag means a new file was picked. A null Tag means the logo
                            // was removed, so the column gets no value.
                            if (imgLogo.Tag != null)
                            {
                                string strLogoFullPath = imgLogo.Tag.ToString();
                                // The original file is read again from disk instead of using the
                                // 80-pixel preview. gFun.GetLogoData turns it into the bytes
                                // stored in the LongBlob column.
                                System.Drawing.Image img = System.Drawing.Image.FromFile(strLogoFullPath);
                                cmd.Parameters[8].Value = gFun.GetLogoData(img, strLogoFullPath);
                            }
                            else
                            {
                                cmd.Parameters[8].Value = null;
                            }

                            cmd.Parameters[9].Value = gVar.gstrOwnerID;
                        }
                        else
                        {
                            cmd.Parameters[8].Value = gVar.gstrOwnerID;
                        }
                        rowsAffected = await cmd.ExecuteNonQueryAsync();
                    }                    
                }
                if (rowsAffected >= 0)
                {
                    // Only when a trial secondary server is in use and the name has changed does
                    // the primary server's owner row get updated. It receives only the new name;
                    // the other fields stay on the current server.
                    if (sysFun.IsUsingTrialSecondaryServer() && !strCompanyName.Equals(mstrOldCompanyName))
                    {
                        using (var connPrimary = await MySqlUtil.GetOpenConnectionAsyncPrimaryServer())
                        {
                            string strSqlPrimary = "update owner set owner_name=@owner_name where owner_id=@owner_id";
                            await MySqlUtil.ExecuteNonQueryAsync(strSqlPrimary, null, connPrimary, new MySqlParameter("@owner_name", strCompanyName), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                        }
                    }
                    //刷新相应内容
                    await (Owner as MainWindow).ReadOwnerInfo();
                    // Runs after the owning MainWindow has reread its owner info. It reloads
                    // shared company data, then shows a localized message.
                    await sysFun.LoadCompanyInfo();
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                // Only .jpg, .jpeg and .png files are offered; the label text comes from the
                // language table.
                dlg.Filter = gFun.ReadTextFromLanguage("10007") + "|*.jpg;*.jpeg;*.png";
                if(dlg.ShowDialog() == true)
                {
                    BitmapImage bitmapimg = new BitmapImage();
                    bitmapimg.BeginInit();
                    string fullFileName = dlg.FileName;
                    bitmapimg.UriSource = new Uri(fullFileName);
                    // Decoding at 80 pixels high keeps the preview small in memory. Because only
                    // the height is set, the width scales to keep the aspect ratio.
                    bitmapimg.DecodePixelHeight = 80;
                    bitmapimg.EndInit();
                    imgLogo.Source = bitmapimg;
                    // The full path is kept in Tag because the save handler reads the file again
                    // from there.
                    imgLogo.Tag = fullFileName;
                    // A logo is now shown, so the remove icon becomes available.
                    imgRemoveLogo.Visibility = Visibility.Visible;
                    if (!mblnNeedToSavePic)
                    {
                        mblnNeedToSavePic = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void imgRemoveLogo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Restores the placeholder from the window's AddPic resource. Clearing Tag makes
                // the next save write no logo.
                imgLogo.Source = (System.Windows.Media.ImageSource)this.Resources["AddPic"];
                imgLogo.Tag = null;
                imgRemoveLogo.Visibility = Visibility.Collapsed;
                if (!mblnNeedToSavePic)
                {
                    mblnNeedToSavePic = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
