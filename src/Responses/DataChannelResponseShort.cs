/*
 * One channel value: channel id, name, long timestamp, numeric value and unit code.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class DataChannelResponseShort
    {
        public int ChannelId { get; set; }
        public string Name { get; set; }
        public long Timestamp { get; set; }
        public double Value { get; set; }
        public string UnitCode { get; set; }
    }
}
