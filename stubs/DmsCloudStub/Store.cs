// Stand-in server: the in-memory data of the stand-in for the cloud data service.
using dmsCloudService.ApiClient.Responses;

namespace DmsCloudStub
{
    public record Company(string Email, Guid CompanyId, bool RootUserActivated);

    public record ChannelValue(int ChannelId, DateTimeOffset Time, double Value);

    public class Store(IConfiguration configuration)
    {
        public string ClientId { get; } = configuration["Auth:ClientId"];
        public string ClientSecret { get; } = configuration["Auth:ClientSecret"];
        public List<Company> Companies { get; } = configuration.GetSection("Companies").Get<List<Company>>() ?? [];
        public int LimitGb { get; } = configuration.GetValue<int>("Database:LimitGb");

        public HashSet<string> Tokens { get; } = [];
        public Dictionary<Guid, List<LicenseResponse>> Licenses { get; } = [];
        public Dictionary<int, OneJobPasswordResponse> JobPasswords { get; } = [];

        public Dictionary<int, CloudJobResponse> Jobs { get; } = [];
        public Dictionary<int, CloudUnitResponse> Units { get; } = [];
        public Dictionary<int, CloudChannelResponse> Channels { get; } = [];

        public List<ChannelValue> Values { get; } = [];
        public Dictionary<int, List<CloudEventResponse>> Events { get; } = [];
        public Dictionary<int, List<CloudJobPropertyResponse>> JobProperties { get; } = [];
        public int EventCount { get; set; }

        /// <summary>
        /// Takes a unit as the client sends it, its Id being the DMS id, and gives it a cloud id.
        /// </summary>
        public CloudUnitResponse AddUnit(CloudUnitResponse unit)
        {
            unit.DmsId = unit.Id;
            unit.Id = Units.Count + 1;
            unit.Channels = [];
            return Units[unit.Id] = unit;
        }

        /// <summary>
        /// Takes a channel as the client sends it, its Id being the DMS id, and gives it a cloud id.
        /// </summary>
        public CloudChannelResponse AddChannel(CloudUnitResponse unit, CloudChannelResponse channel)
        {
            channel.DmsId = channel.Id;
            channel.Id = Channels.Count + 1;
            unit.Channels = unit.Channels.Append(channel).ToList();
            return Channels[channel.Id] = channel;
        }

        public Company CompanyByEmail(string email)
        {
            return Companies.FirstOrDefault(c => string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public static List<T> ListOf<TKey, T>(Dictionary<TKey, List<T>> lists, TKey key)
        {
            return lists.TryGetValue(key, out var list) ? list : lists[key] = [];
        }
    }
}
