/*
 * Links the MES with the Wellalin AGV system. It posts batch, material, supplier and call-material
 * requests to the AGV host as JSON. It also writes imported sub-batches and their transport status
 * into the factory's MES database. Construction finds the factory by a fixed profile, opens that
 * factory's MES client through Poly.Service and wraps it in _accessor, which every data method
 * here uses. The three sync methods only log their request and response.
 */
using Apewer;
using Apewer.Network;
using One.MesGroup.Custom;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace One.MesGroup.Wellalin
{
    /// <summary>
    /// 消息组（Profile）
    /// </summary>
    public class Service : ServiceBase<Accessor>
    {
        /// <summary>
        /// Profile used to look up the factory; if no factory has this profile, construction
        /// throws.
        /// </summary>
        private const string Profile = "泉为";
        Poly.Service Poly;
        Apewer.Source.IDbClient MesDB;
        Poly.Factory Factory;
        Accessor _accessor;
        /// <summary>
        /// The AGV system's root, from the setting wellalin-agv-host; without it every cart-service
        /// URL built from it is a relative path.
        /// </summary>
        public readonly string AgvHost = OneProgram.Settings("wellalin-agv-host") ?? "";
        public Service() : base() => Construct();
        public Service(Apewer.Source.IDbClient source) : base(new Accessor(source)) => Construct();
        /// <summary>
        /// Releases Poly before the base. It also runs when Construct fails partway through, so
        /// Poly can still be null at that point.
        /// </summary>
        public override void Dispose()
        {
            RuntimeUtility.Dispose(Poly);
            base.Dispose();
        }

        /// <summary>
        /// The order of steps matters: Poly must exist before the factory lookup, and the factory's
        /// profile is needed to open the MES client. Any failure disposes the service and rethrows
        /// the exception.
        /// </summary>
        void Construct()
        {
            try
            {
                Poly = new Poly.Service(Source);
                Factory = Poly.GetFactoryByProfile(Profile);
                if (Factory is null)
                {
                    throw new Exception("厂区【泉为】不存在。");
                }
                MesDB = this.Poly.MesDB(Factory.Profile);
                _accessor = new Accessor(MesDB);
            }
            catch (Exception ex)
            {
                Dispose();
                throw ex;
            }
        }

        public void SyncBatchInfo(BatchSyncModel model)
        {
            // AgvHost is prepended exactly as configured, so a trailing slash in the setting
            // produces a double slash in the URL.
            string batchInfoUrl = $"{AgvHost}/api/OpenApi/UpdateParentBatchInfo";

            var request = new
            {
                MatCode = model.MatCode,
                BatchNumber = model.BatchNumber,
                Count = model.Count
            };
            Logger.Write("同步母批信息", $"url:{batchInfoUrl}","Request:" + Json.SerializeObject(request));
            // The timeout is 30000 ms. The reply is only logged, so the caller never learns
            // whether the sync succeeded.
            var response = NetworkUtility.HttpPost(batchInfoUrl, Json.SerializeObject(request), 30000, "application/json");
            Logger.Write("同步母批信息", $"url:{batchInfoUrl}", response == null ? $"Response:" : $"Response:{response.ResponseData.Text()}");
        }

        public void SyncMaterialInfo(MaterialSyncModel model)
        {
            string matInfoUrl = $"{AgvHost}/api/OpenApi/UpdateMaterialInfo";
            var request = new
            {
                MatCode = model.MatCode,
                Unit = model.Unit,
                MatDesc = model.MatDesc
            };
            Logger.Write("同步物料信息", $"url:{matInfoUrl}", "Request:" + Json.SerializeObject(request));
            var response = NetworkUtility.HttpPost(matInfoUrl, Json.SerializeObject(request), 30000, "application/json");
            Logger.Write("同步物料信息", $"url:{matInfoUrl}", response == null ? $"Response:" : $"Response:{response.ResponseData.Text()}");
        }

        public void SyncSupplierInfo(SupplierSyncModel model)
        {
            string supplierInfoUrl = $"{AgvHost}/api/OpenApi/UpdateManufactorInfo";
            var request = new
            {
                SupplierCode = model.SupplierCode,
                SupplierDesc = model.SupplierDesc,
            };

            Logger.Write("同步供应商信息", $"url:{supplierInfoUrl}", "Request:" + Json.SerializeObject(request));
            var response = NetworkUtility.HttpPost(supplierInfoUrl, Json.SerializeObject(request), 30000, "application/json");
            Logger.Write("同步供应商信息", $"url:{supplierInfoUrl}", response == null ? $"Response:" : $"Response:{response.ResponseData.Text()}");
        }

        /// <summary>
        /// Returns null and puts ResultData in res on success, or returns a message while res stays
        /// empty. Cover is always sent as true.
        /// </summary>
        public string CallAgv(AgvCallModel model, out string res)
        {
            res = string.Empty;
            string agvCallUrl = $"{AgvHost}/api/OpenApi/MesToCallMaterial";
            var request = new
            {
                Line = model.Line,
                WksId = model.WksId,
                SubBatchNumber = model.SubBatchNumber,
                Cover = true
            };
            Logger.Write("呼叫AGV", $"url:{agvCallUrl}", "Request:" + Json.SerializeObject(request));

            var response = NetworkUtility.HttpPost(agvCallUrl, Json.SerializeObject(request), 30000, "application/json");
            Logger.Write("呼叫AGV", $"url:{agvCallUrl}", response == null ? $"Response:" : $"Response:{response.ResponseData.Text()}");
            if (response == null)
            {
                return "请求AGV报错，无信息返回，请重试";
            }
            var json = Json.From(response.ResponseData.Text());
            // Only a State of exactly -1 counts as a failure; any other State value is treated as
            // success.
            if (json["State"] == "-1") return json["Message"];
            res = json["ResultData"];
            return null;
        }

        /// <summary>
        /// Updates or inserts each sub-batch under its parent batch. A sub-batch whose parent is
        /// unknown is skipped without logging. Failures are only logged, so the method always
        /// returns null.
        /// </summary>
        public string ImportSubBatchInfo(SubBatchInfoFromOther[] subBatches)
        {
            Dictionary<string, batches_OriginBatches> temp = new Dictionary<string, batches_OriginBatches>();
            // Read once for the whole import; if it is empty text, that empty value is stored on
            // every inserted lot.
            string wksId = _accessor.GetBatchWksId();
            foreach (var subBatch in subBatches)
            {
                // A parent that is not found is not cached, so each of its sub-batches repeats the
                // lookup.
                if (!temp.TryGetValue(subBatch.BatchNumber, out var batch))
                {
                    batch = _accessor.CheckBatchInfo(subBatch.BatchNumber);
                    if (batch == null)
                    {
                        continue;
                    }
                    // The cache key is the incoming BatchNumber, the same value the lookup uses.
                    temp[subBatch.BatchNumber] = batch;
                }

                if (_accessor.CheckSubBatch(subBatch.SubBatchNumber, subBatch.BatchNumber))
                {
                    var result = _accessor.UpdateSubBatch(subBatch.SubBatchNumber, subBatch.BatchNumber, subBatch.Count);
                    Logger.Write("ImportSubBatchInfo",subBatch.SubBatchNumber,result.IsEmpty()?"子批更新成功":"子批更新失败:" + result);
                }
                else
                {
                    var result = _accessor.InsertSubBatch(subBatch.SubBatchNumber, subBatch.SupplierCode, wksId, subBatch.Count,  batch);
                    Logger.Write("ImportSubBatchInfo", subBatch.SubBatchNumber, result.IsEmpty() ? "子批插入成功" : "子批插入失败:" + result);
                }
            }
            return null;
        }

        /// <summary>
        /// 子批状态更新
        /// </summary>
        /// <param name="subBatchStatus"></param>
        /// <returns></returns>
        public string HandleSubBatchTransportStatus(SubBatchStatus subBatchStatus)
        {
            string sql;
            // The lookup rejects unknown sub-batches and those not at status 2, and on success
            // hands back the row id that the update needs.
            sql = _accessor.CheckSubBatchAgvStatus(subBatchStatus.WksId, subBatchStatus.SubBatchNumber, out long id);
            if (sql.NotEmpty())
            {
                return sql;
            }
            // Returns empty text when the update ran, a message when it failed, and null when
            // Status is neither DONE nor ERROR.
            return _accessor.UpdateSubBatchAgvStatus(id, subBatchStatus.Status);
        }
    }
}
