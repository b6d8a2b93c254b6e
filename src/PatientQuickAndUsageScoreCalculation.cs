/*
 * Computes two compliance percentages for one patient from summarized daily therapy usage and
 * stores them along with a day count. The public entry loads four entity settings for the patient,
 * runs the usage score and then the quick score, and writes both through the data access object.
 * Each score loads usage for its own window of days, moves the first usage date onto the patient's
 * local day, and counts days whose usage meets an hour threshold. The patient id is kept in a
 * field set by the entry method, and both private calculations read it, so they rely on that call
 * order.
 */
using System;
using System.Collections.Generic;
using Encore.BL;
using Encore.BL.DataParsing;
using Encore.DataContainers.Entity;
using Encore.DataContainers.Security;
using Encore.DI;
using Encore.Exception;
using Encore.Logger;
using Encore.DAL.Interface;
using Encore.Utilities;
using System.Linq;
using System.Threading;

namespace Encore.BulkImport
{
    /// <summary>
    /// This class performs compliance data calculations for a given patient.
    /// </summary>
    public class PatientQuickAndUsageScoreCalculation
    {
        /// <summary>
        /// Thresholds are in hours but usage values are compared in seconds, so 4 hours becomes
        /// 14400.
        /// </summary>
        private const short SECONDSPERHOUR = 3600;

        private AppConfigFacade appConfigFacade;
        private IPatientTherapyDataDataAccess ptdDataAccess;

        // This variable is needed to pass the data from various methods
        int _patientId;

        Boolean useBlowerTime;

        /// <summary>
        /// Any failure while resolving the facade or the data access object is rethrown as a
        /// DataAccessException with the original as inner exception.
        /// </summary>
        public PatientQuickAndUsageScoreCalculation()
        {
            try
            {
                appConfigFacade = AppConfigFacade.Factory();
                ptdDataAccess = DIContext.GetObject("PatientTherapyDataDataAccess") as IPatientTherapyDataDataAccess;
            }
            catch(System.Exception ex)
            {
                throw new DataAccessException("PatientQuickAndUsageScoreCalculation:: Could not connect to database", ex);
            }
        }

        public void CalculatePatientQuickAndUsageScores(int patientID)
        {

            // Takes the user name from the current thread principal when it is an EncoreIdentity,
            // otherwise passes an empty string.
            EncoreIdentity identity = Thread.CurrentPrincipal.Identity as EncoreIdentity;
            CalculatePatientQuickAndUsageScores(patientID, (identity == null) || (identity.Name == null) ? "" : identity.Name);
        }

        public void CalculatePatientQuickAndUsageScores(int patientId, string userName)
        {
            // Must be set before either score method runs, since they read the patient id from
            // this field.
            _patientId = patientId;

            IEntitySettings settings = appConfigFacade.GetEntitySettingsInEffectForPatient(
                new EntitySettingDefinition.SettingDefinition[]
                    {
                        EntitySettingDefinitions.MinimumUsageHours,
                        EntitySettingDefinitions.MaximumUsageDays,
                        EntitySettingDefinitions.BaseDaysCompliance,
                        EntitySettingDefinitions.MinHoursPerDay
                    }, patientId);

            int baseDaysCompliance = settings.GetSettingByDefinition(EntitySettingDefinitions.BaseDaysCompliance).GetValue<int>();
            int minHoursPerDay = settings.GetSettingByDefinition(EntitySettingDefinitions.MinHoursPerDay).GetValue<int>();
            int minimumUsageHours = settings.GetSettingByDefinition(EntitySettingDefinitions.MinimumUsageHours).GetValue<int>();
            int maximumUsageDays = settings.GetSettingByDefinition(EntitySettingDefinitions.MaximumUsageDays).GetValue<int>();

            string user = userName == null ? "" : userName;

            int? total = null;
            int? usageScore;
            int? quickScore;

            usageScore = CalculateUsageScore(minimumUsageHours, maximumUsageDays, out total);
            quickScore = CalculateQuickScore(minHoursPerDay, baseDaysCompliance);

            // A score is null when there was no usage, or for the quick score also when the usage
            // span is too short.
            ptdDataAccess.UpdateQuickAndUsageScores(patientId, usageScore, total, quickScore, user, null);
        }

