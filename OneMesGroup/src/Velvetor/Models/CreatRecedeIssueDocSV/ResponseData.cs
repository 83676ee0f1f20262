/*
 * Carries a service reply: a data string, an error code, a message and a boolean status.
 */
namespace One.MesGroup.Velvetor.Models.CreatRecedeIssueDocSV
{
    public class ResponseData
    {
        public string Data { set; get; }
        public string errorCode { set; get; }
        public string Msg { set; get; }
        public bool status { set; get; }
    }
}
