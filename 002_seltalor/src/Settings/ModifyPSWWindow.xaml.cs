/*
 * Lets the logged-in user change their own password. The constructor fills the username and
 * full-name boxes from gVar.gUser. The Save handler trims and checks the three password boxes,
 * then confirms the old password against the user table for this user and owner. Only then does it
 * write the new password to that same row.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Windows;

namespace seltalor.Settings
{
 /// <summary>
 /// 修改密码
 /// </summary>
 public partial class ModifyPSWWindow : Window
 {
  public ModifyPSWWindow()
  {
   try
   {
    // InitializeComponent has to run first because InitCtrls writes to txtUsername and
    // txtFullName, which exist only after the XAML is built.
    InitializeComponent();
    InitCtrls();
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }

  private void InitCtrls()
  {
   txtUsername.Text = gVar.gUser.Username;
   txtFullName.Text = gVar.gUser.Fullname;
  }

  private void btnCancel_Click(object sender, RoutedEventArgs e)
  {
   this.Close();
  }

  private async void btnSave_Click(object sender, RoutedEventArgs e)
  {
   try
   {
    string strUsername = txtUsername.Text.Trim();//用户名

    //旧密码
    string strOldPSW = pswOldPassword.Password.Trim();
    // Every password is trimmed before it is checked, so a password of only spaces counts as empty
    // and leading or trailing spaces are never stored.
    if (strOldPSW.Length <= 0)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30259"));
     return;
    }

    //新密码
    string strNewPSW = pswNewPassword.Password.Trim();
    if (strNewPSW.Length <= 0)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30259"));
     return;
    }
    // The minimum length is counted after trimming, so "abc12" (5 characters) is refused and
    // "abc123" passes.
    if (strNewPSW.Length < 6)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30260"));
     return;
    }


    //确认密码
    string strUserPSW = pswConfirmPassword.Password.Trim();
    if (strUserPSW.Length <= 0)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30259"));
     return;
    }
    if (strUserPSW.Length < 6)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30260"));
     return;
    }

    // string.Equals is ordinal and case-sensitive here, so "Abc123" and "abc123" count as
    // different.
    if (strNewPSW.Equals(strUserPSW) == false)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30261"));
     return;
    }

    if (strNewPSW.Equals(strOldPSW) == true)
    {
     MessageBox.Show(gFun.ReadTextFromLanguage("30262"));
     return;
    }

    //确认原来密码是否正确
    if (await MySqlUtil.ExistsAsync(
         "select * from user where user_id = " + //
         gVar.gUser.UserID.ToString() + " and psw=@psw and owner_id=" + gVar.gstrOwnerID,
         null, null, new MySqlParameter[] { new MySqlParameter("@psw", strOldPSW) }
            ) == false)
    {
     // Reached when no row matches the user id, the owner id and the old password together.
     MessageBox.Show(gFun.ReadTextFromLanguage("30263"));
     return;
    }

    //修改密码
    if (await MySqlUtil.ExecuteNonQueryAsync(
         "update user set psw=@psw" + //
                " where user_id=" + gVar.gUser.UserID.ToString() + " and owner_id=" + gVar.gstrOwnerID,
         null, null, new MySqlParameter[] { new MySqlParameter("@psw", strNewPSW) }) >= 0)
    {
     // Any non-negative affected-row count, 0 included, shows the success message, and the window
     // stays open afterwards.
     MessageBox.Show(gFun.ReadTextFromLanguage("30264"));
    }
   }
   catch (Exception ex)
   {
    MessageBox.Show(ex.Message);
   }
  }


 }
}
