/*
 * Reads a GetOrderProgress request, resolves its factories through the server Service and opens a
 * database connection per factory using that factory's address, type, store, user and pass.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One.MesGroup.Menu;
using One.MesGroup.Poly;
using One.MesGroup.Server;

namespace One.MesGroup.Report
{
    public sealed class OrderProgressService : ServiceBase<AccessorBase>
    {

        private Service _baseService = new Service();

        public  void GetOrderProgress(object req)
        {
            var iModel = (GetOrderProgress)req;
            // Quotes are doubled and names rejoined with ',' so A,B becomes A','B for use inside a
            // quoted SQL list.
            var factory = string.Join("','", Array.ConvertAll(iModel.factory.Split(','), x => x.Replace("'", "''")));
            var iServices = _baseService.GetFactory(factory);
            var sListWip = new List<string>();
            foreach (var iService in iServices)
            {
                string sql = "";
                using (var read = _baseService.DBConnect(iService._address, iService._type, iService._store, iService._user, iService._pass).Query(sql)){}
            }  
        }
    }
}
