/*
 * Reads an office time-zone offset through the patient's office, wrapped in a small holder class.
 */
using System;
using Encore.DAL;

namespace Encore.BL
{
    public class OfficeFacade
    {
        /// <summary>
        /// An office's time-zone offset in hours.
        /// </summary>
        public class TzOffset
        {
            public double TimeZoneOffset { get; set; }
        }

        private OfficeFacade()
        {
        }

        public static OfficeFacade Factory()
        {
            return new OfficeFacade();
        }

        public TzOffset GetTzOffsetByPatient(int patientId)
        {
            TzOffset offset = new TzOffset();
            offset.TimeZoneOffset = Convert.ToDouble(SqlHelper.Scalar("SELECT o.time_zone_offset FROM patient p JOIN office o ON o.id = p.office_id WHERE p.id = $1", patientId));
            return offset;
        }
    }
}
