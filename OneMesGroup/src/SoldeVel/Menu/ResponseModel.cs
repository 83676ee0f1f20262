/*
 * Declares the serializable response shapes for role rows with their group name, flat menu-group
 * editor rows, their tree variant, and the title wrapper inside menu responses.
 */
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{
    /// <summary>
    /// 响应实体模型
    /// </summary>
    class ResponseModel
    {
    }

    #region ===========角色===========

    [Serializable]
    public class RoleResponse
    {
        public string Key { get; set; }

        public int Id { get; set; }

        public string RoleName { get; set; }

        public int MenuGroupId { get; set; }

        /// <summary>
        /// Starts empty, but GetRoles sets it to null when no group matches.
        /// </summary>
        public string MenuGroupName { get; set; } = "";

        public bool IsEdit { get; set; }

        public bool isFactory { get; set; }



    }
    #endregion ===========角色===========

    #region 




    /// <summary>
    /// One row of the menu-group editor. Its Id divided by 100 gives ParentId's level.
    /// </summary>
    [Serializable]
    public class MGroupDataResponse
    {
        /// <summary>
        /// 菜单信息标识
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 父标识
        /// </summary>
        public int ParentId { get; set; }

        /// <summary>
        /// 菜单显示名
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 菜单组件名
        /// </summary>
        public string Component { get; set; } = "";

        /// <summary>
        /// 分配菜单权限
        /// </summary>
        public bool IsShow { get; set; }

        /// <summary>
        /// 菜单是否可编辑
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// 菜单类型
        /// </summary>
        public int MenuType { get; set; }
    }

    [Serializable]
    public class MGroupDataTreeResponse : MGroupDataResponse
    {
        /// <summary>
        /// Starts as an empty list, so recursive tree assembly can add to it directly and leaf
        /// nodes serialize with an empty array.
        /// </summary>
        public List<MGroupDataTreeResponse> Children { get; set; } = new List<MGroupDataTreeResponse>();
    }

    #endregion



    [Serializable]
    public class Meta
    {
        public string Title { get; set; } = "";
    }
}
