/*
 * Manages finished-goods other stock-out bills, and also deletes other stock-in bills. It builds
 * daily sequential bill numbers, loads bills with their pallet totals and per-line pallet details,
 * and saves new or edited bills while moving their pallets from InStore to Stockout_ing. It can
 * also delete whole bills or single lines, putting pallets back to InStore, and send a finished
 * bill back to Pending. Each write path runs inside Dao.InTransaction, and the string the lambda
 * returns becomes the method's result: null means success and text is a localized or accessor
 * message. Each header change inserts a log row whose action is insert, update or delete. When
 * MeltezaNccClient.Required is set, deleting or sending back a confirmed bill also posts a delete
 * request that carries the stored remote header key.
 */
using Apewer;
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.Source;
using Apewer.Tasks;
using One.MesGroup;
using One.MesGroup.Account;

namespace One.Wms.WhDelivery
{
    /// <summary>
    /// 【销】销售管理
    /// 成品其他出库
    /// </summary>
    public partial class WhDeliveryService : WhService
    {
        /// <summary>
        /// 删除成品其他入库
        /// </summary>
        public string WhOtherStockInDelete( string billno, User user )
        {
            WhDeliveryAccessor dao = new WhDeliveryAccessor( this.Source, this.Lang );
            // Loads the live header (_flag = 1) and its live lines by bill number. Single quotes
            // in billno are doubled so the value stays inside the SQL string literal.
            var info = dao.Query<WhOtherStockIn>( $"select * from wh_other_stockin where _flag = 1 and bill_no = '{ billno?.Replace( "'", "''" ) }'" ).ToList().FirstOrDefault();
            var detaillist = dao.Query<WhOtherStockInEntry>( $"select * from wh_other_stockin_entry where _flag = 1 and bill_no = '{ billno?.Replace( "'", "''" ) }'" ).ToList();
            foreach(WhOtherStockInEntry m in detaillist)
            {
                // Flag 2 marks a line as deleted, but only in memory. Nothing is written until the
                // Update calls inside the transaction, so a failure before that leaves the stored
                // lines untouched.
                m.Flag = 2;
            }
            //插入日志
            var log = new WhOtherStockInLog()
            {
                bill_no = info.bill_no,
                bill_type = info.bill_type,
                stock_id = info.stock_id,
                stock_id_loc_id = info.stock_id_loc_id,
                supplier_id = info.supplier_id,
                pallet_count = info.pallet_count,
                serial_count = info.serial_count,
                bill_date = info.bill_date,
                remark = info.remark,
                department_code = info.department_code,
                pick_user = info.pick_user,
                Profile = info.Profile,
                operator_code = user.Key,
                operator_name = user.Name,
                action = "delete"
            };

            // These defaults keep applyidInfo and palletList non-null for a status-1 bill, which
            // never reads them.
            WhApply applyidInfo = new WhApply();
            List<WhPackPallets> palletList = new List<WhPackPallets>();
            // A status-2 bill is tied to an apply record and its pallets. These are resolved and
            // checked before the transaction starts, so a missing link throws before anything is
            // written.
            if( info.status == 2 )
            {
                if( info.apply_id.IsNull() || info.apply_id.IsEmpty() )
                {
                    throw new Exception( OneLanguageExtensions.First( this.Lang, 320420, "其他入库单未保存apply的Key数据，请检查数据信息。" ) );
                }
                // The ?. guards a null query result. FirstOrDefault gives null when no live apply
                // row has this key, and the next check turns that into an exception.
                applyidInfo = dao.Query<WhApply>( $"select * from wh_apply where _flag = 1 and _key = '{ info.apply_id }'" )?.ToList().FirstOrDefault();
                if( applyidInfo.IsNull() )
                {
                    throw new Exception( OneLanguageExtensions.First( this.Lang, 320421, "其他入库单未查询到申请单数据数据。" ) );
                }
                // Pallets are linked to the apply record through applyKey. An empty list aborts
                // the delete with a localized exception.
                palletList = dao.Query<WhPackPallets>( $"select * from wh_pack_pallets where _flag = 1 and applyKey = '{ applyidInfo.Key }'" )?.ToList();
                if( palletList.Count() == 0 )
                {
                    throw new Exception( OneLanguageExtensions.First( this.Lang, 320422, "其他入库单未查询到托盘数据。" ) );
                }
                foreach( WhPackPallets m in palletList )
                {
                    //标记托盘数据删除
                    m.Flag = 2;
                }
            }
            // The lambda returns text only on the remote-side paths, when the remote key is
            // missing or the remote delete reports failure. Local write failures throw instead. A
            // header whose status is neither 1 nor 2 writes nothing and returns null.
            return Dao.InTransaction( () =>
            {
                // Status 1 only needs the header, lines and log; status 2 additionally removes the
                // apply record, its pallets, their modules and the ERP receipt.
                if( info.status == 1 )
                {
                    // Setting Flag 2 on the header marks it deleted. The same Update call also
                    // persists it, so the header, lines and log are written in this order for both
                    // statuses.
                    info.Flag = 2;
                    // 更新主表
                    string msg1 = dao.Update( info );
                    if( msg1.NotEmpty() ) { throw new Exception( msg1 ); }
                    // 更新明细
                    var result2 = dao.Update( detaillist );
                    if( !result2.Success ) { throw new Exception( result2.Message ); }
                    string msg3 = dao.Insert( log, true );
                    if( msg3.NotEmpty() ) { throw new Exception( msg3 ); }
                }
                else if( info.status == 2 )
                {
                    info.Flag = 2;
                    // 更新主表
                    string msg1 = dao.Update( info );
                    if( msg1.NotEmpty() ) { throw new Exception( msg1 ); }
                    // 更新明细
                    var result2 = dao.Update( detaillist );
                    if( !result2.Success ) { throw new Exception( result2.Message ); }
                    string msg3 = dao.Insert( log, true );
                    if( msg3.NotEmpty() ) { throw new Exception( msg3 ); }

                    // The apply record is flagged deleted only after the bill, its lines and the
                    // log are written. Everything keyed to this apply record then follows in the
                    // same transaction.
                    applyidInfo.Flag = 2;
                    // 更新表
                    string msg2 = dao.Update( applyidInfo );
                    if( msg2.NotEmpty() ) { throw new Exception( msg2 ); }

                    // This writes the Flag 2 values set on each pallet before the transaction.
                    var result3 = dao.Update( palletList );
                    if( !result3.Success ) { throw new Exception( result3.Message ); }
                    // 标记托盘的组件删除
                    var result4 = dao.Execute( "update wh_assembly_status set _flag = 2 where _flag = 1 and pallet_key in (select _key from wh_pack_pallets where applyKey = @apply)", new Dictionary<string, object> { { "@apply", applyidInfo.Key } } );
                    if( !result4.Success ) { throw new Exception( result4.Message ); }

                    //对接NCC
                    if( MeltezaNccClient.Required )
                    {
                        Logger.Write( "开始对接成品其他入库单删除--WMS删除" );

                        // Without a stored remote header key, the remote document cannot be
                        // addressed. The message is returned rather than thrown, after the local
                        // rows have already been written in this transaction.
                        if( info.NccCgeneralhid.IsNull() || info.NccCgeneralhid.IsEmpty() )
                        {
                            return OneLanguageExtensions.First( this.Lang, 320423, "单据{0}成品其他入库时时未存储NCC其他入库单主键，不支持删除NCC{1}其他入库单。", info.bill_no, info.NccReturnNO );
                        }

                        // Only the single header key stored on the bill is sent, so one request
                        // targets one remote document.
                        u<string[]> Json_pk_generalh = new u<string[]>( new List<string>() { info.NccCgeneralhid }.ToArray() );
                        var resuleEntity = Json.From( new MeltezaNccClient().PostJson( "/nccloud/api/ic/generalinext/operation/delete", Json_pk_generalh ) );
                        // The success field is compared as text with "true", and any other value
                        // is treated as a failed remote delete.
                        if( resuleEntity[ "success" ] != "true" )
                        {
                            string str = resuleEntity.ToString();
                            // The logged response is cut just before the errorStack member, so the
                            // log keeps the message but drops the stack. The index > 0 test leaves
                            // the text whole when the marker is absent (-1).
                            int index = str.IndexOf( "\",\"errorStack\":\"" );
                            if( index > 0 ) { str = str.Substring( 0 , index ); }
                            // The log entry records the endpoint, the request body serialized from
                            // Json_pk_generalh, and the trimmed response.
                            Logger.Write( "删除成品其他入库对接NCC--WMS删除" , "/nccloud/api/ic/generalinext/operation/delete" , $"删除成品其他入库对接NCC" , Json.From( Json_pk_generalh , false , -1 , false ).ToString() , str );
                            return OneLanguageExtensions.First( this.Lang , 320424 , "删除成品其他入库对接NCC删除单据返回错误{0}" , resuleEntity[ "message" ].ToString() );
                        }
                        Logger.Write( $"WMS单据{info.bill_no}删除NCC其他入库单{info.NccReturnNO}成功--WMS删除" );
                    }
                }
                return null;
            } );
        }

        /// <summary>
        /// Builds a bill number as the prefix CPQTRK, the year, the two-digit month, the two-digit
        /// day, then a five-digit serial for that day. The newest existing number with the same
        /// prefix comes from WhOtherStockInCreateBillNo. With no match the serial starts at 00001.
        /// </summary>
        private string WhOtherStockOutCreateBillNo()
        {
            WhDeliveryAccessor dao = new WhDeliveryAccessor( this.Source , this.Lang );
            DateTime Current = DateTime.Now;
            string Month;
            // Manual zero padding turns months 1 to 9 into 01 to 09, and the day check below does
            // the same. For month 3 and day 5 the date part ends in 0305.
            if( Current.Month < 10 )
            {
                Month = "0" + Current.Month;
            }
            else
            {
                Month = Current.Month.ToString();
            }
            string Day;
            if( Current.Day < 10 )
            {
                Day = "0" + Current.Day;
            }
            else
            {
                Day = Current.Day.ToString();
            }
            string pre_sample_no = "CPQTRK" + Current.Year.ToString() + Month + Day;
            var info = dao.WhOtherStockInCreateBillNo( pre_sample_no );
            if( info.IsNull() )
            {
                return pre_sample_no + "00001";
            }
            else
            {
                // The serial is the last five characters of the newest number plus one. If it ends
                // in 00041, Substring gives 00041, Convert gives 41, and 42 is formatted back as
                // 00042. A serial past 99999 would format to six digits.
                var lastSerialInt = Convert.ToInt32( info.bill_no.Substring( info.bill_no.Length - 5 , 5 ) ) + 1;
                var lastSerial = string.Format( "{0:d5}" , lastSerialInt );
                return pre_sample_no + lastSerial;
            }
        }

        public WhOtherStockOut getWhOtherStockOutInfo( string key )
        {
            WhDeliveryAccessor conn = new WhDeliveryAccessor( this.Source , this.Lang );
            // Only a live bill (Flags.Normal) is loaded.
            WhOtherStockOut info = conn.Get<WhOtherStockOut>( key , (long)Flags.Normal );
            // Quantity rows are requested for this bill's key. The first row supplies the pallet
            // and serial counts; with no row, both counts are zeroed and final_grade is cleared.
            var slist = conn.getWhOtherStockOutQty( info.Key );

            if( slist.Count() > 0 )
            {
                info.pallet_count = slist[ 0 ].pallet_qty;
                info.serial_count = slist[ 0 ].serial_qty;
            }
            else
            {
                info.pallet_count = 0;
                info.serial_count = 0;
                info.final_grade = "";
            }

            // Lines are read by the bill key, and each one is filled from its live pallet record.
            // That costs one pallet lookup per line plus up to two stock-in type checks.
            var entrylist = conn.getWhOtherStockOutEntrys( key );
            foreach( var m in entrylist )
            {
                var pinfo = conn.Get<WhPackPallets>( m.pallet_key , (long)Flags.Normal );
                m.pack_date = pinfo.pack_date;
                m.power_grade = pinfo.power_grade.ToString();
                m.current_grade = pinfo.current_grade;
                m.workorder = pinfo.workorder;
                m.sale_order = pinfo.ord_code;
                m.StockName = pinfo.warehouse_name;
                m.LocationName = pinfo.location_name;
                m.final_grade = pinfo.final_grade;
                // The pallet quantity is cast to long to match the line's field.
                m.pallet_qty = (long)pinfo.pallet_qty;
                // The type starts as the ordinary label. It is replaced when hasWyApplyStockin
                // matches, or else when hasMoveStockin matches. The first check wins, so a pallet
                // matching both shows the hasWyApplyStockin label.
                m.Type = "普通入库";
                if( conn.hasWyApplyStockin( pinfo.Key , pinfo.pallet_nbr ) )
                {
                    m.Type = "委外入库";
                }
                else if( conn.hasMoveStockin( pinfo.Key , pinfo.pallet_nbr ) )
                {
                    m.Type = "跨区域移库入库";
                }
            }
            // The filled lines replace the bill's entry collection before it is returned.
            info.entry = entrylist;
            return info;
        }

        public List<WhOtherStockOut> getWhOtherStockOutList( string type , string search , string profile )
        {
            WhDeliveryAccessor conn = new WhDeliveryAccessor( this.Source , this.Lang );
            // The type, search and profile filters are passed straight to the accessor's list
            // query.
            var list = conn.getWhOtherStockOutList( type , search , profile );

            // All live option rows are loaded once and matched in memory for every bill in the
            // list.
            List<ROptions> dics = conn.Query<ROptions>( (long)Flags.Normal ).ToList();

            // Quantities are fetched once with an empty key, then each bill picks its own rows by
            // comparing _key with its Key. Bills with no row keep the counts the list query gave
            // them.
            var records = conn.getWhOtherStockOutQty( "" );
            foreach( var m in list )
            {
                var qty = records.FindAll( x => x._key == m.Key );
                if( qty.Count() > 0 )
                {
                    m.pallet_count = qty[ 0 ].pallet_qty;
                    m.serial_count = qty[ 0 ].serial_qty;
                    m.final_grade = qty[ 0 ].final_grade;
                    m.materialCode = qty[ 0 ].materialCode;
                }
                // A bill_type may equal an option's Key, Code or Remark. The first match's Remark
                // becomes the description, so a bill storing either the option key or its code
                // shows the same text. No match gives an empty description.
                var dicitem = dics.FindAll( x => x.Key == m.bill_type || x.Code == m.bill_type || x.Remark == m.bill_type );
                if( dicitem.Count > 0 )
                {
                    m.bill_type_desc = dicitem[ 0 ].Remark;
                }
                else
                {
                    m.bill_type_desc = "";
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the same date-and-serial scheme as the stock-in number builder, but with prefix
        /// CPQTCK and the stock-out lookup. WhOtherStockOutSave calls this one for new bills.
        /// </summary>
        private string WhOtherStockOuCreateBillNo()
        {
            WhDeliveryAccessor dao = new WhDeliveryAccessor( this.Source , this.Lang );
            DateTime Current = DateTime.Now;
            string Month;
            if( Current.Month < 10 )
            {
                Month = "0" + Current.Month;
            }
            else
            {
                Month = Current.Month.ToString();
            }
            string Day;
            if( Current.Day < 10 )
            {
                Day = "0" + Current.Day;
            }
            else
            {
                Day = Current.Day.ToString();
            }
            string pre_sample_no = "CPQTCK" + Current.Year.ToString() + Month + Day;
            var info = dao.WhOtherStockOutCreateBillNo( pre_sample_no );
            if( info.IsNull() )
            {
                return pre_sample_no + "00001";
            }
            else
            {
                // The serial is worked out the same way: a newest number ending 00009 yields
                // 00010.
                var lastSerialInt = Convert.ToInt32( info.bill_no.Substring( info.bill_no.Length - 5 , 5 ) ) + 1;
                var lastSerial = string.Format( "{0:d5}" , lastSerialInt );
                return pre_sample_no + lastSerial;
            }
        }

        public string WhOtherStockOutSave( WhOtherStockOut model , User user , string profile , out string key )
        {
            // key is set to empty first, so on every early return the caller receives an empty
            // key.
            key = "";
            WhDeliveryAccessor accessor = new WhDeliveryAccessor( this.Source , this.Lang );

            // The check uses the status sent in the model, not a reread of the stored bill, and
            // runs before any database work.
            if( model.status == 2 )
            {
                return OneLanguageExtensions.First( this.Lang , 320440 , "该单据已确认出库，无法修改" );
            }
            // billkey is set inside the transaction lambda and copied to the out parameter only
            // after the lambda reports success.
            string billkey = "";
            var ret = Dao.InTransaction( () =>
            {
                // An empty Key creates a new bill. Otherwise the stored header is updated and any
                // pallets not yet on the bill are appended.
                if( model.Key.IsEmpty() ) // 空 Key， 新增记录。
                {
                    // 添加
                    WhOtherStockOut info = new WhOtherStockOut()
                    {
                        bill_no = this.WhOtherStockOuCreateBillNo() ,
                        bill_type = model.bill_type,
                        stock_id = model.stock_id,
                        bill_date = model.bill_date,
                        remark = model.remark,
                        researchProject = model.researchProject,
                        Flag = 1,
                        department_code = model.department_code,
                        pick_user = model.pick_user,
                        Profile = profile,
                        status = (int)OtherStockOut.status.Pending,
                        operator_code = user.Key,
                        operator_name = user.Name
                    };

                    // Insert reports failure as non-empty text. After it returns, info.Key is read
                    // and used as each line's parent_key.
                    string msg1 = accessor.Insert( info , true );
                    if( msg1.NotEmpty() )
                    {
                        return msg1;
                    }
                    else
                    {
                        billkey = info.Key;
                    }
                    //插入明细数据
                    foreach( var m in model.entry )
                    {
                        // Each pallet is reread inside the transaction. If a pallet has left
                        // InStore since it was chosen, the save stops with that pallet's number in
                        // the message.
                        var palletInfo = Dao.Get<WhPackPallets>( m.pallet_key , (long)Flags.Normal );
                        if( palletInfo.status != (long)InventoryPalletStatus.InStore )
                        {
                            return OneLanguageExtensions.First( this.Lang , 320441 , "托盘【{0}】已不在库内" , palletInfo.pallet_nbr );
                        }
                        var wentryinfo = new WhOtherStockOutEntry()
                        {
                            Flag = 1,
                            parent_key = info.Key,
                            pallet_key = m.pallet_key,
                            pallet_nbr = m.pallet_nbr,
                            benefitDept = m.benefitDept,
                            benefitPsn = m.benefitPsn,
                            Profile = profile
                        };
                        // Each line copies the pallet key and number plus the benefit department
                        // and person from the incoming entry.
                        string msg3 = accessor.Insert( wentryinfo , true );
                        if( msg3.NotEmpty() ) { return msg3; }

                        //修改托盘状态为出库中
                        var msg4 = accessor.SetColumn<WhPackPallets>( "status" , m.pallet_key , (long)InventoryPalletStatus.Stockout_ing );
                        if( msg4.NotEmpty() ) { return OneLanguageExtensions.First( this.Lang , 320442 , "托盘修改状态失败" ); }

                        //记录托盘时间轴
                        this.Log( "pallet" , "托盘成品其他出库" , m.pallet_nbr , m.pallet_key , (long)InventoryPalletStatus.Stockout_ing , "WhOtherStockOutSave" , user.Key );
                    }
                    //插入日志
                    var log = new WhOtherStockOutLog()
                    {
                        bill_no = info.bill_no ,
                        bill_type = info.bill_type ,
                        stock_id = info.stock_id ,
                        bill_date = info.bill_date ,
                        remark = info.remark ,
                        researchProject = info.researchProject ,
                        Profile = info.Profile ,
                        department_code = info.department_code ,
                        pick_user = info.pick_user ,
                        status = info.status ,
                        operator_code = user.Key ,
                        operator_name = user.Name ,
                        action = "insert"
                    };
                    // The log copies the header as inserted, including its Pending status, with
                    // the action insert.
                    string msg5 = accessor.Insert( log , true );
                    if( msg5.NotEmpty() ) { return msg5; }
                    return null;
                }
                else
                {
                    billkey = model.Key;
                    // 更新
                    var mentryinfo = accessor.Get<WhOtherStockOut>( model.Key );
                    // Only the date, type, project, remark, picker and department come from the
                    // model. stock_id, status and bill_no keep their stored values.
                    mentryinfo.bill_date = model.bill_date;
                    mentryinfo.bill_type = model.bill_type;
                    mentryinfo.researchProject = model.researchProject;
                    mentryinfo.remark = model.remark;
                    mentryinfo.pick_user = model.pick_user;
                    mentryinfo.department_code = model.department_code;
                    string msg1 = this.Update( mentryinfo , true );
                    if( msg1.NotEmpty() ) { return msg1; }
                    var entrylist = model.entry;
                    //查询单据明细表
                    var bill_pallets = accessor.getWhOtherStockOutEntrys( model.Key ).Select( x => x.pallet_key ).Distinct().ToList();
                    foreach( var entry in entrylist )
                    {
                        if( bill_pallets.IndexOf( entry.pallet_key ) < 0 )
                        {
                            // New pallets on an edited bill go through the same InStore check as
                            // on a new bill.
                            var palletInfo = Dao.Get<WhPackPallets>( entry.pallet_key , (long)Flags.Normal );
                            if( palletInfo.status != (long)InventoryPalletStatus.InStore )
                            {
                                return OneLanguageExtensions.First( this.Lang , 320441 , "托盘【{0}】已不在库内" , palletInfo.pallet_nbr );
                            }
                            var addentryinfo = new WhOtherStockOutEntry()
                            {
                                Flag = 1,
                                parent_key = model.Key,
                                pallet_key = entry.pallet_key,
                                pallet_nbr = entry.pallet_nbr,
                                Profile = profile
                            };
                            string msg2 = accessor.Insert( addentryinfo , true );
                            if( msg2.NotEmpty() ) { return msg2; }
                            //修改托盘状态为出库中
                            var msg3 = accessor.SetColumn<WhPackPallets>( "status" , entry.pallet_key , (long)InventoryPalletStatus.Stockout_ing );
                            if( msg3.NotEmpty() ) { return OneLanguageExtensions.First( this.Lang , 320442 , "托盘修改状态失败" ); }

                            //记录托盘时间轴
                            this.Log( "pallet" , "托盘成品其他出库" , entry.pallet_nbr , entry.pallet_key , (long)InventoryPalletStatus.Stockout_ing , "WhOtherStockOutSave" , user.Key );
                        }
                        else
                        {
                            // An existing line is reread by entry.Key, so the client must send the
                            // line's key together with its pallet key.
                            var mentry = Dao.Get<WhOtherStockOutEntry>( entry.Key );
                            mentry.benefitDept = entry.benefitDept;
                            mentry.benefitPsn = entry.benefitPsn;
                            if( Dao.Update( mentry ).NotEmpty() ) return OneLanguageExtensions.First( this.Lang , 320443 , "保存单据行失败" );
                        }
                    }
                    //插入日志
                    var log = new WhOtherStockOutLog()
                    {
                        bill_no = mentryinfo.bill_no ,
                        bill_type = mentryinfo.bill_type ,
                        stock_id = mentryinfo.stock_id ,
                        bill_date = mentryinfo.bill_date ,
                        remark = mentryinfo.remark ,
                        researchProject = mentryinfo.researchProject ,
                        Profile = mentryinfo.Profile ,
                        department_code = mentryinfo.department_code ,
                        pick_user = mentryinfo.pick_user ,
                        status = mentryinfo.status ,
                        operator_code = user.Key ,
                        operator_name = user.Name ,
                        action = "update"
                    };
                    // The update log takes its values from the stored header after the edit,
                    // including its unchanged status.
                    string msg5 = accessor.Insert( log , true );
                    if( msg5.NotEmpty() ) { return msg5; }
                    return null;
                }
            } );

            // ret holds the first failure message from the lambda. In that case the message is
            // returned and key stays empty.
            if( ret.NotEmpty() )
            {
                return ret;
            }
            key = billkey;
            return null;
        }

        public string WhOtherStockOutDelete( string billkey , User user )
        {
            var accessor = new WhDeliveryAccessor( this.Source , this.Lang );
            // The header is read by key without a flag filter, so its bill_no and status are
            // available for the log and the remote step.
            var info = accessor.Get<WhOtherStockOut>( billkey );
            // Only the newest live confirm log is used, because it carries the remote header key
            // and number recorded when the bill was confirmed.
            var Loglist = accessor.Query<WhOtherStockOutLog>( $"select * from wh_other_stockout_log where bill_no = '{ info.bill_no }' and action = 'confirm' and _flag = 1 order by _created desc" ).ToList();
            WhOtherStockOutLog realInfo = Loglist.FirstOrDefault();

            return Dao.InTransaction( () =>
            {
                // Every line is deleted and its pallet set back to InStore before the header is
                // removed. A failure on any line stops the loop with a localized message.
                var pallets = accessor.getWhOtherStockOutEntrys( billkey );
                foreach( var m in pallets )
                {
                    if( accessor.Delete<WhOtherStockOutEntry>( m.Key ).NotEmpty() )
                    {
                        return OneLanguageExtensions.First( this.Lang , 320617 , "删除失败" );
                    }
                    // The pallet goes back to InStore whatever status the bill had.
                    if( accessor.SetColumn<WhPackPallets>( "status" , m.pallet_key , (long)InventoryPalletStatus.InStore ).NotEmpty() )
                    {
                        return OneLanguageExtensions.First( this.Lang , 320445 , "托盘退回失败" );
                    }
                }
                // The header is deleted with the same accessor call used for its lines.
                if( accessor.Delete<WhOtherStockOut>( billkey ).NotEmpty() )
                {
                    return OneLanguageExtensions.First( this.Lang , 320617 , "删除失败" );
                }
                //插入日志
                var log = new WhOtherStockOutLog()
                {
                    bill_no = info.bill_no,
                    bill_type = info.bill_type,
                    stock_id = info.stock_id,
                    bill_date = info.bill_date,
                    remark = info.remark,
                    researchProject = info.researchProject,
                    Profile = info.Profile,
                    department_code = info.department_code,
                    pick_user = info.pick_user,
                    status = info.status,
                    operator_code = user.Key,
                    operator_name = user.Name,
                    action = "delete"
                };
                // The delete log keeps the status the bill had at deletion. That status also
                // decides whether the remote step below runs.
                string msg5 = accessor.Insert( log , true );
                if( msg5.NotEmpty() )
                {
                    return msg5;
                }
                //对接NCC
                Logger.Write( "开始对接成品其他出库单删除--WMS删除" );

                // Only a finished bill has an ERP issue to cancel: a pending one was never
                // confirmed (realInfo, the newest confirm log, is null) or was sent back.
                if( MeltezaNccClient.Required && info.status == ( int )OtherStockOut.status.Finish )
                {
                    // The remote key is taken from the confirm log, not from the header.
                    if( realInfo.NccCgeneralhid.IsNull() || realInfo.NccCgeneralhid.IsEmpty() )
                    {
                        return OneLanguageExtensions.First( this.Lang , 320618 , "单据{0}成品其他出库时未存储NCC其他出库单主键，不支持删除NCC{1}其他出库单。" , info.bill_no , realInfo.NccReturnNO );
                    }

                    u<string[]> Json_pk_generalh = new u<string[]>( new List<string>() { realInfo.NccCgeneralhid }.ToArray() );
                    // The stock-out delete endpoint receives the same one-key body shape as the
                    // stock-in delete.
                    var resuleEntity = Json.From( new MeltezaNccClient().PostJson( "/nccloud/api/ic/generaloutext/operation/delete" , Json_pk_generalh ) );
                    if( resuleEntity[ "success" ] != "true" )
                    {
                        string str = resuleEntity.ToString();
                        // The response is trimmed before the errorStack member in the same way as
                        // in the stock-in delete.
                        int index = str.IndexOf( "\",\"errorStack\":\"" );
                        if( index > 0 ) { str = str.Substring( 0 , index ); }
                        Logger.Write( "删除成品其他出库对接NCC--WMS删除" , "/nccloud/api/ic/generaloutext/operation/delete" , $"删除成品其他出库对接NCC" , Json.From( Json_pk_generalh , false , -1 , false ).ToString() , str );
                        return OneLanguageExtensions.First( this.Lang , 320619 , "删除其他出库对接NCC删除单据返回错误{0}" , resuleEntity[ "message" ].ToString() );
                    }
                    // This success line is written only when the remote delete reports success.
                    Logger.Write( $"MES单据{info.bill_no}删除NCC其他入库单{realInfo.NccReturnNO}成功--WMS删除" );
                }
                return null;
            } );
        }

        public string SendBackWhOtherStockOut( string key , User owner )
        {
            var conn = new WhDeliveryAccessor( this.Source , this.Lang );
            // Only a live bill is loaded. A missing bill and a bill that is not Finish are both
            // refused before any write.
            WhOtherStockOut info = conn.Get<WhOtherStockOut>( key , (long)Flags.Normal );
            if( info == null )
            {
                return OneLanguageExtensions.First( this.Lang , 320621 , "单据获取失败。" );
            }
            if( info.status != ( int )OtherStockOut.status.Finish )
            {
                return OneLanguageExtensions.First( this.Lang , 320622 , "当前单据状态非出库完成，无法退回。" );
            }
            // The newest live confirm log supplies the remote header key and number, as in
            // WhOtherStockOutDelete.
            var Loglist = conn.Query<WhOtherStockOutLog>( $"select * from wh_other_stockout_log where bill_no = '{ info.bill_no }' and action = 'confirm' and _flag = 1 order by _created desc" ).ToList();
            WhOtherStockOutLog realInfo = Loglist.FirstOrDefault();

            return Dao.InTransaction( () =>
            {
                // Only the header status changes back to Pending. Lines and pallet statuses are
                // not touched here, so the bill can be edited or deleted again through the other
                // methods.
                info.status = ( int )OtherStockOut.status.Pending;
                string msg = conn.Update( info );
                if( msg.NotEmpty() )
                {
                    return msg;
                }
                var log = new WhOtherStockOutLog()
                {
                    bill_no = info.bill_no ,
                    bill_type = info.bill_type ,
                    stock_id = info.stock_id ,
                    bill_date = info.bill_date ,
                    remark = info.remark ,
                    researchProject = info.researchProject ,
                    department_code = info.department_code ,
                    pick_user = info.pick_user ,
                    Profile = info.Profile ,
                    status = info.status ,
                    operator_code = owner.Key ,
                    operator_name = owner.Name ,
                    action = "update"
                };
                // The log records the action update with the new Pending status.
                string msg1 = conn.Insert( log , true );
                if( msg1.NotEmpty() )
                {
                    return msg1;
                }
                //对接NCC
                Logger.Write( "开始对接成品其他出库单删除--WMS退回" );
                // Unlike the delete path, this step does not also test the bill status, because
                // the bill was already checked to be Finish before the transaction.
                if( MeltezaNccClient.Required )
                {
                    if( realInfo.NccCgeneralhid.IsNull() || realInfo.NccCgeneralhid.IsEmpty() )
                    {
                        return OneLanguageExtensions.First( this.Lang, 320618, "单据{0}成品其他出库时未存储NCC其他出库单主键，不支持删除NCC{1}其他出库单。", info.bill_no , realInfo.NccReturnNO );
                    }

                    u<string[]> Json_pk_generalh = new u<string[]>( new List<string>() { realInfo.NccCgeneralhid }.ToArray() );
                    // The same remote delete endpoint is used as in WhOtherStockOutDelete, but
                    // failures return their own localized message.
                    var resuleEntity = Json.From( new MeltezaNccClient().PostJson( "/nccloud/api/ic/generaloutext/operation/delete" , Json_pk_generalh ) );
                    if( resuleEntity[ "success" ] != "true" )
                    {
                        string str = resuleEntity.ToString();
                        int index = str.IndexOf( "\",\"errorStack\":\"" );
                        if( index > 0 ) { str = str.Substring( 0 , index ); }
                        Logger.Write( "删除成品其他出库对接NCC--WMS退回" , "/nccloud/api/ic/generaloutext/operation/delete" , $"删除成品其他出库对接NCC" , Json.From( Json_pk_generalh , false , -1 , false ).ToString() , str );
                        return OneLanguageExtensions.First( this.Lang , 320623 , "退回其他出库对接NCC删除单据返回错误{0}" , resuleEntity[ "message" ].ToString() );
                    }
                    Logger.Write( $"MES单据{info.bill_no}删除NCC其他入库单{realInfo.NccReturnNO}成功--WMS删除" );
                }

                return null;
            } );
        }

        public List<WhPackPallets> getPalletsByStock( string stockid , string locationid )
        {
            var accessor = new WhDeliveryAccessor( this.Source , this.Lang );
            // Lists live pallets whose status column is 2, optionally narrowed by warehouse and
            // location. An empty or null filter is left out entirely rather than matching empty
            // columns.
            string sql = $"select * from wh_pack_pallets where _flag = 1 and status = 2";
            if( stockid.NotEmpty() )
            {
                // Single quotes in each filter value are doubled to keep it inside the SQL
                // literal.
                sql = sql + $" and warehouse_key = '{ stockid?.Replace( "'", "''" ) }'";
            }
            if( locationid.NotEmpty() )
            {
                sql = sql + $" and location_key = '{ locationid?.Replace( "'", "''" ) }'";
            }
            return accessor.Query<WhPackPallets>( sql ).ToList();
        }
        public string WhOtherStockOutEntryDelete( string entrykey , User user )
        {
            var accessor = new WhDeliveryAccessor( this.Source , this.Lang );
            var detail = accessor.Get<WhOtherStockOutEntry>( entrykey );

            // The parent bill's stored status is checked, and only Finish blocks the delete. Lines
            // of a Pending bill can be removed freely.
            if( accessor.Get<WhOtherStockOut>( detail.parent_key ).status == ( int )OtherStockOut.status.Finish )
            {
                return OneLanguageExtensions.First( this.Lang , 320444 , "单据已确认出库，不能删除内容" );
            }
            return Dao.InTransaction( () =>
            {
                // Delete returns empty text on success. Only then is the pallet set back to
                // InStore and a return entry added to its timeline.
                var substring = accessor.Delete<WhOtherStockOutEntry>( entrykey );
                if( substring.IsEmpty() )
                {
                    // 修改托盘状态为在库
                    if( accessor.SetColumn<WhPackPallets>( "status" , detail.pallet_key , (long)InventoryPalletStatus.InStore ).NotEmpty() )
                    {
                        return OneLanguageExtensions.First( this.Lang , 320445 , "托盘退回失败" );
                    }
                    this.Log( "pallet" , "托盘成品其他出库退回" , detail.pallet_nbr , detail.pallet_key , (long)InventoryPalletStatus.InStore , "WhOtherStockOutEntryDelete" , user.Key );
                }
                // On success this is the empty Delete result; otherwise it is the accessor's
                // message. Both are passed back as the method's result.
                return substring;
            } );
        }
    }

}
