/*
 * Holds one payment line bound to the UI, a settlement account with an amount and a remark. It
 * also fills payment-mode choices from the settlement_account table for the current owner.
 * cboLoadPaymentMode binds a ComboBox to the shared cache gVar.dtblPaymentMode, querying only on
 * request or when the cache is null or empty, then restores the earlier selection or an INI
 * default. LoadDataToRes refills the PaymentModeCollection stored under the KeyPaymentMode
 * application resource. Both loaders report errors in a message box and return normally.
 */
using MySqlConnector;
using System;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    public class PaymentModeClass : INotifyPropertyChanged
    {
        private string mstrSettlementAccountID;
        private string mstrAmountPaid;
        private string mstrRemark;

        /// <summary>
        /// IsNewAdded, IsEnabled, SN, MaxLengthAmount and SettlementAccountName are plain
        /// properties without change notification, so changing them after binding does not refresh
        /// the UI.
        /// </summary>
        public bool IsNewAdded { get; set; }
        public bool IsEnabled { get; set; }

        public string SN { get; set; }
        public int MaxLengthAmount { get; set; }


        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; the event names
        /// this property so bindings refresh only this field.
        /// </summary>
        public string SettlementAccountID
        {
            get
            {
                return mstrSettlementAccountID;
            }
            set
            {
                mstrSettlementAccountID = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SettlementAccountID"));
                }
            }
        }

        public string SettlementAccountName { get; set; }

        /// <summary>
        /// Kept as text; nothing here parses or validates the amount.
        /// </summary>
        public string AmountPaid
        {
            get
            {
                return mstrAmountPaid;
            }
            set
            {
                mstrAmountPaid = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("AmountPaid"));
                }
            }
        }

        public string Remark
        {
            get
            {
                return mstrRemark;
            }
            set
            {
                mstrRemark = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Remark"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// SelectedValue lookups only work if cbo's SelectedValuePath names payment_mode_id. msgId
        /// and strINIFieldName pick the saved default through sysFun.ReadIniByMsgIDAndUser.
        /// </summary>
        public static async Task cboLoadPaymentMode(ComboBox cbo, int msgId, string strINIFieldName, bool blnAddEmptyItem = false, bool blnRefershData = false)
        {
            // Set only when the table is reloaded, so a reload keeps the user's choice. When the
            // cache is reused it stays null and the INI default is applied instead.
            string strOldValue = null;
            try
            {
                if (blnRefershData || gVar.dtblPaymentMode == null || gVar.dtblPaymentMode.Rows.Count <= 0)
                {
                    if (gVar.dtblPaymentMode != null)
                    {
                        // Nulling the cache first means a failed query leaves it null, so the next
                        // call queries again instead of reusing old rows.
                        gVar.dtblPaymentMode = null;
                    }

                    if (cbo.SelectedValue != null)
                    {
                        strOldValue = cbo.SelectedValue.ToString();
                    }

                    // Reserved accounts come first, then the rest by name. Only valid accounts of
                    // gVar.gstrOwnerID are read, on a pooled connection that GetDataTableAsync
                    // opens and closes.
                    gVar.dtblPaymentMode = await MySqlUtil.GetDataTableAsync(
                      "select account_id as payment_mode_id,account_name as payment_mode_name from settlement_account " +
                      " where owner_id=@owner_id and is_valid =1 " +
                      "order by is_reserved desc, payment_mode_name asc ",
                      null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                }

                if (blnAddEmptyItem)
                {
                    DataTable dtTemp = new DataTable();
                    // Works on a copy so the blank row never enters the shared cache that other
                    // combo boxes bind to. The new row has DBNull in every column and sits at
                    // index 0.
                    dtTemp = gVar.dtblPaymentMode.Copy();

                    DataRow emptyRow = dtTemp.NewRow();
                    dtTemp.Rows.InsertAt(emptyRow, 0);

                    cbo.ItemsSource = dtTemp.DefaultView;
                }
                else
                {
                    cbo.ItemsSource = gVar.dtblPaymentMode.DefaultView;
                }

                // With no earlier selection and no INI field name, the selection is left as WPF
                // set it after the new ItemsSource.
                if (strOldValue == null)
                {
                    if (strINIFieldName != null && strINIFieldName.Length > 0)
                    {
                        int intDefaultPayModeId = int.Parse(sysFun.ReadIniByMsgIDAndUser(msgId, strINIFieldName, "-1"));
                        // -1 is the fallback when the INI has no value, so a missing default
                        // selects index 0, which is the blank row if one was added. A non-numeric
                        // value makes int.Parse throw, which ends in the message box.
                        if (intDefaultPayModeId < 0)
                        {
                            cbo.SelectedIndex = 0;
                        }
                        else
                        {
                            // Compared as text against payment_mode_id; an id that is not in the
                            // list leaves nothing selected.
                            cbo.SelectedValue = intDefaultPayModeId.ToString();
                        }
                    }
                }
                else
                {
                    cbo.SelectedValue = strOldValue;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown, not rethrown; if the query failed, the cache is null at this
                // point.
                MessageBox.Show(ex.Message);
            }
        }

        public static async Task LoadDataToRes(bool blnAddEmpty = false)
        {
            string sql;

            try
            {
                // The resource must already hold a PaymentModeCollection; otherwise the as cast
                // yields null, Clear throws and the user sees the message. Clearing first means a
                // failed query leaves the collection empty.
                PaymentModeCollection oCollection = Application.Current.Resources["KeyPaymentMode"] as PaymentModeCollection;
                oCollection.Clear();

                sql = "select * from settlement_account where is_valid=1 and owner_id=@owner_id" +
                    " order by is_reserved desc, account_name asc ";

                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                using (MySqlCommand oCmd = new MySqlCommand(sql, conn))
                {
                    oCmd.CommandTimeout = 100;
                    oCmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);

                    using (var dr = await oCmd.ExecuteReaderAsync())
                    {
                        while (await dr.ReadAsync())
                        {
                            PaymentModeClass oEntity = new PaymentModeClass();
                            // A NULL column becomes an empty string, because ToString on DBNull
                            // returns one.
                            oEntity.SettlementAccountID = dr["account_id"].ToString();
                            oEntity.SettlementAccountName = dr["account_name"].ToString();

                            oCollection.Add(oEntity);
                        }
                    }
                }

                if (blnAddEmpty)
                {
                    PaymentModeClass oEntity = new PaymentModeClass();
                    oEntity.SettlementAccountID = null;
                    oEntity.SettlementAccountName = null;
                    // The blank entry has a null id and name and is inserted after loading, so it
                    // always sits first.
                    oCollection.Insert(0, oEntity);
                }

                // Stores the same collection instance back under its key.
                Application.Current.Resources["KeyPaymentMode"] = oCollection;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
