/*
 * Shows one goods item's basic details and a grid with one row per valid warehouse of the current
 * owner, where the user edits the goods' storage location in each warehouse. InitAsync must run
 * first: it stores the goods id, sets whether saving is allowed, fills the header text boxes and
 * then calls LoadGoodsLocationFromDB to build the rows. The rows live in a static collection that
 * the grid binds to and that btnSave_Click later reads. On save, each row is written to
 * goods_initial in one transaction, updating the existing row for that goods and warehouse or
 * inserting a new one.
 */
using MySqlConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using seltalor.Util;
using MySqlConnector;

namespace seltalor.GoodsFolder
{
    /// <summary>
    /// GoodsLocationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsLocationWindow : Window
    {

        /// <summary>
        /// One grid row per warehouse. Only Location raises change notification, so values assigned
        /// after the row is added still reach the bound grid; WarehouseID and WarehouseName are set
        /// once before the row is added.
        /// </summary>
        public class LocationClass : System.ComponentModel.INotifyPropertyChanged
        {
            private string mstrLocation;

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public string WarehouseID { get; set; }

            public string WarehouseName { get; set; }

            public string Location
            {
                get { return this.mstrLocation; }
                set
                {
                    this.mstrLocation = value;
                    if (this.PropertyChanged != null)
                    {
                        // The name passed here must match the grid's binding path for the cell to
                        // refresh.
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Location"));
                    }
                }
            }
        }

        /// <summary>
        /// Static, so every instance of this window shares the same rows; LoadGoodsLocationFromDB
        /// clears and refills it and btnSave_Click reads it.
        /// </summary>
        private static System.Collections.ObjectModel.ObservableCollection<LocationClass> mlstLocation = new System.Collections.ObjectModel.ObservableCollection<LocationClass>();
        /// <summary>
        /// Set by InitAsync and used as goods_id in the save lookup and insert, so a save before
        /// InitAsync has no goods id to write.
        /// </summary>
        private static string mstrGoodsID = null;
        public GoodsLocationWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exceptions are shown in a message box and not rethrown, so callers awaiting this never
        /// see a failure.
        /// </summary>
        public async Task InitAsync(string strGoodsID)
        {
            string strSmallUnitName = "";
            try
            {

                mstrGoodsID = strGoodsID;
                // Runs before any query, so the save button's visibility is set even if the
                // database read below fails.
                Permission();

                //获取基本信息
                string sql = "select goods_code,goods_name,model,spec,unit.unit_name ,brand.brand_name from goods " +
                " inner join unit on unit.unit_id=goods.small_unit_id " +
               " left join brand on brand.brand_id=goods.brand_id " +
               " where goods_id=@goods_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            // Only the first returned row is read; with no row the text boxes keep
                            // their previous text, but the grid is still loaded.
                            if (await dr.ReadAsync())
                            {
                                this.txtGoodsCode.Text = dr["goods_code"].ToString();
                                this.txtBrand.Text = dr["brand_name"].ToString();
                                this.txtGoodsName.Text = dr["goods_name"].ToString();
                                this.txtModel.Text = dr["model"].ToString();
                                this.txtSpec.Text = dr["spec"].ToString();

                            }
                        }
                    }
                }

