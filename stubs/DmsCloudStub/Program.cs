// Stand-in server for the cloud data service's auth server (auth/...) and API server (api/...),
// served from one address and keeping its data in memory; not the real service.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using dmsCloudService.ApiClient.Responses;
using DmsCloudStub;

var builder = WebApplication.CreateBuilder(args);
// The library's response classes double as the stand-in's records; their computed, read-only
// properties (StandardIdentifier, JobTypeStr) are not data, so they are left out of answers.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.TypeInfoResolver = new DefaultJsonTypeInfoResolver()
    .WithAddedModifier(info =>
    {
        foreach (var property in info.Properties.Where(p => p.Set == null && info.Type.Assembly == typeof(ResponseItem<>).Assembly))
        {
            property.ShouldSerialize = (_, _) => false;
        }
    }));
var app = builder.Build();
var store = new Store(app.Configuration);
var gate = new SemaphoreSlim(1);

// One request at a time; every path but the ping and the token request needs an issued token, and
// a body that can't be read is a 400, never a 5xx that the clients' retry policy would repeat.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value;
    var authorization = context.Request.Headers.Authorization.ToString();
    await gate.WaitAsync();
    try
    {
        if (path == "/" || (path == "/auth/tokens" && HttpMethods.IsPost(context.Request.Method))
            || (authorization.StartsWith("Bearer ") && store.Tokens.Contains(authorization[7..])))
        {
            await next();
        }
        else
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        }
    }
    catch (Exception) when (!context.Response.HasStarted)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
    }
    finally
    {
        gate.Release();
    }
});

app.MapGet("/", () => Results.Ok());

app.MapPost("/auth/tokens", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["client_id"] != store.ClientId || form["client_secret"] != store.ClientSecret)
    {
        return Results.Text("Invalid client credentials", statusCode: StatusCodes.Status401Unauthorized);
    }

    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    store.Tokens.Add(token);
    return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
});

app.MapGet("/auth/companies/by-email/{email}/v2", (string email) =>
    store.CompanyByEmail(email) is { RootUserActivated: true } company
        ? Results.Json(new { companyId = company.CompanyId })
        : Results.NotFound());

app.MapPost("/auth/licenses/{email}", async (string email, HttpRequest request) =>
{
    var company = store.CompanyByEmail(email);
    if (company == null)
    {
        return Results.NotFound();
    }

    var file = (await request.ReadFormAsync()).Files["file"];
    var license = file == null ? null : await JsonSerializer.DeserializeAsync<LicenseResponse>(file.OpenReadStream(), JsonSerializerOptions.Web);
    if (string.IsNullOrEmpty(license?.LicenseId))
    {
        return Results.BadRequest();
    }

    var licenses = Store.ListOf(store.Licenses, company.CompanyId);
    licenses.RemoveAll(l => l.LicenseId == license.LicenseId);
    licenses.Add(license);
    return Results.Ok();
});

app.MapGet("/auth/licenses/by-companyid/{companyId:guid}", (Guid companyId) => Store.ListOf(store.Licenses, companyId));

app.MapPost("/auth/jobpasswords", (JobPasswordRequest request) =>
{
    if (!store.Companies.Any(c => c.CompanyId == request.CompanyId))
    {
        return Results.Json("Company not found", statusCode: StatusCodes.Status404NotFound);
    }

    var password = new OneJobPasswordResponse { Id = Guid.NewGuid(), Password = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)) };
    store.JobPasswords[request.JobId] = password;
    return Results.Ok(password);
});

app.MapGet("/auth/jobpasswords/by-jobid/{jobId:int}", (int jobId) =>
    store.JobPasswords.TryGetValue(jobId, out var password) ? Results.Ok(password) : Results.NotFound());

app.MapJobs(store);
app.MapData(store);
app.MapCatalog();

app.Run();

record JobPasswordRequest(int JobId, Guid CompanyId);
