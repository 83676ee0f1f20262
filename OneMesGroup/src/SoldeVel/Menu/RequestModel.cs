using System;
using System.Collections.Generic;
using One.MesGroup;

namespace One.SoldeVel.Menu
{
    /// <summary>
    /// 角色菜单属性配置实体
    /// </summary>
    public class RequestModel
    {
    }
    #region 菜单组件实体




    /// <summary>
    /// 请求组件实体
    /// </summary>
    [Serializable]
    public class MenuBaseRequestM
    {
        /// <summary>
        /// 组件名称
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// 主菜单显示图片
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// 重定向路由
        /// </summary>
        public string Redirect { get; set; }

        /// <summary>
        /// 路由
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 菜单显示名称
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 菜单类别 -1（表示添加看板菜单）
        /// </summary>
        public int Type { get; set; }
    }

    /// <summary>
    /// 菜单编辑
    /// </summary>
    [Serializable]
    public class MenuEditRequestM : MenuBaseRequestM
    {
        /// <summary>
        /// 菜单编辑键
        /// </summary>
        public string Key { get; set; }

    }

    /// <summary>
    /// 菜单查询
    /// </summary>
    [Serializable]
    public class MenuQueryRequstM : Page
    {
        /// <summary>
        /// 搜索菜单目录标题
        /// </summary>
        public string Title { get; set; } = "";
    }

    /// <summary>
    /// RoleName is used as a substring filter on role names.
    /// </summary>
    [Serializable]
    public class RoleQueryRequestM : Page
    {
        /// <summary>
        /// 角色名称
        /// </summary>
        public string RoleName { get; set; }
    }

    /// <summary>
    /// GroupName is used as a substring filter on group names.
    /// </summary>
    [Serializable]
    public class MGroupRequestM : Page
    {
        /// <summary>
        /// 菜单组名
        /// </summary>
        public string GroupName { get; set; }
    }

    /// <summary>
    /// 菜单内容设置项
    /// </summary>
    [Serializable]
    public class MenuSettingRequestM
    {
        /// <summary>
        /// 菜单标题修改
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 菜单组件
        /// </summary>
        public string Component { get; set; } = "";
        /// <summary>
        /// 菜单权限
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// A value of 2 marks a top-level entry. The MenuGroupRelationship rows store this value
        /// unchanged.
        /// </summary>
        public int MenuType { get; set; }

        /// <summary>
        /// 菜单树中 二级菜单
        /// </summary>
        public List<MenuSettingRequestM> Children { get; set; }

    }

    /// <summary>
    /// 菜单组权限配置
    /// </summary>
    [Serializable]
    public class MenuAuthRequestM
    {
        /// <summary>
        /// 菜单组序号id
        /// </summary>
        public int MenuGroupId { get; set; }
        /// <summary>
        /// 自定义菜单组名
        /// </summary>
        public string MenuGroupName { get; set; }
        /// <summary>
        /// 组件权限配置
        /// </summary>
        public List<string> Components { get; set; }
    }

    /// <summary>
    /// 角色factory配置
    /// </summary>
    [Serializable]
    public class RoleList
    {
        /// <summary>
        /// 用户key
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// 角色Id
        /// </summary>
        public string roleId { get; set; }
        /// <summary>
        /// 权限工厂配置列表
        /// </summary>
        public List<FactoryRole> rolelist { get; set; }
    }

    /// <summary>
    /// 角色具体factory配置
    /// </summary>
    [Serializable]
    public class FactoryRole
    {
        /// <summary>
        /// 工厂id
        /// </summary>
        public string factory { get; set; }
        /// <summary>
        /// 工序id列表
        /// </summary>
        public string[] role { get; set; }

    }
    #endregion
}
