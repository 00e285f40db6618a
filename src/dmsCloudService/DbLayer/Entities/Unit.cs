/*
 * Data holder for a unit; the example sets Id, Name and UID and leaves Connection and NameUser
 * null.
 */
namespace dmsCloudService.DbLayer.Entities
{
    public class Unit
    {
        public int Id { get; set; }
        public string Connection { get; set; }
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string UID { get; set; }
    }
}
