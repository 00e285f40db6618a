/*
 * Plain settable data for one job property: name, value and key strings, two flags and a UTC
 * modification time.
 */
using System;

namespace dmsCloudService.DbLayer.Entities
{
    public class JobProperty
    {
        public int Id { get; set; }
        public string Property_Name { get; set; }
        public string Property_Value { get; set; }
        public string Property_Key { get; set; }
        public bool Internal { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime ModificationDateTimeUTC { get; set; }
    }
}
