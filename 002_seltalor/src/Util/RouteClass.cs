/*
 * Keeps routes of the current owner, each an id and a name taken from route.row_id and route.note.
 * LoadToAppRes fills a shared RouteCollection held in application resources under "RouteSource",
 * so controls bound to it update in place. cboLoadRoute instead fills a single combo box from the
 * same query.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MySqlConnector;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace seltalor.Util
{
    public class RouteCollection : ObservableCollection<RouteClass> // implements INotifyPropertyChanged
    {
    }
    public class RouteClass
    {

        public string RouteID { get; set; }
        public String RouteName { get; set; }

        /// <summary>
        /// The resource must already hold a RouteCollection. When blnReloadIfExistData is false, a
        /// non-empty collection is kept as it is, and blnAddVoid is not applied again. Otherwise
        /// the same instance is cleared and refilled, so existing bindings see the change. Errors
        /// are shown as a message.
        /// </summary>
        public static async Task  LoadToAppRes(bool blnAddVoid, bool blnReloadIfExistData)
        {
            
            string sql;
            try
            {
                RouteCollection oCollection = Application.Current.Resources["RouteSource"] as RouteCollection;
                if (!blnReloadIfExistData && oCollection.Count > 0)
                {
                    return;
                }
               
                oCollection.Clear();
                sql = "select * from route "
                    + " where owner_id=" + gVar.gstrOwnerID
                    + " order by note ";
                
                using (var con = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(sql, con))
                    {
                        cmd.CommandTimeout = 100;
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                RouteClass r = new RouteClass();
                                r.RouteID = dr["row_id"].ToString();
                                r.RouteName = dr["note"].ToString();
                                oCollection.Add(r);
                            }
                        }
                    }
                }
                    


                // The blank entry with id "-1" goes in at index 0, ahead of the routes sorted by
                // note.
                if (blnAddVoid)
                {
                    RouteClass x = new RouteClass();
                    x.RouteID = "-1";
                    x.RouteName = "";
                    oCollection.Insert(0, x);
                }
                Application.Current.Resources["RouteSource"] = oCollection;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 绑定下拉菜单中的线路
        /// </summary>
        /// <param name="cbo"> 下拉菜单 combo box</param>
        /// <param name="blnAddVoidItem">是否增加一个空白项目在下拉菜单中</param>
        public static async void cboLoadRoute(ComboBox cbo, bool blnAddVoidItem = true)
        {
            try
            {

                // The combo is filled directly and the shared "RouteSource" collection is left
                // alone. Being async void, callers can't await it before setting a selection.
                string strSQLCmd = "select * from route "
                + " where owner_id=" + gVar.gstrOwnerID
                + " order by note ";

                await sysFun.cboLoadFromDB(cbo, strSQLCmd, blnAddVoidItem);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
