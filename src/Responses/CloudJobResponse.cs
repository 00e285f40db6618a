/*
 * Job record from the cloud API with its units, times, type and license.
 */
using System;
using System.Collections.Generic;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Responses
{
    public class CloudJobResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public JobType JobType { get; set; }
        public string LicenseId { get; set; }
        public string TimeZone { get; set; }
        public string StandardIdentifier
        {
            get
            {
                // An identifier of exactly 15 characters is kept. Any other identifier, or none,
                // is replaced by the start time formatted yyyyMMdd_HHmmss, itself 15 characters.
                // With no start time, the original identifier comes back even when null or empty.
                if (string.IsNullOrEmpty(Identifier) || Identifier.Length != 15)
                {
                    return StartTime?.ToString("yyyyMMdd_HHmmss") ?? Identifier;
                }

                return Identifier;
            }
        }
        public IList<CloudUnitResponse> Units { get; set; }
    }
}
