/*
 * User requests and responses: a detail request by UserName, an add-or-update request, and a list
 * response whose Records hold DepUserInfo rows.
 */
using System.Collections.Generic;

namespace One.MesGroup.Open.Models.WmsUser
{

    #region 模型
    class Request
    {

    }

    public class WmsUserDetailRequset
    {
        public string UserName { get; set; }
    }


    public class WmsUserAddOrUpdateRequest
    {
        public string PassWord { get; set; } = "123456";

        public string UserName { get; set; }
        public string Name { get; set; }
        public string DepartmentCode { get; set; }
        public string ErpCode { get; set; }
        /// <summary>
        /// Status has no initializer, so it defaults to 0, unlike the Status = 1 defaults on the
        /// customer, department and supplier requests.
        /// </summary>
        public int Status { get; set; }

    }
    #endregion

    #region 响应
    class Response
    {

    }



    /// <summary>
    /// Same properties as WmsDepart.DepUserInfo but a distinct type.
    /// </summary>
    public class DepUserInfo
    {
        public string Key { get; set; }

        public string DepKey { get; set; }

        public string DepName { get; set; }

        public string DepCode { get; set; }

        public string AccountName { get; set; }

        public string Name { get; set; }

        public string ErpCode { get; set; }

        public int Status { get; set; }
    }


    public class WmsListUserResponse : ResponseBase
    {
        public List<DepUserInfo> Records { get; set; }
    }
    #endregion
}
