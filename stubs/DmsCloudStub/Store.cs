// Stand-in server: the in-memory data of the stand-in for the cloud data service.
using dmsCloudService.ApiClient.Responses;

namespace DmsCloudStub
{
    public record Company(string Email, Guid CompanyId, bool RootUserActivated);

    public class Store(IConfiguration configuration)
    {
        public string ClientId { get; } = configuration["Auth:ClientId"];
        public string ClientSecret { get; } = configuration["Auth:ClientSecret"];
        public List<Company> Companies { get; } = configuration.GetSection("Companies").Get<List<Company>>() ?? [];

        public HashSet<string> Tokens { get; } = [];
        public Dictionary<Guid, List<LicenseResponse>> Licenses { get; } = [];
        public Dictionary<int, OneJobPasswordResponse> JobPasswords { get; } = [];

        public static List<T> ListOf<TKey, T>(Dictionary<TKey, List<T>> lists, TKey key)
        {
            return lists.TryGetValue(key, out var list) ? list : lists[key] = [];
        }
    }
}
