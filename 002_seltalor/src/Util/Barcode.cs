/*
 * Goods helpers built on MySQL queries, nearly all scoped to the current owner through
 * gVar.gstrOwnerID. They generate sequential barcodes, check goods codes and barcodes for
 * duplicates, look up brand and category ids (creating them when missing), and build category
 * paths and subtree id lists. LoadGoodsCategoryFromDB fills the shared gVar.gDSGoodsCategory cache
 * with five level tables linked parent to child, and binds the top one to a TreeView. Every
 * GoodsClass method catches exceptions, shows the message in a MessageBox, and returns whatever
 * result it held at that point, often its initial null, false or empty string. GoodsExcel is a
 * property bag for one goods record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace seltalor.Util
{
    /// <summary>
    /// Static helpers that keep no state of their own; they read the owner id, parameters and
    /// category cache from gVar.
    /// </summary>
    internal class GoodsClass
    {
        public int GoodsID { get; set; } = 0;

        //取得新的barcode
        public static async Task<string?> GetNewBarcode()
        {
            // Builds the next free barcode: the owner's stored max_number plus one, prefixed and
            // padded to nine digits, advancing until no goods row of this owner has that barcode.
            // The counter row is then written back on the same connection.
            string strResult = null;
            string? strTMP = null;
            string? strPrefix;
            bool blnExist;
            long intNext=0;
            try
            {
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    // max() returns a single row, so an owner without counter rows comes back as
                    // null or empty and is handled below.
                    strTMP = "select max(max_number) as max_number from max_barcode  where owner_id=" + gVar.gstrOwnerID;
                    strTMP = await MySqlUtil.GetSingleValueAsync(strTMP,null,conn);
                    // blnExist records whether a counter row exists, so the final write updates
                    // that row instead of inserting a new one.
                    if (strTMP == null || strTMP.Length <= 0)
                    {
                        strTMP = "0";
                        blnExist = false;
                    }
                    else
                    {
                        blnExist = true;
                    }
                    // A stored value that is not a whole number makes long.Parse throw; the catch
                    // then returns null because strResult has not been set yet.
                    intNext = long.Parse(strTMP);
                    //前缀
                    if (gVar.BarcodePara.prefix_type == 0)
                    {
                        //当前年份
                        strPrefix = gFun.GetCurYear();
                    }
                    else
                    {
                        //固定前缀
                        strPrefix = gVar.BarcodePara.fixed_prefix;
                    }
                    // The number is increased before each check, so the result is always above the
                    // stored maximum. For example, with max 41 and fixed prefix "AB", the first
                    // candidate is "AB000000042"; if that barcode is taken, the next is
                    // "AB000000043". The pad only sets a minimum, so numbers above 999999999
                    // produce more than nine digits.
                    do
                    {
                        intNext += 1;
                        //条码是 前缀+9位流水
                        strResult = strPrefix + intNext.ToString("000000000");
                        //检查是否已经存在
                        strTMP = "select barcode from goods where barcode= " + gFun.SngQuote(strResult) + " and owner_id="+gVar.gstrOwnerID;
                    }
                    while (await MySqlUtil.ExistsAsync(strTMP,null,conn));
                    //保存最新的流水
                    if (blnExist)
                    {
                        //有记录
                        strTMP = "update  max_barcode set max_number=max_number+1 where owner_id=" + gVar.gstrOwnerID;
                    }
                    else
                    {
                        strTMP = "insert into  max_barcode(owner_id,max_number) values(" + gVar.gstrOwnerID + "," + intNext.ToString() + ")"; 
                    }
                    // If this write throws, the catch still returns the barcode already found,
                    // because strResult was set in the loop.
                    await MySqlUtil.ExecuteNonQueryAsync(strTMP,null,conn);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //从数据库中获取goods_code
        public static async Task<string?> GetGoodsCode(string strGoodsID)
        {
            string strResult = null;
            try
            {
                // Filters only on goods_id, with no owner_id condition, and passes it as a bound
                // parameter.
                strResult = await MySqlUtil.GetSingleValueAsync("select goods_code from goods where goods_id=@goods_id", null, null, new MySqlConnector.MySqlParameter("@goods_id", strGoodsID));
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //从数据库中获取"非分类商品"类别id
        public static async Task<string?> GetOtherCategoryID(string strOwnerID,MySqlConnector.MySqlTransaction? tran=null,MySqlConnector.MySqlConnection? conn = null)
        {
            string strResult = null;
            try
            {
                // Finds the owner's system category at level 1 (is_sys=1). The owner comes from
                // the argument, not gVar. The optional transaction and connection let it run
                // inside a caller's unit of work.
                strResult = await MySqlUtil.GetSingleValueAsync("select category_id from goods_category where is_sys=1 and level=1 and owner_id="+strOwnerID,tran,conn) ;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //从数据库中获取根节点类别id
        public static async Task<string?> GetRootCategoryID(string strOwnerID, MySqlConnector.MySqlConnection? conn = null)
        {
            string strResult = null;
            try
            {
                // Finds the system level-0 row, the same root that LoadGoodsCategoryFromDB loads
                // as the level0 table.
                strResult = await  MySqlUtil.GetSingleValueAsync("select category_id from goods_category where owner_id=" + gVar.gstrOwnerID + " and level=0 and is_sys=1",null,conn);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //存在商品编码
        public static async Task<bool> ExistGoodsCode(string strGoodsCode, bool blnIsEdit = false, string strGoodsID = null)
        {
            bool blnExist = false;
            try
            {
                List<MySqlConnector.MySqlParameter> parameters = new List<MySqlConnector.MySqlParameter>();
                string strSQL = "select goods_code from goods where goods_code=@goods_code and owner_id=" + gVar.gstrOwnerID;
                parameters.Add(new MySqlConnector.MySqlParameter("@goods_code", strGoodsCode));
                // When editing, the record's own row is excluded, so saving an unchanged code is
                // not reported as a duplicate. This needs both blnIsEdit and a non-null id;
                // otherwise every row counts.
                if (blnIsEdit && strGoodsID != null)
                {
                    strSQL += " and goods_id !=@goods_id";
                    parameters.Add(new MySqlConnector.MySqlParameter("@goods_id", strGoodsID));
                }
                // Any database error ends in false, the same answer as "not found".
                blnExist = await MySqlUtil.ExistsAsync(strSQL, null, null, parameters.ToArray());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnExist;
        }

        //存在商品条码
        public static async Task<bool> ExistBarcode(string? strBarcode, bool blnIsEdit = false, string? strGoodsID = null)
        {
            bool blnExist = false;
            try
            {
                // A null or empty barcode never counts as a duplicate, so any number of goods may
                // have no barcode.
                if (strBarcode == null || strBarcode.Length <= 0)
                {
                    return false;
                }

                List<MySqlConnector.MySqlParameter> parameters = new List<MySqlConnector.MySqlParameter>();
                string strSQL = "select goods_id from goods where barcode=@barcode and owner_id=" + gVar.gstrOwnerID;
                parameters.Add(new MySqlConnector.MySqlParameter("@barcode", strBarcode));
                // Same edit-mode exclusion as ExistGoodsCode: the row being edited is ignored when
                // its id is given.
                if (blnIsEdit && strGoodsID != null)
                {
                    strSQL += " and goods_id !=@goods_id";
                    parameters.Add(new MySqlConnector.MySqlParameter("@goods_id", strGoodsID));
                }
                blnExist = await MySqlUtil.ExistsAsync(strSQL, null, null, parameters.ToArray());
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return blnExist;
        }
        //载入商品类别
        public static async Task LoadGoodsCategoryFromDB(System.Windows.Controls.TreeView trv, bool blnNeedReloadData = false)
        {
            try
            {
                // A forced reload drops the cached relations before the tables, because the
                // relations tie columns of those tables together.
                if (blnNeedReloadData)
                {
                    //清空
                    gVar.gDSGoodsCategory.Relations.Clear();
                    gVar.gDSGoodsCategory.Tables.Clear();
                }
                else
                {
                    // Any cached table counts as a cache hit: the cached level0 table is bound and
                    // no query runs.
                    if (gVar.gDSGoodsCategory.Tables.Count > 0)
                    {
                        //从缓存中读取
                        trv.DataContext = gVar.gDSGoodsCategory.Tables["level0"];
                        trv.UpdateLayout();
                        //数据没有刷新，从缓存中载入
                        return;
                    }
                }



                // All five level queries share one connection. Each adds id_level_issys, for
                // example "7-2-0" for a non-system category 7 at level 2.
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    int i;
                    System.Data.DataTable dtResult;
                    //载入一级分类 
                    dtResult = await MySqlUtil.GetDataTableAsync("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=0 and owner_id=" + gVar.gstrOwnerID + " limit 0,1",null, conn);
                    //更新语言
                    dtResult.TableName = "level0";
                    // Only the first level-0 row is loaded, and its name is replaced in memory by
                    // language text; the database keeps its stored name. If the owner has no
                    // level-0 row, Rows[0] throws and the catch shows the message.
                    dtResult.Rows[0]["category_name"] = gFun.ReadTextFromLanguage("10062");
                    //更新缓存
                    gVar.gDSGoodsCategory.Tables.Add(dtResult);

                    //载入二级分类
                    dtResult = await MySqlUtil.GetDataTableAsync("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=1 and owner_id="+gVar.gstrOwnerID+" order by is_sys asc,category_name asc", null, conn);
                    dtResult.TableName = "level1";
                    //更新语言
                    for (i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // Sorting by is_sys asc puts system rows last. The loop renames only the
                        // first system row it reaches, in memory only, then stops.
                        if (int.Parse(dtResult.Rows[i]["is_sys"].ToString()) == 1)
                        {
                            dtResult.Rows[i]["category_name"] = gFun.ReadTextFromLanguage("10063");
                            break;
                        }
                    }
                    //更新缓存
                    gVar.gDSGoodsCategory.Tables.Add(dtResult);

                    //载入三级分类
                    dtResult = await MySqlUtil.GetDataTableAsync("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=2 and owner_id=" + gVar.gstrOwnerID + " order by category_name", null, conn);
                    // Levels 2 to 4 are sorted by name and keep their stored names.
                    dtResult.TableName = "level2";
                    //更新缓存
                    gVar.gDSGoodsCategory.Tables.Add(dtResult);

                    //载入四级分类
                    dtResult = await MySqlUtil.GetDataTableAsync("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=3 and owner_id=" + gVar.gstrOwnerID + " order by category_name", null, conn);
                    // Still on the shared connection; levels are added in order level0 to level4,
                    // and the relation code below looks them up by these names.
                    dtResult.TableName = "level3";
                    //更新缓存
                    gVar.gDSGoodsCategory.Tables.Add(dtResult);

                    //载入五级分类
                    dtResult = await MySqlUtil.GetDataTableAsync("select *,Concat(category_id,'-',level,'-',is_sys) as id_level_issys from goods_category where level=4 and owner_id=" + gVar.gstrOwnerID + " order by category_name", null, conn);
                    dtResult.TableName = "level4";
                    //更新缓存
                    gVar.gDSGoodsCategory.Tables.Add(dtResult);

                }

                //更新关系
                gVar.gDSGoodsCategory.Relations.Add("RS0to1", gVar.gDSGoodsCategory.Tables["level0"].Columns["category_id"], gVar.gDSGoodsCategory.Tables["level1"].Columns["parent_category_id"], false);

                // Relations are added only after all five tables exist. Each one maps a parent
                // level's category_id to the next level's parent_category_id. The false argument
                // creates no constraints, so child rows whose parent is missing are still
                // accepted.
                gVar.gDSGoodsCategory.Relations.Add("RS1to2", gVar.gDSGoodsCategory.Tables["level1"].Columns["category_id"], gVar.gDSGoodsCategory.Tables["level2"].Columns["parent_category_id"], false);

                gVar.gDSGoodsCategory.Relations.Add("RS2to3", gVar.gDSGoodsCategory.Tables["level2"].Columns["category_id"], gVar.gDSGoodsCategory.Tables["level3"].Columns["parent_category_id"], false);

                gVar.gDSGoodsCategory.Relations.Add("RS3to4", gVar.gDSGoodsCategory.Tables["level3"].Columns["category_id"], gVar.gDSGoodsCategory.Tables["level4"].Columns["parent_category_id"], false);

                // The TreeView receives only the level0 table; deeper levels are reachable through
                // the RS relations.
                trv.DataContext = gVar.gDSGoodsCategory.Tables["level0"];

                trv.UpdateLayout();

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        //获取换算率详情 如：1条=1000罐
        public static string GetConversionRateDetail(string strBigUnitName, string strSmallUnitName, string strConversionRate)
        {
            // Produces text of the form "1" + big unit + "=" + rate + small unit. The rate is
            // rounded by gFun.MyRound to SysPara.QtyDP decimals. A rate that is not a valid
            // decimal makes decimal.Parse throw, so the result stays null.
            string strResult = null;
            try
            {
                //1条=1000罐
                strResult = "1" + strBigUnitName + "=" + gFun.MyRound(decimal.Parse(strConversionRate), gVar.SysPara.QtyDP).ToString() + strSmallUnitName;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //获取brand_id
        public static async Task<string?> GetBrandID(string strBrandName)
        {
            string strId = null;
            try
            {
                // An empty name returns null with no query; a null name throws here and the catch
                // also returns null.
                if(strBrandName.Length<=0)
                {
                    return null;
                }
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    strId =await MySqlUtil.GetSingleValueAsync("select brand_id from brand where brand_name=@brand_name and owner_id=" + gVar.gstrOwnerID,null,conn, new MySqlConnector.MySqlParameter("@brand_name", strBrandName));
                    // A brand that is missing is created for this owner and its id read back.
                    if (strId == null || strId.Length <= 0)
                    {
                        //还不存在，马上新增 再取回id
                        if (await MySqlUtil.ExecuteNonQueryAsync("insert into brand(owner_id,brand_name) values(" + gVar.gstrOwnerID + ",@brand_name)",null,conn, new MySqlConnector.MySqlParameter("@brand_name", strBrandName)) > 0)
                        {
                            // Reads the largest brand_id with this name for the owner, which after
                            // the insert is at least the new row.
                            strId = await  MySqlUtil.GetSingleValueAsync("SELECT max(brand_id) as maxid from brand  where owner_id=" + gVar.gstrOwnerID + " and brand_name = @brand_name",null,conn, new MySqlConnector.MySqlParameter("@brand_name", strBrandName));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strId;
        }

        //获取category_id
        public static async Task<(string? strCategoryID, bool isNeedAdded)> GetCategoryID(string? strCategoryName, string? strRootCategoryID, MySqlConnector.MySqlTransaction tran)
        {
            string? strId = null;
            bool isNeedAdded = false;
            try
            {
                // A null name throws on Length and ends in the catch, returning (null, false).
                if (strCategoryName.Length <= 0)
                {
                    return (null, false);
                }

                // Matches the name at any level and takes the shallowest match. The query runs on
                // the caller's transaction, so uncommitted inserts from earlier calls are visible.
                strId = await MySqlUtil.GetSingleValueAsync("select category_id from goods_category where category_name=@category_name and owner_id=" + gVar.gstrOwnerID + "  order by level asc limit 0,1",tran, null, new MySqlConnector.MySqlParameter("@category_name", strCategoryName));
                if (strId == null || strId.Length <= 0)
                {
                    //还不存在，马上新增 再取回id 
                    if (await MySqlUtil.ExecuteNonQueryAsync("insert into goods_category(owner_id,category_name,level,parent_category_id) values(" + gVar.gstrOwnerID + ",@category_name,1,@parent_category_id)",tran, null, new MySqlConnector.MySqlParameter("@category_name", strCategoryName), new MySqlConnector.MySqlParameter("@parent_category_id", strRootCategoryID)) > 0)
                    {
                        // isNeedAdded is true only when this call inserted the category. New
                        // categories always go in at level 1 under strRootCategoryID.
                        isNeedAdded = true;
                        strId = await MySqlUtil.GetLastInsertIdAsync(tran);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return (strId, isNeedAdded);
        }

        //获取某个类别下的所有子类别
        public static async Task<string> GetAllCategoryID(string strCategoryID, int intLevel)
        {
            // Returns a parenthesised id list such as "(5,8,9,12)", made from the category and all
            // of its descendants and ready for a SQL IN clause. It returns "" for level 0 or
            // levels above 4.
            string strResult = "";
            string strSQL = null;
            string strTMP = "";
            try
            {
                if (intLevel > 4 || intLevel == 0)
                {
                    return strResult;
                }
                strResult = "(" + strCategoryID;
                //再找子级
                strTMP = strCategoryID;
                // Breadth-first walk: each pass reads the children of the ids found in the
                // previous pass, one level deeper, stopping after level 4. For example, category 5
                // at level 2 with children 8 and 9, where 9 has child 12, gives "(5,8,9,12)". A
                // level-4 start skips the loop and gives "(5)".
                int intNewLevel = intLevel + 1;
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {

                    while (intNewLevel <= 4)
                    {
                        // strTMP holds the previous level's comma-separated ids, such as "8,9",
                        // and is cleared to collect the next level.
                        strSQL = "select * from goods_category where parent_category_id in (" + strTMP + ")";
                        strTMP = "";
                        using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(strSQL, conn))
                        {
                            cmd.CommandTimeout = 100;
                            using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                            {
                                while (await dr.ReadAsync())
                                {
                                    // Joins ids without a leading comma; if a level yields no ids,
                                    // the walk ends.
                                    if (strTMP.Length <= 0)
                                    {
                                        strTMP = dr["category_id"].ToString();
                                    }
                                    else
                                    {
                                        strTMP = strTMP + "," + dr["category_id"].ToString();
                                    }

                                }
                            }
                        }

                        //strTMP like '1,2,4'
                        if (strTMP.Length <= 0)
                        {
                            //没有子级 退出
                            break;
                        }
                        else
                        {
                            //加到结果集中
                            strResult = strResult + "," + strTMP;
                        }
                        intNewLevel += 1;
                    }
                }

                //加上括号
                strResult = strResult + ")";
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //通用 载入商品类别数据 根节点的类别没有增加id为0的项目 树状的一级
        public static async void cboLoadGoodsCategory(System.Windows.Controls.ComboBox cbo, int intGoodsLevelID, bool blnAddVoidItem = true)
        {
            // An async void method, so callers cannot await it; the combo may still be filling
            // after the call returns. Sorting by is_sys asc lists system categories after the
            // others at the requested level.
            try
            {
                //SQL语句
                string strSQL = "select category_id,category_name from goods_category   where owner_id=" + gVar.gstrOwnerID + " and level=" + intGoodsLevelID.ToString() + " order by is_sys asc,category_name asc ";

                //执行SQL语句
                await sysFun.cboLoadFromDB(cbo, strSQL, blnAddVoidItem, false, 0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        //获取类别全路径 类别名之间用>分开
        public static async Task<string> GetCategoryFullPath(string strCategoryID, string strCategoryName, int intLevel)
        {
            // Builds the names from level 1 down to the given category, joined by ">". Level 0
            // returns the language root text, and levels above 4 return "".
            string strResult = "";
            string strSQL;
            string strTMPCategoryID = "";
            string strTMPCategoryName = "";
            try
            {
                if (intLevel== 0)
                {
                    return gFun.ReadTextFromLanguage("10062");
                }
                if ( intLevel > 4)
                {
                    return strResult;
                }

                strResult = strCategoryName;
                strTMPCategoryID = strCategoryID;

                // Walks up at most intLevel-1 parents, so the level-0 root name is never included.
                // For example, "Cola" at level 3 under "Drinks" under "Food" gives
                // "Food>Drinks>Cola". A level-1 category returns its own name with no query.
                int intNewLevel = intLevel - 1;
                if (intNewLevel > 0)
                {
                    using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                    {
                        while (intNewLevel > 0)
                        {
                            strSQL = "SELECT parent.* FROM goods_category as sub inner join goods_category as parent on sub.parent_category_id=parent.category_id where sub.category_id=" + strTMPCategoryID;
                            strTMPCategoryID = "";
                            using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(strSQL, conn))
                            {
                                cmd.CommandTimeout = 100;
                                using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                                {
                                    if (await dr.ReadAsync())
                                    {
                                        strTMPCategoryID = dr["category_id"].ToString();
                                        strTMPCategoryName = dr["category_name"].ToString();
                                    }
                                }
                            }
                            // A missing parent row ends the walk early, keeping the names gathered
                            // so far.
                            if (strTMPCategoryID.Length <= 0)
                            {
                                //已经没有上级 退出
                                break;
                            }
                            else
                            {
                                //加到结果集中
                                strResult = strTMPCategoryName + ">" + strResult;
                            }
                            intNewLevel -= 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }

        //获取货品基本信息 货品名称 规格 型号
        public static async Task<string> GetProductBaseInfo(string strGoodsID,bool blnShowStock=false)
        {
            // Produces "name model spec (code)", leaving out an empty model or spec, for example
            // "Cola 330ml (C001)". An unknown goods_id gives "".
            string strResult = "";
            string strSQL;

            try
            {
                strSQL = "SELECT goods_name,model,spec,goods_code  from goods  where goods_id=@goods_id";
                using (MySqlConnector.MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (MySqlConnector.MySqlCommand cmd = new MySqlConnector.MySqlCommand(strSQL, conn))
                    {
                        cmd.CommandTimeout = 100;
                        cmd.Parameters.AddWithValue("@goods_id", strGoodsID);
                        using (MySqlConnector.MySqlDataReader dr = await cmd.ExecuteReaderAsync())
                        {
                            if (await dr.ReadAsync())
                            {
                                strResult = dr["goods_name"].ToString();
                                // A NULL column turns into an empty string through ToString, so
                                // the length test is what leaves out NULL and blank values alike.
                                if (dr["model"] != null && dr["model"].ToString().Length > 0)
                                {
                                    strResult = strResult + " " + dr["model"].ToString();
                                }
                                if (dr["spec"] != null && dr["spec"].ToString().Length > 0)
                                {
                                    strResult = strResult + " " + dr["spec"].ToString();
                                }
                                strResult = strResult + " (" + dr["goods_code"].ToString() + ")";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            return strResult;
        }
    }

    /// <summary>
    /// One goods record with its brand, category, specs, units, prices and stock settings. Most
    /// values are held as strings and need parsing before use. IsNew defaults to false and GoodsID
    /// to null.
    /// </summary>
    internal class GoodsExcel
    {
        public bool IsNew { get; set; } = false;
        public string GoodsID { get; set; } = null;
        public string GoodsCode { get; set; }
        public string Barcode { get; set; }
        public string BrandID { get; set; }
        public string BrandName { get; set; }
        public string GoodsName { get; set; }
        public string CategoryName { get; set; }
        public string Model { get; set; }
        public string Spec { get; set; }
        public string IsMultiSpec { get; set; }
        public int SpecTypeID1 { get; set; }
        public string SpecID1 { get; set; }
        public string SpecName1 { get; set; }
        public int SpecTypeID2 { get; set; }
        public string SpecID2 { get; set; }
        public string SpecName2 { get; set; }
        public int SpecTypeID3 { get; set; }
        public string SpecID3 { get; set; }
        public string SpecName3 { get; set; }
        public string GroupID { get; set; }
        public string ProductionPlace { get; set; }
        public string Grade { get; set; }
        public string Other { get; set; }
        public string Remark { get; set; }
        public string SupplierName { get; set; }
        public string UDF1 { get; set; }
        public string UDF2 { get; set; }
        public string UDF3 { get; set; }
        public string UDF4 { get; set; }
        public string UDF5 { get; set; }
        public string SmallUnitName { get; set; }
        public string EnabledDoubleUnits { get; set; }
        public string BigUnitName { get; set; }
        public string ConversionRate { get; set; }
        public int CurrencyIDPurchase { get; set; }
        public decimal ExRate { get; set; }
        /// <summary>
        /// Prices without a suffix are per small unit; the BigUnit-suffixed group below holds the
        /// same prices per big unit.
        /// </summary>
        public string RetailPrice { get; set; }               //零售价
        public string WholesalePrice { get; set; }              //批发价
        public string PurchasingPrice { get; set; }             //进货价 
        public string CustomPrice1 { get; set; }                //客户指定价1
        public string CustomPrice2 { get; set; }                //客户指定价2
        public string CustomPrice3 { get; set; }                //客户指定价3
        public string CustomPrice4 { get; set; }                //客户指定价4
        public string CustomPrice5 { get; set; }                //客户指定价5
        public string LimitPriceSmallUnit { get; set; }         //卖价下限
        public string LimitPriceBigUnit { get; set; }           //大单位

        public string RetailPriceBigUnit { get; set; }               //零售价
        public string WholesalePriceBigUnit { get; set; }              //批发价
        public string PurchasingPriceBigUnit { get; set; }             //进货价 
        public string CustomPrice1BigUnit { get; set; }                //客户指定价1
        public string CustomPrice2BigUnit { get; set; }                //客户指定价2
        public string CustomPrice3BigUnit { get; set; }                //客户指定价3
        public string CustomPrice4BigUnit { get; set; }                //客户指定价4
        public string CustomPrice5BigUnit { get; set; }                //客户指定价5
        public string ItemDetail { get; set; }

        public int TrackInventory { get; set; }
        public string MinStock { get; set; }
        public string MaxStock { get; set; }
        public int IsEnabledInventoryAlert { get; set; }
        public int EnableBatcnNo { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until a caller assigns a collection.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<InitialData> InitialData { get; set; }
    }
}
