/*
 * Exercises the data side of the API client against the server hosted by the StubServer fixture:
 * channel values posted as dynamic rows, dropped channel data, events, job properties, database
 * size and catalog feeds. Most tests first create a job with one unit and two channels through
 * CreateJob, post to it, then read the job back and compare values and millisecond timestamps.
 * Every time is built from Start, and the two conversion helpers give the epoch milliseconds
 * expected for fields the assertions read as local clock time and for fields they read as UTC.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.DbLayer.Entities;
using Newtonsoft.Json.Linq;
using Xunit;
using static dmsCloudService.Common.Enums;

namespace dmsCloudService.ApiClient.Tests
{
    /// <summary>
    /// One StubServer is shared by every test in the class, so each test creates its own job under
    /// a distinct identifier and reads back only that job.
    /// </summary>
    public class DataTests : IClassFixture<StubServer>
    {
        /// <summary>
        /// Has DateTimeKind.Unspecified, so what it stands for in UTC depends on which conversion
        /// helper below is applied.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 3, 5, 7, 0, 0);
        /// <summary>
        /// Passed to every post call; its identifier matches none of the jobs created here, and the
        /// data is read back through the created job's id.
        /// </summary>
        private static readonly Job DmsJob = new Job { Identifier = "data-job", Name = "Data", StartDateTime = Start };

        private readonly StubServer server;

        public DataTests(StubServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// A job with one unit and the channels Pressure (bar) and Flow (l/min).
        /// </summary>
        private async Task<(CloudJobResponse Job, IList<CloudChannelResponse> Channels)> CreateJob(string token, string identifier)
        {
            // No extra headers are sent (null), and the licence and Guid.Empty are only there to
            // satisfy the call.
            var job = await server.Api.CreateJob(new Job { Identifier = identifier, StartDateTime = Start }, new[] { new Unit { Id = 1, Name = "U" } }, "LIC", Guid.Empty, token, null);
            // Channels go onto the server id of the job's single unit; their names match the keys
            // that Row writes.
            var channels = await server.Api.AddChannels(job.Units[0].Id,
                new[] { new Channel { Id = 1, Name = "Pressure", Unit = "bar" }, new Channel { Id = 2, Name = "Flow", Unit = "l/min" } }, token, null);
            return (job, channels);
        }

        /// <summary>
        /// An ExpandoObject lets the post read each value by the same name as its channel, with the
        /// row time under "DateTime".
        /// </summary>
        private static dynamic Row(DateTime time, double pressure, double flow)
        {
            IDictionary<string, object> row = new ExpandoObject();
            row["DateTime"] = time;
            row["Pressure"] = pressure;
            row["Flow"] = flow;
            return row;
        }

        /// <summary>
        /// Reads the clock time as local, but always with the offset in force at Start, not at
        /// clockTime; with an offset of +01:00, Start.AddSeconds(2) gives the milliseconds of
        /// 06:00:02Z.
        /// </summary>
        private static long UtcMilliseconds(DateTime clockTime)
        {
            return new DateTimeOffset(clockTime, TimeZoneInfo.Local.GetUtcOffset(Start)).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Reads the same clock time as already UTC, so 07:00:02 gives 07:00:02Z; on a machine at
        /// UTC both helpers agree.
        /// </summary>
        private static long UtcTimeMilliseconds(DateTime utcTime)
        {
            return new DateTimeOffset(utcTime, TimeSpan.Zero).ToUnixTimeMilliseconds();
        }

        [Fact]
        public async Task PostedRowsAreReadBackOnceFromTheLastProcessedTime()
        {
            var token = await server.Token();
            var api = server.Api;
            var (job, channels) = await CreateJob(token, "rows");
            // A fresh id, checked to come back unchanged in the response.
            var exportId = Guid.NewGuid();

            var posted = await api.PostDynamicChannelData(DmsJob, channels, new[] { Row(Start.AddSeconds(1), 1.5, 10), Row(Start.AddSeconds(2), 2.5, 20) }, token, null);
            var data = await api.GetJobChannelData(job.Id, token, null, exportId);
            // Reading again from the returned timestamp should skip everything already delivered.
            var again = await api.GetJobChannelData(job.Id, token, null, exportId, data.LastProcessedTimestampUtc);

            Assert.Equal(HttpStatusCode.OK, posted.Item1);
            // The count is of values, not rows: 2 rows × 2 channels = "4".
            Assert.Equal("4", posted.Item2.Item);
            Assert.Equal(exportId, data.ExportId);
            // Values come row by row and, within a row, in channel order Pressure then Flow.
            Assert.Equal(new[] { 1.5, 10, 2.5, 20 }, data.Channels.Select(c => c.Value));
            Assert.Equal(new[] { "bar", "l/min", "bar", "l/min" }, data.Channels.Select(c => c.UnitCode));
            // The UTC field is the last row's time read as local, while the plain field is the
            // same clock time read as UTC.
            Assert.Equal(UtcMilliseconds(Start.AddSeconds(2)), data.LastProcessedTimestampUtc);
            Assert.Equal(UtcTimeMilliseconds(Start.AddSeconds(2)), data.LastProcessedTimestamp);
            // Nothing is newer than the last processed time, yet the timestamp is still echoed
            // rather than reset.
            Assert.Empty(again.Channels);
            Assert.Equal(data.LastProcessedTimestampUtc, again.LastProcessedTimestampUtc);
        }

        [Fact]
        public async Task DroppedChannelDataIsGone()
        {
            var token = await server.Token();
            var api = server.Api;
            var (job, channels) = await CreateJob(token, "drop");
            await api.PostDynamicChannelData(DmsJob, channels, new[] { Row(Start, 1, 2) }, token, null);

            // Both drop methods are covered, one per channel; each is followed by a read to show
            // the drop has already taken effect.
            await api.DropDataByChannelIds(new[] { channels[0].Id }, token, null);
            // Guid.Empty is passed as the export id here because the export id plays no part in
            // this test.
            var afterFirstDrop = await api.GetJobChannelData(job.Id, token, null, Guid.Empty);
            await api.DropChannelDataByChannelIds(new[] { channels[1].Id }, token, null);
            var afterSecondDrop = await api.GetJobChannelData(job.Id, token, null, Guid.Empty);

            Assert.Equal("Flow", Assert.Single(afterFirstDrop.Channels).Name);
            Assert.Empty(afterSecondDrop.Channels);
        }

        [Fact]
        public async Task PostingDataForAnUnknownChannelGivesNotFound()
        {
            // The name matches a row key, so only the unknown id 9999 can cause the failure.
            var unknown = new CloudChannelResponse { Id = 9999, Name = "Pressure" };

            var posted = await server.Api.PostDynamicChannelData(DmsJob, new[] { unknown }, new[] { Row(Start, 1, 2) }, await server.Token(), null);

            // On failure the second tuple item is null rather than an empty response.
            Assert.Equal(HttpStatusCode.NotFound, posted.Item1);
            Assert.Null(posted.Item2);
        }

        [Fact]
        public async Task EventsAreReadByTypeAndByLastModification()
        {
            var token = await server.Token();
            var api = server.Api;
            var (job, _) = await CreateJob(token, "events");
            // TypeOfEvent is i % 2, so events 1 and 3 get type 1 and events 2 and 4 get type 0;
            // modification times are Start plus 1 to 4 minutes.
            var events = Enumerable.Range(1, 4).Select(i => new Event
            {
                Id = i, DateTime = Start.AddMinutes(i), EventText = "Event " + i, TypeOfEvent = (EventType)(i % 2),
                SenderDateTimeUTC = Start, ModificationDateTimeUTC = Start.AddMinutes(i)
            }).ToList();

            await api.PostEvents(job.Id, DmsJob, events, false, token, null);
            // Reposting id 4 with new text and a later modification time (Start + 9 min) replaces
            // the earlier event 4 rather than adding a second one.
            await api.PostEvents(job.Id, DmsJob, new[] { new Event { Id = 4, DateTime = Start, EventText = "Event 4 again", TypeOfEvent = 0, SenderDateTimeUTC = Start, ModificationDateTimeUTC = Start.AddMinutes(9) } }, false, token, null);
            var odd = await api.GetEventsByJobIdAndType(job.Id, (EventType)1, token, null);
            var modified = await api.GetEventsByJobIdAndLastModificationTimestamp(job.Id, UtcTimeMilliseconds(Start.AddMinutes(1)), 1, 2, token, null);

            Assert.Equal(new[] { "Event 1", "Event 3" }, odd.Events.Select(e => e.Text));
            // An event's Timestamp is its DateTime read as local time, while SenderDateTimeUtc is
            // read as UTC.
            Assert.Equal(UtcMilliseconds(Start.AddMinutes(1)), odd.Events.First().Timestamp);
            Assert.Equal(UtcTimeMilliseconds(Start), odd.Events.First().SenderDateTimeUtc);
            // LastModification is the latest modification among the returned type-1 events, event
            // 3 at Start + 3 min.
            Assert.Equal(UtcTimeMilliseconds(Start.AddMinutes(3)), odd.LastModification);
            Assert.Equal(new[] { "Event 3", "Event 4 again" }, modified.Events.Select(e => e.Text));
            Assert.Equal(UtcTimeMilliseconds(Start.AddMinutes(9)), modified.LastModification);
        }

        [Fact]
        public async Task JobPropertiesAreReadAllAndByLastModification()
        {
            var token = await server.Token();
            var api = server.Api;
            var (job, _) = await CreateJob(token, "properties");
            // Only property 1 is marked Internal; modification times run from Start + 1 min to
            // Start + 3 min.
            var properties = Enumerable.Range(1, 3).Select(i => new JobProperty
            {
                Id = i, Property_Name = "Name " + i, Property_Value = "Value " + i, Property_Key = "key" + i, Internal = i == 1,
                ModificationDateTimeUTC = Start.AddMinutes(i)
            });

            await api.PostJobProperties(job.Id, DmsJob, properties, false, token, null);
            var all = await api.GetJobPropertiesByJobId(job.Id, token, null);
            var modified = await api.GetJobPropertiesByJobIdAndLastModificationTimestamp(job.Id, UtcTimeMilliseconds(Start.AddMinutes(1)), 0, 1, token, null);
            var none = await api.GetJobPropertiesByJobIdAndLastModificationTimestamp(job.Id, UtcTimeMilliseconds(Start.AddMinutes(3)), 0, 10, token, null);

            Assert.Equal(new[] { "key1", "key2", "key3" }, all.JobProperties.Select(p => p.Key));
            Assert.True(all.JobProperties.First().Internal);
            Assert.Equal("Value 2", Assert.Single(modified.JobProperties).Value);
            // LastModification is the newest modification time in the returned page, here property
            // 2 at Start + 2 min.
            Assert.Equal(UtcTimeMilliseconds(Start.AddMinutes(2)), modified.LastModification);
            Assert.Empty(none.JobProperties);
            // With nothing newer, LastModification equals the requested timestamp instead of being
            // empty.
            Assert.Equal(UtcTimeMilliseconds(Start.AddMinutes(3)), none.LastModification);
        }

        [Fact]
        public async Task DatabaseInfoGrowsWithPostedData()
        {
            var token = await server.Token();
            var api = server.Api;
            var (_, channels) = await CreateJob(token, "database");

            var before = await api.GetDatabaseInfo(token, null);
            // 50 rows of two values each, so the size must grow measurably.
            await api.PostDynamicChannelData(DmsJob, channels, Enumerable.Range(0, 50).Select(i => Row(Start.AddSeconds(i), i, i)), token, null);
            var after = await api.GetDatabaseInfo(token, null);

            Assert.True(after.SizeMb > before.SizeMb);
            Assert.Equal(10, after.LimitGb);
            // Converts MB to GB, divides by the 10 GB limit and scales to percent: 512 MB gives
            // 0.5 GB, which is 5%; compared to 9 decimal places.
            Assert.Equal(after.SizeMb / 1024 / 10 * 100, after.LimitUsedPct, 9);
        }

        [Fact]
        public async Task CatalogFeedIsFilteredSortedAndPaged()
        {
            var token = await server.Token();
            var api = server.Api;

            var feed = JObject.Parse(await api.GetCatalogFeed("sensors", 1, 2, new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc), "rangeMax", "desc", token, null));
            // The same date with Local kind must still find all three rows, so the date's kind
            // does not change the result.
            var localFeed = JObject.Parse(await api.GetCatalogFeed("sensors", 1, 10, new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Local), null, null, token, null));
            var row = JObject.Parse(await api.GetCatalogFeedById("sensors", Guid.Parse("0b7c6a2e-1d4f-4c1a-9a51-2f0f3c9d1a02"), token, null));
            var searched = JObject.Parse(await api.GetCatalogTables(1, 10, "SENSOR", "name", "asc", token, null));
            // With three tables sorted by row count, page 2 of size 2 holds one table, so
            // "sensors" has the largest row count.
            var secondPage = JObject.Parse(await api.GetCatalogTables(2, 2, null, "rowCount", "asc", token, null));

            Assert.Equal(3, (int)feed["totalCount"]);
            Assert.Equal(3, (int)localFeed["totalCount"]);
            Assert.Equal(new[] { "Thermocouple", "Flow meter" }, feed["items"].Select(r => (string)r["name"]));
            Assert.Equal("Flow meter", (string)row["name"]);
            // "SENSOR" matches both lower-case names, so the search ignores case; the order puts
            // "sensors" before "sensorTypes", which an ordinal comparison would reverse.
            Assert.Equal(new[] { "sensors", "sensorTypes" }, searched["items"].Select(t => (string)t["name"]));
            Assert.Equal(3, (int)secondPage["totalCount"]);
            Assert.Equal("sensors", (string)Assert.Single(secondPage["items"])["name"]);
            // An unknown feed yields an empty string rather than JSON, so it is compared without
            // parsing.
            Assert.Equal(string.Empty, await api.GetCatalogFeed("nothing", 1, 10, null, null, null, token, null));
        }
    }
}
