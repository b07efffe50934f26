/*
 * Shows the print parameter rows held in the shared collection gVar.gcolPrintParas in an editable
 * grid and writes them back to sys_para_print. Loading fills that collection through
 * sysFun.LoadSysParaPrint and binds it directly to the grid, so grid edits change the shared
 * objects themselves. Selection and text handlers carry values across rows: they blank counts when
 * fixed rows is switched off, copy one row count to every fixed-row entry, and sync auto-fit
 * height. Save sends one multi-statement update, and after a save that matches the row count,
 * closing the window clears the shared collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using MySqlConnector;
using Microsoft.Win32;
using seltalor.Util;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for SysParaPrintWindow.xaml
    /// </summary>
    public partial class SysParaPrintWindow : Window
    {
        /// <summary>
        /// Set after a save whose affected-row count matched the number of rows, and read when the
        /// window closes.
        /// </summary>
        private bool mblnNeedRefreshData;
        /// <summary>
        /// Set true on load, and the handlers return early while it is false, so changes raised
        /// before loading do not spread to other rows.
        /// </summary>
        private bool mblnIsFirstTimeLoading;
        /// <summary>
        /// Blocks re-entry while the auto-fit sync loop writes to other rows, whose bound combos
        /// can raise their own SelectionChanged.
        /// </summary>
        private bool mblnIsChangingAutoFit;
        /// <summary>
        /// True only while an auto-fit combo has focus, so syncing follows the user's own picks and
        /// not changes pushed by binding or by the sync loop.
        /// </summary>
        private bool mblnGotFocusIsAutoFitRowHeight;
        public SysParaPrintWindow()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is always restored in finally, even when loading throws.
                Mouse.OverrideCursor = Cursors.Wait;

                mblnIsFirstTimeLoading = true;
                Permission();

                YesNoClass.LoadToAppResources();
                await sysFun.LoadSysParaPrint();
                txtTotalRecords.Text = gVar.gcolPrintParas.Count.ToString();
                grd.ItemsSource = gVar.gcolPrintParas;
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

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The Save button is shown to admins or users with print-template edit rights, and other
        /// users can view the grid without saving it.
        /// </summary>
        private void Permission()
        {
            try
            {
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.PrintTemplateEdit == 1)
                {
                    btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    btnSave.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string strRows;
            string strInsertBlankRows = null;
            string strSql = "";
            List<MySqlParameter> paras = new List<MySqlParameter>();

            try
            {
                for (int i = 0; i < gVar.gcolPrintParas.Count; i++)
                {
                    strInsertBlankRows = "0";
                    // Rows that allow fixing take their count from the grid. An empty count is an
                    // error only when fixed rows is on, and otherwise it is stored as 0. Blank-row
                    // insertion is written only when fixed rows is on, and 0 is written otherwise.
                    if (gVar.gcolPrintParas[i].AllowFixRows == 1)
                    {
                        strRows = gVar.gcolPrintParas[i].NumberOfRows;
                        if (strRows.Length <= 0)
                        {
                            if (gVar.gcolPrintParas[i].IsFixRows == 1)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11224")
                                    + "\n" + gFun.ReadTextFromLanguage("11225") + gVar.gcolPrintParas[i].DocTypeName); //"Please enter rows for fix rows !" +  Row Numbers" + gVar.gcolPrintParas[i].DocTypeName
                                return;
                            }
                            else
                            {
                                strRows = "0";
                            }
                        }
                        if (gVar.gcolPrintParas[i].IsFixRows == 1)
                        {
                            strInsertBlankRows = gVar.gcolPrintParas[i].IsInsertBlankRows.ToString();
                        }
                    }
                    else
                    {
                        // Rows that cannot be fixed keep their originally loaded count, and an
                        // empty value maps to 0.
                        strRows = gVar.gcolPrintParas[i].NumberOfRowsOrginal.ToString();
                        if (strRows.Length <= 0)
                        {
                            strRows = "0";
                        }
                    }

                    if (i>0)
                    {
                        strSql += ";";
                    }
                    // For example, three grid rows give three update statements with parameters
                    // @rows0 to @rows2, each bound to its own row's count.
                    strSql += "update sys_para_print set is_fix_rows=" + gVar.gcolPrintParas[i].IsFixRows.ToString()
                           + ",number_of_rows=@rows" + i.ToString()
                           + ",is_insert_blank_rows=" + strInsertBlankRows
                           + ",is_autofit_row_height=" + gVar.gcolPrintParas[i].IsAutoFitRowHeight.ToString()
                           + " where owner_id=" + gVar.gstrOwnerID + " and row_id=" + gVar.gcolPrintParas[i].RowID.ToString();
                    paras.Add(new MySqlParameter("@rows" + i.ToString(), strRows));
                }

                // Success means the summed affected count equals the number of rows, one per
                // statement. Otherwise there is no message and the refresh flag stays unset.
                if (await MySqlUtil.ExecuteNonQueryAsync(strSql, null, null, paras.ToArray()) == gVar.gcolPrintParas.Count)
                {
                    mblnNeedRefreshData = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014")); //operation completed
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// The shared collection is cleared only after a counted save, so unsaved grid edits stay
        /// in memory when nothing was saved.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mblnNeedRefreshData)
            {
                //need refresh data
                gVar.gcolPrintParas.Clear();
            }
        }

        /// <summary>
        /// Finds the grid row by the SN stored in the combo's Tag. If fixed rows is now off, that
        /// row's count is blanked and blank-row insertion is reset to 0.
        /// </summary>
        private void cboIsFixRows_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    return;
                }
                int i;
                int intSN;
                string strTag;

                strTag = (sender as ComboBox).Tag.ToString();
                if (strTag == null || strTag.Length <= 0)
                {
                    return;
                }
                intSN = int.Parse(strTag);
                for (i = 0; i < gVar.gcolPrintParas.Count; i++)
                {
                    if (gVar.gcolPrintParas[i].SN == intSN)
                    {
                        if (gVar.gcolPrintParas[i].IsFixRows == 0) //not fix rows
                        {
                            gVar.gcolPrintParas[i].NumberOfRows = "";
                            gVar.gcolPrintParas[i].IsInsertBlankRows = 0;
                        }
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Key filtering is delegated to gFun.AllowTextBoxDecimal, and setting Handled to its
        /// result suppresses the key.
        /// </summary>
        private void txtRows_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = gFun.AllowTextBoxDecimal(sender as TextBox, e);
        }

        /// <summary>
        /// When the sync box is checked, the value picked in one row is copied to every other row,
        /// with the source row matched by the SN in the combo's Tag.
        /// </summary>
        private void cboIsAutoFitRowHeight_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    return;
                }
                if (mblnGotFocusIsAutoFitRowHeight == false)
                {
                    return;
                }
                if (mblnIsChangingAutoFit)
                {
                    return;
                }
                if (chkSyncAutoFitHeight.IsChecked == true)
                {                    
                    if ((sender as ComboBox).Tag == null)
                    {
                        return;
                    }
                    int intSN = int.Parse((sender as ComboBox).Tag.ToString());
                    int intSelValue = int.Parse((sender as ComboBox).SelectedValue.ToString());
                    // The flag is raised before the loop so that combos updated by the loop return
                    // early instead of syncing again.
                    mblnIsChangingAutoFit = true;
                    for (int i = 0; i < gVar.gcolPrintParas.Count; i++)
                    {
                        if (gVar.gcolPrintParas[i].SN != intSN)
                        {
                            gVar.gcolPrintParas[i].IsAutoFitRowHeight = intSelValue;
                        }
                    }
                    mblnIsChangingAutoFit = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void cboIsAutoFitRowHeight_LostFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusIsAutoFitRowHeight = false;
        }

        private void cboIsAutoFitRowHeight_GotFocus(object sender, RoutedEventArgs e)
        {
            mblnGotFocusIsAutoFitRowHeight = true;
        }

        /// <summary>
        /// When the same-rows box is checked, any non-empty count typed in one row is copied to
        /// every row that both allows and has fixed rows, including the edited row itself.
        /// </summary>
        private void txtRows_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (mblnIsFirstTimeLoading == false)
                {
                    return;
                }
                string strRows = (sender as TextBox).Text.ToString();
                if (strRows.Length <= 0)
                {
                    return;
                }

                if (chkSameRows.IsChecked == true)
                {
                    for (int i = 0; i < gVar.gcolPrintParas.Count; i++)
                    {
                        if (gVar.gcolPrintParas[i].AllowFixRows == 1 && gVar.gcolPrintParas[i].IsFixRows == 1)
                        {
                            gVar.gcolPrintParas[i].NumberOfRows = strRows;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
