// Stand-in server: the API paths for channel data, events, job properties and database info.
// Times in answers are Unix milliseconds.
using System.Text.Json;
using dmsCloudService.ApiClient.Responses;
using Microsoft.Extensions.Options;
using static dmsCloudService.Common.Enums;

namespace DmsCloudStub
{
    public static class DataEndpoints
    {
        private record DataImport(CloudChannelResponse[] Channels, DataRow[] Data);

        // Value is the caller's row: a number under each channel's name, beside its DateTime.
        private record DataRow(DateTimeOffset DateTime, Dictionary<string, JsonElement> Value);

        private record ChannelIdsRequest(int[] ChannelIds);

        private record EventsRequest(EventItem[] Events);

        private record EventItem(int Id, int JobId, DateTimeOffset DateTime, string EventText, string Parameters, EventType TypeOfEvent,
            string EventState, string MessageCode, string SenderMessageId, string SenderName, string SenderUid,
            DateTimeOffset SenderDateTimeUtc, DateTimeOffset ModificationDateTimeUtc, bool IsDeleted);

        private record JobPropertiesRequest(JobPropertyItem[] JobProperties);

        private record JobPropertyItem(int Id, int JobId, string Property_Name, string Property_Value, string Property_Key, bool _internal,
            bool IsDeleted, DateTimeOffset ModificationDateTimeUtc);

        public static void MapData(this WebApplication app, Store store)
        {
            app.MapPost("/api/dataimport", (DataImport import) =>
            {
                if (import.Channels.Any(c => !store.Channels.ContainsKey(c.Id)))
                {
                    return Results.NotFound();
                }

                var values = import.Data.SelectMany(row => import.Channels
                    .Where(c => row.Value.TryGetValue(c.Name, out var value) && value.ValueKind == JsonValueKind.Number)
                    .Select(c => new ChannelValue(c.Id, row.DateTime, row.Value[c.Name].GetDouble()))).ToList();
                store.Values.AddRange(values);
                return Results.Ok(new PostDataResponse { IsSuccessful = true, Item = values.Count.ToString(), Message = string.Empty });
            });

            foreach (var dropPath in new[] { "/api/dataimport/drop", "/api/dataimport/drop/channeldata" })
            {
                app.MapPost(dropPath, (ChannelIdsRequest request) =>
                {
                    if (request.ChannelIds.Any(id => !store.Channels.ContainsKey(id)))
                    {
                        return Results.NotFound();
                    }

                    store.Values.RemoveAll(v => request.ChannelIds.Contains(v.ChannelId));
                    return Results.Ok();
                });
            }

            app.MapPut("/api/dataimport/refresh/{jobIdentifier}", (string jobIdentifier) =>
                store.Jobs.Values.Any(j => j.Identifier == jobIdentifier) ? Results.Ok() : Results.NotFound());

            app.MapGet("/api/data/jobs/{jobId:int}", (int jobId, Guid exportId, long lastLoaded) =>
            {
                if (!store.Jobs.TryGetValue(jobId, out var job))
                {
                    return Results.NotFound();
                }

                var channels = job.Units.SelectMany(u => u.Channels).ToDictionary(c => c.Id);
                var values = store.Values.Where(v => channels.ContainsKey(v.ChannelId) && v.Time.ToUnixTimeMilliseconds() > lastLoaded)
                    .OrderBy(v => v.Time).ToList();
                var last = values.LastOrDefault();
                return Results.Ok(new FullJobChannelDataResponse
                {
                    ExportId = exportId,
                    LastProcessedTimestampUtc = last == null ? lastLoaded : last.Time.ToUnixTimeMilliseconds(),
                    // The same moment as clock time in the offset that the data was sent with.
                    LastProcessedTimestamp = last == null ? lastLoaded : new DateTimeOffset(last.Time.DateTime, TimeSpan.Zero).ToUnixTimeMilliseconds(),
                    Channels = values.Select(v => new DataChannelResponseShort
                    {
                        ChannelId = v.ChannelId, Name = channels[v.ChannelId].Name, Timestamp = v.Time.ToUnixTimeMilliseconds(), Value = v.Value,
                        UnitCode = channels[v.ChannelId].Unit
                    }).ToList()
                });
            });

            app.MapPost("/api/events", (EventsRequest request) =>
                Replace(store, request.Events, e => e.JobId, store.Events, e => e.DmsId, e => new CloudEventResponse
                {
                    Id = ++store.EventCount, DmsId = e.Id, Timestamp = e.DateTime.ToUnixTimeMilliseconds(), Text = e.EventText,
                    Parameters = e.Parameters, Type = e.TypeOfEvent, EventState = e.EventState, MessageCode = e.MessageCode,
                    SenderMessageId = e.SenderMessageId, SenderName = e.SenderName, SenderUId = e.SenderUid,
                    SenderDateTimeUtc = e.SenderDateTimeUtc.ToUnixTimeMilliseconds(),
                    ModificationDateTimeUtc = e.ModificationDateTimeUtc.ToUnixTimeMilliseconds(), IsDeleted = e.IsDeleted
                }));

            app.MapGet("/api/events/by-jobid/{jobId:int}/by-type/{type:int}", (int jobId, int type) =>
                Feed(store, jobId, store.Events, e => (int)e.Type == type, e => e.ModificationDateTimeUtc, null, 0, int.MaxValue,
                    (events, last) => new EventWithDateTimeFormatResponse { Events = events, LastModification = last }));

            app.MapGet("/api/events/by-jobid/{jobId:int}", (int jobId, long lastModificationTimestamp, int skip, int take) =>
                Feed(store, jobId, store.Events, e => true, e => e.ModificationDateTimeUtc, lastModificationTimestamp, skip, take,
                    (events, last) => new EventWithDateTimeFormatResponse { Events = events, LastModification = last }));

            app.MapPost("/api/jobproperties", (JobPropertiesRequest request) =>
                Replace(store, request.JobProperties, p => p.JobId, store.JobProperties, p => p.DmsId, p => new CloudJobPropertyResponse
                {
                    DmsId = p.Id, JobId = p.JobId, Name = p.Property_Name, Value = p.Property_Value, Key = p.Property_Key, Internal = p._internal,
                    IsDeleted = p.IsDeleted, ModificationDateTimeUtc = p.ModificationDateTimeUtc.ToUnixTimeMilliseconds()
                }));

            // Without lastModificationTimestamp, all of the job's properties.
            app.MapGet("/api/jobproperties/by-jobid/{jobId:int}", (int jobId, long? lastModificationTimestamp, int? skip, int? take) =>
                Feed(store, jobId, store.JobProperties, p => true, p => p.ModificationDateTimeUtc, lastModificationTimestamp, skip ?? 0, take ?? int.MaxValue,
                    (properties, last) => new JobPropertyWithDateTimeFormatResponse { JobProperties = properties, LastModification = last }));

            app.MapGet("/api/system/database", (IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions> json) =>
            {
                var data = new { store.Licenses, store.JobPasswords, store.Jobs, store.Values, store.Events, store.JobProperties };
                var sizeMb = JsonSerializer.SerializeToUtf8Bytes(data, json.Value.SerializerOptions).Length / 1024d / 1024d;
                return new DatabaseInfoResponse { SizeMb = sizeMb, SizeGb = sizeMb / 1024, LimitGb = store.LimitGb, LimitUsedPct = sizeMb / 1024 / store.LimitGb * 100 };
            });
        }

