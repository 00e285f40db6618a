/*
 * Event record from the cloud API with its cloud Id, DmsId, type, text, sender details and
 * deletion flag. All its times, including Timestamp and the UTC sender and modification times, are
 * long numbers rather than DateTime.
 */
using System;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Responses
{
    public class CloudEventResponse
    {
        public int Id { get; set; }
        public int DmsId { get; set; }
        public long Timestamp { get; set; }
        public string Text { get; set; }
        public string Parameters { get; set; }
        public EventType Type { get; set; }
        public string EventState { get; set; }
        public string MessageCode { get; set; }
        public string SenderMessageId { get; set; }
        public string SenderName { get; set; }
        public string SenderUId { get; set; }
        public long SenderDateTimeUtc { get; set; }
        public long ModificationDateTimeUtc { get; set; }
        public bool IsDeleted { get; set; }
    }
}
