/*
 * Plain settable data for one event, with no logic. TypeOfEvent uses the EventType enum, which
 * names no members, so any value it holds is a cast number such as (EventType)3.
 */
using System;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.DbLayer.Entities
{
    public class Event
    {
        public int Id { get; set; }
        public DateTime DateTime { get; set; }
        public string EventText { get; set; }
        public string Parameters { get; set; }
        public EventType TypeOfEvent { get; set; }
        public string EventState { get; set; }
        public string MessageCode { get; set; }
        public string SenderMessageID { get; set; }
        public string SenderName { get; set; }
        public string SenderUID { get; set; }
        public DateTime SenderDateTimeUTC { get; set; }
        public DateTime ModificationDateTimeUTC { get; set; }
        public bool IsDeleted { get; set; }
    }
}