        /// <summary>
        /// The first argument receives the MinHoursPerDay setting. Returns null when the window has
        /// no usage or fewer days than baseDaysCompliance have passed since first use.
        /// </summary>
        private int? CalculateQuickScore(int minUsageHours, int baseDaysCompliance)
        {
            DateTime? firstUsageDate = null;
            DateTime? lastUsageDate = null;
            SortedList<DateTime, float> usageByTime = SummarizedTherapyDataRetriever.GetUsageForPatient(_patientId, baseDaysCompliance, useBlowerTime);
            firstUsageDate = ptdDataAccess.GetFirstUsageDateByPatient(_patientId);

            // Find the start hour from the clinic and add it to offset FirstUsageTime
            int startHour = PatientFacade.Factory().GetPatientStartOfDayHour(_patientId);
            double timeZoneOffset = OfficeFacade.Factory().GetTzOffsetByPatient(_patientId).TimeZoneOffset;

            if (firstUsageDate != null)
            {
                DateTime firstUsageLocalTime = Utility.ToLocalTime(firstUsageDate.Value, timeZoneOffset);
                // Shifting back by the start hour puts use before the clinic's day start on the
                // previous date, e.g. 02:00 local with start hour 6 counts as the prior day.
                firstUsageDate = firstUsageLocalTime.AddHours(-startHour).Date;
            }

            if (usageByTime.Count > 0)
            {
                float totalUsageDays = 0;
                int totalNumberOfDays = 0;
                int? score = 0;
                lastUsageDate = usageByTime.LastOrDefault().Key;
                // The span is inclusive, so first use on the 1st and last on the 10th gives 10
                // days.
                totalNumberOfDays = (lastUsageDate - firstUsageDate).Value.Days + 1;

                if (totalNumberOfDays >= baseDaysCompliance)
                {
                    // SortedList keys are ascending, so this walks one day at a time from the
                    // earliest to the latest key; only keys that land exactly on these steps are
                    // counted.
                    for (DateTime date = usageByTime.FirstOrDefault().Key; date <= lastUsageDate; date = date.AddDays(1))
                    {
                        if (usageByTime.ContainsKey(date))
                        {
                            float usageTime = usageByTime[date];
                            if (usageTime >= minUsageHours * SECONDSPERHOUR)
                            {
                                totalUsageDays++;
                            }
                        }
                    }
                    // Divides by baseDaysCompliance rather than the days walked, using float
                    // division: 20 qualifying days of 30 gives 66.67, rounded to 67.
                    score = (int)Math.Round((totalUsageDays / baseDaysCompliance) * 100, MidpointRounding.AwayFromZero);
                    return score;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the percentage of qualifying days and, through totalDays, the denominator used;
        /// both are null when the window holds no usage.
        /// </summary>
        private int? CalculateUsageScore(int minimumUsageHours, int maximumUsageDays, out int? totalDays)
        {
            DateTime? firstUsageDate = null;
            DateTime? lastUsageDate = null;
            SortedList<DateTime, float> usageByTime = SummarizedTherapyDataRetriever.GetUsageForPatient(_patientId, maximumUsageDays, useBlowerTime);
            firstUsageDate = ptdDataAccess.GetFirstUsageDateByPatient(_patientId);
            
            // Find the start hour from the clinic and add it to offset FirstUsageTime
            int startHour = PatientFacade.Factory().GetPatientStartOfDayHour(_patientId);
            double timeZoneOffset = OfficeFacade.Factory().GetTzOffsetByPatient(_patientId).TimeZoneOffset;

            if (firstUsageDate != null)
            {
                DateTime firstUsageLocalTime = Utility.ToLocalTime(firstUsageDate.Value, timeZoneOffset);
                firstUsageDate = firstUsageLocalTime.AddHours(-startHour).Date;
            }

            if (usageByTime.Count > 0)
            {
                float totalUsageDays = 0;
                totalDays = 0;
                int? score = 0;
                lastUsageDate = usageByTime.LastOrDefault().Key;
                bool wasDateModifiedOutsideOfMaxUsageDays = false;

                // When the window's first key is not the first usage date, history extends past
                // the window, so the denominator is fixed at maximumUsageDays (e.g. 90). Otherwise
                // the loop counts each day from first key to last.
                if (firstUsageDate != usageByTime.FirstOrDefault().Key)
                {
                    TimeSpan addDays = (lastUsageDate - lastUsageDate.Value.AddDays(-maximumUsageDays)).Value;
                    totalDays += addDays.Days;
                    wasDateModifiedOutsideOfMaxUsageDays = true;
                }

                for (DateTime date = usageByTime.FirstOrDefault().Key; date <= lastUsageDate; date = date.AddDays(1))
                {
                    if (usageByTime.ContainsKey(date))
                    {
                        float usageTime = usageByTime[date];
                        if (usageTime >= minimumUsageHours * SECONDSPERHOUR)
                        {
                            totalUsageDays++;
                        }
                    }

                    if (!wasDateModifiedOutsideOfMaxUsageDays)
                    {
                        totalDays++;
                    }
                }

                // Leaves the score at 0 when the denominator is 0, for example a maximumUsageDays
                // of 0 in the fixed branch.
                if (totalDays > 0)
                {
                    // With 60 qualifying days of 90, 66.67 rounds to 67.
                    score = (int)Math.Round((totalUsageDays / totalDays.Value) * 100, MidpointRounding.AwayFromZero);
                }

                return score;
            }

            totalDays = null;
            return null;
        }
    }
}
