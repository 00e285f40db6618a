namespace dmsCloudService.Common
{
    public static class Enums
    {
        public enum JobType
        {
            RecordingJob,
            LoggingJob,
            ExportJob,
            VirtualImportJob,
            PullFromUnitBySN,
            Blackbox,
            RecordingUnit,
            VirtualImportUnit,
            PullUnitBySNPartition,
            WitsmlLogUnit,
            RecordingLocation,
            PullLocationBySNPartition,
            WitsmlLogLocation
        }

        /// <summary>
        /// The server sends event types as numbers and callers cast them, so no member is named.
        /// </summary>
        public enum EventType
        {
        }
    }
}
