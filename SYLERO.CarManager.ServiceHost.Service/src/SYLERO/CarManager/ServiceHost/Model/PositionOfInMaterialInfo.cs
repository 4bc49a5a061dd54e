/*
 * A per-position row of an inbound material line: which device, how many and where, linked back
 * through InMaterialInfoId. Unlike its outbound counterpart, every field here is non-nullable.
 */
namespace SYLERO.CarManager.ServiceHost.Model
{
    /// <summary>
    /// 入库明细（库位）
    /// </summary>
    public class PositionOfInMaterialInfo
    {
        public int Id { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string DeviceNo { get; set; }
        public string ModelName { get; set; }
        public int InMaterialInfoId { get; set; }
        public int Num { get; set; }
        public string Position { get; set; }
        public int Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
