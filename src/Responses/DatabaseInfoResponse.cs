/*
 * Database size in MB and GB, the GB limit and the percentage of it used.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class DatabaseInfoResponse
    {
        public double SizeMb { get; set; }
        public double SizeGb { get; set; }
        public int LimitGb { get; set; }
        public double LimitUsedPct { get; set; }
    }
}
