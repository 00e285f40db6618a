/*
 * Data holder for a job; the example builds Identifier from StartDateTime, and JobType defaults to
 * RecordingJob.
 */
using System;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.DbLayer.Entities
{
    public class Job
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime StartDateTime { get; set; }
        public JobType JobType { get; set; }
    }
}
