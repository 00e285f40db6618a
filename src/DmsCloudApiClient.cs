/*
 * Typed HTTP client for a cloud job service, built on the inherited ApiClient helpers. Each method
 * fills one of the relative URL templates with string.Format, serializes any payload to JSON with
 * Newtonsoft, and hands it to Get, Post, Put or a PostWithResult variant, passing the caller's
 * access token and headers through unchanged. The ints that later calls take, such as
 * dmsCloudJobId and dmsCloudUnitId, are sent as given. Create and add calls unwrap an item or
 * items property from the response. The catalog calls return the raw response string without
 * parsing it.
 */
namespace dmsCloudService.ApiClient
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Text;
	using System.Threading.Tasks;
	using dmsCloudService.ApiClient.Responses;
	using static dmsCloudService.Common.Enums;
	using dmsCloudService.Common.Providers;
	using dmsCloudService.DbLayer.Entities;
	using Newtonsoft.Json;

	using Event = dmsCloudService.DbLayer.Entities.Event;

	public class DmsCloudApiClient : ApiClient, IDmsCloudApiClient
	{
		/// <summary>
		/// Placeholders {0}, {1} and so on are filled positionally by string.Format; values dropped
		/// into query strings here are not escaped, unlike the catalog parameters appended further
		/// down.
		/// </summary>
		private const string CreateJobUrl = "api/jobs";
		private const string GetJobByIdentifierUrl = "api/jobs/by-identifier/{0}";
		private const string GetJobByIdentifierShortUrl = "api/jobs/by-identifier/{0}/short";
		private const string GetJobByLicenseIdShortUrl = "api/jobs/by-licenseid/{0}/short";
		/// <summary>
		/// Although it is used by GetJobById, this template requests the job's exportstatus path.
		/// </summary>
		private const string GetJobByIdUrl = "api/jobs/{0}/exportstatus";
		/// <summary>
		/// Carries no id placeholder; UpdateJobById sends the id in the JSON body instead.
		/// </summary>
		private const string UpdateJobByIdUrl = "api/jobs";
		private const string RecalculateJobByIdUrl = "api/jobs/{0}";
		private const string AddJobUnitUrl = "api/units";
		private const string GetUnitByIdAndChannelIdUrl = "api/units/{0}/by-channelid/{1}";
		private const string AddChannelsUrl = "api/channels/{0}/multiple";
		/// <summary>
		/// AddChannelUrl and UpdateChannelUrl share one template; POST or PUT decides which
		/// operation runs.
		/// </summary>
		private const string AddChannelUrl = "api/channels/{0}";
		private const string UpdateChannelUrl = "api/channels/{0}";
		private const string DataImportUrl = "api/dataimport";
		private const string DropDataUrl = "api/dataimport/drop";
		private const string DropChannelDataUrl = "api/dataimport/drop/channeldata";
		private const string NotifyRefreshItemsForJobUrl = "api/dataimport/refresh/{0}";
		/// <summary>
		/// Filled by GetJobChannelData; lastLoaded receives its lastProcessed argument.
		/// </summary>
		private const string GetJobChannelDataUrl = "api/data/jobs/{0}?exportId={1}&lastLoaded={2}";
		private const string EventsUrl = "api/events";
		private const string GetEventsByJobIdUrl = "api/events/by-jobid/{0}/by-type/{1}";
		private const string GetEventsByJobIdAndLastModificationUrl = "api/events/by-jobid/{0}?lastModificationTimestamp={1}&skip={2}&take={3}";
		private const string JobPropertiesUrl = "api/jobproperties";
		private const string GetJobPropertiesByJobIdUrl = "api/jobproperties/by-jobid/{0}";
		private const string GetJobPropertiesByJobIdAndLastModificationUrl = "api/jobproperties/by-jobid/{0}?lastModificationTimestamp={1}&skip={2}&take={3}";
		private const string GetDatabaseInfoUrl = "api/system/database";
		private const string GetJobsShortUrl = "api/jobs/short";
		/// <summary>
		/// {2} takes a ready-made run of "&amp;jobTypes=n" pairs, or an empty string when no job
		/// types are given.
		/// </summary>
		private const string GetJobsShortPagedUrl = "api/jobs/short/paged?skip={0}&take={1}{2}";

		private const string CatalogFeedUrl = "api/catalog/{0}/feed?pageNumber={1}&pageSize={2}&sortBy={3}&sortOrder={4}";
		private const string CatalogFeedByIdUrl = "api/catalog/{0}/feed/{1}";
		private const string CatalogTablesUrl = "api/catalog/tables?pageNumber={0}&pageSize={1}&sortBy={2}&sortOrder={3}";

		public DmsCloudApiClient(HttpClient client) : base(client)
		{
			// Reads the HttpClient's BaseAddress, so the client must have one set before
			// construction or ToString throws on null.
			BaseUrl = client.BaseAddress.ToString();
		}
		public string BaseUrl { get; set; }

		public async Task<bool> PingCloudApi()
		{
			// Pings the service root with no token and no extra headers.
			return await PingGet("/", null, null);
		}

		public async Task<CloudJobResponse> CreateJob(Job job, IEnumerable<Unit> units, string licenseId, Guid companyId, string accessToken,
			IDictionary<string, string> headers)
		{
			// Property names are written lowercase exactly as the service expects them; the
			// timezone comes from this machine's local zone, not from the job.
			var content = new StringContent(JsonConvert.SerializeObject(new
			{
				identifier = job.Identifier,
				name = job.Name,
				starttime = job.StartDateTime,
				timezone = DateTimeProvider.GetRegionName(TimeZoneInfo.Local),
				units = units,
				licenseId = licenseId,
				companyId = companyId,
				jobType = job.JobType
			}), Encoding.UTF8, "application/json");

			// The response is read as dynamic and must wrap the created job in an item property,
			// which is then converted to the typed response.
			dynamic result = await PostWithResult<object>(CreateJobUrl, content, accessToken, headers);
			return result.item.ToObject<CloudJobResponse>();
		}

		public async Task<CloudJobResponse> GetJobByIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers)
		{
			return await Get<CloudJobResponse>(string.Format(GetJobByIdentifierUrl, jobIdentifier), accessToken, headers);
		}

		public async Task<CloudJobResponse> GetJobByIdentifierShort(string jobIdentifier, string accessToken, IDictionary<string, string> headers)
		{
			return await Get<CloudJobResponse>(string.Format(GetJobByIdentifierShortUrl, jobIdentifier), accessToken, headers);
		}

		public async Task<IEnumerable<CloudJobResponse>> GetJobsByLicenseIdShort(string licenseId, string accessToken,
			IDictionary<string, string> headers)
		{
			// The withNoStopTime=true filter is appended as a query string and applied by the
			// service.
			return await Get<IEnumerable<CloudJobResponse>>(string.Format(GetJobByLicenseIdShortUrl, licenseId) + "?withNoStopTime=true",
				accessToken, headers);
		}

		public async Task<CloudJobResponse> GetJobById(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers)
		{
			return await Get<CloudJobResponse>(string.Format(GetJobByIdUrl, dmsCloudJobId), accessToken, headers);
		}

		public async Task<CloudUnitResponse> AddJobUnit(int dmsCloudJobId, Unit unit, string accessToken, IDictionary<string, string> headers)
		{
			// Only these unit fields are sent; the local unit Id travels as masterUnitId.
			var content = new StringContent(
				JsonConvert.SerializeObject(new
					{ jobId = dmsCloudJobId, masterUnitId = unit.Id, connectionMaster = unit.Connection, name = unit.Name, nameUser = unit.NameUser, uid = unit.UID}),
				Encoding.UTF8, "application/json");

			dynamic result = await PostWithResult<object>(AddJobUnitUrl, content, accessToken, headers);
			return result.item.ToObject<CloudUnitResponse>();
		}

		public async Task<IList<CloudChannelResponse>> AddChannels(int dmsCloudUnitId, IEnumerable<Channel> channels, string accessToken, IDictionary<string, string> headers)
		{
			// Channels are serialized as they are, so their JSON shape follows the Channel
			// entity's own serialization.
			var content = new StringContent(JsonConvert.SerializeObject(channels), Encoding.UTF8, "application/json");

			dynamic result = await PostWithResult<object>(string.Format(AddChannelsUrl, dmsCloudUnitId), content, accessToken, headers);
			// The bulk endpoint answers with an items list, unlike the single-item calls that read
			// item.
			return result.items.ToObject<IList<CloudChannelResponse>>();
		}

		public async Task<CloudChannelResponse> AddChannel(int dmsCloudUnitId, Channel channel, string accessToken, IDictionary<string, string> headers)
		{
			var content = new StringContent(JsonConvert.SerializeObject(channel), Encoding.UTF8, "application/json");

			dynamic result =  await PostWithResult<object>(string.Format(AddChannelUrl, dmsCloudUnitId), content, accessToken, headers);
			return result.item.ToObject<CloudChannelResponse>();
		}

		public async Task<bool> UpdateChannel(int channelId, Channel channel, string accessToken, IDictionary<string, string> headers)
		{
			var content = new StringContent(JsonConvert.SerializeObject(channel), Encoding.UTF8, "application/json");

			// Returns the bool produced by the inherited Put.
			return await Put(string.Format(UpdateChannelUrl, channelId), content, accessToken, headers);
		}

		public async Task UpdateJobById(int dmsCloudJobId, DateTime? startTime, DateTime? stopTime, string name, string accessToken,
			IDictionary<string, string> headers, bool isLive = true)
		{
			// Null start or stop times are serialized as JSON null; isLive defaults to true when
			// the caller omits it.
			var content = new StringContent(
				JsonConvert.SerializeObject(new
				{
					id = dmsCloudJobId, start = startTime, stop = stopTime, name = name, islive = isLive
				}), Encoding.UTF8, "application/json");

			// Put's result is discarded, so callers learn nothing about success here.
			await Put(UpdateJobByIdUrl, content, accessToken, headers);
		}

		public async Task<Tuple<HttpStatusCode, PostDataResponse>> PostDynamicChannelData(
			Job dmsJob,
			IEnumerable<dynamic> channels,
			IEnumerable<dynamic> data,
			string accessToken,
			IDictionary<string, string> headers)
		{
			// Each data element must expose a DateTime member, read through dynamic binding. Every
			// sample gets the UTC offset of the job's start time, not of its own moment, so a
			// sample at 12:00 on a job whose start offset is +01:00 is sent as 12:00+01:00. The
			// whole element is also nested as value.
			var content = new StringContent(JsonConvert.SerializeObject(new
			{
				channels = channels,
				data = data.Select(s => new
				{
					dateTime = new DateTimeOffset(s.DateTime, DateTimeProvider.GetOffset(dmsJob.StartDateTime)),
					value = s
				})
			}), Encoding.UTF8, "application/json");

			// Returns the HTTP status code together with the parsed body, so callers can react to
			// non-success codes.
			return await PostWithResultAndStatusCode<PostDataResponse>(DataImportUrl, content, accessToken, headers);
		}

		public async Task DropDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers)
		{
			var payload = new { channelIds = channelIds };

			var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

			// Same payload shape as DropChannelDataByChannelIds; only the endpoint differs.
			await Post(DropDataUrl, content, accessToken, headers);
		}

		public async Task DropChannelDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers)
		{
			var payload = new { channelIds = channelIds };

			var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

			await Post(DropChannelDataUrl, content, accessToken, headers);
		}

		public async Task NotifyRefreshItemsByJobIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers)
		{
			// A PUT with no body; the job identifier in the path is all the service receives.
			await Put(string.Format(NotifyRefreshItemsForJobUrl, jobIdentifier), null, accessToken, headers);
		}

		public async Task PostEvents(int jobId, Job dmsJob, IEnumerable<Event> events, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers)
		{
			// Event times take the job start's offset, as in PostDynamicChannelData. The sender
			// and modification times are relabeled as UTC with SpecifyKind, which does not convert
			// them, so those entity values must already hold UTC. The requiresSpecialPrivileges
			// flag is copied onto every event.
			var content = new StringContent(JsonConvert.SerializeObject(new
			{
				events = events.Select(e => new
				{
					id = e.Id,
					jobId = jobId,
					datetime = new DateTimeOffset(e.DateTime, DateTimeProvider.GetOffset(dmsJob.StartDateTime)),
					eventText = e.EventText,
					parameters = e.Parameters,
					typeOfEvent = e.TypeOfEvent,
					eventState = e.EventState,
					messageCode = e.MessageCode,
					senderMessageId = e.SenderMessageID,
					senderName = e.SenderName,
					senderUid = e.SenderUID,
					senderDateTimeUtc = new DateTimeOffset(DateTime.SpecifyKind(e.SenderDateTimeUTC, DateTimeKind.Utc)),
					modificationDateTimeUtc = new DateTimeOffset(DateTime.SpecifyKind(e.ModificationDateTimeUTC, DateTimeKind.Utc)),
					isDeleted = e.IsDeleted,
					requiresSpecialPrivileges
				})
			}), Encoding.UTF8, "application/json");
			
			await Post(EventsUrl, content, accessToken, headers);
		}

		public async Task<EventWithDateTimeFormatResponse> GetEventsByJobIdAndType(int dmsCloudJobId, EventType eventType, string accessToken,
			IDictionary<string, string> headers)
		{
			// The enum is cast to its integer value for the path segment.
			return await Get<EventWithDateTimeFormatResponse>(string.Format(GetEventsByJobIdUrl, dmsCloudJobId, (int) eventType), accessToken, headers);
		}

		public async Task<EventWithDateTimeFormatResponse> GetEventsByJobIdAndLastModificationTimestamp(int dmsCloudJobId,
			long lastModificationTimestamp, int skip, int take, string accessToken, IDictionary<string, string> headers)
		{
			// Pages through events modified after the given timestamp using skip and take; the
			// caller advances skip between calls.
			return await Get<EventWithDateTimeFormatResponse>(
				string.Format(GetEventsByJobIdAndLastModificationUrl, dmsCloudJobId, lastModificationTimestamp, skip, take), accessToken, headers);
		}

		public async Task<DatabaseInfoResponse> GetDatabaseInfo(string accessToken, IDictionary<string, string> headers)
		{
			return await Get<DatabaseInfoResponse>(GetDatabaseInfoUrl, accessToken, headers);
		}

		public async Task RecalculateJobById(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers)
		{
			await Put(string.Format(RecalculateJobByIdUrl, dmsCloudJobId), null, accessToken, headers);
		}

		public async Task PostJobProperties(int jobId, Job dmsJob, IEnumerable<JobProperty> jobProperties, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers)
		{
			// Each property carries jobId and the requiresSpecialPrivileges flag; _internal is
			// sent under that name because internal is a C# keyword.
			var content = new StringContent(JsonConvert.SerializeObject(new
			{
				jobProperties = jobProperties.Select(jp => new
				{
					id = jp.Id,
					jobId,
					property_Name = jp.Property_Name,
					property_Value = jp.Property_Value,
					property_Key = jp.Property_Key,
					_internal = jp.Internal,
					isDeleted = jp.IsDeleted,
					modificationDateTimeUtc = new DateTimeOffset(DateTime.SpecifyKind(jp.ModificationDateTimeUTC, DateTimeKind.Utc)),
					requiresSpecialPrivileges
				})
			}), Encoding.UTF8, "application/json");

			// Posted as a single batch in one request.
			await Post(JobPropertiesUrl, content, accessToken, headers);
		}

		public async Task<JobPropertyWithDateTimeFormatResponse> GetJobPropertiesByJobId(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers)
		{
			// Fetches all properties for the job in one response, without paging.
			return await Get<JobPropertyWithDateTimeFormatResponse>(string.Format(GetJobPropertiesByJobIdUrl, dmsCloudJobId), accessToken, headers);
		}

		public async Task<JobPropertyWithDateTimeFormatResponse> GetJobPropertiesByJobIdAndLastModificationTimestamp(int dmsCloudJobId,
			long lastModificationTimestamp, int skip, int take, string accessToken, IDictionary<string, string> headers)
		{
			// Same paging contract as the events variant: the timestamp filters and skip and take
			// select the page.
			return await Get<JobPropertyWithDateTimeFormatResponse>(
				string.Format(GetJobPropertiesByJobIdAndLastModificationUrl, dmsCloudJobId, lastModificationTimestamp, skip, take), accessToken, headers);
		}

		public async Task<CloudUnitResponse> GetUnitByJobUnitAndChannelIds(int unitId, int channelId, string accessToken, IDictionary<string, string> headers)
		{
			// Both ids go into the path in order, unit first, then channel.
			return await Get<CloudUnitResponse>(string.Format(GetUnitByIdAndChannelIdUrl, unitId, channelId), accessToken, headers);
		}

		public async Task<FullJobChannelDataResponse> GetJobChannelData(int jobId, string accessToken, IDictionary<string, string> headers, Guid exportId,
			long lastProcessed = 0)
		{
			// The Guid is formatted in its default hyphenated form; lastProcessed defaults to 0
			// when the caller omits it.
			return await Get<FullJobChannelDataResponse>(string.Format(GetJobChannelDataUrl, jobId, exportId, lastProcessed), accessToken,
				headers);
		}

		public async Task<IEnumerable<ShortJobResponse>> GetCloudJobsShort(string accessToken, IDictionary<string, string> headers)
		{
			// string.Format with no arguments returns the template unchanged.
			return await Get<IEnumerable<ShortJobResponse>>(string.Format(GetJobsShortUrl), accessToken, headers);
		}

		public async Task<IEnumerable<ShortJobResponse>> GetCloudJobsShortPaged(IEnumerable<JobType> jobTypes, int skip, int take, string accessToken, IDictionary<string, string> headers)
		{
			// Each job type becomes its own repeated parameter: types 1 and 3 with skip 0 and take
			// 50 give "api/jobs/short/paged?skip=0&take=50&jobTypes=1&jobTypes=3"; an empty
			// sequence appends nothing.
			var jobTypesQuery = jobTypes.Select(jt => string.Format("&jobTypes={0}", (int) jt));
			return await Get<IEnumerable<ShortJobResponse>>(string.Format(GetJobsShortPagedUrl, skip, take, string.Join("", jobTypesQuery)), accessToken, headers);
		}

		public async Task<string> GetCatalogFeed(string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy,
			string sortOrder, string accessToken, IDictionary<string, string> headers)
		{
			// entity, sortBy and sortOrder are inserted as given, without escaping.
			var url = string.Format(CatalogFeedUrl, entity, pageNumber, pageSize, sortBy, sortOrder);
			if (updatedAfter.HasValue)
			{
				// The round-trip "o" format contains colons and may contain a plus sign, so it is
				// escaped before being appended; when updatedAfter is null the parameter is left
				// off entirely.
				url += string.Format("&updatedAfter={0}", Uri.EscapeDataString(updatedAfter.Value.ToString("o")));
			}
			// Returns the raw response body as a string for the caller to parse.
			return await Get(url, accessToken, headers);
		}

		public async Task<string> GetCatalogFeedById(string entity, Guid id, string accessToken, IDictionary<string, string> headers)
		{
			// The Guid goes into the path in its default hyphenated form.
			return await Get(string.Format(CatalogFeedByIdUrl, entity, id), accessToken, headers);
		}

		public async Task<string> GetCatalogTables(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
		{
			var url = string.Format(CatalogTablesUrl, pageNumber, pageSize, sortBy, sortOrder);
			// A null or empty search term adds no parameter; otherwise it is escaped so spaces and
			// ampersands cannot break the query string.
			if (!string.IsNullOrEmpty(searchTerm))
			{
				url = url + "&searchTerm=" + Uri.EscapeDataString(searchTerm);
			}

			return await Get(url, accessToken, headers);
		}
	}
}
