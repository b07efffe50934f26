/*
 * Static helpers shared by many windows: they read and write per-user and shared values in the
 * local INI file through gVar.giniLocal, set groups of global refresh flags, and turn text typed
 * into editable combo boxes into database row ids. When a delivery way, route, payment term,
 * address or contact is not found, a new row is inserted and its id read back. Database queries
 * are scoped by gVar.gstrOwnerID, and each inserted id is read on the same connection that did the
 * insert. CopyCSFromGlobal builds customer or supplier combo box lists from the global collections
 * and uses the reserved customer ids filled by LoadReservedCustomer. The remaining helpers check
 * amounts and prices against fixed ceilings and minimum prices, and most methods catch their own
 * exceptions, show the message and return a fallback value.
 */
using System;
using System.Windows;
using System.IO;
using System.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Controls;
using MySqlConnector;
using System.Threading.Tasks;

namespace seltalor.Util
{
    /// <summary>
    /// 与系统有关的函数,主要有：保存、读取INI配置文件
    /// </summary>
    partial class sysFun
    {
        /// <summary>
        /// 根据ID和当前用户ID从本地配置文件读取数据
        /// </summary>
        /// <param name="strIniFieldName"></param>
        /// <param name="strId"></param>
        /// <param name="strDefault"></param>
        /// <returns></returns>
        public static string ReadIniByIDAndUser(string strIniFieldName, string strId, string strDefault = "")
        {
            // The section is "USER_ID" plus the current user id and the key is the field name,
            // "-ID" and the id, so each user keeps separate values; for example field "w", id "3"
            // and user 5 read key "w-ID3" in section "USER_ID5". If the read throws, including
            // when gVar.gUser is null, the message is shown and the empty string is returned
            // rather than strDefault.
            string strValueRead = "";
            try
            {
                strValueRead = gVar.giniLocal.ReadString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-ID" + strId, strDefault);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strValueRead;
        }

        /// <summary>
        /// 根据ID和当前用户ID把数据保存到本地配置文件
        /// </summary>
        /// <param name="strIniFieldName"></param>
        /// <param name="strId"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static bool WriteIniByIDAndUser(string strIniFieldName, string strId, string strValue)
        {
            bool success = false;
            try
            {
                // A null value is not written, but success is still set to true. The section and
                // key are built the same way as in ReadIniByIDAndUser, so the two methods read and
                // write the same entry.
                if (strValue != null)
                {
                    gVar.giniLocal.WriteString("USER_ID" + gVar.gUser.UserID.ToString(), strIniFieldName + "-ID" + strId, strValue);
                }
                success = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }

        /// <summary>
        /// 根据ID从本地配置文件读取数据
        /// </summary>
        /// <param name="strIniFieldName"></param>
        /// <param name="strId"></param>
        /// <param name="intDefault"></param>
        /// <returns></returns>
        public static int ReadIniByID(string strIniFieldName, string strId, int intDefault = 0)
        {
            // -1 is returned only when ReadInt throws, because a missing key yields intDefault.
            // The field name is used directly as the section and the id as the key, with no user
            // part, so every user of this local file shares these values.
            int intValueRead = -1;
            try
            {
                intValueRead = gVar.giniLocal.ReadInt(strIniFieldName, strId, intDefault);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intValueRead;
        }

        /// <summary>
        /// 根据ID把数据保存到本地配置文件
        /// </summary>
        /// <param name="strIniFieldName"></param>
        /// <param name="strId"></param>
        /// <param name="intValue"></param>
        public static bool WriteIniByID(string strIniFieldName, string strId, int intValue)
        {
            bool success = false;
            try
            {
                // success becomes true only after WriteInt returns without throwing.
                gVar.giniLocal.WriteInt(strIniFieldName, strId, intValue); success = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }


        /// <summary>
        /// 供应商或客户 combobox控制。
        /// 如果选择项和文本内容不匹配，则说明用户后来修改了文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static bool cboCSTextMatch(object sender, ObservableCollection<CSClass> col)
        {
            // Returns true only when the combo box has a selected value and non-blank text, and
            // the first entry in col whose id equals that value has code_and_name exactly equal to
            // the trimmed text. An item that is picked and then edited gives false because the
            // strings differ. sender must be a ComboBox; any other object makes the cast give
            // null, the exception goes to the catch, and false is returned.
            int i;
            string strId, strValue;
            bool blnFoundMatch = false;

            try
            {
                //检查combobox是否有选择的项，
                //且是否从下拉菜单选择项。因为购销大师combobox可编辑
                if ((sender as ComboBox).SelectedValue != null && (sender as ComboBox).Text.Trim().Length > 0)
                {
                    strId = (sender as ComboBox).SelectedValue.ToString();
                    strValue = (sender as ComboBox).Text.Trim();
                    for (i = 0; i < col.Count; i++)
                    {
                        // Entries with a null id, such as the empty item added by
                        // CopyCSFromGlobal, are skipped. The loop stops at the first id match
                        // whether or not the text matches, so later entries with the same id are
                        // never compared.
                        if (col[i].id != null && col[i].id.Equals(strId))
                        {
                            if (!col[i].code_and_name.Equals(strValue))
                            {
                                break;
                            }
                            else
                            {
                                blnFoundMatch = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return blnFoundMatch;
        }

        /// <summary>
        /// 供应商资料更新时，使其它窗体在打开前先重新加载数据。
        /// </summary>
        /// <param name="blnNeedRefresh"></param>
        public static void SetFlagOfSupplier(bool blnNeedRefresh)
        {
            try
            {
                // All thirteen supplier flags get the same value. A flag not listed here is left
                // unchanged by this call.
                gVar.NeedReloadSupplier = blnNeedRefresh;
                gVar.NeedRefreshSupplier_Supplier = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PO = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI_RETURN = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierStatement = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PI_ExpressCompany = blnNeedRefresh;
                gVar.NeedRefreshSupplier_SupplierDue = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePayment = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePaymentQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_POQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_RIQuery = blnNeedRefresh;
                gVar.NeedRefreshSupplier_PurchaseAdviser = blnNeedRefresh;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        public static void SetFlagOfDeliveryMethods(bool blnNeedRefresh)
        {
            try
            {
                // Sets the six delivery method flags to one value, following the same pattern as
                // the other SetFlagOf methods.
                gVar.NeedRefreshDeliveryMethods_DeliveryMethodsWindow = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Qtn = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_QtnList = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_SO = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Invoice = blnNeedRefresh;
                gVar.NeedRefreshDeliveryMethods_Picking = blnNeedRefresh;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        public static void SetFlagOfDeliveryStatus(bool blnNeedRefresh)
        {
            try
            {
                // The three delivery status flags get the same value.
                gVar.NeedRefreshDeliveryStatus_DeliveryStatusWindow = blnNeedRefresh;
                gVar.NeedRefreshDeliveryStatus_Invoice = blnNeedRefresh;
                gVar.NeedRefreshDeliveryStatus_InvoiceList = blnNeedRefresh;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        public static void SetFlagOfPaymentMode(bool blnNeedRefresh)
        {
            try
            {
                // Besides the payment mode flags, this also sets
                // gVar.NeedRefreshSupplier_MakePaymentQuery, which SetFlagOfSupplier sets too, so
                // either call marks that flag.
                gVar.NeedRefreshPaymentMode = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_sb = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_so = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_po = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_ri = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_ReceivePayment = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_MakePayment = blnNeedRefresh;
                gVar.NeedRefreshSupplier_MakePaymentQuery = blnNeedRefresh;
                gVar.NeedRefreshPaymentMode_RunningAccount = blnNeedRefresh;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 显示客户联系人手机或电话，mobile优先。
        /// </summary>
        /// <param name="txtTel"></param>
        /// <param name="txtFax"></param>
        /// <param name="strCustomerID"></param>
        /// <param name="strContactID"></param>
        /// <returns></returns>
        public static async Task ShowTelFax(TextBox txtTel, TextBox txtFax, string strCustomerID, string strContactID)
        {
            // These start empty and are written to the boxes after the lookup. Both boxes
            // therefore show empty strings when either id is null, when no contact row matches, or
            // when the columns are NULL.
            string strTel = "";
            string strMobile = "";
            string strFax = "";
            string sql;

            try
            {
                // The filter uses owner, customer and contact row id, so only one contact of this
                // customer is wanted, and ReadAsync is called once to take the first row.
                if (strCustomerID != null && strContactID != null)
                {
                    sql = "select  tel,mobile,fax  from customer_supplier_contact  where owner_id=@owner_id and customer_supplier_id=@customer_supplier_id"
                        + " and row_id=@row_id";
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        // The command may run for up to 100 seconds before the client gives up.
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        cmd.Parameters.AddWithValue("@customer_supplier_id", strCustomerID);
                        cmd.Parameters.AddWithValue("@row_id", strContactID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                if (!(dr["tel"] is System.DBNull))
                                {
                                    strTel = dr["tel"].ToString();
                                }
                                if (!(dr["mobile"] is System.DBNull))
                                {
                                    strMobile = dr["mobile"].ToString();
                                }
                                //如果有选择联系人,则手机优先。
                                if (strMobile.Length > 0)
                                {
                                    // A non-empty mobile replaces tel. For example, tel "123" with
                                    // mobile "456" shows "456", and tel "123" with mobile NULL or
                                    // "" shows "123". Fax is read on its own.
                                    strTel = strMobile;
                                }

                                if (!(dr["fax"] is System.DBNull))
                                {
                                    strFax = dr["fax"].ToString();
                                }
                            }
                        }
                    }
                }
                // These lines run outside the null check, so a call with a null id clears both
                // boxes. They set TextBox properties, which WPF allows only on the thread that
                // owns the controls.
                txtTel.Text = strTel;
                txtFax.Text = strFax;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 客户联系人电话保存
        /// </summary>
        /// <param name="strCustomerID"></param>
        /// <param name="strContactID"></param>
        /// <param name="strTel"></param>
        /// <param name="strFax"></param>
        /// <returns></returns>
        public static async Task<bool> CustomerTelFax(string strCustomerID, string strContactID, string strTel, string strFax)
        {
            // The row is updated only when the stored values differ. The existence query matches
            // all five values, and when the row already holds both tel and fax, nothing is written
            // and true is returned.
            bool success = false;

            try
            {
                // In SQL, tel=@tel is not true when the stored column is NULL, so a contact with a
                // NULL tel or fax always takes the update path.
                if (!await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact  where owner_id=@owner_id"
                    + " and customer_supplier_id=@customer_supplier_id and row_id=@row_id and tel=@tel and fax=@fax", null, null,
                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                    new MySqlParameter("@customer_supplier_id", strCustomerID),
                    new MySqlParameter("@row_id", strContactID),
                    new MySqlParameter("@tel", strTel),
                    new MySqlParameter("@fax", strFax)))
                {//当客户联系人信息改变时

                    // Any result of zero or more counts as success, so ids that match no row still
                    // return true. Only a negative result or an exception leaves false.
                    if (await MySqlUtil.ExecuteNonQueryAsync("update customer_supplier_contact set  tel=@tel"
                        + " ,fax=@fax where owner_id=@owner_id"
                         + " and customer_supplier_id=@customer_supplier_id and row_id=@row_id", null, null,
                         new MySqlParameter("@tel", strTel),
                         new MySqlParameter("@fax", strFax),
                         new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                         new MySqlParameter("@customer_supplier_id", strCustomerID),
                         new MySqlParameter("@row_id", strContactID)) >= 0)
                    {
                        success = true;
                    }
                }
                else
                {//当客户联系资料没有改变时，标志保存为成功
                    success = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }



        /// <summary>
        /// 获取当前交付方式的row_id，如果任务找不到相应值，则新插入
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="strDeliveryType"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static async Task<string> GetDeliveryWayIDFromCbo(ComboBox cbo, string strDeliveryType, MySqlTransaction tran = null)
        {
            string strId = null;
            try
            {
                // Blank text returns null before any lookup. Otherwise the selected value is used,
                // or the id that GetDeliveryWayIDFromText finds or creates for the typed text,
                // which can be "-1" if that lookup fails.
                string strText = cbo.Text.Trim().ToString();
                if (strText.Length <= 0)
                {
                    //一般表示用户没有输入
                    return null;
                }

                // SelectedValue takes priority over the text, so an item that is picked and then
                // edited still yields the picked id.
                if (cbo.SelectedValue != null)
                {
                    strId = cbo.SelectedValue.ToString();
                }
                else
                {
                    strId = await GetDeliveryWayIDFromText(strText);
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strId;
        }

        /// <summary>
        /// 根据string，得到交付方式的id
        /// </summary>
        /// <param name="strDeliveryWayNote"></param>
        /// <returns></returns>
        public static async Task<string> GetDeliveryWayIDFromText(string strDeliveryWayNote)
        {
            // "-1" comes back only if an exception happens before the select finishes. A select
            // that finds nothing yields null or empty, which leads to the insert.
            string strId = "-1";
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    strId = await MySqlUtil.GetSingleValueAsync("select row_id  from delivery_way where"
                                 + " note=@note and owner_id=@owner_id", null, conn,
                                 new MySqlParameter("@note", strDeliveryWayNote),
                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    //找不到则添加
                    if (strId == null || strId.Length <= 0)
                    {
                        // The insert and GetLastInsertIdAsync share conn because MySQL keeps
                        // LAST_INSERT_ID per connection, so another connection would not return
                        // this row's id. If the insert reports zero rows, strId keeps the empty
                        // lookup result.
                        if (await MySqlUtil.ExecuteNonQueryAsync("insert into delivery_way(owner_id,note) values(@owner_id,@note)", null, conn,
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                            new MySqlParameter("@note", strDeliveryWayNote)) > 0)
                        {
                            strId = await MySqlUtil.GetLastInsertIdAsync(null, conn);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strId;
        }

        /// <summary>
        /// 根据线路字符，得到线路ID
        /// </summary>
        /// <param name="strNote"></param>
        /// <returns></returns>
        public static async Task<string> GetRouteIDFromText(string strNote)
        {
            // Same lookup-or-insert as GetDeliveryWayIDFromText, against the route table. It
            // returns "-1" after an early failure, the existing row_id when the note matches for
            // this owner, or the new id read on the same connection after an insert.
            string strId = "-1";
            try
            {
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    strId = await MySqlUtil.GetSingleValueAsync("select row_id  from route where"
                                 + " note=@note and owner_id=@owner_id", null, conn,
                                 new MySqlParameter("@note", strNote),
                                 new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                    //找不到则添加
                    if (strId == null || strId.Length <= 0)
                    {
                        if (await MySqlUtil.ExecuteNonQueryAsync("insert into route(owner_id,note) values(@owner_id,@note)", null, conn,
                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                            new MySqlParameter("@note", strNote)) > 0)
                        {
                            strId = await MySqlUtil.GetLastInsertIdAsync(null, conn);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strId;
        }



        /// <summary>
        /// 获取当前地址cbo内容的address_id，如果资料库里没有，就增加
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="strCustomerID"></param>
        /// <returns></returns>
        public static async Task<string> GetCustomerAddrID(ComboBox cbo, string strCustomerID)
        {
            string strId = null;
            int intIsDefault = 0;
            try
            {
                // Blank text returns null, and a picked item returns its value. Otherwise the
                // typed address is matched exactly for this owner and customer and inserted when
                // absent.
                string strText = cbo.Text.Trim().ToString();

                if (strText.Length <= 0)
                {
                    //一般表示用户没有输入
                    return null;
                }

                if (cbo.SelectedValue != null)
                {
                    strId = cbo.SelectedValue.ToString();
                }
                else
                {
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        strId = await MySqlUtil.GetSingleValueAsync("select address_id from customer_supplier_addr where"
                                     + " address=@address and owner_id=@owner_id and customer_supplier_id=@customer_supplier_id", null, conn,
                                     new MySqlParameter("@address", strText),
                                     new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                     new MySqlParameter("@customer_supplier_id", strCustomerID));
                        if (strId == null || strId.Length <= 0)
                        {
                            // A new address becomes the default (is_default 1) only when this
                            // customer has no address rows yet. The first typed address gets 1 and
                            // any later one gets 0. The flag is placed into the SQL as the literal
                            // 0 or 1, the only values it can hold.
                            if (await MySqlUtil.ExistsAsync("select address_id from customer_supplier_addr   where  owner_id=@owner_id and customer_supplier_id=@customer_supplier_id", null, conn,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@customer_supplier_id", strCustomerID)))
                            {
                                intIsDefault = 0;
                            }
                            else
                            {
                                intIsDefault = 1;
                            }

                            if (await MySqlUtil.ExecuteNonQueryAsync("insert into customer_supplier_addr(owner_id,customer_supplier_id,address,is_default) values("
                                + "@owner_id,@customer_supplier_id,@address," + intIsDefault.ToString() + ")", null, conn,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@customer_supplier_id", strCustomerID),
                                new MySqlParameter("@address", strText)) > 0)
                            {
                                // The new id is read back as the largest address_id for this owner
                                // and customer, so this depends on the inserted row having the
                                // highest address_id for that customer.
                                strId = await MySqlUtil.GetSingleValueAsync("SELECT max(address_id) as maxid from customer_supplier_addr where owner_id="
                                    + "@owner_id and customer_supplier_id=@customer_supplier_id", null, conn,
                                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                    new MySqlParameter("@customer_supplier_id", strCustomerID));
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strId;
        }


        /// <summary>
        /// 获取客户联系人ID,如果不存在则添加，电话有修改则修改
        /// </summary>
        /// <param name="cboContact"></param>
        /// <param name="strTel"></param>
        /// <param name="strCustomerID"></param>
        /// <param name="strFax"></param>
        /// <returns></returns>
        public static async Task<string> GetCustomerContactID(ComboBox cboContact, string strTel, string strCustomerID, string strFax)
        {
            string strContactID = null;
            int is_default = 0;
            string strContact;

            try
            {
                // strTel and strFax must be non-null because their Length is read; a null sends
                // the call to the catch and returns null. The call returns null when both the
                // contact text and strTel are empty, while an empty fax alone does not stop it.
                strContact = cboContact.Text.Trim().ToString();
                if (strContact.Length <= 0 && strTel.Length <= 0)
                {
                    return null;
                }
                using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    if (cboContact.SelectedValue != null)
                    {//用户是选择联系人
                        // For a picked contact, both stored values are overwritten together when
                        // either input is non-empty and the pair differs from the stored one. For
                        // example, stored tel "1" and fax "2" with input tel "3" and fax "" become
                        // tel "3" and an empty fax. A negative update result returns null, and
                        // zero rows counts as done.
                        strContactID = cboContact.SelectedValue.ToString();

                        //用户选择联系人，且电话或者传真不为空，判断是否有修改电话，有则修改回联系人表电话
                        if (strTel.Length > 0 || strFax.Length > 0)
                        {
                            if (!await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact  where owner_id=@owner_id"
                                + " and tel=@tel and fax=@fax and customer_supplier_id=@customer_supplier_id"
                                + " and row_id=@row_id", null, conn,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@tel", strTel),
                                new MySqlParameter("@fax", strFax),
                                new MySqlParameter("@customer_supplier_id", strCustomerID),
                                new MySqlParameter("@row_id", strContactID)))
                            {//当客户联系人信息改变时

                                if (await MySqlUtil.ExecuteNonQueryAsync("update customer_supplier_contact set  tel=@tel"
                                    + " ,fax=@fax where owner_id=@owner_id"
                                     + " and customer_supplier_id=@customer_supplier_id and row_id=@row_id", null, conn,
                                     new MySqlParameter("@tel", strTel),
                                     new MySqlParameter("@fax", strFax),
                                     new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                     new MySqlParameter("@customer_supplier_id", strCustomerID),
                                     new MySqlParameter("@row_id", strContactID)) < 0)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {//用户没选择联系人
                        // Without a selection, the typed name is matched exactly for this owner
                        // and customer. A match returns its id at once and leaves its stored tel
                        // and fax unchanged, even when the typed values differ.
                        strContactID = await MySqlUtil.GetSingleValueAsync("select row_id from customer_supplier_contact"
                                            + " where contact=@contact and owner_id=@owner_id"
                                            + " and customer_supplier_id=@customer_supplier_id", null, conn,
                                            new MySqlParameter("@contact", strContact),
                                            new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                            new MySqlParameter("@customer_supplier_id", strCustomerID));
                        if (strContactID == null || strContactID.Length <= 0)
                        {//联系人表里找不到所输入的联系人,则新插入一联系人

                            // As with addresses, a customer's first contact gets is_default 1 and
                            // later ones get 0. With an empty name and a phone number, the lookup
                            // is for an empty contact name, and if none exists one is inserted
                            // with an empty name.
                            if (await MySqlUtil.ExistsAsync("select row_id from customer_supplier_contact   where  owner_id=@owner_id and customer_supplier_id=@customer_supplier_id", null, conn,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@customer_supplier_id", strCustomerID)))
                            {
                                is_default = 0;
                            }
                            else
                            {
                                is_default = 1;
                            }

                            if (await MySqlUtil.ExecuteNonQueryAsync("insert into customer_supplier_contact(owner_id,customer_supplier_id,contact,tel,fax,is_default) values("
                                + "@owner_id,@customer_supplier_id"
                                + ",@contact"
                                + ",@tel"
                                + ",@fax"
                                + "," + is_default.ToString() + ")", null, conn,
                                new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                new MySqlParameter("@customer_supplier_id", strCustomerID),
                                new MySqlParameter("@contact", strContact),
                                new MySqlParameter("@tel", strTel),
                                new MySqlParameter("@fax", strFax)) > 0)
                            {
                                // The id is read on the insert's connection. If the insert reports
                                // no rows, execution falls through and returns the empty lookup
                                // result.
                                strContactID = await MySqlUtil.GetLastInsertIdAsync(null, conn);
                                return strContactID;
                            }
                        }
                        else
                        {
                            return strContactID;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return strContactID;
        }

        /// <summary>
        /// 获取保留客户ID
        /// </summary>
        /// <returns></returns>
        public static async Task LoadReservedCustomer()
        {
            string sql;
            try
            {
                // The query runs only while either cached id is still -1, so once both reserved
                // customers are found, later calls do nothing. If the database lacks one of them,
                // every call queries again.
                if (gVar.CustomerIDReservedRetail == -1 || gVar.CustomerIDReservedWholesale == -1)
                {
                    // The type filter is written into the SQL as the integer value of
                    // gVar.CustomerSupplierType.CCUSTOMER. Only the owner id is a parameter.
                    sql = "select row_id,is_reserved from customer_supplier  where owner_id = @owner_id and type=" + ((int)gVar.CustomerSupplierType.CCUSTOMER).ToString() + " and is_reserved>0";
                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    using (MySqlCommand cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                // is_reserved 2 marks the retail customer and 1 the wholesale one;
                                // other positive values are read but ignored. When several rows
                                // share a kind, the last one read wins. int.Parse throws on a
                                // non-integer, which ends the loop through the catch.
                                if (int.Parse(dr["is_reserved"].ToString()) == 2)
                                {
                                    gVar.CustomerIDReservedRetail = int.Parse(dr["row_id"].ToString());
                                }
                                else if (int.Parse(dr["is_reserved"].ToString()) == 1)
                                {
                                    gVar.CustomerIDReservedWholesale = int.Parse(dr["row_id"].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        public static string GetCustomerName(string strCustomerID)
        {
            string name = "";
            try
            {
                // Linear search of the global customer list, comparing ids as strings. It returns
                // the first match's name, or "" when nothing matches. An entry with a null id
                // makes Equals throw, so the catch shows the message and "" is returned.
                for (int i = 0; i < gVar.gcolCustomers.Count; i++)
                {
                    if (gVar.gcolCustomers[i].id.Equals(strCustomerID))
                    {
                        name = gVar.gcolCustomers[i].name;
                        break;
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return name;
        }


        /// <summary>
        ///拷贝cs到COMBOX,并拷贝选择项
        /// </summary>
        /// <param name="cbo"></param>
        /// <param name="col"></param>
        /// <param name="blnIsCustomer"></param>
        /// <param name="blnShowReserved"></param>
        /// <param name="blnOnlyForExclusivePrice"></param>
        /// <param name="blnAddEmptyItem"></param>
        /// <returns></returns>
        public static bool CopyCSFromGlobal(ComboBox cbo, ref ObservableCollection<CSClass> col, bool blnIsCustomer, bool blnShowReserved = false, bool blnOnlyForExclusivePrice = false, bool blnAddEmptyItem = true)
        {
            bool success = false;
            string row_id = null;
            string strNameReservedRetail = null;
            string strNameReservedWholesale = null;
            try
            {
                // The selection is saved before col is cleared and ItemsSource replaced, because
                // those steps would lose it. It is restored at the end.
                if (cbo.SelectedValue != null)
                {
                    row_id = cbo.SelectedValue.ToString();
                }
                // Clear empties the collection the caller passed in. In the copy branch, col is
                // then replaced through ref by a new collection, so the caller's variable ends up
                // holding the new one.
                col.Clear();
                if (blnIsCustomer && blnOnlyForExclusivePrice)
                {
                    // Only customers whose price_level_id equals PRICE_SPECIAL are added, in
                    // global order. This branch skips the serializer copy used by the else branch.
                    for (int j = 0; j < gVar.gcolCustomers.Count; j++)
                    {
                        if (gVar.gcolCustomers[j].price_level_id == (int)gVar.enumPriceLevel.PRICE_SPECIAL)
                        {
                            col.Add(gVar.gcolCustomers[j]);
                        }
                    }
                }
                else
                {
                    // Writing the global collection with DataContractSerializer and reading it
                    // back produces new objects, so inserts into col or edits to its items leave
                    // gVar.gcolCustomers and gVar.gcolSuppliers unchanged. Position must be reset
                    // to 0, or ReadObject would start at the end of the written data.
                    MemoryStream stream = new MemoryStream();
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ObservableCollection<CSClass>));
                    if (blnIsCustomer)
                    {
                        serializer.WriteObject(stream, gVar.gcolCustomers);
                    }
                    else
                    {
                        serializer.WriteObject(stream, gVar.gcolSuppliers);
                    }
                    stream.Position = 0;
                    col = (ObservableCollection<CSClass>)serializer.ReadObject(stream);
                }

                if (blnIsCustomer)
                {
                    if (blnShowReserved)
                    {
                        strNameReservedRetail = gFun.ReadTextFromLanguage("10518");
                        strNameReservedWholesale = gFun.ReadTextFromLanguage("10519");
                        CSClass cs;
                        // Two reserved customers are inserted at positions 0 and 1, retail first,
                        // using the ids from LoadReservedCustomer, which are "-1" if it has not
                        // found them. They use the primary currency and discount_rate 1, and
                        // code_and_name equals the name from the language table, so cboCSTextMatch
                        // compares the bare name. Suppliers never get these items.
                        for (int j = 0; j <= 1; j++)
                        {
                            cs = new CSClass();
                            if (j == 0)
                            {
                                cs.id = gVar.CustomerIDReservedRetail.ToString();
                                cs.price_level_id = (int)gVar.enumPriceLevel.PRICE_RETAIL;
                                cs.name = strNameReservedRetail;
                            }
                            else
                            {
                                cs.id = gVar.CustomerIDReservedWholesale.ToString();
                                cs.price_level_id = (int)gVar.enumPriceLevel.PRICE_WHOLESALE;
                                cs.name = strNameReservedWholesale;
                            }
                            cs.is_reserved = 1;
                            cs.discount_rate = 1;
                            cs.code = null;
                            cs.code_and_name = cs.name;//客户编码为空
                            cs.CurrencyID = gVar.PrimaryCurrency.CurrencyID;
                            cs.CurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                            cs.CurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                            cs.CurrencyCodeAndSymbol = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                            col.Insert(j, cs);
                        }
                    }
                }

                // The empty item is inserted last at index 0. With reserved items shown, the order
                // becomes empty, retail, wholesale, then the copied entries.
                if (blnAddEmptyItem)
                {
                    CSClass cs = new CSClass();
                    cs.id = null;
                    cs.code = null;
                    cs.name = null;
                    cs.code_and_name = cs.name;//客户编码为空
                    col.Insert(0, cs);
                }

                // ItemsSource is assigned only after all inserts, and the saved row_id is then set
                // back as SelectedValue.
                cbo.ItemsSource = col;
                if (row_id != null)
                {
                    cbo.SelectedValue = row_id;
                }

                success = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }


        /// <summary>
        /// 获取检查新版本设置,0为不自动更新
        /// </summary>
        /// <returns></returns>
        public static int GetAutoCheckNewVersionFromINI()
        {
            int intResult = 1;
            try
            {
                // Section settings, key auto_check_new_version_when_startup, default 1 when the
                // key is missing; 0 turns the check off. The initial 1 is also what a failed read
                // returns.
                intResult = gVar.giniLocal.ReadInt("settings", "auto_check_new_version_when_startup", 1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intResult;
        }

        /// <summary>
        /// 保存自动检查新版本升级设置
        /// </summary>
        /// <param name="intValue"></param>
        public static void WriteAutoCheckNewVersionFromINI(int intValue)
        {
            try
            {
                // Writes the same section and key that GetAutoCheckNewVersionFromINI reads.
                gVar.giniLocal.WriteInt("settings", "auto_check_new_version_when_startup", intValue);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }


        /// <summary>
        /// 获取检查新版升级按钮显示
        /// </summary>
        /// <returns></returns>
        public static int GetShowUpgradeBtnFromINI()
        {
            int intResult = 1;
            try
            {
                // Key show_upgrade_btn_on_about in section settings. The result is 1 both when the
                // key is missing and when the read throws.
                intResult = gVar.giniLocal.ReadInt("settings", "show_upgrade_btn_on_about", 1);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return intResult;
        }

        /// <summary>
        /// 保存自动检查新版本升级按钮显示设置
        /// </summary>
        /// <param name="intValue"></param>
        public static void WriteShowUpgradeBtnFromINI(int intValue)
        {
            try
            {
                // Uses the same section and key as GetShowUpgradeBtnFromINI.
                gVar.giniLocal.WriteInt("settings", "show_upgrade_btn_on_about", intValue);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }

        /// <summary>
        /// 设置刷新信用证标志
        /// </summary>
        /// <param name="blnNeedRefresh"></param>
        public static void SetRefreshFlagPaymentTerms(bool blnNeedRefresh=true)
        {
            // Unlike the other flag setters, this one has no try block. Its parameter defaults to
            // true, so a call with no argument marks all six payment terms flags.
            gVar.NeedRefreshPaymentTerms_PaymentTerms = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_po = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_ri = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_qtn = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_so = blnNeedRefresh;
            gVar.NeedRefreshPaymentTerms_sb = blnNeedRefresh;
        }

        /// <summary>
        /// 获取信用证ID，找不到则新增，完结更新refresh flag
        /// </summary>
        /// <param name="strPermentTerms"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static async Task<string> GetPaymentTermsID(string strPermentTerms, MySqlTransaction tran = null)
        {
            string strId = null;
            MySqlConnection useConn = null;
            bool needDispose = false;

            try
            {
                // A null strPermentTerms throws here and is caught, returning null. An empty
                // string returns null without touching the database.
                if (strPermentTerms.Length <= 0)
                {
                    return null;
                }

                // With a transaction, its connection is used and the transaction is passed to
                // every call, so the lookup and insert commit or roll back with the caller's work;
                // that connection belongs to the caller and is not disposed. Without one, a new
                // connection is opened and needDispose makes the finally block dispose it.
                if (tran != null)
                {
                    useConn = tran.Connection;
                }
                else
                {
                    useConn = await MySqlUtil.GetOpenConnectionAsync();
                    needDispose = true;
                }

                strId = await MySqlUtil.GetSingleValueAsync("select row_id  from payment_terms where"
                       + " note=@note and owner_id=@owner_id", tran, useConn,
                       new MySqlParameter("@note", strPermentTerms),
                       new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                if (strId == null || strId.Length <= 0)
                {
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into payment_terms(owner_id,note) values(@owner_id,@note)", tran, useConn,
                        new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                        new MySqlParameter("@note", strPermentTerms)) > 0)
                    {
                        // The new id is read with the insert's transaction and connection because
                        // LAST_INSERT_ID is kept per connection. Refresh flags are set only after
                        // a real insert, since finding an existing term adds nothing to any list.
                        strId = await MySqlUtil.GetLastInsertIdAsync(tran, useConn);
                        SetRefreshFlagPaymentTerms(true);
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            finally
            {
                if (needDispose && useConn != null)
                {
                    useConn.Dispose();
                }
            }
            return strId;
        }

        /// <summary>
        /// 是否连接的是云端服务器，服务器地址包含".com"且不是在线试用时，就认为是正式环境数据库
        /// </summary>
        /// <param name="strServer"></param>
        /// <returns></returns>
        public static bool IsCloudDB(string strServer)
        {
            var success = false;
            try
            {
                // True only when the online trial is off, the server string is non-empty, and its
                // lowercase form contains ".com" anywhere. A host name ending in ".com" gives
                // true, an IP address gives false, and during the trial every server gives false.
                if (!gVar.gblnIsUsingOnlineTrial && !string.IsNullOrEmpty(strServer) && strServer.ToLower().Contains(".com"))
                {
                    success = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }

        /// <summary>
        /// 判断金额是否超过典型
        /// </summary>
        /// <param name="decAmount"></param>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        public static bool IsOverMaxAmount(decimal decAmount, bool blnShowMsg = true)
        {
            var success = false;
            try
            {
                // The comparison is strict, so an amount equal to the ceiling returns false. Only
                // larger values return true and, when blnShowMsg is set, show the language texts
                // followed by the formatted ceiling. Negative amounts are never flagged.
                if (decAmount > 9999999999999999.999999m)
                {
                    success = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10711") + "\n" + gFun.ReadTextFromLanguage("10712") + gFun.Thousands(9999999999999999.999999m, 6));
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }

        /// <summary>
        /// 判断单价是否超过典型
        /// </summary>
        /// <param name="decPrice"></param>
        /// <param name="blnShowMsg"></param>
        /// <returns></returns>
        public static bool IsOverMaxPrice(decimal decPrice, bool blnShowMsg = true)
        {
            var success = false;
            try
            {
                // Same test as IsOverMaxAmount, with a ceiling of ten integer digits and six
                // decimals.
                if (decPrice > 9999999999.999999m)
                {
                    success = true;
                    if (blnShowMsg)
                    {
                        MessageBox.Show(gFun.ReadTextFromLanguage("10795") + "\n" + gFun.ReadTextFromLanguage("10712") + gFun.Thousands(9999999999.999999m, 6));
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }

        /// <summary>
        /// 根据单价的小数位设置单价最大长度
        /// </summary>
        /// <returns></returns>
        public static int GetMaxLengthPrice()
        {
            int length = 16;
            try
            {
                // Allows ten integer digits, matching the ceiling in IsOverMaxPrice, plus the
                // price decimals. PriceDP 2 gives 13 and PriceDP 0 gives 10. The starting 16 is
                // returned only when reading SysPara throws.
                length = 10 + gVar.SysPara.PriceDP;
                if (gVar.SysPara.PriceDP > 0)
                {//小数位不为0时，加“.”长度
                    length = length + 1;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return length;
        }

        /// <summary>
        /// 根据数量的小数位设置数量最大长度
        /// </summary>
        /// <returns></returns>
        public static int GetMaxLengthQty()
        {
            int length = 16;
            try
            {
                // Same rule with QtyDP: QtyDP 3 gives 14 and QtyDP 0 gives 10.
                length = 10 + gVar.SysPara.QtyDP;
                if (gVar.SysPara.QtyDP > 0)
                {
                    length = length + 1;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return length;
        }

        /// <summary>
        /// 根据金额的小数位设置金额最大长度
        /// </summary>
        /// <returns></returns>
        public static int GetMaxLengthAmount()
        {
            int length = 16;
            try
            {
                // Allows sixteen integer digits, matching the ceiling in IsOverMaxAmount. AmountDP
                // 2 gives 19 and AmountDP 0 gives 16.
                length = 16 + gVar.SysPara.AmountDP;
                if (gVar.SysPara.AmountDP > 0)
                {
                    length = length + 1;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return length;
        }

        /// <summary>
        /// 判断单据中是否有低于限价的项，以及总价格是否低于限价
        /// </summary>
        /// <param name="mcolGoodsChose"></param>
        /// <param name="decTotalAmountAfterDisc"></param>
        /// <param name="blnShowMsg"></param>
        /// <param name="blnIsSalesReturn"></param>
        /// <returns></returns>
        public static bool IsLessThanLimitPrice(ObservableCollection<GoodsChoseClass> mcolGoodsChose, decimal decTotalAmountAfterDisc, bool blnShowMsg = true, bool blnIsSalesReturn = false)
        {
            var success = false;
            int i;
            decimal price;
            decimal decLimitPrices = 0;
            try
            {
                // Returns false without any check when the minimum price feature is off, or when
                // the user is an administrator or may sell below the limit.
                if (!gVar.SysPara.EnabledMinPrice)
                {
                    return false;
                }
                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.AllowBelowLimitPriceSales == 1)
                {//超级管理员或允许小于设置价格操作的用户，都不检查
                    return false;
                }
                else
                {
                    string strMsgText;
                    for (i = 0; i < mcolGoodsChose.Count; i++)
                    {
                        // Rows without GoodsID add nothing to the total limit. Both prices are
                        // rounded to PriceDP before comparing, and decimal.Parse throws on a
                        // non-numeric string, which ends the check through the catch with false.
                        if (mcolGoodsChose[i].GoodsID != null)
                        {
                            //折后价小于设置的底价
                            decimal disc_price = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].DiscPrice), gVar.SysPara.PriceDP);
                            // With double units, UsingSmallUnit picks the small-unit or big-unit
                            // limit. Without double units, the small-unit limit is always used.
                            if (mcolGoodsChose[i].EnabledDoubleUnits)
                            {
                                if (mcolGoodsChose[i].UsingSmallUnit)
                                {
                                    price = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].LimitPriceSmallUnit), gVar.SysPara.PriceDP);
                                }
                                else
                                {
                                    price = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].LimitPriceBigUnit), gVar.SysPara.PriceDP);
                                }
                            }
                            else
                            {
                                price = gFun.MyRound(decimal.Parse(mcolGoodsChose[i].LimitPriceSmallUnit), gVar.SysPara.PriceDP);
                            }
                            // Adds one rounded limit price per goods row. For example, rows with
                            // limits 10.00 and 5.50 give 15.50.
                            decLimitPrices = decLimitPrices + price;
                            // The first row below its limit returns true at once, so at most one
                            // row message is shown and the total check is skipped. The limit price
                            // appears in the message only when CanViewMinPrice is true, using the
                            // big-unit value when double units are on and the small unit is not
                            // used.
                            if (disc_price < price)
                            {
                                success = true;
                                if (blnShowMsg)
                                {
                                    strMsgText = gFun.ReadTextFromLanguage("11067") + "\n" + gFun.ReadTextFromLanguage("30089") + mcolGoodsChose[i].SN
                                        + "\n" + gFun.ReadTextFromLanguage("30213") + mcolGoodsChose[i].GoodsCode;
                                    if (gVar.gUser.CanViewMinPrice())
                                    {
                                        if (mcolGoodsChose[i].EnabledDoubleUnits && !mcolGoodsChose[i].UsingSmallUnit)
                                        {
                                            strMsgText = strMsgText + "\n" + gFun.ReadTextFromLanguage("11071") + mcolGoodsChose[i].LimitPriceBigUnit;
                                        }
                                        else
                                        {
                                            strMsgText = strMsgText + "\n" + gFun.ReadTextFromLanguage("11071") + mcolGoodsChose[i].LimitPriceSmallUnit;
                                        }
                                    }
                                    MessageBox.Show(strMsgText);
                                }
                                return success;
                            }
                        }
                    }

                    //销售退货时不验证总价
                    if (!blnIsSalesReturn)
                    {
                        //总价小于设置的底价
                        if (decTotalAmountAfterDisc < decLimitPrices)
                        {
                            // Compares the discounted document total with the summed limits. A
                            // total of 15.00 against 15.50 returns true, and the message shows the
                            // summed limit formatted with AmountDP.
                            success = true;
                            if (blnShowMsg)
                            {
                                MessageBox.Show(gFun.ReadTextFromLanguage("11069") + "\n" + gFun.ReadTextFromLanguage("11070") + gFun.Thousands(decLimitPrices, gVar.SysPara.AmountDP));
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return success;
        }

        /// <summary>
        /// 取出所有出库单中的批次
        /// </summary>
        /// <returns></returns>
        public static async Task<DataTable> GetDataTableAllBatchNo(string strAllGoodsIDs)
        {
            DataTable dtbl = null;
            try
            {
                // Each comma-separated id is trimmed of spaces, then of single quotes, and bound
                // as its own parameter. For example, "'12', '15'" gives @goods_id0 = 12 and
                // @goods_id1 = 15 with the clause in (@goods_id0,@goods_id1). A null input throws
                // in Split and returns null through the catch, and an empty string yields one
                // empty parameter.
                string[] goodsIDs = strAllGoodsIDs.Split(',');
                List<string> paramNames = new List<string>();
                List<MySqlParameter> parameters = new List<MySqlParameter>();
                parameters.Add(new MySqlParameter("@owner_id", gVar.gstrOwnerID));
                for (int i = 0; i < goodsIDs.Length; i++)
                {
                    paramNames.Add("@goods_id" + i.ToString());
                    parameters.Add(new MySqlParameter("@goods_id" + i.ToString(), goodsIDs[i].Trim().Trim('\'')));
                }
                // Only the generated parameter names are joined into the SQL text. The query
                // returns distinct batch rows for the owner, ordered by goods_id so each item's
                // batches are next to each other.
                dtbl = await MySqlUtil.GetDataTableAsync("select distinct batch_id,batch_no,goods_id from goods_batch_no where owner_id=@owner_id"
                    + " and goods_id in  (" + string.Join(",", paramNames) + ") order by goods_id ", null, null, parameters.ToArray());
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
            return dtbl;
        }

    }
}
