/*
 * Handles roles, role permissions, menus and menu groups on top of Dao and short-lived
 * MenuAccessor instances. Most write methods return a string, and a non-empty one carries a
 * failure message. The menu layout comes from the relationship rows of one template group, which
 * is the first MenuGroup whose IsEdit is false. Row ids are built so that integer division by 100
 * gives the parent id. To decide what is shown, component names are matched against that layout
 * and every ancestor is pulled in through GetParentId. The flat rows can then be nested into trees
 * starting from parent 0, and new or reconfigured rows follow the same numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Menu;

namespace One.SoldeVel.Menu
{
    public class MenuService : ServiceBase<MenuAccessor>
    {


        /// <summary>
        /// Resolves the caller's visible components and drops empty ones. A non-zero returnType
        /// gives a nested tree, and zero gives the flat filtered list from QueryMenuAuth.
        /// </summary>
        public List<MenuResponse> GetMenuByRoleId(bool isAdmin, int returnType, List<int> roleIds)
        {
            List<string> menuList = GetShowMenuList(isAdmin, roleIds);
            menuList = menuList
                .Where(component => component.NotEmpty())
                .ToList();
            if (returnType != 0)
            {
                return QueryMenuAuthTree(menuList);
            }
            return QueryMenuAuth(menuList);
        }

        /// <summary>
        /// 获取用户对应角色，对应的菜单权限组件
        /// </summary>
        /// <param name="isAdmin"></param>
        /// <param name="roleIds"></param>
        /// <returns></returns>
        public List<string> GetShowMenuList(bool isAdmin, List<int> roleIds)
        {
            List<string> componentList = new List<string>();
            // Admins get the component of every MenuPermission row, duplicates included. Other
            // users get the distinct components that have IsShow 1 in the menu groups of their
            // roles.
            if (isAdmin)
            {
                var perList = Dao.Query<MenuPermission>();
                foreach (var item in perList)
                {
                    componentList.Add(item.Component);
                }
            }
            else
            {
                // Roles are matched by Id against roleIds, and ids with no role add nothing, so an
                // empty roleIds list gives an empty result.
                var roleList = Dao.Query<Role>().Where(role => roleIds.Contains(role.Id)).ToArray();
                var menuGroupList = new List<int>();
                foreach (var role in roleList)
                {
                    menuGroupList.Add(role.MenuGroupId);
                }
                // A component counts only when its auth row has IsShow 1 in one of the collected
                // groups.
                var groupAuthList = Dao.Query<MenuGroupAuthship>().Where(t => menuGroupList.Contains(t.MenuGroupId) && t.IsShow == 1).ToArray();
       
                foreach (var group in groupAuthList)
                {
                    // Only the first occurrence is kept, so a component granted through several
                    // roles appears once.
                    if (!componentList.Contains(group.Component))
                    {
                        componentList.Add(group.Component);
                    }
                }
            }
            return componentList;
        }
        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public List<MenuResponse> QueryMenuAuth(List<string> components)
        {
            MenuResponse response = null;
            List<MenuResponse> responseList = new List<MenuResponse>();
            var menuList = Dao.Query<MenuPermission>().ToList();
            MenuPermission menu = null;
            // The template group supplies the layout. Without one there is nothing to place rows
            // into, so an empty list is returned.
            var menuGroup = Dao.Query<MenuGroup>().ToList().FirstOrDefault(t => !t.IsEdit);
            if (menuGroup == null)
                return responseList;
            List<MenuGroupRelationship> relationList = new List<MenuGroupRelationship>();
            using(var def = new MenuAccessor())
            {
                relationList = def.GetMenuByGroupId(menuGroup.Id);
            }
            // Builds one response per layout row. The title comes from the row's CustomTitle, and
            // name, icon, redirect and path come from the MenuPermission with the same component;
            // these stay null when no permission matches.
            relationList.ForEach(ship =>
            {
                menu = menuList.FirstOrDefault(t => t.Component.Equals(ship.Component));
                response = new MenuResponse
                {
                    ParentId = ship.ParentId,
                    Id = ship.Id,
                    Meta = new Meta
                    {
                        Title = ship.CustomTitle
                    },
                    Component = ship.Component ?? "",
                    Name = menu?.Name,
                    Icon = menu?.Icon,
                    Redirect = menu?.Redirect,
                    Path = menu?.Path
                };
                responseList.Add(response);
            });
            List<int> showMenus = new List<int>();
            // Each requested component is matched to the first layout row with that component, and
            // that row's id plus its ancestors are collected. For example, a component on row 305
            // adds 305 and 3, so its top-level entry stays visible.
            components.ForEach(component =>
            {
                response = responseList.FirstOrDefault(t => t.Component == component);
                if (response != null)
                    showMenus = GetParentId(showMenus, response.Id);
            });
            // Only collected rows are kept, in layout order, and components missing from the
            // layout are ignored.
            responseList = responseList.Where(t => showMenus.Contains(t.Id)).ToList();
            return responseList;
        }
        /// <summary>
        /// 查询菜单（树形结构）
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        public List<MenuResponse> QueryMenuAuthTree(List<string> components)
        {
            List<MenuResponse> meunList = QueryMenuAuth(components);
            List<MenuResponse> treeResponses = new List<MenuResponse>();
            // Starts from parent 0, so only rows whose ancestor chain reaches a root row appear in
            // the tree.
            treeResponses = HandleMenuAuthTree(treeResponses, meunList, 0);
            return treeResponses;
        }

        /// <summary>
        ///组装菜单树（树形结构返回）
        /// </summary>
        /// <param name="treeResponses"></param>
        /// <param name="responses"></param>
        /// <param name="pId"></param>
        /// <returns></returns>
        public List<MenuResponse> HandleMenuAuthTree(List<MenuResponse> treeResponses, List<MenuResponse> responses, int pId)
        {
            MenuResponse treeR = null;
            // Copies each child of pId with nulls replaced by empty strings and then recurses with
            // the copy's id to fill its Children. Meta is shared with the flat row rather than
            // copied.
            responses.Where(t => t.ParentId == pId)
               .ToList().ForEach(response =>
               {
                   treeR = new MenuResponse
                   {
                       ParentId = response.ParentId,
                       Id = response.Id,
                       Meta = response.Meta,
                       Component = response.Component ?? "",
                       Name = response.Name ?? "",
                       Icon = response.Icon ?? "",
                       Redirect = response.Redirect ?? "",
                       Path = response.Path ?? ""
                   };
                   treeR.Children = HandleMenuAuthTree(treeR.Children, responses, treeR.Id);
                   treeResponses.Add(treeR);
               });
             
            return treeResponses;
        }


        #region ===========角色===========


        public Role[] ListRole()
        {
            return Dao.ListRole();
        }

        /// <summary>
        /// 读取角色。
        /// </summary>
        /// <param name="key">角色键。</param>
        /// <returns></returns>
        public Role GetRole(string key)
        {
            // The role is looked up by key, with 1 passed as the second argument, as in the other
            // lookups by key.
            return Dao.Get<Role>(key, 1);
        }

        /// <summary>
        /// 读取角色。
        /// </summary>
        /// <param name="id">角色 ID。</param>
        /// <returns></returns>
        public Role GetRole(long id)
        {
            return Dao.GetRole(id);
        }

        public string AddRole(string roleName, int menuGroupId, bool isfactory)
        {
            bool notExisting = true;
            using (var def = new MenuAccessor())
            {
                // The role name is quote-escaped before it goes into the condition text, and only
                // rows with _flag 1 count as existing.
                notExisting = !def.IsExist<Role>("role_name='" + EscapeSqlText(roleName) + "' ", "_flag = 1 ");
            }
            if (!notExisting)
            {
                return "该角色已经存在";
            }
            // New roles are always created editable, and the factory switch is stored as 1 or 0.
            var record = new Role
            {
                RoleName = roleName,
                MenuGroupId = menuGroupId,
                IsEdit = true,
                isFactory = isfactory ? 1 : 0
            };
            return Dao.Insert(record, true);
        }

        public string EditRole(string key, int id, string roleName, int menuGroupId, bool isfactory)
        {
            var record = Dao.Get<Role>(key, 1);
            // Key and id must both point to the same record, so a mismatched pair is rejected
            // instead of changing another role.
            if (record == null || record.Id != id)
            {
                return "修改失败，未找到匹配角色记录";
            }
            record.RoleName = roleName;
            record.MenuGroupId = menuGroupId;
            record.isFactory = isfactory ? 1 : 0;
            return Dao.Update(record);
        }

        public string DeleteRole(string key, int id)
        {
            // Uses the same key-and-id check as EditRole before the record is deleted by its key.
            var record = Dao.Get<Role>(key, 1);
            if (record == null || record.Id != id)
            {
                return "删除失败，未找到匹配角色记录";
            }
            return Dao.Delete<Role>(record.Key);
        }

        public Tuple<int, List<RoleResponse>> GetRoles(RoleQueryRequestM model)
        {
            // Filters by a substring of RoleName before paging. ToPageList fills totalCount
            // through the ref parameter and returns the rows of the requested page.
            List<Role> roleList = Dao.Query<Role>().Where(t => t.RoleName.Contains(model.RoleName)).ToList();
            int totalCount = 0;
            List<Role> showRoleList = CommonModel.ToPageList(roleList, model.PageIndex, model.PageSize, ref totalCount);
            List<RoleResponse> responses = new List<RoleResponse>();
            RoleResponse response = null;
            List<MenuGroup> menuGroups = Dao.Query<MenuGroup>().ToList();
            showRoleList.ForEach(role =>
            {
                // MenuGroupName stays null when the role's group id matches no group.
                var groupName = menuGroups.Where(t => t.Id == role.MenuGroupId).FirstOrDefault();
                response = new RoleResponse
                {
                    Key = role.Key,
                    Id = role.Id,
                    RoleName = role.RoleName,
                    MenuGroupId = role.MenuGroupId,
                    MenuGroupName = groupName?.GroupName,
                    IsEdit = role.IsEdit,
                    isFactory = role.isFactory == 1
                };
                responses.Add(response);
            });
            return new Tuple<int, List<RoleResponse>>(totalCount, responses);
        }

        #endregion  ===========角色===========


        #region ===========角色权限===========


        public RolePermission[] ListRolePermission()
        {
            return Dao.Query<RolePermission>();
        }

        public RolePermission[] ListRolePermission(string roleKey)
        {
            return Dao.ListRolePermission(roleKey);
        }

        public RolePermission[] ListRolePermission(long roleID)
        {
            Role role = Dao.GetRole(roleID);
            // A role that fails the Record check gives an empty array, and no permission query is
            // made.
            if (!(Record)role)
                return new RolePermission[0];
            return Dao.ListRolePermission(role.Key);
        }

        public string AddRolePermission(Role role, Permission permission, string userKey)
        {
            if (!(Record)role)
                return "角色无效。";

            if (permission == null)
                return "权限无效。";

            RolePermission record = new RolePermission();
            // The creator key is passed through SafeKey, and the permission's ID is copied onto
            // the new record.
            record.CreatorKey = userKey.SafeKey();
            record.RoleKey = role.Key;
            record.ID = permission.ID;
            return Dao.Insert(record, true);
        }

        public string DeleteRolePermission(string key, string userKey)
        {
            RolePermission record = Get<RolePermission>(key);
            return DeleteRolePermission(record, userKey);
        }

        public string DeleteRolePermission(RolePermission record, string userKey)
        {
            if (!(Record)record)
                return "指定的角色权限不存在。";

            // Without a userKey the record is deleted. With one, the record is kept, set to Flag 2
            // and tagged with the deleter before the update.
            if (userKey.IsEmpty())
                return Dao.Delete<RolePermission>(record.Key);

            record.Flag = 2;
            record.Deleter = userKey;
            return Dao.Update(record);
        }

        #endregion  ===========角色权限===========


        #region ===========菜单===========



        public string[] ListAllMenuNames()
        {
            return Dao.ListAllMenuNames();
        }


        public Tuple<int, List<MenuPermission>> GetMenus(MenuQueryRequstM model)
        {
            // Matches menus whose Title contains the search text. The request's Title defaults to
            // an empty string, which matches every menu.
            List<MenuPermission> menus = Dao.Query<MenuPermission>().Where(t => t.Title.Contains(model.Title)).ToList();
            int totalCount = 0;
            List<MenuPermission> showList = CommonModel.ToPageList(menus, model.PageIndex, model.PageSize, ref totalCount);
            return new Tuple<int, List<MenuPermission>>(totalCount, showList);
        }

        public string EditMenu(MenuEditRequestM model)
        {
            var record = Dao.Get<MenuPermission>(model.Key, 1);
            // Component serves as a second identity check and is never changed here. Every other
            // listed field is overwritten with the posted value, null included.
            if (record == null || record.Component != model.Component)
            {
                return "编辑失败，未找到匹配的菜单";
            }
            record.Icon = model.Icon;
            record.Redirect = model.Redirect;
            record.Path = model.Path;
            record.Name = model.Name;
            record.Title = model.Title;
            record.Type = model.Type;
            return Dao.Update(record);

        }

        public string DeleteMenu(string key, string component)
        {
            var record = Dao.Get<MenuPermission>(key, 1);
            if (record == null || record.Component != component)
            {
                return "删除失败，未找到匹配的菜单";
            }
            // After the permission row is deleted by key, the reply is the outcome of removing
            // that component's relationship rows.
            Dao.Delete<MenuPermission>(key);
            using (var def = new MenuAccessor())
            {
                return def.DeleteMenuRelationship(component);
            }
        }


        /// <summary>
        /// 新增菜单，以及选定的资源组中插入菜单属性
        /// </summary>
        /// <param name="Component">功能组件</param>
        /// <param name="Icon">主菜单显示图片</param>
        /// <param name="Redirect">重定向路由</param>
        /// <param name="Path">路由</param>
        /// <param name="Name">菜单名称</param>
        /// <param name="Title">菜单显示名称</param>
        /// <param name="Type">特殊菜单区分  -1（看板菜单）  0（设置页面菜单） </param>
        /// <returns></returns>
        public string AddMenu(MenuBaseRequestM model)
        {
            // Component, Path and Title are required, while Name, Icon and Redirect may be
            // missing.
            if (model.Component.IsEmpty() || model.Path.IsEmpty() || model.Title.IsEmpty())
            {
                return "新增失败，菜单参数不完整";
            }
            bool notExisting = true;
            using (var def = new MenuAccessor())
            {
                // Name is checked only when the component is free. A match on either field among
                // _flag 1 rows rejects the menu, and both values are quote-escaped first.
                notExisting = !def.IsExist<MenuPermission>("component='" + EscapeSqlText(model.Component) + "' ", "_flag = 1 ");
                if (notExisting)
                {
                    notExisting = !def.IsExist<MenuPermission>("name='" + EscapeSqlText(model.Name) + "' ", "_flag = 1 ");
                }
            }
            if (!notExisting)
            {
                return "新增失败，在菜单已经存在";
            }
            // A missing icon or redirect becomes an empty string, and new menus are marked
            // editable.
            var record = new MenuPermission
            {
                Component = model.Component,
                Icon = model.Icon ?? "",
                Redirect = model.Redirect ?? "",
                Name = model.Name,
                Title = model.Title,
                Path = model.Path,
                Type = model.Type,
                IsEdit = true
            };
            string insertMsg = Dao.Insert(record, true);
            // A non-empty insert message is a failure and stops the method before the menu is
            // placed into the template group's layout.
            if (insertMsg.NotEmpty())
            {
                return insertMsg;
            }
            return InsertMenuGroupRelationship(record);
        }

        /// <summary>
        /// 转义 SQL 文本中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
            // becomes a''b. Null passes through.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion ===========菜单===========


        #region  ===========菜单组===========

        /// <summary>
        /// 分页获取菜单组件
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public Tuple<int, List<MenuGroup>> QueryCustomMenuGroupList(string groupName, int pageIndex, int pageSize)
        {
            List<MenuGroup> groupList = Dao.Query<MenuGroup>().Where(t => t.GroupName.Contains(groupName)).ToList();
            // Only editable groups are listed, so the template group never appears in this list.
            groupList = groupList.Where(t => t.IsEdit).ToList();
            int totalCount = 0;
            List<MenuGroup> groups = CommonModel.ToPageList(groupList, pageIndex, pageSize, ref totalCount);
            return new Tuple<int, List<MenuGroup>>(totalCount, groups);
        }

        public string DeleteMenuGroup(string key, int id)
        {
            var record = Dao.Get<MenuGroup>(key, 1);
            // Key and id must point to the same group, otherwise nothing is deleted.
            if (record == null || record.Id != id)
            {
                return "删除失败，未找到匹配的菜单组";
            }
            return Dao.Delete<MenuGroup>(key);
        }

        /// <summary>
        /// 菜单组列表或者根据菜单组id 获取对应菜单组权限
        /// </summary>
        /// <param name="menuGroupId"></param>
        /// <returns></returns>
        public List<MGroupDataResponse> QueryCustomMenuGroup(string menuGroupId)
        {
            List<MenuPermission> menus = Dao.Query<MenuPermission>().ToList();
            List<MGroupDataResponse> responses = new List<MGroupDataResponse>();
            MGroupDataResponse response = null;
            var groupList = Dao.Query<MenuGroup>().ToList();
            // Set when no group id is given.
            bool hasHistoryData = menuGroupId.IsEmpty();
            /// 管理员未选对应的菜单权限组
            if (hasHistoryData)
            {
                // If there is no template group yet, a default layout is built from
                // MenuPermission. Each Type 2 menu becomes a disabled top-level row, and its
                // children are the menus whose Type equals that menu's Name parsed as an integer,
                // ordered by Created.
                if (!groupList.Exists(t => !t.IsEdit))
                {
                    MGroupDataResponse responseS = null;
                    var firstMenus = menus.Where(t => t.Type == 2).ToList();
                    int idIndex = 1;
                    int idSecond = 0;
                    firstMenus.ForEach(menu =>
                    {
                        // Top-level rows are numbered 1, 2, 3 and so on, and children of row n
                        // start at n*100+1. For example, the children of row 2 get 201 and 202.
                        idSecond = idIndex * 100 + 1;
                        response = new MGroupDataResponse
                        {
                            ParentId = 0,
                            Id = idIndex,
                            Title = menu.Title,
                            Component = menu.Component ?? "",
                            IsShow = false,
                            Disabled = true,
                            MenuType = 2
                        };
                        responses.Add(response);
                        menus.Where(t => t.Type == int.Parse(menu.Name)).OrderBy(t => t.Created).ToList().ForEach(
                            sMenu =>
                            {
                                // Child rows are disabled when their menu is not editable, and
                                // every row starts with IsShow false.
                                responseS = new MGroupDataResponse
                                {
                                    ParentId = idIndex,
                                    Id = idSecond,
                                    Title = sMenu.Title,
                                    Component = sMenu.Component,
                                    IsShow = false,
                                    Disabled = !sMenu.IsEdit,
                                    MenuType = 0
                                };
                                responses.Add(responseS);
                                idSecond++;
                            }
                        );
                        idIndex++;
                    });
                    return responses; 
                }               
            }
            // Otherwise the template group's relationship rows form the layout, and a row is
            // disabled when its IsEdit is 0.
            MenuGroup menuGroup = groupList.FirstOrDefault(t => !t.IsEdit);
            if (menuGroup == null)
                return responses;
            List<MenuGroupRelationship> relationList = new List<MenuGroupRelationship>();  
            using (var def = new MenuAccessor())
            {
                relationList = def.GetMenuByGroupId(menuGroup.Id);
            }
            relationList.ForEach(ship =>
            {
                response = new MGroupDataResponse
                {
                    ParentId = ship.ParentId,
                    Id = ship.Id,
                    Title = ship.CustomTitle,
                    Component = ship.Component ?? "",
                    IsShow = false,
                    Disabled = ship.IsEdit == 0,
                    MenuType = ship.MenuType
                };
                responses.Add(response);
            });
            if (!hasHistoryData)
            {
                // For a given group id, every row whose component is shown in that group's auth
                // rows is marked IsShow, together with all its ancestors. int.Parse throws on a
                // non-numeric id.
                List<MenuGroupAuthship> showShipList = Dao.Query<MenuGroupAuthship>().Where(t => t.MenuGroupId == int.Parse(menuGroupId) && t.IsShow == 1).ToList(); 
                List<int> showMenus = new List<int>();
                MGroupDataResponse resT = null;
                foreach (MenuGroupAuthship showShip in showShipList)
                {
                    resT = responses.FirstOrDefault(t => t.Component == showShip.Component);
                    if (resT != null)
                        showMenus = GetParentId(showMenus, resT.Id);
                }
                responses.ForEach(res =>
                {
                    if (showMenus.Contains(res.Id))
                    {
                        res.IsShow = true;
                    }
                });
            }
            return responses;
        }

        public List<MGroupDataTreeResponse> QueryCustomMenuGroupTree(string menuGroupId)
        {
            List<MGroupDataResponse> responses = QueryCustomMenuGroup(menuGroupId);
            List<MGroupDataTreeResponse> treeResponses = new List<MGroupDataTreeResponse>();
            // Nests the flat rows from root 0, the same way the menu tree is built.
            treeResponses = HandleGroupTreeResponse(treeResponses, responses, 0);
            return treeResponses;
        }

        /// <summary>
        /// 组装菜单组 列表菜单资源树
        /// </summary>
        /// <param name="listTree"></param>
        /// <param name="list"></param>
        /// <param name="pId"></param>
        /// <returns></returns>
        public List<MGroupDataTreeResponse> HandleGroupTreeResponse(List<MGroupDataTreeResponse> listTree, List<MGroupDataResponse> list, int pId)
        {
            MGroupDataTreeResponse treeR = null;
            // Copies each child of pId and recurses with its id. The copies rely on Children
            // starting as an empty list.
            list.Where(t => t.ParentId == pId).ToList().ForEach(t =>
            {
                treeR = new MGroupDataTreeResponse
                {
                    ParentId = t.ParentId,
                    Id = t.Id,
                    Title = t.Title,
                    Component = t.Component ?? "",
                    IsShow = t.IsShow,
                    Disabled = t.Disabled
                };
                treeR.Children = HandleGroupTreeResponse(treeR.Children, list, treeR.Id);
                listTree.Add(treeR);
            });
            return listTree;
        }


        /// <summary>
        /// 收集菜单标识及其所有上级菜单标识
        /// </summary>
        /// <param name="list"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public List<int> GetParentId(List<int> list, int id)
        {
            // Stops as soon as an id is already present, since its ancestors were added along with
            // it. The same list instance is filled and returned.
            if (!list.Contains(id))
                list.Add(id);
            else
                return list;
            // Integer division moves up one level, e.g. 20304 gives 203 and then 2. The walk ends
            // when the quotient reaches 0.
            int parent = id / 100;
            if (parent > 0)
                list = GetParentId(list, parent);
            else
                return list;
            return list;
        }
        #endregion  ===========菜单组===========

        #region 添加菜单


        public string InsertMenuGroupRelationship(MenuPermission menu)
        {
            MenuGroup defaultGroup = Dao.Query<MenuGroup>().FirstOrDefault(t => !t.IsEdit);
            // Returns null rather than an error message when there is no template group, and no
            // layout row is written.
            if (defaultGroup == null)
                return null;
            List<MenuGroupRelationship> allMenuRelationship = new List<MenuGroupRelationship>();
            using (var def = new MenuAccessor())
            {
                allMenuRelationship = def.GetMenuByGroupId(defaultGroup.Id);
            }
            MenuGroupRelationship firstMenu = null;
            // Picks the top-level row (MenuType 2) by its fixed title. Type 0 goes under "系统配置",
            // -1 under "看板", and any other type under "报表".
            switch (menu.Type)
            {
                case 0:
                    firstMenu = allMenuRelationship.FirstOrDefault(t => t.CustomTitle == "系统配置" && t.MenuType == 2);
                    break;
                case -1:
                    firstMenu = allMenuRelationship.FirstOrDefault(t => t.CustomTitle == "看板" && t.MenuType == 2);
                    break;
                case 1:
                default:
                    firstMenu = allMenuRelationship.FirstOrDefault(t => t.CustomTitle == "报表" && t.MenuType == 2);
                    break;
            }
            // The new id follows the highest existing child id, e.g. parent 3 whose last child is
            // 304 gives 305. Settings menus (Type 0) are stored as not editable.
            int relationCount = allMenuRelationship.Where(t => t.ParentId == firstMenu.Id).Select(t => t.Id - firstMenu.Id * 100).DefaultIfEmpty(0).Max();
            var record = new MenuGroupRelationship
            {
                Id = firstMenu.Id * 100 + relationCount + 1,
                ParentId = firstMenu.Id,
                MenuGroupId = defaultGroup.Id,
                Component = menu.Component,
                CustomTitle = menu.Title,
                MenuType = 0,
                IsShow = 0,
                IsEdit = menu.Type == 0 ? 0 : 1
            };
            return Dao.Insert(record, true);
        }

        #endregion 添加菜单

        #region 菜单配置

        public string EditMenuSetting(List<MenuSettingRequestM> modelList)
        {
            var menuList = Dao.Query<MenuPermission>().ToList();
            List<MenuGroupRelationship> InsertData = new List<MenuGroupRelationship>();
            // Numbers the posted tree from root 0 and hands all rows to the accessor together with
            // group 1.
            InsertData = HandleRelationshipInsertData(InsertData, modelList, 0);
            using (var def = new MenuAccessor())
            {
                return def.HandelMenuSettingInsertData(InsertData, 1);
            }

        }

        public List<MenuGroupRelationship> HandleRelationshipInsertData(List<MenuGroupRelationship> insertData, List<MenuSettingRequestM> list, int pId)
        {
            // Siblings under pId are numbered from pId*100+1 upward. The walk is depth-first, so
            // each row's children follow it directly: roots 1 and 2, then 201 and 202 under row 2.
            int id = pId * 100 + 1;
            MenuGroupRelationship record = null;
            foreach (var item in list)
            {
                record = new MenuGroupRelationship
                {
                    Id = id,
                    ParentId = pId,
                    MenuGroupId = 1,
                    Component = item.Component,
                    CustomTitle = item.Title,
                    MenuType = item.MenuType,
                    IsShow = 0,
                    IsEdit = !item.Disabled ? 1 : 0
                };
                insertData.Add(record);
                // Children must not be null, because foreach would throw. Each recursion appends
                // to the same list.
                insertData = HandleRelationshipInsertData(insertData, item.Children, id);
                id++;
            }
            return insertData;
        }
        #endregion 菜单配置

        #region 菜单权限配置

        /// <summary>
        /// 菜单权限修改或者增加
        /// </summary>
        /// <param name="model">菜单权限</param>
        /// <returns></returns>
        public string EditAndAddMenuAuth(MenuAuthRequestM model)
        {
            bool isAdd = false;
            // Group ids below 2 create a new group named MenuGroupName. Any higher id passes the
            // id, name and rows to EditMenuAuth.
            if (model.MenuGroupId < 2)
            {
                isAdd = true;
            }
            List<MenuGroupAuthship> list = new List<MenuGroupAuthship>();
            MenuGroupAuthship authship = null;
            model.Components.ForEach(component =>
            {
                // Every posted component becomes an auth row with IsShow 1.
                authship = new MenuGroupAuthship
                {
                    Component = component,
                    IsShow = 1
                };
                list.Add(authship);
            });
            using (var def = new MenuAccessor())
            {
                if (isAdd)
                {
                    return def.AddMenuAuth(model.MenuGroupName, list);
                }
                else
                {
                    return def.EditMenuAuth(model.MenuGroupId, model.MenuGroupName, list);
                }
            }
        }

        #endregion
    }
}
