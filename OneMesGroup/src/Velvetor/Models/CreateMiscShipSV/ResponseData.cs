/*
 * Carries a service reply with a data string, an error code, a message and a boolean status flag.
 */
namespace One.MesGroup.Velvetor.Models.CreateMiscShipSV
{
    public class ResponseData
    {
        public string Data { set; get; }
        public string errorCode { set; get; }
        public string Msg { set; get; }
        public bool status { set; get; }
    }
}
