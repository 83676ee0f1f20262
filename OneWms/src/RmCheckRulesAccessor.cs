/*
 * Reads and writes material inspection rules in the rm_check_rules table through the query,
 * insert, update and delete helpers of RmAccessorBase. Lookups by material type count only rows
 * with _flag = 1. Adding builds new rule entities tagged with RmProfile. Updating loads rows,
 * matches them to models by key and saves the matches. Deleting first queries the requested ids,
 * then deletes each row one by one.
 */
using Apewer.Source;
using One;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace One.Wms
{
    /// <summary>
    /// 物料检验规则业务操作类
    /// </summary>
    public class RmCheckRulesAccessor : RmAccessorBase
    {
        public RmCheckRulesAccessor(string profile, OneLanguage lang)
            : base(profile, lang)
        {
        }

        /// <summary>
        /// Variant that hands an existing IDbClient to the base as well as the profile.
        /// </summary>
        public RmCheckRulesAccessor(string profile, IDbClient source, OneLanguage lang)
            : base(profile, source, lang)
        {
        }


        /// <summary>
        /// 根据物料种类Id获取检验规则Id
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public List<int> GetByMaterialTypeId(int typeId)
        {
            List<int> list = new List<int>();
            // typeId is an int, so it is formatted straight into the SQL text.
            string sql = string.Format("select Id from rm_check_rules where MaterialTypeId = {0}  and _flag = 1 ", typeId);
            using (var reader = Query(sql, null))
            {
                // A failed query returns the empty list, so callers cannot tell failure from a
                // type with no rules.
                if (!reader.Success) return list;
                foreach (DataRow item in reader.Table.Rows)
                {
                    // The unboxing cast needs the Id column to hold an Int32.
                    list.Add((int)item[0]);
                }
                return list;
            }
        }

        /// <summary>
        /// 根据物料类型Id获取检验规则
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public List<UpdateMaterialCheckRuleDetailModel> GetByDataId(string typeId)
        {
            string sql = "select * from rm_check_rules where MaterialTypeId = @typeId   and _flag = 1 ";
            var parameters = new Dictionary<string, object> { { "@typeId", typeId } };
            // The entity Key becomes the model Id, which UpdateRules later matches against.
            return Query<RCheckRules>(sql, parameters).Select(
                a => new UpdateMaterialCheckRuleDetailModel()
                {
                    Id = a.Key,
                    RuleName = a.RuleName,
                    RuleType = a.RuleType
                }).ToList();
        }

        /// <summary>
        /// 根据物料类型Id查询是否已定义该检验规则
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public bool IsNeedCheckMaterial(string typeId)
        {
            string sql = "select * from rm_check_rules where MaterialTypeId = @typeId   and _flag = 1 ";
            var parameters = new Dictionary<string, object> { { "@typeId", typeId } };
            using (var reader = Query(sql, parameters))
            {
                // True when at least one active rule row exists for the type.
                return reader.Rows > 0;
            }
        }

        public bool AddRules(string materialType, List<UpdateMaterialCheckRuleDetailModel> list)
        {
            // The model Id is not copied, so every entry becomes a new rule row.
            var ruleList = list.Select(a => new RCheckRules() { MaterialTypeId = materialType, RuleType = a.RuleType,  RuleName = a.RuleName,Profile=RmProfile }).ToList();
            return Insert(ruleList).Success;
        }


        public bool UpdateRules(List<UpdateMaterialCheckRuleDetailModel> list)
        {
            // Loads every row, with no _flag or material type filter.
            string sql = "select * from rm_check_rules  ";
            // Keys are strings, so model.Id is matched through ToString, e.g. Id 7 finds key "7".
            Dictionary<string, RCheckRules> dc = OneExtensions.ToDictionary(Query<RCheckRules>(sql, null), a => a.Key);

            var ruleList=new List<RCheckRules>();
            foreach (var model in list)
            {
                // Models whose Id has no row are skipped silently.
                if (dc.ContainsKey(model.Id.ToString()))
                {
                    dc[model.Id.ToString()].RuleName = model.RuleName;
                    dc[model.Id.ToString()].RuleType = model.RuleType;
                    ruleList.Add(dc[model.Id.ToString()]);
                }
            }

            return Update(ruleList).Success;
        }

        public bool DeleteRules(List<int> ids)
        {
            // For ids [3, 5] this gives " and id in (3,5)"; an empty list gives "in ()".
            var wheresql = " and id in (" + string.Join(",", ids) + ")";
            string sql = "select * from rm_check_rules where 1=1 " + wheresql;
            var dataIds = Query<RCheckRules>(sql, null);
            string errors = string.Empty;
            // Only ids the query actually returned are deleted.
            foreach (var data in dataIds)
            {
                errors += this.Delete<RCheckRules>(data.Key);
            }
            // True only when every Delete call returned an empty message.
            return errors.IsEmpty() ? true : false;
        }
        
    }

}
