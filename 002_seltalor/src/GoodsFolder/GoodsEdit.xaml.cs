/*
 * Code-behind for a WPF user control that adds or edits a goods record and its beginning
 * inventory. InitAsync stores the operation type, goods ID and category, then LoadDataAsync
 * prepares the controls and picks a path: a new goods code for adding, or the stored goods for
 * editing. When editing, a non-empty group ID selects the multi-spec loaders; otherwise the
 * single-spec initial inventory is read from MySQL. Single-spec inventory rows live in
 * mlstInitial, which is bound to the grid, and mlstInitialOriginal holds a deep copy taken when
 * they are loaded. Errors are caught and shown in message boxes rather than passed to the caller.
 */
namespace seltalor.GoodsFolder {
    using seltalor.Util;
    using MySqlConnector;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.Common;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ZXing;
    using ZXing.QrCode;

    /// <summary>
    /// Interaction logic for GoodsEdit.xaml
    /// </summary>
    public partial class GoodsEdit : UserControl {
        /// <summary>
        /// Spec rows for multiple-spec goods; UpdateSmallUnitNameOnInitialDataGrid writes the small
        /// unit name into each of them.
        /// </summary>
        private readonly ObservableCollection<SpecSourceClass> mlstSpecSource = new ObservableCollection<SpecSourceClass>();
        private ObservableCollection<SpecSourceClass> mlstSpecSourceOldData = new ObservableCollection<SpecSourceClass>();
        /// <summary>
        /// GetBarcodeFromOldData searches this list by goods code so that a spec keeps its existing
        /// barcode.
        /// </summary>
        private ObservableCollection<SpecSourceClass> mlstSpecSourceForInitialData = new ObservableCollection<SpecSourceClass>();
        private readonly ObservableCollection<SpecTypeClass> mlstSpecType = new ObservableCollection<SpecTypeClass>();
        private readonly ObservableCollection<SpecTypeClass> mlstSpecTypeTmp = new ObservableCollection<SpecTypeClass>();
        private readonly List<SpecClass> mlstSpec = new List<SpecClass>();
        private readonly List<SpecClass> mlstSpecChecked = new List<SpecClass>();
        /// <summary>
        /// Single-spec beginning inventory rows; LoadInitDataSSpec clears this same instance and
        /// binds it to grdInitDataSSpec.
        /// </summary>
        private ObservableCollection<InitialClass> mlstInitial = new ObservableCollection<InitialClass>();
        /// <summary>
        /// Deep copy of mlstInitial taken right after loading; CopyInitialDataForSingleSpec
        /// replaces this reference with a new collection instead of filling the old one.
        /// </summary>
        private ObservableCollection<InitialClass> mlstInitialOriginal = new ObservableCollection<InitialClass>();
        /// <summary>
        /// These category fields are static, so every GoodsEdit instance shares them and each
        /// InitAsync call overwrites them.
        /// </summary>
        private static string mstrCurCategoryID;
        private static string mstrCurCategoryName;
        private static int mintCurCategoryLevel;
        private const int INDEX_BATCH_NO_SINGLE_SPEC = 3;
        private const int INDEX_EXPIRATION_DATE_SINGLE_SPEC = 4;
        private const int INDEX_UNIT_COST_SINGLE_SPEC = 7;
        private const int INDEX_AMOUNT_SINGLE_SPEC = 8;
        private const int INDEX_PIC = 0;
        private const int INDEX_BARCODE = 5;
        private const int INDEX_PURCHASE_PRICE = 7;
        private const int INDEX_RETAIL_PRICE = 8;
        private const int INDEX_WHOLESALES_PRICE = 9;
        private const int INDEX_CUSTOM_PRICE1 = 10;
        private const int INDEX_CUSTOM_PRICE2 = 11;
        private const int INDEX_CUSTOM_PRICE3 = 12;
        private const int INDEX_CUSTOM_PRICE4 = 13;
        private const int INDEX_CUSTOM_PRICE5 = 14;
        private const int INDEX_LIMIT_PRICE = 15;
        private const int INDEX_INITIAL_INVENTORY = 16;
        private const int INDEX_INITIAL_UNIT_COST = 17;
        private const int INDEX_MIN_STOCK = 18;
        private const int INDEX_UDF1 = 19;
        private const int PRICE_TAG_PURCHASE = 1;
        private const int PRICE_TAG_RETAIL = 2;
        private const int PRICE_TAG_WHOLESALE = 3;
        private const int PRICE_TAG_UDF_PRICE1 = 4;
        private const int PRICE_TAG_UDF_PRICE2 = 5;
        private const int PRICE_TAG_UDF_PRICE3 = 6;
        private const int PRICE_TAG_UDF_PRICE4 = 7;
        private const int PRICE_TAG_UDF_PRICE5 = 8;
        /// <summary>
        /// The two limit-price tags are 100 and 101, which keeps them outside the 1 to 16 range
        /// used by the other price tags.
        /// </summary>
        private const int PRICE_TAG_LIMIT_PRICE = 100;
        private const int PRICE_TAG_LIMIT_PRICE_B = 101;
        private const int PRICE_TAG_PURCHASE_B = 9;
        private const int PRICE_TAG_RETAIL_B = 10;
        private const int PRICE_TAG_WHOLESALE_B = 11;
        private const int PRICE_TAG_UDF_PRICE1_B = 12;
        private const int PRICE_TAG_UDF_PRICE2_B = 13;
        private const int PRICE_TAG_UDF_PRICE3_B = 14;
        private const int PRICE_TAG_UDF_PRICE4_B = 15;
        private const int PRICE_TAG_UDF_PRICE5_B = 16;
        private int mintOpType;
        private string mstrCurGoodsID;
        private string mstrCurGroupID;
        private bool mblnNeedToSavePicSingleSpec;
        private int mintGridColNoForLoadingEdit;
        private decimal mdecOldTotalInitQTY;
        private decimal mdecOldTotalInitAmount;
        private decimal mdecTotalInitQTY;
        private decimal mdecTotalInitAmount;
        private decimal mdecOldPurchasePrice;
        private string mstrCurrencyCodePurchase;
        private string mstrCurrencySymbolPurchase;
        private string mstrCurrencyCodeAndSymbolPurchae;
        private bool mblnAddNewPicSSpec;
        private byte[] mbytesAddPic;
        /// <summary>
        /// Set to true only while LoadDataAsync runs the multi-spec edit loaders; LoadDataAsync's
        /// finally block resets it to false.
        /// </summary>
        private bool mblnIsMSpecEditLoading;
        /// <summary>
        /// Starts true. UserControl_Loaded sets it to false, and InitAsync's finally block sets it
        /// back to true after each initialisation.
        /// </summary>
        private bool mblnIsFirstTimeLoading = true;
        public GoodsEdit() {
            InitializeComponent();
        }

