/*
 * Contract for the cloud API client. It creates and reads jobs, adds units and channels to them,
 * posts and drops channel data, and posts and reads events and job properties. It also reads
 * database usage, remote channel data, job lists and catalog feeds. Every call except PingCloudApi
 * takes an access token string plus a dictionary of extra headers. Later calls address jobs and
 * units by int ids such as dmsCloudJobId and dmsCloudUnitId, the same kind of int carried in the
 * Id of CloudJobResponse and CloudUnitResponse. Most reads return typed response objects, while
 * the catalog calls return plain strings.
 */
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common;
using dmsCloudService.DbLayer.Entities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    public interface IDmsCloudApiClient
    {
        /// <summary>
        /// Settable, so the target address can be read or changed on an existing instance.
        /// </summary>
        string BaseUrl { get; set; }
        /// <summary>
        /// Takes no token or headers and yields only a yes/no result.
        /// </summary>
        Task<bool> PingCloudApi();

        //jobs
        Task<CloudJobResponse> CreateJob(Job job, IEnumerable<Unit> units, string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Looks a job up by its int cloud id, while the next two look it up by its string
        /// identifier instead.
        /// </summary>
        Task<CloudJobResponse> GetJobById(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers);
        Task<CloudJobResponse> GetJobByIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers);
        Task<CloudJobResponse> GetJobByIdentifierShort(string jobIdentifier, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Lists every job under one license id.
        /// </summary>
        Task<IEnumerable<CloudJobResponse>> GetJobsByLicenseIdShort(string licenseId, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Start and stop times are nullable, and isLive is true when the caller omits it.
        /// </summary>
        Task UpdateJobById(int dmsCloudJobId, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool isLive = true);
        Task RecalculateJobById(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers);

        //job unit
        Task<CloudUnitResponse> AddJobUnit(int dmsCloudJobId, Unit unit, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Needs both a unit id and a channel id and returns the unit, whose Channels collection
        /// holds channel responses.
        /// </summary>
        Task<CloudUnitResponse> GetUnitByJobUnitAndChannelIds(int unitId, int channelId, string accessToken, IDictionary<string, string> headers);

        //job unit channel
        Task<IList<CloudChannelResponse>> AddChannels(int dmsCloudUnitId, IEnumerable<Channel> channels, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Single-channel counterpart of the batch call above, which returns a list of channel
        /// responses.
        /// </summary>
        Task<CloudChannelResponse> AddChannel(int dmsCloudUnitId, Channel channel, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Reports the outcome as a bool rather than as a response object.
        /// </summary>
        Task<bool> UpdateChannel(int channelId, Channel channel, string accessToken, IDictionary<string, string> headers);

        //channel data
        Task<Tuple<HttpStatusCode, PostDataResponse>> PostDynamicChannelData(Job dmsJob, IEnumerable<dynamic> channels, IEnumerable<dynamic> data, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Takes a list of channel ids, so several channels are handled in one call, and the next
        /// method takes the same parameters.
        /// </summary>
        Task DropDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers);
        Task DropChannelDataByChannelIds(IEnumerable<int> channelIds, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Addressed by the string job identifier, not the int job id.
        /// </summary>
        Task NotifyRefreshItemsByJobIdentifier(string jobIdentifier, string accessToken, IDictionary<string, string> headers);

        //events
        Task PostEvents(int jobId, Job dmsJob, IEnumerable<Event> events, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Filters events by an EventType from the shared Enums class.
        /// </summary>
        Task<EventWithDateTimeFormatResponse> GetEventsByJobIdAndType(int dmsCloudJobId, Enums.EventType eventType, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Pages with skip and take from a modification timestamp, and the response carries its own
        /// LastModification value of the same long type.
        /// </summary>
        Task<EventWithDateTimeFormatResponse> GetEventsByJobIdAndLastModificationTimestamp(int dmsCloudJobId, long lastModificationTimestamp, int skip, int take, string accessToken, IDictionary<string, string> headers);

        //job properties
        Task PostJobProperties(int jobId, Job dmsJob, IEnumerable<JobProperty> jobProperties, bool requiresSpecialPrivileges, string accessToken, IDictionary<string, string> headers);
        Task<JobPropertyWithDateTimeFormatResponse> GetJobPropertiesByJobId(int dmsCloudJobId, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Same paging pattern as the event query by modification timestamp above.
        /// </summary>
        Task<JobPropertyWithDateTimeFormatResponse> GetJobPropertiesByJobIdAndLastModificationTimestamp(int dmsCloudJobId, long lastModificationTimestamp, int skip, int take, string accessToken, IDictionary<string, string> headers);

        //database
        Task<DatabaseInfoResponse> GetDatabaseInfo(string accessToken, IDictionary<string, string> headers);

        //remote data transfer
        Task<FullJobChannelDataResponse> GetJobChannelData(int jobId, string accessToken, IDictionary<string, string> headers, Guid exportId, long lastProcessed = 0);

        //job list
        Task<IEnumerable<ShortJobResponse>> GetCloudJobsShort(string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Paged form of the job list, further restricted to the given job types.
        /// </summary>
        Task<IEnumerable<ShortJobResponse>> GetCloudJobsShortPaged(IEnumerable<Enums.JobType> jobTypes, int skip, int take, string accessToken, IDictionary<string, string> headers);

        //catalog
        Task<string> GetCatalogFeed(string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Catalog calls return a string rather than a typed response object.
        /// </summary>
        Task<string> GetCatalogFeedById(string entity, Guid id, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Unlike the feed calls, takes no entity name but a free-text search term.
        /// </summary>
        Task<string> GetCatalogTables(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
    }
}
