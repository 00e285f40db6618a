// Stand-in server: the API paths for jobs, units, channels and job lists.
using dmsCloudService.ApiClient.Responses;

namespace DmsCloudStub
{
    public static class JobEndpoints
    {
        private record JobUpdate(int Id, DateTime? Start, DateTime? Stop, string Name);

        private record UnitRequest(int JobId, int MasterUnitId, string ConnectionMaster, string Name, string NameUser, string Uid);

        public static void MapJobs(this WebApplication app, Store store)
        {
            // Binds the client's {identifier, name, starttime, timezone, units, licenseId, jobType}.
            app.MapPost("/api/jobs", (CloudJobResponse job) =>
            {
                job.Id = store.Jobs.Count + 1;
                job.Units = (job.Units ?? []).Select(store.AddUnit).ToList();
                store.Jobs[job.Id] = job;
                return Results.Ok(new { item = job });
            });

            app.MapGet("/api/jobs/by-identifier/{identifier}", (string identifier) =>
                Found(store.Jobs.Values.FirstOrDefault(j => j.Identifier == identifier)));

            app.MapGet("/api/jobs/by-identifier/{identifier}/short", (string identifier) =>
                Found(Short(store.Jobs.Values.FirstOrDefault(j => j.Identifier == identifier))));

            app.MapGet("/api/jobs/{id:int}/exportstatus", (int id) => Found(store.Jobs.GetValueOrDefault(id)));

            app.MapGet("/api/jobs/by-licenseid/{licenseId}/short", (string licenseId, bool? withNoStopTime) =>
                store.Jobs.Values.Where(j => j.LicenseId == licenseId && (withNoStopTime != true || j.StopTime == null)).Select(Short));

            app.MapPut("/api/jobs", (JobUpdate update) =>
            {
                if (!store.Jobs.TryGetValue(update.Id, out var job))
                {
                    return Results.NotFound();
                }

                job.StartTime = update.Start;
                job.StopTime = update.Stop;
                job.Name = update.Name;
                return Results.Ok();
            });

            app.MapPut("/api/jobs/{id:int}", (int id) => store.Jobs.ContainsKey(id) ? Results.Ok() : Results.NotFound());

            app.MapGet("/api/jobs/short", () => store.Jobs.Values.Select(Short));

            app.MapGet("/api/jobs/short/paged", (int skip, int take, int[] jobTypes) =>
                store.Jobs.Values.Where(j => jobTypes.Length == 0 || jobTypes.Contains((int)j.JobType))
                    .OrderBy(j => j.Id).Skip(skip).Take(take).Select(Short));

            app.MapPost("/api/units", (UnitRequest request) =>
            {
                if (!store.Jobs.TryGetValue(request.JobId, out var job))
                {
                    return Results.NotFound();
                }

                var unit = store.AddUnit(new CloudUnitResponse
                {
                    Id = request.MasterUnitId, Connection = request.ConnectionMaster, Name = request.Name, NameUser = request.NameUser, UId = request.Uid
                });
                job.Units.Add(unit);
                return Results.Ok(new { item = unit });
            });

            app.MapGet("/api/units/{unitId:int}/by-channelid/{channelId:int}", (int unitId, int channelId) =>
                store.Units.TryGetValue(unitId, out var unit) && unit.Channels.FirstOrDefault(c => c.Id == channelId) is { } channel
                    ? Results.Ok(new { unit.Id, unit.DmsId, unit.Connection, unit.Name, unit.NameUser, unit.LastProcessed, unit.UId, channels = new[] { channel } })
                    : Results.NotFound());

            app.MapPost("/api/channels/{unitId:int}/multiple", (int unitId, CloudChannelResponse[] channels) =>
                store.Units.TryGetValue(unitId, out var unit)
                    ? Results.Ok(new { items = channels.Select(c => store.AddChannel(unit, c)).ToList() })
                    : Results.NotFound());

            app.MapPost("/api/channels/{unitId:int}", (int unitId, CloudChannelResponse channel) =>
                store.Units.TryGetValue(unitId, out var unit) ? Results.Ok(new { item = store.AddChannel(unit, channel) }) : Results.NotFound());

            app.MapPut("/api/channels/{channelId:int}", (int channelId, CloudChannelResponse update) =>
            {
                if (!store.Channels.TryGetValue(channelId, out var channel))
                {
                    return Results.NotFound();
                }

                channel.Name = update.Name;
                channel.Unit = update.Unit;
                channel.NameUser = update.NameUser;
                return Results.Ok();
            });
        }

        public static IResult Found(object item)
        {
            return item == null ? Results.NotFound() : Results.Ok(item);
        }

        private static ShortJobResponse Short(CloudJobResponse job)
        {
            return job == null ? null : new ShortJobResponse
            {
                Id = job.Id, Identifier = job.Identifier, Name = job.Name, StartTime = job.StartTime, StopTime = job.StopTime,
                TimeZone = job.TimeZone, LicenseId = job.LicenseId, JobType = job.JobType
            };
        }
    }
}