        /// <summary>
        /// intOpType is compared with gVar.ENUM_OP_TYPE.OP_TYPE_ADD, and any other value loads the goods given by
        /// strGoodsID.
        /// </summary>
        public async Task InitAsync(int intOpType, string strGoodsID = null, string strCategoryID = null, string strCategoryName = null, string strCategoryLevelID = null) {
            // The wait cursor is cleared in the finally block, so it is reset even when loading
            // fails.
            Mouse.OverrideCursor = Cursors.Wait;
            try {
                this.mintOpType = intOpType;
                this.mstrCurGoodsID = strGoodsID;
                mstrCurCategoryID = strCategoryID;
                mstrCurCategoryName = strCategoryName;
                // The level is updated only when the text parses as an integer; for null or
                // non-numeric input the static field keeps its earlier value, for example the
                // level from a previous instance.
                if (strCategoryLevelID != null && gFun.IsInt(strCategoryLevelID)) {
                    mintCurCategoryLevel = int.Parse(strCategoryLevelID);
                }
                await this.LoadDataAsync();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                Mouse.OverrideCursor = null;
                // Runs after loading completes, so the flag is true again whatever
                // UserControl_Loaded did before.
                this.mblnIsFirstTimeLoading = true;
            }
        }

        /// <summary>
        /// The order of steps matters: controls, sales currency and spec types are set up first,
        /// then goods data, then the purchase currency, permissions and visibility, which depend on
        /// what was loaded.
        /// </summary>
        private async Task LoadDataAsync() {
            // Passed to CheckIfEnableMultipleSpec; it becomes true only on the edit path when a
            // group ID is present.
            bool blnIsMultipleSpec = false;
            try {
                sysFun.SetSaveButtonContent(this.btnSave, this.mintOpType);
                this.SetVisible(this.mintOpType);
                await this.InitCtrls();
                this.SetCurrencyForSalesPrice();
                await this.LoadSpecTypeFromDB(false);
                // When adding, there is no goods ID yet, so LoadInitDataSSpec runs no query and
                // only binds an empty grid.
                if (this.mintOpType == (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD) {
                    this.txtGoodsCode.Text = await sysFun.GetNewGoodsCode();
                    this.SetVisibleForBatchNoSingleSpec();
                    await this.LoadInitDataSSpec(this.mintOpType, null, this.cboSmallUnit.Text);
                } else {
                    // mstrCurGroupID is checked right after this call, so the value it holds after
                    // the call decides between the multi-spec and single-spec paths.
                    await this.LoadGoodsInfoFromDB(this.mstrCurGoodsID);
                    if (this.mstrCurGroupID != null && this.mstrCurGroupID.Length > 0) {
                        blnIsMultipleSpec = true;
                        this.mblnIsMSpecEditLoading = true;
                        await this.LoadMultiSpecsForEditFromDB(this.mstrCurGroupID, this.cboSmallUnit.Text);
                        await this.LoadInitialDataMultiSpec(this.mintOpType, this.mstrCurGroupID, this.cboSmallUnit.Text);
                        // Runs after both multi-spec loaders have finished, so it copies the fully
                        // loaded spec data.
                        this.CopySpecSource();
                        this.UpdateColVisibleMultispecEdit();
                    } else {
                        await this.LoadInitDataSSpec(this.mintOpType, this.mstrCurGoodsID, this.cboSmallUnit.Text);
                        this.SetVisibleForBatchNoSingleSpec();
                        this.SetVisibleForPurchaseMCurrency();
                    }
                }

                // Without multi-currency purchasing, the purchase currency is forced to the
                // primary currency; otherwise the fields keep whatever values they already hold.
                if (!gVar.SysPara.EnableMCurrencyPurchase) {
                    this.mstrCurrencyCodeAndSymbolPurchae = gVar.PrimaryCurrency.CurrencyCodeAndSymbol;
                    this.mstrCurrencyCodePurchase = gVar.PrimaryCurrency.CurrencyCode;
                } 
                this.SetCurrencyForPurchasePrice(this.mstrCurrencyCodeAndSymbolPurchae, this.mstrCurrencyCodePurchase, true);
                this.CheckIfEnableMultipleSpec(this.mintOpType, blnIsMultipleSpec);
                this.Permission();
                this.InitUdf();
                SetVisibleForSpecAndUnit();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                // Both flags are reset whether loading succeeded or threw, so a failed load leaves
                // no loading state behind.
                this.mblnNeedToSavePicSingleSpec = false;
                mblnIsMSpecEditLoading = false;
            }
        }

        /// <summary>
        /// The try block is empty; the handler only clears the first-load flag and the wait cursor.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            try {

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            } finally {
                if (mblnIsFirstTimeLoading) {
                    mblnIsFirstTimeLoading = false;
                }
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// to copy serial objects
        /// </summary>
        /// <param name="mcolFrom"></param>
        /// <param name="mcolTo"></param>
        /// <returns></returns>
        public static bool CopyInitialDataForSingleSpec(ObservableCollection<InitialClass> mcolFrom, ref ObservableCollection<InitialClass> mcolTo) {
            // Makes a deep copy by serialising mcolFrom with DataContractSerializer and reading it
            // back, so later edits to the source rows do not change the copy. On any exception it
            // shows the message, returns false and leaves mcolTo unassigned.
            bool blnIsSucceed = false;
            try {
                var ms = new MemoryStream();
                var fmt = new DataContractSerializer(typeof(ObservableCollection<InitialClass>));
                fmt.WriteObject(ms, mcolFrom);
                // The stream must be rewound to the start before ReadObject, or the read would
                // begin at the end of the written data.
                ms.Position = 0;
                mcolTo = (ObservableCollection<InitialClass>)fmt.ReadObject(ms);
                blnIsSucceed = true;
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
            return blnIsSucceed;
        }

        /// <summary>
        /// Reuses the barcode already recorded for this goods code and requests a new one from
        /// GoodsClass only when none is found or it is empty. If the lookup or the request throws,
        /// the method returns null after showing the error.
        /// </summary>
        private async Task<string> GetBarcodeForMultSpecs(string strGoodsCode) {
            string strBarcode = null;

            try {
                strBarcode = GetBarcodeFromOldData(strGoodsCode);
                if (strBarcode == null || strBarcode.Length <= 0) {
                    strBarcode = await GoodsClass.GetNewBarcode();
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return strBarcode;
        }

        /// <summary>
        /// Linear search that returns the barcode of the first row whose GoodsCode matches exactly
        /// (case-sensitive). It returns null for a null or empty code and when nothing matches.
        /// </summary>
        private string GetBarcodeFromOldData(string strGoodsCode) {
            int intI;
            string strBarcode = null;

            try {
                if (strGoodsCode == null || strGoodsCode.Length <= 0) {
                    return null;
                }

                for (intI = 0; intI < this.mlstSpecSourceForInitialData.Count; intI++) {
                    if (strGoodsCode.Equals(this.mlstSpecSourceForInitialData[intI].GoodsCode)) {
                        strBarcode = this.mlstSpecSourceForInitialData[intI].Barcode;
                        break;
                    }
                }

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }

            return strBarcode;
        }

        /// <summary>
        /// Any state of rdoSingleSpec other than checked, including null, is treated as multiple
        /// spec, and the spec rows are updated instead of the inventory rows.
        /// </summary>
        private void UpdateSmallUnitNameOnInitialDataGrid(string strSmallUnitName) {
            int intI = 0;

            try {
                if (rdoSingleSpec.IsChecked == true) {
                    for (intI = 0; intI < mlstInitial.Count; intI++) {
                        mlstInitial[intI].UnitName = strSmallUnitName;
                    }
                } else {    //multiple spec
                    for (intI = 0; intI < mlstSpecSource.Count; intI++) {
                        mlstSpecSource[intI].SmallUnitName = strSmallUnitName;
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Appends a blank inventory row numbered intSN, then renumbers the rows through
        /// UpdateNumberForInitInventory.
        /// </summary>
        private void NewRowBeginningInventorySingleSpec(int intSN) {
            try {
                InitialClass myInitial = new InitialClass();
                myInitial.SN = intSN;
                // Rows read from the database get their stored row_id, so -1 sets a new row apart
                // from them.
                myInitial.RowID = -1;
                myInitial.IsVisible = true;
                myInitial.UnitName = this.cboSmallUnit.Text;
                myInitial.PrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                myInitial.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;

                // The unit cost comes from the previous row when one exists. Otherwise it is
                // converted from the purchase price and exchange rate, but only when both boxes
                // hold text; if not, the default is left.
                if (mlstInitial.Count > 0) {
                    myInitial.UnitCost = mlstInitial[mlstInitial.Count - 1].UnitCost;
                } else if (this.txtPurchasePriceSingleSpecSU.Text.Trim().Length > 0 && this.txtExRate.Text.Trim().Length > 0) {
                    myInitial.UnitCost = this.CalculatePurchasePricePrimaryCurrency(this.txtPurchasePriceSingleSpecSU.Text, this.txtExRate.Text);
                }
                mlstInitial.Add(myInitial);
                this.UpdateNumberForInitInventory();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }

        //SS: Single Spec
        private async Task LoadInitDataSSpec(int intOpType, string strGoodsID, string strSmallUnitName) {
            int intI = 0;
            string sql;

            try {
                // Both lists are cleared even in add mode, so the grid never shows rows from an
                // earlier goods.
                mlstInitial.Clear();
                mlstInitialOriginal.Clear();

                if (intOpType != (int)gVar.ENUM_OP_TYPE.OP_TYPE_ADD) {
                    sql = "select goods_initial.*,warehouse.warehouse_name";
                    // The batch columns and join are added under the same settings that later
                    // decide which columns are read, so the reader never asks for a column the
                    // query did not select.
                    if (gVar.SysPara.EnabledBatchNo)
                        sql += ", goods_batch_no.batch_no";
                    if (gVar.SysPara.EnabledBatchNo && gVar.SysPara.EnabledExpirationDate)
                        sql += ", goods_batch_no.expiration_date,goods_batch_no.displayed_expiration_date";
                    sql += " from goods_initial " + "   left join warehouse on warehouse.warehouse_id=goods_initial.warehouse_id ";
                    if (gVar.SysPara.EnabledBatchNo)
                        sql += " left join goods_batch_no on goods_batch_no.batch_id=goods_initial.batch_id ";
                    sql += " where goods_initial.goods_id=@goods_id order by goods_initial.row_id asc";

                    using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync()) {
                        using (MySqlCommand cmd = new MySqlCommand(sql, conn)) {
                            cmd.CommandTimeout = 100;
                            // The goods ID is sent as a parameter rather than joined into the SQL
                            // text.
                            cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                            using (DbDataReader dr = await cmd.ExecuteReaderAsync()) {
                                while (await dr.ReadAsync()) {
                                    // Rows arrive in ascending row_id order, so SN and
                                    // NumberForShowing count 1, 2, 3 in that order.
                                    intI += 1;
                                    InitialClass myInitial = new InitialClass();
                                    myInitial.SN = intI;
                                    myInitial.NumberForShowing = intI;
                                    myInitial.IsVisible = true;
                                    myInitial.RowID = int.Parse(dr["row_id"].ToString());
                                    myInitial.WarehouseID = dr["warehouse_id"].ToString();
                                    myInitial.WarehouseName = dr["warehouse_name"].ToString();
                                    if (gVar.SysPara.EnabledBatchNo) {
                                        myInitial.BatchNo = dr["batch_no"].ToString();
                                        if (gVar.SysPara.EnabledExpirationDate) {
                                            // A NULL expiration date leaves ExpirationDate at its
                                            // default, while the displayed date string is still
                                            // read; DBNull turns into an empty string.
                                            if (!(dr["expiration_date"] is DBNull)) {
                                                myInitial.ExpirationDate = Convert.ToDateTime(dr["expiration_date"].ToString());
                                            }
                                            myInitial.DisplayedExpirationDate = dr["displayed_expiration_date"].ToString();
                                        }
                                    }
                                    // Quantity, unit cost and amount are formatted as text with
                                    // the quantity, price and amount decimal places from the
                                    // system settings.
                                    myInitial.InitialQty = gFun.Thousands(decimal.Parse(dr["initial_qty"].ToString()), gVar.SysPara.QtyDP);
                                    myInitial.UnitCost = gFun.Thousands(decimal.Parse(dr["initial_unit_cost"].ToString()), gVar.SysPara.PriceDP);
                                    myInitial.Amount = gFun.Thousands(decimal.Parse(dr["initial_amount"].ToString()), gVar.SysPara.AmountDP);
                                    myInitial.PrimaryCurrencyCode = gVar.PrimaryCurrency.CurrencyCode;
                                    myInitial.PrimaryCurrencySymbol = gVar.PrimaryCurrency.CurrencySymbol;
                                    // A null unit name leaves UnitName unset rather than writing
                                    // null into it.
                                    if (strSmallUnitName != null) {
                                        myInitial.UnitName = strSmallUnitName;
                                    }
                                    mlstInitial.Add(myInitial);
                                } //end while
                            } //end using
                        }//end using
                    }//end using
                } //end if

                // The grid is bound to the same collection on every load; the snapshot is taken
                // afterwards, so it matches exactly what was loaded.
                this.grdInitDataSSpec.ItemsSource = mlstInitial;
                GoodsEdit.CopyInitialDataForSingleSpec(mlstInitial, ref mlstInitialOriginal);

            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
