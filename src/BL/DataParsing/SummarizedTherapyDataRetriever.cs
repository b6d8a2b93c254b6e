using System;
using System.Collections.Generic;
using Encore.DAL;

namespace Encore.BL.DataParsing
{
    public static class SummarizedTherapyDataRetriever
    {
        /// <summary>
        /// The patient's summarized usage in seconds (blower seconds when asked) by day, for the
        /// given number of days ending at the patient's latest summarized day.
        /// </summary>
        public static SortedList<DateTime, float> GetUsageForPatient(int patientId, int days, bool useBlowerTime)
        {
            SortedList<DateTime, float> usage = new SortedList<DateTime, float>();
            foreach (KeyValuePair<DateTime, float> day in SqlHelper.Query(
                "SELECT usage_date, CASE WHEN $3 THEN blower_seconds ELSE therapy_seconds END FROM patient_daily_summary " +
                "WHERE patient_id = $1 AND usage_date > (SELECT max(usage_date) FROM patient_daily_summary WHERE patient_id = $1) - $2",
                reader => new KeyValuePair<DateTime, float>(reader.GetDateTime(0), reader.GetInt64(1)), patientId, days, useBlowerTime))
            {
                usage.Add(day.Key, day.Value);
            }
            return usage;
        }
    }
}
