/*
 * Removes business records from a MySQL database through MySqlUtil, one public static method per
 * kind of record. It also offers one read-only check, SpecTypeIsUsed, and a private helper,
 * BuildInList, that turns comma-separated id strings into numbered parameters for IN clauses.
 * Methods that touch several tables open a connection, start a transaction and issue their
 * statements in a fixed order inside it, usually child rows before parent rows. Some then call a
 * follow-up update in CostClass, SalesClass, PurchaseClass, PurchaseToSOClass or sysFun, and
 * commit only if it reports success; otherwise they roll back and return false. Any exception
 * raised inside a transaction rolls it back and is rethrown. Many statements are limited to the
 * owner held in gVar.gstrOwnerID, and single-table deletes such as DeleteRole run without a
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MySqlConnector;

namespace seltalor.Util
{
    /// <summary>
    /// Stateless static container with no fields, so its methods can be called in any order. Those
    /// that filter by owner read gVar.gstrOwnerID at call time, so it must already hold the current
    /// owner.
    /// </summary>
    class DeleteClass
    {
        /// <summary>
        /// Returns true if at least one goods row names the given spec type in spec_type_id_1,
        /// spec_type_id_2 or spec_type_id_3. It only reads and opens no transaction of its own.
        /// DeleteSpecType does not call it, so a caller that wants to keep a spec type that is
        /// still in use must check here first.
        /// </summary>
        public static async Task<bool> SpecTypeIsUsed(string strSpecType)
        {
            bool success = false;
            string strSpecTypeCondition = null;

            try 
            {
                // One named parameter serves all three comparisons, so the value is bound once.
                // The selected columns do not matter, because only the existence of a matching row
                // is asked for.
                strSpecTypeCondition = "select * from goods where spec_type_id_1=@specType or spec_type_id_2=@specType or spec_type_id_3=@specType";
                success = await MySqlUtil.ExistsAsync(strSpecTypeCondition, null, null, new MySqlParameter("@specType", strSpecType));
            }
            catch (Exception)
            {
                
                // A bare throw rethrows with the original stack trace, so callers see the database
                // exception unchanged.
                throw;
            }
            return success;
        }

        /// <summary>
        /// Removes a spec type and all its goods_spec rows in one transaction. It returns true once
        /// both deletes commit. Any error rolls back and is rethrown, so in practice the result is
        /// true or an exception, never false.
        /// </summary>
        public static async Task<bool> DeleteSpecType(string strSpecType)
        {
            bool success = false;
            try
            {
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Row counts are not checked, so an id that matches nothing still
                            // commits and yields true.
                            string strSql = "delete from  goods_spec_type where spec_type_id=@specType";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@specType", strSpecType)
                            });

                            // goods_spec rows are tied to the type by the same spec_type_id, so
                            // both statements share one parameter value. Running them in one
                            // transaction keeps a reader from seeing the type gone while its spec
                            // rows remain, or the reverse.
                            strSql = "delete from goods_spec where spec_type_id=@specType";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@specType", strSpecType)
                            });

                            await tran.CommitAsync();
                            success = true;
                        }
                        catch (Exception)
                        {
                            // Rolling back here discards whichever of the two deletes already ran,
                            // before the error is passed on.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return success;
        }

        public static async Task<bool> DeleteGoods(string strAllGoodsIDs)
        {
            bool success = false;
            string sqlBath = "";
            try
            {
                // Null or empty input returns false before any connection is opened.
                if (string.IsNullOrEmpty(strAllGoodsIDs))
                {
                    return false;
                }

                var batchParameters = new List<MySqlParameter>();
                // batchParameters is shared by every statement of the batch and by the group
                // lookup, so parameter names must stay unique across it. BuildInList ensures this
                // by numbering from the list's current count.
                string goodsIn = BuildInList(strAllGoodsIDs, "@goodsId", batchParameters);
                // Input made only of commas and spaces, e.g. ", ,", yields no parameters and an
                // empty list. Returning here avoids building an "in ()" clause.
                if (goodsIn.Length == 0)
                {
                    return false;
                }

                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Statements are only appended to sqlBath here; nothing is deleted
                            // until the single execute call further down. This is why the group
                            // lookup below still sees the goods rows.
                            sqlBath = sqlBath + "delete from  goods_initial where goods_id in (" + goodsIn + ");";

                            // Collects the distinct group_id values of the selected goods as one
                            // comma-joined string, read inside the transaction. It is bound with
                            // only the goods parameters added so far, and the result goes through
                            // gFun.RemoveExtraChar with a comma before use.
                            string strAllGroupID = gFun.RemoveExtraChar(await MySqlUtil.GetSingleValueAsync(
                                " SELECT GROUP_CONCAT(distinct group_id SEPARATOR ',')  from goods " +
                                " where goods_id in (" + goodsIn + ")", tran, parameters: batchParameters.ToArray()), ",");
                            // Goods with no group, or a lookup that yields null or an empty
                            // string, skip the goods_group delete.
                            if (strAllGroupID != null && strAllGroupID.Length > 0)
                            {
                                // Group parameters are appended after the goods ones, so numbering
                                // continues. With three goods ids already in the list, groups
                                // "3,8" become @groupId3 and @groupId4, and no name clashes with
                                // an @goodsId name.
                                string groupIn = BuildInList(strAllGroupID, "@groupId", batchParameters);
                                if (groupIn.Length > 0)
                                {
                                    sqlBath = sqlBath + "delete from  goods_group where group_id in (" + groupIn + ");";
                                }
                            }
                                
                            // Tables keyed by goods_id come first in the batch, and goods_detail
                            // and goods come last, so the goods rows themselves are removed after
                            // the rows that refer to them.
                            sqlBath = sqlBath + "delete from po_detail where goods_id in (" + goodsIn + ");";
                            sqlBath = sqlBath + "delete from so_detail where goods_id in (" + goodsIn + ");";
                            sqlBath = sqlBath + "delete from stock_io where goods_id in (" + goodsIn + ");";
                            sqlBath = sqlBath + "delete from goods_inventory_alert where goods_id in (" + goodsIn + ");";
                            sqlBath = sqlBath + "delete from  goods_batch_no where goods_id in (" + goodsIn + ");";

                            sqlBath = sqlBath + "delete from goods_pic where goods_id in (" + goodsIn + ");";

                            sqlBath = sqlBath + "delete from  goods_detail where goods_id in (" + goodsIn + ");";
                            sqlBath = sqlBath + "delete from  goods where goods_id in (" + goodsIn + ");";

                            // Asks, inside the same transaction and before the batch runs, whether
                            // the current owner has any goods row. Only when none exists are this
                            // year's voucher_no_counter and voucher_no rows for the owner added to
                            // the batch.
                            if (!await MySqlUtil.ExistsAsync("SELECT 1 FROM goods where owner_id=@ownerId LIMIT 1", tran, null, new MySqlParameter("@ownerId", gVar.gstrOwnerID)))
                            {
                                // YEAR(CURDATE()) is evaluated by the server, so "this year"
                                // follows the database clock, not the client's.
                                sqlBath = sqlBath + "delete from voucher_no_counter where owner_id=@ownerId and year_of_voucher=YEAR(CURDATE());";
                                sqlBath = sqlBath + "delete from voucher_no where owner_id=@ownerId and year_of_voucher=YEAR(CURDATE());";
                            }

                            if (sqlBath.Length > 0)
                            {
                                // @ownerId is added to the batch parameters whether or not the
                                // voucher statements were appended. It is a separate object from
                                // the one used in the existence check above.
                                batchParameters.Add(new MySqlParameter("@ownerId", gVar.gstrOwnerID));
                                // success depends on the affected-row count returned by the helper
                                // being above zero. If no selected id matched anything, the
                                // transaction is rolled back and false is returned rather than an
                                // exception.
                                if (await MySqlUtil.ExecuteNonQueryAsync(sqlBath, tran, parameters: batchParameters.ToArray()) > 0)
                                {
                                    success = true;
                                }
                            }

                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                            
                        }
                        catch (Exception)
                        {
                            // Any failure, including one from the group lookup or the existence
                            // check, rolls back before rethrowing, so no partial batch remains.
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                
                throw;
            }

            return success;
        }

        private static string BuildInList(string strIds, string namePrefix, List<MySqlParameter> parameters)
        {
            var names = new List<string>();
            foreach (string part in strIds.Split(','))
            {
                string value = part.Trim();
                // Skipping empty parts means doubled or trailing commas, as in "1,,2,", produce no
                // empty-string parameter.
                if (value.Length == 0)
                {
                    continue;
                }
                // The suffix is the shared list's count, not a per-call index, so names stay
                // unique when several calls feed the same list, whatever their prefixes.
                string name = namePrefix + parameters.Count;
                parameters.Add(new MySqlParameter(name, value));
                names.Add(name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Deletes the sb row for sbid together with its stock_io and money_io rows, any receipts
        /// tied to it, and their money_io and link rows. It then runs two follow-up updates:
        /// SalesClass.UpdateSalesShippedQtyMultipleSO when soid applies, and
        /// CostClass.UpdateFlagWhenDeleteVoucher for voucherDate. Everything shares one
        /// transaction, which commits only if both follow-ups succeed; otherwise it rolls back and
        /// returns false.
        /// </summary>
        public static async Task<bool> DeleteInvoice(string sbid, string voucherDate, int voucherTypeID, int isFromMultipleSO, string soid=null)
        {
            bool success = false;

            try
            {
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // The sb row is deleted by sbid alone. The later stock_io and money_io
                            // deletes also match voucherTypeID and the current owner.
                            string strSql = "delete from sb where sbid=@sbid";

                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@sbid", sbid)
                            });

                            // Matching voucher_type_id as well as voucher_id keeps rows from other
                            // voucher kinds that happen to share the same numeric id.
                            strSql = @"delete from stock_io 
                                where voucher_id=@sbid 
                                and voucher_type_id=@type 
                                and owner_id=@ownerId";

                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@sbid", sbid),
                                new MySqlParameter("@type", voucherTypeID),
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            });

                            strSql = @"delete from money_io 
                                where voucher_type_id=@type 
                                and voucher_id=@sbid 
                                and owner_id=@ownerId";

                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@type", voucherTypeID),
                                new MySqlParameter("@sbid", sbid),
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                            });

                            // The receipt ids are fetched inside the transaction as one string
                            // that is pasted directly into the IN lists below. A null or empty
                            // result skips all three receipt-related deletes.
                            string strAllRpid = await sysFun.GetAllRPIDForSB(tran, sbid);
                            if (strAllRpid != null && strAllRpid.Length > 0)
                            {
                                strSql = "delete from receipt where receipt_id in (" + strAllRpid + ") and owner_id=@ownerId";

                                await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                    new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                });

                                // These money_io rows belong to the receipts, so they are matched
                                // with the fixed voucher type 20 instead of voucherTypeID.
                                strSql = @"delete from money_io 
                                where voucher_type_id=@type 
                                and voucher_id in (" + strAllRpid + @") 
                                and owner_id=@ownerId";

                                await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                    new MySqlParameter("@type", 20),
                                    new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                });

                                // Link rows for this sbid are removed, except those whose
                                // from_doc_type_id is 23. The name @type is reused here with a
                                // different value from the statements above, which works because
                                // each call gets its own parameter array.
                                strSql = @"delete from receive_payement_vs_invoice 
                                        where sbid=@sbid 
                                        and owner_id=@ownerId 
                                        and from_doc_type_id!=@type";

                                await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                    new MySqlParameter("@sbid", sbid),
                                    new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                    new MySqlParameter("@type", 23)
                                });
                            }

                            // Starts true, so a call without a soid passes this check and only
                            // CostClass decides the outcome.
                            bool blnShippedQtyUpdated = true;
                            if (soid != null && soid.Length > 0)
                            {
                                bool blnUpdateShippedQtyForSO = false;
                                // When isFromMultipleSO is 1, the update always runs; otherwise
                                // soid must parse to a positive int. Example: soid "12" updates
                                // and "0" skips. A non-numeric soid throws FormatException, which
                                // rolls the whole delete back.
                                if (isFromMultipleSO == 1)
                                {
                                    blnUpdateShippedQtyForSO = true;
                                }
                                else
                                {
                                    if (int.Parse(soid) > 0)
                                    {
                                        blnUpdateShippedQtyForSO = true;
                                    }
                                }

                                if (blnUpdateShippedQtyForSO)
                                {
                                    // soid is passed as given, so in the multiple-order case it is
                                    // never parsed here.
                                    if (!await SalesClass.UpdateSalesShippedQtyMultipleSO(tran, soid))
                                    {
                                        blnShippedQtyUpdated = false;
                                    }
                                }
                            }

                            // && short-circuits: if the shipped-quantity update failed, CostClass
                            // is not called and success stays false.
                            if (blnShippedQtyUpdated && await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, voucherTypeID,sbid))
                            {
                                success = true;
                            }

                            // A false result from either follow-up rolls back every delete above,
                            // so the sb record and its related rows survive intact.
                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                            
                        }
                        catch (Exception)
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }

            return success;
        }

        /// <summary>
        /// Deletes a sales order's so_detail and so rows, then any receipt linked to it through
        /// receive_payement_vs_invoice, together with that receipt's money_io and link rows. When
        /// qtnId is positive, it also sets that sq row's status_id to 0. It opens the transaction
        /// with BeginTransactionAsync and binds values as Int32. There is no false path: it commits
        /// and returns true, or rolls back and rethrows.
        /// </summary>
        public static async Task<bool> DeleteSalesOrder(string soid, int qtnId)
        {
            bool s = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = await conn.BeginTransactionAsync())
                {
                    try
                    {
                        // The linked rpid is read first, while the link row still exists; that
                        // link row is deleted later using this value.
                        string strSql = @"select rpid 
                            from receive_payement_vs_invoice 
                            where owner_id=@ownerId and soid=@soid";

                        // soid goes through int.Parse for each statement, so a non-numeric soid
                        // throws FormatException inside the try, which rolls back.
                        string rpid = await MySqlUtil.GetSingleValueAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@ownerId", MySqlDbType.Int32) { Value = gVar.gstrOwnerID },
                            new MySqlParameter("@soid", MySqlDbType.Int32) { Value = int.Parse(soid)}
                        });

                        // Detail rows go before the header row, and neither delete is filtered by
                        // owner.
                        strSql = "delete from so_detail where soid=@soid";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@soid", MySqlDbType.Int32) { Value = int.Parse(soid)}
                        });

                        strSql = "delete from so where soid=@soid";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@soid", MySqlDbType.Int32) { Value = int.Parse(soid)}
                        });

                        // With no linked receipt, only the order rows are removed; otherwise rpid
                        // must parse as an int.
                        if (!string.IsNullOrEmpty(rpid))
                        {
                            int rid = int.Parse(rpid);
                            strSql = @"delete from receipt 
                            where receipt_id=@id and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", MySqlDbType.Int32) { Value = rid},
                            new MySqlParameter("@ownerId", MySqlDbType.Int32) { Value = gVar.gstrOwnerID}
                        });

                            // The receipt's money_io rows are matched with the fixed voucher type
                            // 20.
                            strSql = @"delete from money_io 
                            where voucher_id=@id 
                            and voucher_type_id=@type 
                            and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", MySqlDbType.Int32) { Value = rid},
                            new MySqlParameter("@type", MySqlDbType.Int32) { Value = 20},
                            new MySqlParameter("@ownerId", MySqlDbType.Int32) { Value = gVar.gstrOwnerID}
                        });

                            strSql = @"delete from receive_payement_vs_invoice 
                            where rpid=@id and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", MySqlDbType.Int32) { Value = rid},
                            new MySqlParameter("@ownerId", MySqlDbType.Int32) { Value = gVar.gstrOwnerID}
                        });
                        }

                        // Only a positive qtnId touches sq. The matched row, limited to the
                        // current owner, gets status_id 0 in the same transaction as the deletes.
                        if (qtnId > 0)
                        {
                            strSql = @"update sq 
                            set status_id=@statusId 
                            where sqid=@id and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@statusId", MySqlDbType.Int32) { Value = 0},
                            new MySqlParameter("@id", MySqlDbType.Int32) { Value = qtnId},
                            new MySqlParameter("@ownerId", MySqlDbType.Int32) { Value = gVar.gstrOwnerID}
                        });
                        }

                        await tran.CommitAsync();
                        s = true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Deletes an sq row and its sq_detail rows, details first, in one transaction with no
        /// owner filter. It returns true after commit; on error it rolls back and rethrows, so
        /// false is never returned. An id that matches nothing still commits and returns true.
        /// </summary>
        public static async Task<bool> DeleteQtn(string strId)
        {
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from sq_detail where sqid=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        strSql = "delete from sq where sqid=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        await tran.CommitAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a customer_supplier row and its address and contact rows in one transaction.
        /// Child rows are matched on customer_supplier_id and the parent on row_id, so the same id
        /// value feeds both. Returns true after commit, or rethrows after a rollback.
        /// </summary>
        public static async Task<bool> DeleteSupplier(string strSupplierID)
        {
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from customer_supplier_addr where customer_supplier_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strSupplierID)
                        });

                        strSql = "delete from customer_supplier_contact where customer_supplier_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strSupplierID)
                        });

                        strSql = "delete from customer_supplier where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strSupplierID)
                        });

                        await tran.CommitAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same sequence as DeleteSupplier, plus removal of customer_exclusive_price
        /// rows keyed by customer_id before the parent row goes. The id must be the
        /// customer_supplier row_id for all four statements to line up.
        /// </summary>
        public static async Task<bool> DeleteCustomer(string strCustomerID)
        {
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from customer_supplier_addr where customer_supplier_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strCustomerID)
                        });

                        strSql = "delete from customer_supplier_contact where customer_supplier_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strCustomerID)
                        });

                        strSql = "delete from customer_exclusive_price where customer_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strCustomerID)
                        });

                        strSql = "delete from customer_supplier where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strCustomerID)
                        });

                        await tran.CommitAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a pi row with its stock_io and money_io rows, updates a source po through
        /// PurchaseClass.UpdateRecQty when strPOID is positive, and removes payments linked to the
        /// pi. CostClass.UpdateFlagWhenDeleteVoucher runs first and gates everything: if it returns
        /// false, no row is deleted and the transaction rolls back. The method commits and returns
        /// true only when both that call and the po update succeed.
        /// </summary>
        public static async Task<bool> DeletePI(string strPIID, string voucherDate, int voucherTypeID, string strPOID = null)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        // Payment ids are gathered before anything is deleted, as a comma-joined
                        // string used later in IN clauses.
                        string strAllPaymentID = await sysFun.GetAllPaymentIDForPIID(tran, strPIID);

                        if (await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, voucherTypeID,strPIID))
                        {
                            string strSql = "delete from pi where piid=@piid";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@piid", strPIID)
                            });

                            // stock_io and money_io rows are matched on the voucher id, the
                            // caller's voucherTypeID and the owner.
                            strSql = "delete from stock_io where voucher_id=@piid and voucher_type_id=@type and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@piid", strPIID),
                                new MySqlParameter("@type", voucherTypeID),
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                            });

                            strSql = "delete from money_io where voucher_id=@piid and voucher_type_id=@type and owner_id=@ownerId";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@piid", strPIID),
                                new MySqlParameter("@type", voucherTypeID),
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                            });

                            // A second money_io delete uses the fixed type 16 for the same voucher
                            // id. When voucherTypeID is itself 16, it finds nothing left to
                            // remove.
                            strSql = "delete from money_io where owner_id=@ownerId and voucher_id=@piid and voucher_type_id=@type";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                new MySqlParameter("@piid", strPIID),
                                new MySqlParameter("@type", 16)
                            });

                            //如果是从采购订单创建采购发票 则更新po detail表的已收货数量
                            if (strPOID == null || strPOID.Length <= 0 || int.Parse(strPOID) <= 0 || await PurchaseClass.UpdateRecQty(tran, strPOID))
                            {
                                // Reached only when the preceding condition holds. strPOID that is
                                // null, empty or parses to 0 or less skips
                                // PurchaseClass.UpdateRecQty; otherwise that call must return
                                // true. Example: strPOID "0" passes without the update, "7" needs
                                // UpdateRecQty to succeed, and a non-numeric value throws
                                // FormatException and rolls back.
                                if (strAllPaymentID != null && strAllPaymentID.Length > 0)
                                {
                                    strSql = "delete from payment_bill where payment_id in (" + strAllPaymentID + ") and owner_id=@ownerId";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                                    });

                                    // The payments' money_io rows are matched with the fixed
                                    // voucher type 21.
                                    strSql = "delete from money_io where voucher_type_id=@type and voucher_id in (" + strAllPaymentID + ") and owner_id=@ownerId";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@type", 21),
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                                    });

                                    // Link rows for this piid are removed, except those with
                                    // from_doc_type_id 22.
                                    strSql = "delete from make_payment_vs_receive_items where piid=@piid and owner_id=@ownerId and from_doc_type_id!=@type";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@piid", strPIID),
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                        new MySqlParameter("@type", 22)
                                    });
                                }

                                // success is set even when there were no payments to delete, so a
                                // pi without payments still commits.
                                success = true;
                            }
                        }

                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Deletes a goods_transfer row and its stock_io rows under the fixed voucher type 30, then
        /// calls CostClass.UpdateFlagWhenDeleteVoucher with the same type and voucherDate. The
        /// deletes run before that call, and a false result rolls them back and returns false.
        /// Errors roll back and are rethrown.
        /// </summary>
        public static async Task<bool> DeleteGoodsTransfer(string strId, string voucherDate)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from goods_transfer where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        strSql = "delete from stock_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 30),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        // voucherDate is used only for this call; the deletes themselves do not
                        // depend on it.
                        if (await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, 30, strId))
                        {
                            success = true;
                        }


                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Follows the DeleteGoodsTransfer pattern for a stock_count row. The fixed voucher type 31
        /// is used both for the stock_io delete and for the CostClass call, so the two must stay in
        /// step if the type changes.
        /// </summary>
        public static async Task<bool> DeleteStockCount(string strId, string voucherDate)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from stock_count where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        strSql = "delete from stock_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 31),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        // If the CostClass call throws instead of returning false, the catch below
                        // rolls back both deletes in the same way.
                        if (await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, 31, strId))
                        {
                            success = true;
                        }


                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Deletes an internal_stockin row and its stock_io rows with the fixed type 14, then lets
        /// CostClass.UpdateFlagWhenDeleteVoucher decide between commit and rollback. The header
        /// delete is not owner-filtered, but the stock_io delete is.
        /// </summary>
        public static async Task<bool> DeleteInternalStockIn(string strId, string voucherDate)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from internal_stockin where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        strSql = "delete from stock_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 14),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        if (await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, 14, strId))
                        {
                            success = true;
                        }


                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Mirrors DeleteInternalStockIn for internal_stockout, with type 15 in both the stock_io
        /// delete and the CostClass call. An id that matches no row still succeeds if the CostClass
        /// call returns true.
        /// </summary>
        public static async Task<bool> DeleteInternalStockOut(string strId, string voucherDate)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from internal_stockout where row_id=@id";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId)
                        });

                        strSql = "delete from stock_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 15),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        if (await CostClass.UpdateFlagWhenDeleteVoucher(tran, voucherDate, 15, strId))
                        {
                            success = true;
                        }


                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Deletes a po with its detail rows and one linked payment. When intIsFromSO is nonzero,
        /// it first passes colGoodsChose to PurchaseToSOClass.UpdatePurchaedQtyForSO, which must
        /// return zero or more. A negative result rolls back the already-run po_detail delete and
        /// returns false. When intIsFromSO is 0, that call is skipped. Errors roll back and are
        /// rethrown.
        /// </summary>
        public static async Task<bool> DeletePO(string strPOID, int intIsFromSO = 0, ObservableCollection<GoodsChoseClass> colGoodsChose=null)
        {
            bool success = false;
            try
            {
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                            // Only a single payment_id is read for the po. It is taken inside the
                            // transaction, before the link rows are deleted below.
                            string strPaymentID = await MySqlUtil.GetSingleValueAsync(
                            "select payment_id from make_payment_vs_receive_items " +
                            " where owner_id=@ownerId and poid=@poid"
                            , tran, parameters: new[]{
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                new MySqlParameter("@poid", strPOID)
                            });

                            // po_detail is deleted before the quantity update is tried. The po row
                            // itself is deleted only after that update passes, and a failure rolls
                            // back the detail delete too.
                            string strSql = "delete from po_detail where poid=@poid";
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@poid", strPOID)
                            });

                            if (intIsFromSO == 0 || (await PurchaseToSOClass.UpdatePurchaedQtyForSO(tran, colGoodsChose) >= 0))
                            {
                                // A po with no linked payment skips the three payment deletes. The
                                // money_io rows here use the fixed type 21.
                                if (strPaymentID != null && strPaymentID.Length > 0)
                                {
                                    strSql = "delete from money_io where voucher_id=@paymentId and voucher_type_id=@type and owner_id=@ownerId";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@paymentId", strPaymentID),
                                        new MySqlParameter("@type", 21),
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                                    });

                                    strSql = "delete from make_payment_vs_receive_items where payment_id=@paymentId and owner_id=@ownerId";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@paymentId", strPaymentID),
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                                    });

                                    strSql = "delete from payment_bill where payment_id=@paymentId and owner_id=@ownerId";
                                    await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                        new MySqlParameter("@paymentId", strPaymentID),
                                        new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                                    });
                                }
                                strSql = "delete from po where poid=@poid";
                                await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                    new MySqlParameter("@poid", strPOID)
                                });
                                success = true;
                            }

                            if (success)
                            {
                                await tran.CommitAsync();
                            }
                            else
                            {
                                await tran.RollbackAsync();
                            }
                        }
                        catch (Exception)
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return success;
        }

        /// <summary>
        /// Deletes a receipt (rpid) with its money_io and link rows. It can also set an sb row's
        /// status when picking is enabled, and it resets a so deposit when intFromDocType is 23.
        /// Finally it recalculates received amounts for the affected sb rows through
        /// sysFun.UpdateSalesAmountReceived. It commits only if that recalculation returns zero or
        /// more, or if there was nothing to recalculate; otherwise it rolls back and returns false.
        /// </summary>
        public static async Task<bool> DeleteReceivePayment(string rpid, int intFromDocType, int intFromDocID)
        {
            bool success = false;
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        // The affected sbids are gathered before any row is removed, as a
                        // comma-joined string.
                        string allSbid= await sysFun.GetAllSbidFromRpid(tran, rpid);

                        // This block reads from the receipt row, so it must run before the receipt
                        // delete below. With gVar.SysPara.EnabledPicking on, the receipt's
                        // from_doc_id for from_doc_type 3 names an sb row whose status_id is set
                        // to 1.
                        if (gVar.SysPara.EnabledPicking)
                        {
                            string strSql = "select from_doc_id from receipt where receipt_id=@rpid and owner_id= @ownerId and from_doc_type=@type";
                            string sbid = await MySqlUtil.GetSingleValueAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@rpid", rpid),
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                new MySqlParameter("@type", 3)
                            });

                            if (sbid != null && sbid.Length > 0)
                            {
                                strSql = "update sb set status_id=@statusId where  owner_id= @ownerId and sbid=@sbid";
                                await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                    new MySqlParameter("@statusId", 1),
                                    new MySqlParameter("@ownerId", gVar.gstrOwnerID),
                                    new MySqlParameter("@sbid", sbid)
                                });
                            }
                        }

                        string strSql1;
                        // Link rows go first, then the receipt's money_io rows under the fixed
                        // type 20, then the receipt itself, all filtered by owner.
                        strSql1 = "delete from receive_payement_vs_invoice where rpid=@rpid and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql1, tran, parameters: new[]{
                            new MySqlParameter("@rpid", rpid),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        strSql1 = "delete from money_io where voucher_id=@rpid and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql1, tran, parameters: new[]{
                            new MySqlParameter("@rpid", rpid),
                            new MySqlParameter("@type", 20),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        strSql1 = "delete from receipt where receipt_id=@rpid and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql1, tran, parameters: new[]{
                            new MySqlParameter("@rpid", rpid),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        if (intFromDocType == 23)
                        {
                            // intFromDocID is an int, so it is appended as digits into the SQL
                            // text. The so row is still limited to the current owner through
                            // @ownerId.
                            strSql1 = "update so set deposit=0 where owner_id=@ownerId and soid=" + intFromDocID;
                            await MySqlUtil.ExecuteNonQueryAsync(strSql1, tran, parameters: new[]{
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                            });
                        }

                        // Short-circuit: with no sbids, the recalculation is skipped and success
                        // is true. Otherwise sysFun.UpdateSalesAmountReceived(251, ...) must
                        // return zero or more, and a negative result rolls back every delete
                        // above.
                        if (allSbid == null || allSbid.Length <= 0 || await sysFun.UpdateSalesAmountReceived(251, allSbid, tran) >= 0)
                        {
                            success = true;
                        }

                        if (success)
                        {
                            await tran.CommitAsync();
                        }
                        else
                        {
                            await tran.RollbackAsync();
                        }
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Mirrors DeleteReceivePayment for payments. It removes a payment's link rows, its
        /// money_io rows under the fixed type 21 and its payment_bill row, and resets a po deposit
        /// when intFromDocType is 22. It then recalculates paid amounts for the affected pi rows
        /// through sysFun.UpdatePurchaseAmountPaid(253, ...). The piids are read first, before the
        /// link rows disappear.
        /// </summary>
        public static async Task<bool> DeleteMakePayment(string strPaymentID, int intFromDocType, int intFromDocID)
        {
            bool success = false;
                using (var conn = await MySqlUtil.GetOpenConnectionAsync())
                {
                    using (var tran = conn.BeginTransaction())
                    {
                        try
                        {
                        string allPiid = await sysFun.GetAllPiidByPaymentID(tran, strPaymentID);

                        string strSql = "delete from make_payment_vs_receive_items where payment_id=@paymentId and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@paymentId", strPaymentID),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        strSql = "delete from money_io where voucher_id=@paymentId and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@paymentId", strPaymentID),
                            new MySqlParameter("@type", 21),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        // The tab escape inside the string is plain whitespace to MySQL, so the
                        // condition still compares payment_id with @paymentId.
                        strSql = "delete from payment_bill where payment_id\t=@paymentId and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@paymentId", strPaymentID),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        if (intFromDocType == 22)
                        {
                            // As with the so deposit reset, intFromDocID is appended as a number,
                            // and the po row is limited to the current owner.
                            strSql = "update po set deposit=0 where owner_id=@ownerId and poid=" + intFromDocID;
                            await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                                new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                            });
                        }

                        // With no piids, the amount update is skipped and the delete commits.
                        // Otherwise a negative result from UpdatePurchaseAmountPaid rolls
                        // everything back and returns false.
                        if (allPiid == null || allPiid.Length <= 0 || await sysFun.UpdatePurchaseAmountPaid(253, allPiid, tran) >= 0)
                        {
                            success = true;
                        }

                            if(success)
                            {
                                await tran.CommitAsync();
                            }
                            else 
                            { 
                                await tran.RollbackAsync(); 
                            }
                            
                        }
                        catch (Exception)
                        {
                            await tran.RollbackAsync();
                            throw;
                        }
                    }
                }
            return success;
        }

        /// <summary>
        /// Deletes an expense row and its money_io rows under the fixed voucher type 24, money rows
        /// first. Both deletes are limited to the current owner and run in one transaction. Returns
        /// true after commit; errors roll back and are rethrown.
        /// </summary>
        public static async Task<bool> DeleteExpense(string strId)
        {
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from money_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 24),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        // The tab before =@id is whitespace to MySQL and does not change the
                        // match.
                        strSql = "delete from expense where expense_id\t=@id and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        await tran.CommitAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Same as DeleteExpense but for income rows, with the money_io rows matched under type 25.
        /// </summary>
        public static async Task<bool> DeleteIncome(string strId)
        {
            using (var conn = await MySqlUtil.GetOpenConnectionAsync())
            {
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        string strSql = "delete from money_io where voucher_id=@id and voucher_type_id=@type and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@type", 25),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        strSql = "delete from income where income_id\t=@id and owner_id=@ownerId";
                        await MySqlUtil.ExecuteNonQueryAsync(strSql, tran, parameters: new[]{
                            new MySqlParameter("@id", strId),
                            new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                        });

                        await tran.CommitAsync();
                        return true;
                    }
                    catch (Exception)
                    {
                        await tran.RollbackAsync();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a user row by user_id. When sysFun.IsUsingTrialSecondaryServer() is true, the
        /// row is first deleted on a connection from GetOpenConnectionAsyncPrimaryServer, then on
        /// the default connection. The two deletes share no transaction, so a failure in the second
        /// leaves the first in place. Returns true or rethrows.
        /// </summary>
        public static async Task<bool> DeleteUser(string strUserID)
        {
            try
            {
                if (sysFun.IsUsingTrialSecondaryServer())
                {
                    using (var connPrimaryServer = await MySqlUtil.GetOpenConnectionAsyncPrimaryServer())
                    {
                        // The primary-server connection is disposed by the using block right after
                        // this single statement.
                        await MySqlUtil.ExecuteNonQueryAsync(
                            "delete from user where user_id=@userId", conn: connPrimaryServer, parameters: new[]{
                                new MySqlParameter("@userId", strUserID)
                            });
                    }
                }

                await MySqlUtil.ExecuteNonQueryAsync("delete from user where user_id=@userId", parameters: new[]{
                    new MySqlParameter("@userId", strUserID)
                });
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes a role by role_id, with no owner filter and no transaction. d becomes true once
        /// the statement completes, even if no row matched. An exception propagates, and the return
        /// is never reached.
        /// </summary>
        public static async Task<bool> DeleteRole(string strRoleID)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from role where role_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strRoleID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a dept row only when both dept_id and the current owner match, so a dept of
        /// another owner with the same id is left alone. True means only that the statement ran.
        /// </summary>
        public static async Task<bool> DeleteDept(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from dept where dept_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes an employee by row_id without an owner filter. The result is true whenever the
        /// statement completes.
        /// </summary>
        public static async Task<bool> DeleteEmployee(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from employee where row_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strId)
                });
                d = true;
            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a warehouse by warehouse_id only. This method touches no other table.
        /// </summary>
        public static async Task<bool> DeleteWarehouse(string strWarehouseID)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  warehouse where warehouse_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strWarehouseID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes one settlement_account row by account_id, with no owner filter. No other table
        /// is touched.
        /// </summary>
        public static async Task<bool> DeleteSA(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  settlement_account where account_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strId)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Single owner-filtered delete from delivery_status by row_id. Returns true whenever the
        /// statement finishes without an exception.
        /// </summary>
        public static async Task<bool> DeleteDeliveryStatus(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  delivery_status where row_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Same shape as DeleteDeliveryStatus, against the delivery_way table.
        /// </summary>
        public static async Task<bool> DeleteDeliveryMethod(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  delivery_way where row_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a payment_terms row only when row_id and the current owner both match.
        /// </summary>
        public static async Task<bool> DeletePaymentTerms(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  payment_terms where row_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a unit by unit_id for the current owner only.
        /// </summary>
        public static async Task<bool> DeleteUnit(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  unit where unit_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a currency row by row_id for the current owner only.
        /// </summary>
        public static async Task<bool> DeleteCurrency(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  currency where row_id=@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes an expense_category by category_id, with no owner filter. Expense rows that use
        /// it are not touched.
        /// </summary>
        public static async Task<bool> DeleteExpenseCategory(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  expense_category where category_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strId)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Counterpart of DeleteExpenseCategory for the income_category table.
        /// </summary>
        public static async Task<bool> DeleteIncomeCategory(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from  income_category where category_id=@id", parameters: new[]{
                    new MySqlParameter("@id", strId)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }

        /// <summary>
        /// Deletes a route row by row_id and owner. Like the other single-statement deletes, it
        /// reports true without checking the affected row count.
        /// </summary>
        public static async Task<bool> DeleteRoute(string strId)
        {
            bool d = false;
            try
            {
                await MySqlUtil.ExecuteNonQueryAsync("delete from route where row_id =@id and owner_id=@ownerId", parameters: new[]{
                    new MySqlParameter("@id", strId),
                    new MySqlParameter("@ownerId", gVar.gstrOwnerID)
                });
                d = true;

            }
            catch (Exception)
            {
                throw;
            }

            return d;
        }
    }
}
