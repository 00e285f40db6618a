// A short example of the library: wires the clients, then creates a job with two channels, posts a
// few rows of data for them and reads them back. Arguments: API address, auth address, email.
using System;
using System.Collections.Generic;
using System.Dynamic;
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Extensions;
using dmsCloudService.DbLayer.Entities;
using Microsoft.Extensions.DependencyInjection;

// Each argument is optional by position, so with none given both clients point at the same local
// address and the sample email is used.
var apiUrl = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
var authUrl = new Uri(args.Length > 1 ? args[1] : "http://127.0.0.1:5080/");
var email = args.Length > 2 ? args[2] : "root@example.com";

var services = new ServiceCollection();
services.ConfigureApiClients(apiUrl, authUrl);
var provider = services.BuildServiceProvider();
var auth = provider.GetRequiredService<IAuthApiClient>();
var api = provider.GetRequiredService<IDmsCloudApiClient>();

Console.WriteLine($"Ping: {await api.PingCloudApi()}");
var token = await auth.GetAccessTokenByClientCredentials();
// Every later API call passes token.Item, so a failed token request ends the run with exit code 1
// before any job is created.
if (!token.IsSuccessful)
{
    Console.WriteLine($"No token: {token.Message}");
    return 1;
}

var companyId = await auth.GetCompanyIdIfRootUserActivated(email);
Console.WriteLine($"Company id of {email}: {companyId.Item}");

// Date keeps only midnight, so the identifier always ends in _000000 and two runs on one day give
// the same identifier.
var start = DateTime.Now.Date;
var dmsJob = new Job { Identifier = start.ToString("yyyyMMdd_HHmmss"), Name = "Example job", StartDateTime = start };
var job = await api.CreateJob(dmsJob, new[] { new Unit { Id = 1, Name = "Unit 1", UID = "unit-1" } }, "LICENSE-1", companyId.Item, token.Item, null);
Console.WriteLine($"Job id: {job.Id}, unit id: {job.Units[0].Id}");

// The unit id is taken from the job that CreateJob returned, not from the Unit object sent in.
var channels = await api.AddChannels(job.Units[0].Id, new[]
{
    new Channel { Id = 1, Name = "Pressure", Unit = "bar" },
    new Channel { Id = 2, Name = "Temperature", Unit = "degC" }
}, token.Item, null);

// A data row: its DateTime and a number under each channel's name.
var rows = new List<dynamic>();
for (var i = 0; i < 3; i++)
{
    // Using the ExpandoObject as a dictionary lets each key be set by string, and the keys must
    // match the channel names above; for i = 2 the row holds start plus 2 seconds, Pressure 3.0
    // and Temperature 22.5.
    IDictionary<string, object> row = new ExpandoObject();
    row["DateTime"] = start.AddSeconds(i);
    row["Pressure"] = 1.0 + i;
    row["Temperature"] = 20.5 + i;
    rows.Add(row);
}

var posted = await api.PostDynamicChannelData(dmsJob, channels, rows, token.Item, null);
// Item2 is read with ?. so that a missing second part prints as empty.
Console.WriteLine($"Posted: {posted.Item1}, values stored: {posted.Item2?.Item}");

// A fresh Guid is passed as the export id on every run.
var data = await api.GetJobChannelData(job.Id, token.Item, null, Guid.NewGuid());
foreach (var value in data.Channels)
{
    // Timestamp is Unix milliseconds, and the u format prints the resulting moment in universal
    // sortable form.
    Console.WriteLine($"{DateTimeOffset.FromUnixTimeMilliseconds(value.Timestamp):u} {value.Name} = {value.Value} {value.UnitCode}");
}

return 0;
