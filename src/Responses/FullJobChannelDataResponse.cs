/*
 * Channel-data batch with last processed timestamps, export id and optional delay seconds.
 */
using System;
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class FullJobChannelDataResponse
    {
        public long LastProcessedTimestamp { get; set; }
        public long LastProcessedTimestampUtc { get; set; }
        public Guid ExportId { get; set; }
        public int? DelaySeconds { get; set; }

        /// <summary>
        /// Starts empty, so an instance never given channels enumerates as empty rather than null.
        /// </summary>
        public IEnumerable<DataChannelResponseShort> Channels { get; set; } = new List<DataChannelResponseShort>();
    }
}
