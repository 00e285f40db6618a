using System;

namespace dmsCloudService.Common.Providers
{
    public static class DateTimeProvider
    {
        /// <summary>
        /// The zone's IANA region name, such as Europe/Berlin; a Windows id is converted.
        /// </summary>
        public static string GetRegionName(TimeZoneInfo timeZone)
        {
            if (!timeZone.HasIanaId && TimeZoneInfo.TryConvertWindowsIdToIanaId(timeZone.Id, out var ianaId))
            {
                return ianaId;
            }

            return timeZone.Id;
        }

        /// <summary>
        /// The local zone's UTC offset in force at that date and time.
        /// </summary>
        public static TimeSpan GetOffset(DateTime dateTime)
        {
            return TimeZoneInfo.Local.GetUtcOffset(dateTime);
        }
    }
}
