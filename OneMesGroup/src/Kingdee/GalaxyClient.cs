/*
 * Wraps ERP web-API operations behind a local proxy. A constructor builds the proxy address and a
 * fixed config object once, either from six profile settings or from arguments, and both paths go
 * through Init. Every public operation is a thin wrapper that calls Common with a fixed service
 * name. Common posts the request through ApiClient, logs the traced HTTP exchange, and then checks
 * the proxy status and the ERP ResponseStatus in turn, throwing an Exception at the first failure.
 * GetWorkorderEntityId builds on View to turn a work-order number into an entity id.
 */
using System;
using Apewer;

#pragma warning disable CS1591

namespace One.MesGroup.Kingdee
{
    /// <summary>
    /// 表示金蝶云·星空访问客户端。
    /// </summary>
    public class GalaxyClient
    {

        /// <summary>
        /// Shared by every instance. Init copies it into the config when a client is built, so
        /// setting Timeout later affects only clients constructed afterwards; the value is passed
        /// through to the proxy unchanged.
        /// </summary>
        private static int _timeout = 1600;

        /// <summary>
        /// 获取或设置等待响应的超时时长。
        /// </summary>
        public static int Timeout { get => _timeout; set => _timeout = value; }

        /// <summary>
        /// Base address that ApiClient posts to; Init sets it once.
        /// </summary>
        private string _proxy;
        /// <summary>
        /// Built once in Init and sent unchanged as the config member of every Common request.
        /// </summary>
        private Json _config;

