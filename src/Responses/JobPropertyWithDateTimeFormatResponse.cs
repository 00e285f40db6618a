/*
 * A batch of job properties plus a LastModification value as a long number.
 */
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class JobPropertyWithDateTimeFormatResponse
    {
        public IEnumerable<CloudJobPropertyResponse> JobProperties { get; set; }
        public long LastModification { get; set; }
    }
}
