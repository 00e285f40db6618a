/*
 * Success flag, item text and message returned when channel data is posted.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class PostDataResponse
    {
        public bool IsSuccessful { get; set; }
        public string Item { get; set; }
        public string Message { get; set; }
    }
}
