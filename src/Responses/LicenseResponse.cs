/*
 * License id and name, as listed per company by IAuthApiClient.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class LicenseResponse
    {
        public string LicenseId { get; set; }
        public string Name { get; set; }
    }
}
