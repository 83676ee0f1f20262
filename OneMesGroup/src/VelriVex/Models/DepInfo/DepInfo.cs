/*
 * Holds the department form identifier and a nested response shape matching what
 * GalaxyClient.Common returns. The outer Result is a DepInfoResult holding ResponseStatus and an
 * inner Result with Id, masterID, status texts and Number. DepInfoResultStaus keeps only
 * IsSuccess, typed as bool here, while Common reads it as text.
 */
using System;
using Apewer;


namespace One.MesGroup.VelriVex.Models.DepInfo
{
    public class DepInfo
    {
        
        public readonly string FormId = "BD_Department";//标识
    }


    [Serializable]
    public class DepInfoViewResponse
    {



        public DepInfoResult Result { get; set; } //返回报头信息
    }

    [Serializable]
    public class DepInfoResult
    {




        public DepInfoResultStaus ResponseStatus { get; set; }  //返回狀態信息


        

        public DepInfoResultResult Result { get; set; } //返回主要信息
    }

    [Serializable]
    public class DepInfoResultStaus
    {

        public bool IsSuccess { get; set; }

    }


    [Serializable]
    public class DepInfoResultResult
    {

        public string Id { get; set; }

        public string masterID { get; set; }

        public string DocumentStatus { get; set; }

        public string ForbidStatus { get; set; }

        public string Number { get; set; }
    }
}
