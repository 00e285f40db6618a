/*
 * Data holder for a channel; Unit carries the measuring unit text, such as bar.
 */
namespace dmsCloudService.DbLayer.Entities
{
    public class Channel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string NameUser { get; set; }
    }
}
