/*
 * Looks up employees of the current owner in the employee table. It fills a combo box with them,
 * optionally filtered by role and on-job state, and can restore a selection saved in an INI value.
 * It also selects the logged-in user's own row, fetches a name by id, and tests whether any
 * document table still refers to an employee. The methods that touch the UI catch every exception
 * and show its message in a MessageBox rather than passing it on.
 */
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace seltalor.Util
{
    class EmployeeClass
    {
        /// <summary>
        /// Builds the query, fills the combo through sysFun.cboLoadFromDB, then optionally restores
        /// a saved choice. The on-job and role filters apply only when blnLoadByRole is true;
        /// otherwise every employee of the owner is listed, whatever blnOnlyLoadOnJob says. Role
        /// flags are joined with AND, so an employee must carry every chosen role.
        /// </summary>
        public static async Task cboLoadEmployee(ComboBox cbo, int msgId = -1, string strINIFieldName = null
            , bool blnOnlyLoadOnJob = true, bool blnAddVoidItem = true, bool blnLoadByRole = false, bool blnLoadSalesperson = false,
            bool blnLoadBuyer = false, bool blnLoadPayer = false, bool blnLoadPayee = false )
        {
            try
            {

                // row_id becomes the item value. The display text appends the code in brackets
                // when there is one: name X with code 07 gives "X (07)", and just "X" when code is
                // null.
                string strSQLCmd = "select row_id as user_id,concat_ws('',fullname,if(isnull(code),'',concat_ws('',' (',code,')') )) as fullname ,dept_id from employee "
                + " where  owner_id=" + gVar.gstrOwnerID;
                if (blnLoadByRole)
                {
                    if (blnOnlyLoadOnJob)
                    {
                        strSQLCmd = strSQLCmd + " and on_job=1";
                    }
                    if (blnLoadSalesperson)
                    {
                        strSQLCmd = strSQLCmd + " and is_salesperson=1";
                    }
                    if (blnLoadBuyer)
                    {
                        strSQLCmd = strSQLCmd + " and is_buyer=1";
                    }
                    if (blnLoadPayer)
                    {
                        strSQLCmd = strSQLCmd + " and is_payer=1";
                    }
                    if (blnLoadPayee)
                    {
                        strSQLCmd = strSQLCmd + " and is_payee=1";
                    }
                }
                // on_job desc puts current employees (1) ahead of former ones (0), and each group
                // is then sorted by name.
                strSQLCmd = strSQLCmd + " order by on_job desc,fullname asc ";


    

                await sysFun.cboLoadFromDB(cbo, strSQLCmd, blnAddVoidItem);


                // A saved value is read only when a field name is given, and it defaults to "-1".
                // A negative id selects item 0, which is the blank row when blnAddVoidItem is set.
                // Otherwise the item whose value equals the id text is selected. Non-numeric text
                // makes int.Parse throw, and that ends in the message box.
                if (strINIFieldName != null && strINIFieldName.Length > 0)
                {
 
                    int intCustomerID = int.Parse(sysFun.ReadIniByMsgIDAndUser(msgId, strINIFieldName, "-1"));
                    if (intCustomerID < 0)
                    {
                        cbo.SelectedIndex = 0;
                    }
                    else
                    {
                        cbo.SelectedValue = intCustomerID.ToString();
                    }
                }

             
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Matches employee.fullname exactly against the user's Fullname within the owner, and
        /// leaves the selection unchanged when no row matches. It is async void, so callers can't
        /// await it; the combo must already be filled for SelectedValue to find the item.
        /// </summary>
        public static async void SelectEmployeeByUser( ComboBox cbo)
        {
            try
            {
                string strID = await MySqlUtil.GetSingleValueAsync("select row_id from employee " +
                    " where owner_id=" + gVar.gstrOwnerID +
                    " and fullname=" + gFun.SngQuote(gVar.gUser.Fullname),null);
                if (strID != null && strID.Length>0)
                {
                    cbo.SelectedValue = strID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Filters by row_id only, with no owner check, and returns the bare fullname without the
        /// bracketed code.
        /// </summary>
        public static async Task<string> GetName(string strId)
        {
            return await MySqlUtil.GetSingleValueAsync("select fullname from employee where row_id=@id", null, null, new MySqlParameter("@id", strId));
        }

        /// <summary>
        /// Checks nine tables in a fixed order and returns true at the first one holding a row that
        /// refers to the id, so later queries run only while nothing has been found. The order is
        /// sb, so (sales_id), pi, po (buyer_id), receipt (payee_id), payment_bill (payer_id),
        /// internal_stockin/out (handled_by) and goods_transfer (handled_by_id_from). If a query
        /// throws, the message is shown and false is returned.
        /// </summary>
        public static async Task<bool> IsUsing(string strId)
        {
            bool blnExisted = false;
            try
            {
                blnExisted = await MySqlUtil.ExistsAsync("select * from sb where  sales_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from so where  sales_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from pi where  buyer_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from po where  buyer_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }

                blnExisted = await MySqlUtil.ExistsAsync("select * from receipt where  payee_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from payment_bill where  payer_id=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from internal_stockin where  handled_by=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from internal_stockout where  handled_by=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
                blnExisted = await MySqlUtil.ExistsAsync("select * from goods_transfer where  handled_by_id_from=@id limit 0,1 ", null, null, new MySqlParameter("@id", strId));
                if (blnExisted)
                {
                    return blnExisted;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return blnExisted;
        }
    }
}
