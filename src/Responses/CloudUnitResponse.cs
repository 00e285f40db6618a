/*
 * Unit record from the cloud API that pairs the cloud Id with DmsId and carries connection text,
 * names, UId and its channel responses.
 */
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class CloudUnitResponse
    {
        public int Id { get; set; }
        public int DmsId { get; set; }
        public string Connection { get; set; }
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string LastProcessed { get; set; }
        public string UId { get; set; }
        public IEnumerable<CloudChannelResponse> Channels { get; set; }
    }
}
