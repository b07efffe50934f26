/*
 * Sets up a panel for adding, editing or viewing a role. InitAsync stores the mode and role id and
 * then runs LoadDataAsync. LoadDataAsync sets label text, shows or hides sections based on the
 * license and system parameters, and, for edit and view modes, awaits LoadRole with the stored id.
 * IsValid requires a non-empty role name that is unique for the current owner. Each step catches
 * its own exceptions and shows the message in a message box instead of passing the error on.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace seltalor.Settings
{
    /// <summary>
    /// Interaction logic for UserRoleEdit.xaml
    /// </summary>
    public partial class UserRoleEdit : UserControl
    {
        /// <summary>
        /// Stays -1 until InitAsync sets it. No branch matches -1, so the save panel stays visible
        /// and no role is loaded.
        /// </summary>
        private int mintOpType = -1; //1-add, 2-edit, 3-view
        /// <summary>
        /// Null by default, which is the add case. The same id is used both to load the role and as
        /// the row excluded from the duplicate-name check.
        /// </summary>
        private string mstrRoleID;
        /// <summary>
        /// Set to true again by every InitAsync call and cleared by the first Loaded event. No
        /// other shown code reads it.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;

        public UserRoleEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wait cursor covers the whole load. The finally block resets the cursor even if
        /// loading throws.
        /// </summary>
        public async Task InitAsync(int intOpType, string strRoleID = null)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                mintOpType = intOpType;
                mstrRoleID = strRoleID;
                // Resetting the flag lets a reused control act as if it is being loaded for the
                // first time.
                mblnIsFirstTimeLoading = true;

                await LoadDataAsync();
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

        private async Task LoadDataAsync()
        {
            try
            {
                // Permission reads mintOpType, so InitAsync must set the fields before this runs.
                // Visibility is settled before any role data is loaded.
                InitCtrls();
                Permission();

                // Add mode (1) skips loading, so the inputs keep whatever InitCtrls and the XAML
                // give them.
                if (mintOpType == 2 || mintOpType == 3)
                {
                    await LoadRole(mstrRoleID);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

            }
            finally
            {
                // Only the first Loaded event changes the flag. Later Loaded events, such as when
                // the control is attached to the visual tree again, find it already false.
                if (mblnIsFirstTimeLoading)
                {
                    mblnIsFirstTimeLoading = false;
                }
            }
        }

        #region init controls
        private void InitCtrls()
        {
            try
            {
                string strSalesBill;
                // The sales bill label text comes from one of two language keys, depending on
                // whether the international build is installed.
                if (gVar.gblnIsInstalledInternationalSW)
                {
                    strSalesBill = gFun.ReadTextFromLanguage("10820");
                }
                else
                {
                    strSalesBill = gFun.ReadTextFromLanguage("20414");
                }
                txtSalesBill.Text = strSalesBill;

                // Collapsed first, then shown only for the online trial or edition type 5. Any
                // other license hides it.
                spSalesDetails.Visibility = Visibility.Collapsed;
                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    spSalesDetails.Visibility = Visibility.Visible;
                }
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
                // Each system parameter toggles its own section, and both branches set the
                // visibility. A later InitAsync therefore resets sections to match the current
                // parameters instead of keeping the earlier state.
                if (gVar.SysPara.EnabledBatchNo)
                {
                    spBatchNoList.Visibility = Visibility.Visible;
                    lineBatchNoList.Visibility = Visibility.Visible;
                }
                else
                {
                    spBatchNoList.Visibility = Visibility.Collapsed;
                    lineBatchNoList.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledPicking)
                {
                    spPicking.Visibility = Visibility.Visible;
                }
                else
                {
                    spPicking.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledMinPrice)
                {
                    chkAllowBelowMinPrice.Visibility = Visibility.Visible;
                    chkViewMinPrice.Visibility = Visibility.Visible;
                }
                else
                {
                    chkAllowBelowMinPrice.Visibility = Visibility.Collapsed;
                    chkViewMinPrice.Visibility = Visibility.Collapsed;
                }

                if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.EditionType == 5)
                {
                    chkAddCurrency.Visibility = Visibility.Visible;
                    chkEditCurrency.Visibility = Visibility.Visible;
                    chkDeleteCurrency.Visibility = Visibility.Visible;

                    spSalesOrderFollowUp.Visibility = Visibility.Visible;
                    spPurchaseDetails.Visibility = Visibility.Visible;
                }
                else
                {
                    chkAddCurrency.Visibility = Visibility.Collapsed;
                    chkEditCurrency.Visibility = Visibility.Collapsed;
                    chkDeleteCurrency.Visibility = Visibility.Collapsed;

                    spSalesOrderFollowUp.Visibility = Visibility.Collapsed;
                    spPurchaseDetails.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryWay)
                {
                    spDeliveryMethods.Visibility = Visibility.Visible;
                }
                else
                {
                    spDeliveryMethods.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledDeliveryStatus)
                {
                    spDeliveryStatus.Visibility = Visibility.Visible;
                }
                else
                {
                    spDeliveryStatus.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledSalesPaymentTerms)
                {
                    spPaymentTerms.Visibility = Visibility.Visible;
                }
                else
                {
                    spPaymentTerms.Visibility = Visibility.Collapsed;
                }

                if (gVar.SysPara.EnabledBarcode)
                {
                    chkAutoGenBarcode_Add.Visibility = Visibility.Visible;
                    chkPrintBarcode.Visibility = Visibility.Visible;
                }
                else
                {
                    chkAutoGenBarcode_Add.Visibility = Visibility.Collapsed;
                    chkPrintBarcode.Visibility = Visibility.Collapsed;
                }

                // View mode hides the save panel and makes everything under dockMain read-only.
                if (mintOpType == 3)
                {
                    spSave.Visibility = Visibility.Collapsed;
                    ReadOnlyHelper.SetReadOnlyMode(dockMain, true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns false and shows a localized message on the first failed rule: an empty trimmed
        /// name, then a duplicate name for the same owner.
        /// </summary>
        private async Task<bool> IsValid()
        {
            string strSql;
            string strRoleName = txtRoleName.Text.Trim();
            if (strRoleName.Length <= 0)
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("11804"));
                return false;
            }

            MySqlParameter[] parameters;
            // When adding, any existing role with this name for the owner counts as a duplicate.
            if (mintOpType == 1)
            {
                strSql = "select owner_id from role where owner_id=@owner_id and role_name=@role_name";
                parameters = new MySqlParameter[]
                {
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@role_name", strRoleName)
                };
            }
            else
            {
                // For edit, excluding the role's own id lets it save under its current name. For
                // example, editing role id 7 named "Sales" matches its own row, but role_id!=7
                // drops that row, so only a different role named "Sales" fails.
                strSql = "select owner_id from role where owner_id=@owner_id and role_name=@role_name"
                    + " and role_id!=@role_id";
                parameters = new MySqlParameter[]
                {
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@role_name", strRoleName),
                    new MySqlParameter("@role_id", mstrRoleID)
                };
            }

            // Any matching row counts as a conflict. The name test is exact after Trim, so "Sales
            // " and "Sales" are treated as the same name.
            if (await MySqlUtil.ExistsAsync(strSql, null, null, parameters))
            {
                MessageBox.Show(gFun.ReadTextFromLanguage("11805"));
                return false;
            }

            return true;
        }
    }
}
