/*
 * Reads and writes menu groups, their layouts and visible components, and roles, through the query
 * helpers inherited from AccessorBase. Removal is a soft delete that sets _flag to 2 and stamps
 * _updated, and reads filter on _flag = 1. The replace operations soft-delete a group's old rows
 * and then insert the new ones inside one InTransaction callback, which returns the first error it
 * meets.
 */
using Apewer;
using Apewer.Source;
using One.MesGroup;
using One.MesGroup.Menu;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.SoldeVel.Menu
{

    /// <summary>菜单、菜单组与角色的数据访问（mes_group）。</summary>
    public class MenuAccessor : AccessorBase
    {

        public MenuAccessor() { }

        public MenuAccessor(IDbClient source) : base(source) { }

        /// <summary>列出正常状态的全部记录。</summary>
        public T[] Query<T>() where T : class, IRecord, new() => List<T>();

        /// <summary>是否存在满足全部条件的正常记录。</summary>
        public bool IsExist<T>(params string[] conditions)
        {
            // Conditions are raw SQL fragments joined with and, for example ("a = 1", "b = 2")
            // gives "where a = 1 and b = 2". No _flag filter is added, so callers must include
            // _flag = 1 to count only normal rows.
            var sql = "select count(*) from " + Table<T>() + " where " + string.Join(" and ", conditions);
            return Cell(sql).Int64() > 0;
        }

        public Role[] ListRole() => List<Role>();

        /// <summary>
        /// Returns null when no normal role has this id.
        /// </summary>
        public Role GetRole(long id) => Query<Role>("select * from " + Table<Role>() + " where _flag = 1 and id = " + id).FirstOrDefault();

        public RolePermission[] ListRolePermission(string roleKey)
        {
            var sql = "select * from " + Table<RolePermission>() + " where _flag = 1 and role_key = @roleKey";
            // roleKey is sent as the bound parameter @roleKey, taken from the anonymous object's
            // property of the same name.
            return Query<RolePermission>(sql, new { roleKey });
        }

        public string[] ListAllMenuNames() => Column("select name from " + Table<MenuPermission>() + " where _flag = 1");

        /// <summary>菜单组的布局，按菜单标识排序。</summary>
        public List<MenuGroupRelationship> GetMenuByGroupId(int groupId)
        {
            // Rows come back in ascending id order.
            var sql = "select * from " + Table<MenuGroupRelationship>() + " where _flag = 1 and menu_group_id = " + groupId + " order by id";
            return Query<MenuGroupRelationship>(sql).ToList();
        }

        /// <summary>从全部菜单组的布局中移除组件，返回错误信息。</summary>
        public string DeleteMenuRelationship(string component)
        {
            // Soft-deletes the component from every group's layout at once. The Execute result is
            // turned into null on success or its message on failure.
            var sql = "update " + Table<MenuGroupRelationship>() + " set _flag = 2, _updated = " + Now + " where _flag = 1 and component = @component";
            var execute = Execute(sql, new { component });
            return execute.Success ? null : execute.Message;
        }

        /// <summary>以 data 替换菜单组的布局，返回错误信息。</summary>
        public string HandelMenuSettingInsertData(List<MenuGroupRelationship> data, int groupId)
        {
            return InTransaction(() =>
            {
                // The old layout is soft-deleted first, so that after the inserts only the rows in
                // data remain active for this group. A failed delete returns its message before
                // any insert runs.
                var delete = Execute("update " + Table<MenuGroupRelationship>() + " set _flag = 2, _updated = " + Now + " where _flag = 1 and menu_group_id = " + groupId);
                if (!delete.Success) return delete.Message;
                foreach (var record in data)
                {
                    // Overwrites MenuGroupId on the caller's objects, so any group id already set
                    // on a record is ignored.
                    record.MenuGroupId = groupId;
                    var error = Insert(record, true);
                    if (error.NotEmpty()) return error;
                }
                return null;
            });
        }

        /// <summary>新增可编辑的菜单组及其可见组件，返回错误信息。</summary>
        public string AddMenuAuth(string groupName, List<MenuGroupAuthship> list)
        {
            return InTransaction(() =>
            {
                var group = new MenuGroup();
                // The new id is the largest existing id plus one, for example 7 gives 8. The max
                // covers soft-deleted groups too, so their ids are not reused.
                group.Id = Cell("select max(id) from " + Table<MenuGroup>()).Int32() + 1;
                group.GroupName = groupName;
                group.IsEdit = true;
                var error = Insert(group, true);
                if (error.NotEmpty()) return error;
                return InsertAuthships(group.Id, list);
            });
        }

        /// <summary>修改菜单组的名称，并替换其可见组件，返回错误信息。</summary>
        public string EditMenuAuth(int groupId, string groupName, List<MenuGroupAuthship> list)
        {
            return InTransaction(() =>
            {
                // Only a normal group can be edited; a missing or deleted one returns the message
                // before its components are touched.
                var group = Query<MenuGroup>("select * from " + Table<MenuGroup>() + " where _flag = 1 and id = " + groupId).FirstOrDefault();
                if (group == null) return "菜单组不存在。";
                group.GroupName = groupName;
                var error = Update(group);
                if (error.NotEmpty()) return error;
                // The old visible components are soft-deleted after the rename succeeds, then list
                // is inserted in their place.
                var delete = Execute("update " + Table<MenuGroupAuthship>() + " set _flag = 2, _updated = " + Now + " where _flag = 1 and menu_group_id = " + groupId);
                if (!delete.Success) return delete.Message;
                return InsertAuthships(groupId, list);
            });
        }

        /// <summary>
        /// Shared by AddMenuAuth and EditMenuAuth. It sets each record's group id and inserts with
        /// a reset key, stopping at the first error so the enclosing transaction callback returns
        /// it. It returns null when every insert succeeds, and also when list is empty.
        /// </summary>
        string InsertAuthships(int groupId, List<MenuGroupAuthship> list)
        {
            foreach (var record in list)
            {
                record.MenuGroupId = groupId;
                var error = Insert(record, true);
                if (error.NotEmpty()) return error;
            }
            return null;
        }

    }

}
