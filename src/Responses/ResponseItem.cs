/*
 * Wraps a typed result together with a success flag and a message.
 */
namespace dmsCloudService.ApiClient.Responses
{
    public class ResponseItem<T>
    {
        public bool IsSuccessful { get; set; }
        public string Message { get; set; }
        public T Item { get; set; }
    }
}
