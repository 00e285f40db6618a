/*
 * Channel entry from the cloud API that pairs the cloud Id with DmsId and carries names, unit text
 * and a privilege flag.
 */
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Responses
{
    public class CloudChannelResponse
    {
        public int Id { get; set; }
        public int DmsId { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string NameUser { get; set; }
        public bool RequiresSpecialPrivileges { get; set; }
        public string LastProcessed { get; set; }
    }
}
