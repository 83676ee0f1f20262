/*
 * Reads and writes material attribute rows and material-type attribute definitions as SQL text run
 * through the inherited Query, Execute, Insert and Delete helpers, with each instance bound to the
 * profile given to its constructor. Material attributes are inserted in bulk, removed by selecting
 * one material's flagged rows and deleting each by key, and counted to see whether attribute ids
 * are referenced. Type definitions are listed with optional filters, saved after a duplicate
 * check, and retired with Status 9.
 */
using Apewer;
using Apewer.Source;
using Newtonsoft.Json.Linq;
using One.Wms.Rm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.Wms.Rm
{
    public class RmMaterialAttributeAccessor : RmAccessorBase
    {
        public RmMaterialAttributeAccessor(string profile, OneLanguage lang) : base(profile, lang)
        {
        }

        public RmMaterialAttributeAccessor(string profile, IDbClient source, OneLanguage lang) : base(profile, source, lang)
        {
        }

        /// <summary>
        /// Doubles each single quote so the text fits inside a quoted SQL literal, e.g. it's
        /// becomes it''s; a null value gives null.
        /// </summary>
        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

        public bool AddAttribute(int materialId, List<RMaterialAttributeClass> attributes)
        {
            // Each row gets the same material id as text and this accessor's RmProfile.
            IEnumerable<RMaterialAttribute> list = attributes.Select(a => new RMaterialAttribute
            {
                MaterialId = materialId.ToString(),
                AttributeId = a.AttributeId,
                AttrValue = a.AttrValue,
                AttrValueCode = a.AttrValueCode,
                Profile = RmProfile
            });
            return Insert(list.ToList()).Success;
        }

        public bool DeleteAttribute(int materialId)
        {
            string query = $"select * from rm_material_attribute where   MaterialId = {materialId} and _flag = 1";
            var infos = Query<RMaterialAttribute>(query);
            string result = string.Empty;
            foreach (var item in infos)
            {
                // Each Delete result string is appended, so true comes back only when every call
                // returned empty text, or when no rows matched and result stays string.Empty.
                result += Delete<RMaterialAttribute>(item.Key);
            }
            return result.IsEmpty() ? true : false;
        }

        public bool CheckInUse(List<int> attributeIds)
        {
            // Joins the ids into an IN list, e.g. [3, 7] gives in (3,7).
            string strWhere = " and AttributeId in (" + string.Join(",", attributeIds) + ")";
            string query = "select count(*) from rm_material_attribute where  _flag = 1 " + strWhere;
            using (var reader = Query(query))
            {
                // A failed query reports not in use rather than an error.
                if (!reader.Success)
                {
                    return false;
                }
                // The cast unboxes, so Value() must return an Int32.
                return (int)reader.Value() > 0;
            }

        }


        public List<RMaterialTypeAttribute> GetMaterialTypeAttributeList(string key, string status, string code)
        {
            // Status 9 marks a deleted definition and is always excluded; the left join keeps
            // attributes whose material type is missing or inactive, leaving MaterialTypeName
            // null.
            string sql = $@"select A._key,A.MaterialTypeId,A.Name,A.Code,A.Status,B.Name MaterialTypeName, A.CreateTime, A.CreateUserName from rm_material_type_attribute A
                left join rm_material_type B on A.MaterialTypeId = B._key and B.Status = 1 and B._flag=1
              
                where A.Status <> 9";
            if (!string.IsNullOrEmpty(key))
            {
                sql += $" and A.MaterialTypeId = '{Escape(key)}'";
            }
            if (!string.IsNullOrEmpty(status))
            {
                sql += $" and A.Status = '{Escape(status)}'";
            }
            if (!string.IsNullOrEmpty(code))
            {
                // Matches code as a substring of either Name or Code, e.g. ab matches Cabin.
                sql += $" and (A.Name like '%{Escape(code)}%' or A.Code like '%{Escape(code)}%')";
            }

            using (var reader = Query(sql))
            {
                return Apewer.Source.SourceUtility.Fill<RMaterialTypeAttribute>(reader).ToList();
            }

        }

        public string SaveTypeAttribute(EditRMaterialTypeAttributeModel model, string username)
        {
            // Looks for a live definition under the same material type already using the new Name
            // or Code.
            string sql = $@"select Name,Code from rm_material_type_attribute
                where Status <> 9 and MaterialTypeId = '{Escape(model.MaterialTypeId)}' and (Name = '{Escape(model.Name)}'  or Code = '{Escape(model.Code)}') and _flag=1 ";
            // When editing, the edited row is left out so saving it unchanged is not a duplicate.
            if (!string.IsNullOrEmpty(model.Id))
            {
                sql += $"and _key <> '{Escape(model.Id)}'";
            }
            using (var reader = Query(sql))
            {
                if (reader.Rows > 0)
                {
                    MaterialTypeName[] atts = SourceUtility.Fill<MaterialTypeName>(reader);
                    // Only the first conflicting row is named, filling {0} with its name and {1}
                    // with its Code.
                    return Lang.First(320584, "已经存在数据{0}[{1}]. 无法重复添加", new string[] { atts[0].name, atts[0].Code });

                }
                else
                {
                    // The insert is always built, with a new key from TextUtility.Key(), a text
                    // CreateTime and a numeric _created stamp; it is replaced by the update when
                    // model.Id is set.
                    string sqlInsert = string.Format(@"INSERT INTO [rm_material_type_attribute]([_key], [_flag], [MaterialTypeId], [MaterialTypeName], [Name], [Code], [Status], [CreateTime], [CreateUserName], [_created], [_updated], [rm_profile]) VALUES 
                                (N'{0}', 1, '{1}', N'{2}', N'{3}', N'{4}', '{5}', N'{6}', N'{7}', {8}, null, N'{9}');", TextUtility.Key(), Escape(model.MaterialTypeId), Escape(model.MaterialTypeName), Escape(model.Name), Escape(model.Code), Escape(model.Status), DateTime.Now.Lucid(true, true, true, true), Escape(username), DateTime.Now.Stamp(), Escape(RmProfile));
                    if (!string.IsNullOrEmpty(model.Id))
                    {
                        // Leaves _key, _flag, creation fields and rm_profile untouched and
                        // refreshes _updated.
                        sqlInsert = string.Format(@"UPDATE [rm_material_type_attribute] SET [MaterialTypeId] = '{0}', [MaterialTypeName] = N'{1}', [Name] = N'{2}', [Code] = N'{3}',  [_updated] = {4},Status='{5}'
                         WHERE [_key] = N'{6}' ;", Escape(model.MaterialTypeId), Escape(model.MaterialTypeName), Escape(model.Name), Escape(model.Code), DateTime.Now.Stamp(), Escape(model.Status), Escape(model.Id));

                    }

                    var executeReader = Execute(sqlInsert);
                    if (!executeReader.Success)
                    {
                        return executeReader.Message;
                    }
                    return null;


                }
            }




        }


        public string deleteAttribute(string ids)
        {
            // The value is compared with one _key; the row stays in the table, hidden from the
            // list and the duplicate check by Status 9.
            string sql = $"update rm_material_type_attribute  set Status = 9 , _flag=0 where _key ='{Escape(ids)}'";

            var executeReader = Execute(sql);
            if (!executeReader.Success)
            {
                return executeReader.Message;
            }
            return null;

        }


    }
}