        /// <summary>
        /// Stores each item for its job, one with the same job and DMS id replacing the older; 404
        /// when a job is unknown.
        /// </summary>
        private static IResult Replace<TItem, T>(Store store, TItem[] items, Func<TItem, int> jobId, Dictionary<int, List<T>> itemsByJob,
            Func<T, int> dmsId, Func<TItem, T> stored)
        {
            if (items.Any(i => !store.Jobs.ContainsKey(jobId(i))))
            {
                return Results.NotFound();
            }

            foreach (var item in items)
            {
                var storedItem = stored(item);
                var list = Store.ListOf(itemsByJob, jobId(item));
                list.RemoveAll(older => dmsId(older) == dmsId(storedItem));
                list.Add(storedItem);
            }

            return Results.Ok();
        }

        /// <summary>
        /// The job's items that pass the filter and were modified after the time asked (any time
        /// when none is asked), in modification order, skipped and taken, with the greatest
        /// modification time among them, else the time asked, else 0.
        /// </summary>
        private static IResult Feed<T>(Store store, int jobId, Dictionary<int, List<T>> itemsByJob, Func<T, bool> filter, Func<T, long> modified,
            long? after, int skip, int take, Func<List<T>, long, object> answer)
        {
            if (!store.Jobs.ContainsKey(jobId))
            {
                return Results.NotFound();
            }

            var page = itemsByJob.GetValueOrDefault(jobId, []).Where(i => filter(i) && (after == null || modified(i) > after))
                .OrderBy(modified).Skip(skip).Take(take).ToList();
            return Results.Ok(answer(page, page.Count == 0 ? after ?? 0 : page.Max(modified)));
        }
    }
}
