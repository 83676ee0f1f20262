/*
 * Serves the MES sync endpoints under the "sync" API. Each action hands its work to Mes as a
 * callback that receives a MesFactory.Service. The lookup actions write their answer into
 * Response.Data, either as a { message = value } object or as a plain serialized list, and return
 * an empty string. The save and delete actions deserialize Request.Data into a MesFactory type and
 * return the string the service method gives back. The Iv actions pass the controller's Profile to
 * the service.
 */
using System;
using Apewer;

namespace One.MesSync
{
    [Api("sync")]
    public class SyncController : ControllerBase
    {
        public void SetVariable()
        {
            Mes(delegate (MesFactory.Service service)
            {
                var field = Request.Data.GetProperty("field");
                var value = Request.Data.GetProperty("value");
                service.SetVariable(field, value);
                // SetVariable is void, so whatever Mes produces from this callback is discarded.
                return "";
            });

        }

        public string GetIvMaxAiid()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                // The service result is converted with Int64() before it is wrapped as { message =
                // max }.
                var max = service.GetMaxIvAiid(Profile).Int64();
                Response.Data = new { message = max }.ToJson();
                return "";
            });
        }

        public string SaveIvTestData()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                // Request.Data is read as a JSON array of Iv items, and the service's returned
                // string becomes the action's result.
                var iv = Request.Data.Array<MesFactory.Iv>();
                return service.SaveIv(iv, Profile);
            });
        }

        public string GetIvHistMaxAiid()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var max = service.GetMaxIvHistAiid(Profile).Int64();
                Response.Data = new { message = max }.ToJson();
                return "";
            });
        }

        public void SaveIvHistTestData()
        {
            Mes(delegate (MesFactory.Service service)
            {
                var ivs = Request.Data.Array<MesFactory.IvHist>();
                service.SaveIvHist(ivs, Profile);
                // This returns null where the other callbacks return an empty string; the outer
                // action is void either way.
                return null;
            });
        }

        public string GetPackpalletMaxTime()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                // Unlike the Iv lookups, the pallet-time and serial-trace lookups take no profile.
                Int64 max = service.GetMaxPackPalletTime();
                Response.Data = new { message = max }.ToJson();
                return "";
            });
        }

        public string SavePackPallet()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var pallet = Request.Data.Object<MesFactory.PalletSync>();
                return service.SavePallet(pallet);
            });
        }

        public string DeletePackPallet()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var pallet = Request.Data.Object<MesFactory.DeletePallet>();
                return service.DealDeletePallets(pallet);
            });
        }

        public string ListVariable()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var variables = service.ListVariable();
                // The variable list is serialized straight into Response.Data, without the {
                // message } wrapper the max-value actions use.
                Response.Data = variables.ToJson();
                return "";
            });
        }

        public string GetMaxSerialTrace()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var messageID = service.GetMaxSerialTrace();
                Response.Data = new { message = messageID }.ToJson();
                return "";
            });
        }

        public string SaveSerial()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var serial = Request.Data.Object<MesFactory.SerialSync>();
                return service.DealSerial(serial);
            });
        }

        public string GetPalletCheckMaxTime()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                Int64 max = service.GetMaxPalletCheckTime();
                Response.Data = new { message = max }.ToJson();
                return "";
            });
        }

        public string SaveChackPallet()
        {
            return Mes(delegate (MesFactory.Service service)
            {
                var pallet = Request.Data.Object<MesFactory.PackCheckRequest>();
                return service.SaveCheckPallet(pallet);
            });
        }

        public void GetPalletCheckHandle()
        {
            Mes(delegate (MesFactory.Service service)
            {
                // This uses Factory.Profile rather than the controller's Profile passed by the Iv
                // actions.
                var request = service.NewHandles(Factory.Profile);
                Response.Data = request.ToJson();
                return "";
            });
        }
    }
}