                await LoadGoodsLocationFromDB(strGoodsID, strSmallUnitName);//加载库存
            }
            catch (Exception ex)//捕获异常
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
        /// <summary>
        /// Save is visible if any one of the admin, add or edit flags equals 1, and collapsed
        /// otherwise.
        /// </summary>
        private void Permission()
        {
            try
            {

                if (gVar.gUser.IsAdmin == 1 || gVar.gUser.GoodsAdd == 1 || gVar.gUser.GoodsEdit == 1)
                {

                    this.btnSave.Visibility = Visibility.Visible;
                }
                else
                {
                    this.btnSave.Visibility = Visibility.Collapsed;
                }


            }
            catch (Exception ex)//捕获异常
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each click writes every row in one transaction, so either all locations are stored or
        /// none are.
        /// </summary>
        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;

            try
            {

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        bool blnBreak = false;

                        // 先处理库存初始余额中的货品
                        for (int intI = 0; intI < mlstLocation.Count; intI++)
                        {
                            string strRowID;
                            string sql;
                            MySqlParameter[] parameters;

                            strRowID = "select row_id from goods_initial where goods_id=@goods_id and warehouse_id=@warehouse_id";

                            // The lookup runs on the same transaction, so it sees rows that
                            // earlier iterations of this loop inserted.
                            strRowID = await MySqlUtil.GetSingleValueAsync(strRowID, tran, null,
                                new MySqlParameter("@goods_id", mstrGoodsID),
                                new MySqlParameter("@warehouse_id", mlstLocation[intI].WarehouseID));

                            // A null or empty row_id means no goods_initial record exists for this
                            // goods and warehouse, so one is inserted with the current owner id.
                            if (strRowID != null && strRowID.Length > 0)
                            {
                                sql = "update goods_initial set location=@location" +
                                    " where row_id=@row_id";
                                parameters = new MySqlParameter[]
                                {
                                    new MySqlParameter("@location", mlstLocation[intI].Location ?? ""),
                                    new MySqlParameter("@row_id", strRowID)
                                };
                            }
                            else
                            {
                                sql = "insert into goods_initial(owner_id,goods_id,warehouse_id,location) values(@owner_id" +
                                                ",@goods_id,@warehouse_id,@location)";
                                parameters = new MySqlParameter[]
                                {
                                    new MySqlParameter("@owner_id", gVar.gstrOwnerID),
                                    new MySqlParameter("@goods_id", mstrGoodsID),
                                    new MySqlParameter("@warehouse_id", mlstLocation[intI].WarehouseID),
                                    new MySqlParameter("@location", mlstLocation[intI].Location ?? "")
                                };
                            }

                            // Only a negative result counts as failure and stops the loop; zero
                            // affected rows still counts as success.
                            if (await MySqlUtil.ExecuteNonQueryAsync(sql, tran, null, parameters) < 0)
                            {
                                blnBreak = true;
                                break;
                            }
                        }

                        // 标记成功（没有break则全部成功）
                        success = !blnBreak;

                        // 统一提交/回滚
                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch
                    {
                        // Undo partial writes, then rethrow so the outer catch shows the error;
                        // success stays false, so no refresh flag is set.
                        await tran.RollbackAsync();
                        throw;
                    }
                }


                if (success)
                {
                    // Set only after a commit, so other views are told to reload goods only when
                    // data actually changed.
                    gVar.NeedRefreshGoods_Goods = true;
                    MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
                }
            }
            catch (Exception ex)//捕获异常
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Builds the rows in two passes on one connection: first all valid warehouses of the owner
        /// in warehouse_id order, then each goods_initial record is matched to its warehouse row.
        /// Records for warehouses not in the list are ignored, and warehouses without a record keep
        /// a null Location, which shows as empty and saves as an empty string.
        /// </summary>
        private async Task LoadGoodsLocationFromDB(string strGoodsID, string strSmallUnitName)
        {
            string strWarehouseID;
            int intK = 0;
            try
            {
                // Clearing first keeps a reload from appending duplicate rows to the shared
                // collection.
                mlstLocation.Clear();//清除所有行

                //加载仓库
                string sql = "select * from warehouse where is_valid=1 and owner_id=@owner_id" +
                    " order by warehouse_id";

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                LocationClass objLocation = new LocationClass();
                                objLocation.WarehouseID = dr["warehouse_id"].ToString();
                                objLocation.WarehouseName = dr["warehouse_name"].ToString();

                                mlstLocation.Add(objLocation);
                            }
                        }
                    }

                    // 加载库存分布
                    sql = "select *  from goods_initial   where goods_id=@goods_id" +
                        " order by warehouse_id";

                    // The first reader has already been disposed by its using block, which lets
                    // this second command run on the same connection.
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (var dr = await cmd.ExecuteReaderAsync())
                        {
                            while (await dr.ReadAsync())
                            {
                                strWarehouseID = dr["warehouse_id"].ToString();

                                intK = 0;
                                while (intK < mlstLocation.Count)
                                {
                                    // Linear search for the first row with the same id; for rows
                                    // with ids 1, 2 and 3 and a record for warehouse 2, the loop
                                    // stops at index 1 and sets that row's Location.
                                    if (string.Compare(mlstLocation[intK].WarehouseID, strWarehouseID) == 0)
                                    {
                                        mlstLocation[intK].Location = dr["location"].ToString();

                                        break;
                                    }

                                    intK++;
                                }
                            }
                        }
                    }
                }

                // Resetting to null before assigning the same collection forces the grid to
                // rebind, since assigning the identical instance alone would not.
                grd.ItemsSource = null;
                grd.ItemsSource = mlstLocation;

            }
            catch (Exception ex)//捕获异常
            {
                // On failure the message is shown and the grid keeps whatever rows were already
                // added.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
