/*
 * A batch of events plus a LastModification value as a long number.
 */
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class EventWithDateTimeFormatResponse
    {
        public IEnumerable<CloudEventResponse> Events { get; set; }
        public long LastModification { get; set; }
    }
}