        public GalaxyClient() 
        {
            string proxyUrl = OneProgram.Settings("kingdee-galaxy-proxyurl");
            string serverUrl = OneProgram.Settings("kingdee-galaxy-serverurl");
            string acctId = OneProgram.Settings("kingdee-galaxy-acctid");
            string userName = OneProgram.Settings("kingdee-galaxy-username");
            string appId = OneProgram.Settings("kingdee-galaxy-appid");
            string appSec = OneProgram.Settings("kingdee-galaxy-appsec");
            // All six settings must be non-empty here, the proxy included, even though Init would
            // fill in a default for an empty proxy. Example: five settings filled and the proxy
            // blank gives a count of 5, not 6, so this constructor throws and names the profile.
            if (new string[] { proxyUrl, serverUrl, acctId, userName, appId, appSec }.FindAll(x => x.NotEmpty()).Length == 6)
            {
                Init(proxyUrl, serverUrl, acctId, userName, appId, appSec);
            }
            else
            {
                throw new Exception($"未配置【{OneProgram.ProfileName}】的金蝶云·星空 API 客户端。");
            }
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one accepts an empty proxyUrl and lets Init
        /// replace it.
        /// </summary>
        public GalaxyClient(string proxyUrl, string serverUrl, string acctId, string userName, string appId, string appSec)
        {
            Init(proxyUrl, serverUrl, acctId, userName, appId, appSec);
        }


        /// <summary>
        /// Checks values in a fixed order (serverUrl, acctId, userName, appId, appSec) and throws
        /// ArgumentNullException named after the first blank one, whether it is null or empty;
        /// proxyUrl is never rejected.
        /// </summary>
        private void Init(string proxyUrl, string serverUrl, string acctId, string userName, string appId, string appSec)
        {
            if (serverUrl.IsEmpty())
            {
                throw new ArgumentNullException(nameof(serverUrl));
            }
            else if (acctId.IsEmpty())
            {
                throw new ArgumentNullException(nameof(acctId));
            }
            else if (userName.IsEmpty())
            {
                throw new ArgumentNullException(nameof(userName));
            }
            else if (appId.IsEmpty())
            {
                throw new ArgumentNullException(nameof(appId));
            }
            else if (appSec.IsEmpty())
            {
                throw new ArgumentNullException(nameof(appSec));
            }
            else
            {
                // An empty proxy falls back to a fixed local address.
                if (proxyUrl.IsEmpty()) 
                {
                    proxyUrl = "http://127.0.0.1:8534/";
                }

                _proxy = proxyUrl;
                // The member names of this object are the shape the proxy receives. timeout
                // captures the static value at this moment, and appLCID is a fixed text.
                _config = Json.From(new
                {
                    timeout = _timeout,
                    serverUrl = serverUrl,
                    accountId = acctId,
                    userName = userName,
                    appId = appId,
                    appSecret = appSec,
                    appLCID = "2052"
                });
            }

        }

        /// <summary>
        /// Shared request path for every operation. It posts service, config, formid, opnumber and
        /// data to the proxy's Galaxy/Common endpoint with a new ApiClient per call. It then checks
        /// three layers in order (proxy reply, proxy status, ERP ResponseStatus). The exchange is
        /// logged before the ERP status is judged, so calls the ERP rejects are still logged.
        /// </summary>
        private Json Common(string service, string formid, string opNumber, object data)
        {
            var x = new ApiClient(_proxy).Post("Galaxy", "Common", new { service = service, config = _config, formid = formid, opnumber = opNumber, data = data });
            // An empty Status is taken to mean there was no reply at all, and this is tested
            // before Status is compared with "ok".
            if (x.Status.IsEmpty())
            {
                throw new Exception($"API 客户端没有响应。");
            }
            else
            {
                var message = x.Message;
                // Any status other than the exact text "ok" fails. A blank message is replaced
                // with a placeholder, so the thrown text never stops at the prefix.
                if (x.Status != "ok")
                {
                    if (message.IsEmpty())
                    {
                        message = "（没有错误消息）";
                    }
                    message = "调用 API 失败：" + message;
                    throw new Exception(message);
                }
                else if (x.Data == false)
                {
                    throw new Exception($"代理服务器返回了空数据。");
                }
                else
                {
                    // Data is parsed as a traced HTTP exchange. URL and bodies are read with
                    // null-propagation only for logging, and the logged response falls back to the
                    // proxy message when the trace has no response text.
                    var json = HttpTrace.FromJson(x.Data);

                    var func = service;
                    var url = json?.Request?.Url;
                    var request = json?.Request?.Text;
                    var response = json?.Response?.Text ?? message;
                    CommonApiClient.Log("GalaxyClient", func, url, request, response);

                    // When Result tests false, the whole response JSON is returned with no status
                    // checks, so callers get a differently shaped object in that case.
                    var result = json.Response.Json.GetProperty("Result");
                    if (!result)
                    {
                        return json.Response.Json;
                    }
                    var status = result.GetProperty("ResponseStatus");
                    if (!status)
                    {
                        throw new Exception($"ERP 服务器没有返回 ResponseStatus。");
                    }
                    // IsSuccess is read as text. An empty value throws, only the exact value
                    // "false" counts as failure, and any other value returns Result. Example:
                    // "true" returns the outer Result, which still holds ResponseStatus and the
                    // inner Result that GetWorkorderEntityId reads.
                    var isSuccess = status["IsSuccess"];
                    if (isSuccess.IsEmpty())
                    {
                        throw new Exception($"ERP 服务器没有返回 IsSuccess。");
                    }
                    else if (isSuccess == "false")
                    {
                        // The error code defaults to empty text. Only the first Errors entry
                        // supplies the message, and a missing list, an empty list or a blank
                        // message gives a placeholder instead.
                        var errorCode = status["ErrorCode"] ?? "";
                        var errorMessage = status.GetProperty("Errors")?.GetItems().First(null)?["Message"];
                        if (errorMessage.IsEmpty())
                        {
                            errorMessage = "（空消息）";
                        }
                        throw new Exception($"ERP 服务器返回了错误【{errorCode}】：{errorMessage}");
                    }
                    else
                    {
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary> 
        public Json Save(string formid, object data)
        {
            // Each wrapper passes a fixed service name, sent verbatim, along with the caller's
            // formid and data; none of them alters the data or the returned Json.
            return Common("Save", formid, null, data);
        }

        /// <summary>
        /// 批量保存
        /// </summary> 
        public Json BatchSave(string formid, object data)
        {
            return Common("BatchSave", formid, null, data);
        }

        /// <summary>
        /// 审核
        /// </summary>
        public Json Audit(string formid, object data)
        {
            return Common("Audit", formid, null, data);
        }


        /// <summary>
        /// 删除
        /// </summary>
        public Json Delete(string formid, object data)
        {

            return Common("Delete", formid, null, data);
        }

        /// <summary>
        /// 反审核
        /// </summary>
        public Json UnAudit(string formid, object data)
        {
            return Common("UnAudit", formid, null, data);
        }


        /// <summary>
        /// 提交
        /// </summary>
        public Json Submit(string formid, object data)
        {

            return Common("Submit", formid, null, data);
        }


        /// <summary>
        /// 查看
        /// </summary>
        public Json View(string formid, object data)
        {

            return Common("View", formid, null, data);
        }

        /// <summary>
        /// 单据查询
        /// </summary> 
        public Json ExecuteBillQuery(object data)
        {

            // No formid is sent, so data alone describes the query; BillQuery below works the same
            // way.
            return Common("ExecuteBillQuery", null, null, data);
        }

        /// <summary>
        /// 单据查询
        /// </summary> 
        public Json BillQuery(object data)
        {

            return Common("BillQuery", null, null, data);
        }

        /// <summary>
        /// 暂存
        /// </summary>
        /// <param name="formid">表单标识</param>
        /// <param name="data">暂存</param>
        public Json Draft(string formid, object data)
        {

            return Common("Draft", formid, null, data);
        }

        /// <summary>
        /// 分配
        /// </summary>
        /// <param name="formid">表单标识</param>
        /// <param name="data">分配</param>
        public Json Allocate(string formid, object data)
        {

            return Common("Allocate", formid, null, data);
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        public Json ExcuteOperation(string formid, string opNumber, object data)
        {

            // The only wrapper that forwards an operation number; the service name is sent spelled
            // exactly as written.
            return Common("ExcuteOperation", formid, opNumber, data);
        }

        /// <summary>
        /// 方案保存
        /// </summary>
        public Json FlexSave(string formid, object data)
        {

            return Common("FlexSave", formid, null, data);
        }

        /// <summary>
        /// 金蝶系统消息发送
        /// </summary>
        public Json SendMsg(object data)
        {

            return Common("SendMsg", null, null, data);
        }

        /// <summary>
        /// 单据推送
        /// </summary>
        public Json Push(string formid, object data)
        {

            return Common("Push", formid, null, data);
        }

        /// <summary>
        /// 分组保存
        /// </summary>
        public Json GroupSave(string formid, object data)
        {

            return Common("GroupSave", formid, null, data);
        }


        /// <summary>
        /// 拆单
        /// </summary>
        public Json Disassembly(string formid, object data)
        {

            return Common("Disassembly", formid, null, data);
        }

        /// <summary>
        /// 查询业务信息
        /// </summary>
        public Json QueryBusinessInfo(object data)
        {

            return Common("QueryBusinessInfo", null, null, data);
        }

        /// <summary>
        /// 查询分组信息
        /// </summary>
        public Json QueryGroupInfo(object data)
        {

            return Common("QueryGroupInfo", null, null, data);
        }

        /// <summary>
        /// Form-less wrappers like this one pass null for both formid and opNumber.
        /// </summary>
        public Json WorkflowAudit(object data)
        {

            return Common("WorkflowAudit", null, null, data);
        }

        public Json GroupDelete(object data)
        {

            return Common("GroupDelete", null, null, data);
        }

        public Json SwitchOrg(object data)
        {

            return Common("SwitchOrg", null, null, data);
        }

        public Json CancelAllocate(string formid, object data)
        {

            return Common("CancelAllocate", formid, null, data);
        }

        public Json CancelAssign(string formid, object data)
        {

            return Common("CancelAssign", formid, null, data);
        }

        /// <summary>
        /// 取报表数据
        /// </summary>
        public Json GetSysReportData(string formid, object data)
        {

            return Common("GetSysReportData", formid, null, data);
        }

        /// <summary>
        /// 附件上传接口
        /// </summary>
        public Json AttachmentUpLoad(object data)
        {

            return Common("AttachmentUpLoad", null, null, data);
        }

        /// <summary>
        /// 附件下载接口
        /// </summary>
        public Json AttachmentDownLoad(object data)
        {

            return Common("AttachmentDownLoad", null, null, data);
        }

        /// <summary>
        /// 按工单编号获取工单 Entity 实体 Id
        /// </summary>
        public long GetWorkorderEntityId(string workorder)
        {
            // Rejects a null or empty number before any request is made.
            if (workorder.IsEmpty())
            {
                throw new ArgumentNullException(nameof(workorder));
            }
            // Views the PRD_MO form by Number. Because View returns the outer Result, TreeEntity
            // is reached through its inner Result; View throws first if the ERP reports failure.
            var entities = View("PRD_MO", new { Number = workorder })
                .GetProperty("Result")
                .GetProperty("TreeEntity")
                .GetItems();
            // First(null) gives null for an empty list, and the next check turns that into an
            // exception naming the work order.
            var entity = entities.First(null);
            if (!entity)
            {
                throw new Exception($"ERP 未查询到工单【{workorder}】的 Entity ID。");
            }
            var id = entity.GetProperty("Id").Value;
            if (entity.IsNull())
            {
                throw new Exception($"ERP 没有返回工单【{workorder}】的 Entity ID。");
            }
            // The Id value is converted to a 64-bit integer for the caller.
            return id.Int64();
        }

    }

}
