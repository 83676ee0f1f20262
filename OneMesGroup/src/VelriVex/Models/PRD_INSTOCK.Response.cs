/*
 * BatchSaveResponse adds no members; it only gives the ERPCommonEntity shape a name for batch save
 * results.
 */
using System;

namespace One.MesGroup.VelriVex.Models
{
    [Serializable]
    public class BatchSaveResponse : ERPCommonEntity
    {
    }
}
