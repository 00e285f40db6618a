/*
 * Id and password returned when a one-job password is created.
 */
using System;

namespace dmsCloudService.ApiClient.Responses
{
    public class OneJobPasswordResponse
    {
        public Guid Id { get; set; }
        public string Password { get; set; }
    }
}
