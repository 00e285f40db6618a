/*
 * Pins down two computed properties of the job responses: StandardIdentifier, which keeps a
 * 15-character identifier and otherwise formats StartTime as yyyyMMdd_HHmmss when one is set, and
 * JobTypeStr, which maps each job type to a group name.
 */
using System;
using dmsCloudService.ApiClient.Responses;
using Xunit;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Tests
{
    public class ResponseRulesTests
    {
        private static readonly DateTime Start = new DateTime(2024, 3, 5, 7, 8, 9);

        [Fact]
        public void StandardIdentifierKeepsFifteenCharactersElseFormatsStartTimeIfAny()
        {
            // Both 15-character identifiers are kept even when StartTime would give a different
            // value.
            Assert.Equal("20240101_000000", new CloudJobResponse { Identifier = "20240101_000000", StartTime = Start }.StandardIdentifier);
            Assert.Equal("20240305_070809", new CloudJobResponse { Identifier = "job-1", StartTime = Start }.StandardIdentifier);
            Assert.Equal("ABCDEFGHIJKLMNO", new ShortJobResponse { Identifier = "ABCDEFGHIJKLMNO", StartTime = Start }.StandardIdentifier);
            Assert.Equal("20240305_070809", new ShortJobResponse { Identifier = null, StartTime = Start }.StandardIdentifier);
            // With no StartTime set, a short identifier and an empty one are returned unchanged.
            Assert.Equal("job-1", new CloudJobResponse { Identifier = "job-1" }.StandardIdentifier);
            Assert.Equal(string.Empty, new ShortJobResponse { Identifier = string.Empty }.StandardIdentifier);
        }

        [Fact]
        public void JobTypeStrGroupsJobTypes()
        {
            Assert.Equal("Job", new ShortJobResponse { JobType = JobType.Blackbox }.JobTypeStr);
            Assert.Equal("Unit", new ShortJobResponse { JobType = JobType.WitsmlLogUnit }.JobTypeStr);
            Assert.Equal("Location", new ShortJobResponse { JobType = JobType.RecordingLocation }.JobTypeStr);
            // A value outside the defined job types maps to an empty string rather than throwing.
            Assert.Equal(string.Empty, new ShortJobResponse { JobType = (JobType)99 }.JobTypeStr);
        }
    }
}
