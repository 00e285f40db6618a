/*
 * Name/value job property from the cloud API, tied to a job by JobId, with a deletion flag and a
 * long modification time.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class CloudJobPropertyResponse
    {
        public int DmsId { get; set; }
        public int JobId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Key { get; set; }
        public bool Internal { get; set; }
        public bool IsDeleted { get; set; }
        public long ModificationDateTimeUtc { get; set; }
    }
}
