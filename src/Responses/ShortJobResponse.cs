/*
 * Compact job-list entry from the cloud API with two derived labels. One is a standardized
 * identifier and the other is a Job, Unit or Location category computed from JobType.
 */
using dmsCloudService.Common;
using System;

namespace dmsCloudService.ApiClient.Responses
{
    public class ShortJobResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public string TimeZone { get; set; }
        public bool IsDeleting { get; set; }
        public string LicenseId { get; set; }
        public Enums.JobType JobType { get; set; }
        public string StandardIdentifier
        {
            get
            {
                // Same rule as in CloudJobResponse: a 15-character identifier is kept, otherwise
                // the start time formatted yyyyMMdd_HHmmss is used. With no start time, the
                // identifier is returned as is, even when null or empty.
                if (string.IsNullOrEmpty(Identifier) || Identifier.Length != 15)
                {
                    return StartTime?.ToString("yyyyMMdd_HHmmss") ?? Identifier;
                }

                return Identifier;
            }
        }
        public string JobTypeStr
        {
            get
            {
                // Groups job types under three labels, so a WitsmlLogUnit maps to Unit, a
                // PullLocationBySNPartition to Location and a Blackbox to Job.
                switch (JobType)
                {
                    case Enums.JobType.RecordingJob:
                    case Enums.JobType.LoggingJob:
                    case Enums.JobType.ExportJob:
                    case Enums.JobType.VirtualImportJob:
                    case Enums.JobType.PullFromUnitBySN:
                    case Enums.JobType.Blackbox:
                        return "Job";

                    case Enums.JobType.RecordingUnit:
                    case Enums.JobType.VirtualImportUnit:
                    case Enums.JobType.PullUnitBySNPartition:
                    case Enums.JobType.WitsmlLogUnit:
                        return "Unit";

                    case Enums.JobType.RecordingLocation:
                    case Enums.JobType.PullLocationBySNPartition:
                    case Enums.JobType.WitsmlLogLocation:
                        return "Location";

                    // Any JobType value not named in the cases above yields an empty string rather
                    // than an exception.
                    default:
                        return string.Empty;
                }
            }
        }
    }
}
