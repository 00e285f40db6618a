/*
 * Exercises job, unit and channel calls of the API client against the server hosted by the shared
 * StubServer fixture. Each test creates its own jobs through CreateJob, which gives every job the
 * name, start time and licence derived from its identifier, then reads them back by id,
 * identifier, licence or type. Start's clock time 07:08:09 on 2024-03-05 matches the identifier
 * "20240305_070809" used for lookups.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.DbLayer.Entities;
using Xunit;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Tests
{
    public class JobTests : IClassFixture<StubServer>
    {
        private static readonly DateTime Start = new DateTime(2024, 3, 5, 7, 8, 9);

        private readonly StubServer server;

        public JobTests(StubServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Licence "LIC-" + identifier and a fresh Guid per job keep jobs from different tests
        /// apart on the shared server; units may be empty.
        /// </summary>
        private async Task<CloudJobResponse> CreateJob(string token, string identifier, JobType jobType = JobType.RecordingJob, params Unit[] units)
        {
            var job = new Job { Identifier = identifier, Name = "Job " + identifier, StartDateTime = Start, JobType = jobType };
            return await server.Api.CreateJob(job, units, "LIC-" + identifier, Guid.NewGuid(), token, null);
        }

        [Fact]
        public async Task CreatedJobIsReadBackByIdIdentifierAndLicence()
        {
            var token = await server.Token();
            var api = server.Api;
            var created = await CreateJob(token, "20240305_070809", JobType.LoggingJob,
                new Unit { Id = 11, Connection = "COM1", Name = "U1", NameUser = "First", UID = "uid-1" },
                new Unit { Id = 12, Connection = "COM2", Name = "U2", NameUser = "Second", UID = "uid-2" });

            // DmsId echoes the Id given to each Unit, while Id is the server's own unit id.
            Assert.Equal(new[] { 11, 12 }, created.Units.Select(u => u.DmsId));
            Assert.Equal("uid-2", created.Units[1].UId);
            Assert.False(string.IsNullOrEmpty(created.TimeZone));

            var byId = await api.GetJobById(created.Id, token, null);
            var byIdentifier = await api.GetJobByIdentifier("20240305_070809", token, null);
            var shortJob = await api.GetJobByIdentifierShort("20240305_070809", token, null);
            // The short lookups return no units and look the job up by the licence CreateJob
            // built.
            var byLicence = await api.GetJobsByLicenseIdShort("LIC-20240305_070809", token, null);

            Assert.Equal(created.Units.Select(u => u.Id), byId.Units.Select(u => u.Id));
            Assert.Equal(Start, byIdentifier.StartTime);
            Assert.Equal(JobType.LoggingJob, byIdentifier.JobType);
            Assert.Equal(2, byIdentifier.Units.Count);
            Assert.Equal(created.Id, shortJob.Id);
            // The short form leaves Units null rather than empty.
            Assert.Null(shortJob.Units);
            Assert.Equal(created.Id, Assert.Single(byLicence).Id);
        }

        [Fact]
        public async Task UpdatedJobWithAStopTimeLeavesTheLiveListOfItsLicence()
        {
            var token = await server.Token();
            var api = server.Api;
            var job = await CreateJob(token, "update-me");

            // The stop time one hour after Start is what removes the job from its licence's list,
            // as the last assertion shows.
            await api.UpdateJobById(job.Id, Start, Start.AddHours(1), "Renamed", token, null);
            await api.RecalculateJobById(job.Id, token, null);

            var read = await api.GetJobById(job.Id, token, null);
            Assert.Equal("Renamed", read.Name);
            Assert.Equal(Start.AddHours(1), read.StopTime);
            // The licence list only holds jobs without a stop time, so it is empty after the
            // update.
            Assert.Empty(await api.GetJobsByLicenseIdShort("LIC-update-me", token, null));
        }

        [Fact]
        public async Task AddedUnitIsFoundByUnitAndChannelId()
        {
            var token = await server.Token();
            var api = server.Api;
            var job = await CreateJob(token, "with-unit");

            var unit = await api.AddJobUnit(job.Id, new Unit { Id = 21, Connection = "TCP", Name = "U21", NameUser = "Added", UID = "uid-21" }, token, null);
            var first = await api.AddChannel(unit.Id, new Channel { Id = 1, Name = "Pressure", Unit = "bar" }, token, null);
            await api.AddChannel(unit.Id, new Channel { Id = 2, Name = "Flow", Unit = "l/min" }, token, null);
            // Looks the unit up with one channel's server id; the result carries just that
            // channel, not both.
            var found = await api.GetUnitByJobUnitAndChannelIds(unit.Id, first.Id, token, null);

            Assert.Equal(21, found.DmsId);
            Assert.Equal("uid-21", found.UId);
            Assert.Equal("Pressure", Assert.Single(found.Channels).Name);
            // An unknown channel id gives null rather than an error.
            Assert.Null(await api.GetUnitByJobUnitAndChannelIds(unit.Id, 9999, token, null));
        }

        [Fact]
        public async Task ChannelsAreAddedAndUpdated()
        {
            var token = await server.Token();
            var api = server.Api;
            var job = await CreateJob(token, "with-channels", JobType.RecordingJob, new Unit { Id = 31, Name = "U31" });
            var unitId = job.Units[0].Id;

            var several = await api.AddChannels(unitId, new[] { new Channel { Id = 1, Name = "A", Unit = "m" }, new Channel { Id = 2, Name = "B", Unit = "s" } }, token, null);
            var one = await api.AddChannel(unitId, new Channel { Id = 3, Name = "C", Unit = "kg", NameUser = "Mass" }, token, null);
            // Updates by the server channel id, while the Channel object carries the device-side
            // Id 2.
            var updated = await api.UpdateChannel(several[1].Id, new Channel { Id = 2, Name = "B2", Unit = "ms", NameUser = "Time" }, token, null);

            Assert.Equal(new[] { 1, 2 }, several.Select(c => c.DmsId));
            Assert.Equal("Mass", one.NameUser);
            Assert.True(updated);
            var channels = (await api.GetJobByIdentifier("with-channels", token, null)).Units[0].Channels.ToList();
            // The update keeps the channel in its original position between A and C.
            Assert.Equal(new[] { "A", "B2", "C" }, channels.Select(c => c.Name));
            Assert.Equal("ms", channels[1].Unit);
        }

        [Fact]
        public async Task JobsAreListedShortAndPagedByJobType()
        {
            var token = await server.Token();
            var api = server.Api;
            var first = await CreateJob(token, "location-1", JobType.WitsmlLogLocation);
            await CreateJob(token, "unit-1", JobType.RecordingUnit);
            // The three location jobs are created in this order, so the paged result can be
            // checked against creation order.
            var second = await CreateJob(token, "location-2", JobType.WitsmlLogLocation);
            var third = await CreateJob(token, "location-3", JobType.WitsmlLogLocation);

            var all = await api.GetCloudJobsShort(token, null);
            var paged = await api.GetCloudJobsShortPaged(new[] { JobType.WitsmlLogLocation }, 1, 2, token, null);

            // RecordingUnit is listed with the group name "Unit".
            Assert.Contains(all, j => j.Identifier == "unit-1" && j.JobTypeStr == "Unit");
            // The paged call returns only the requested job type and leaves out the first-created
            // location job.
            Assert.Equal(new[] { second.Id, third.Id }, paged.Select(j => j.Id));
            Assert.DoesNotContain(first.Id, paged.Select(j => j.Id));
        }

        [Fact]
        public async Task UnknownIdentifierGivesNull()
        {
            Assert.Null(await server.Api.GetJobByIdentifier("no-such-job", await server.Token(), null));
        }
    }
}
