/*
 * Contract for the authentication service calls. It covers resolving a company id once its root
 * user is activated, uploading a license file, getting a client-credentials access token, reading
 * or creating one-job passwords and listing a company's licenses.
 */
using dmsCloudService.ApiClient.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    public interface IAuthApiClient
    {
        Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email);
        Task UploadLicenseFile(string email, byte[] fileBytes);
        Task<ResponseItem<string>> GetAccessTokenByClientCredentials();
        Task<string> GetOneJobPasswordByJobId(int jobId, IDictionary<string, string> headers);
        Task<ResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int jobId, Guid companyId);
        Task<IEnumerable<LicenseResponse>> GetLicensesByCompanyId(Guid companyId, string accessToken, IDictionary<string, string> headers);
    }
}
