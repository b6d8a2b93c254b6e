/*
 * Feeds one patient's export file through the bulk import from start to finish. It loads the XML
 * and writes an office, the patient and one interaction row per exported interaction straight to
 * PostgreSQL. It then maps the file's ids to those rows and gives each interaction a pending
 * compliance status. Next it creates a job set with one patient entity job, marks the job
 * processed and queues the gzip-compressed file for it. It then runs the import over the queued
 * jobs, closes finished sets and prints the results. The mappings must exist before the import
 * runs, because DataStore.InsertXMLTherapyDeviceData returns false for an unmapped download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using Encore.BulkImport;
using Encore.DataContainers.Security;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Npgsql;

namespace Encore.BulkImport.Example
{
    /// <summary>
    /// The library's one short example: plays the import processor and the rest of the system
    /// for one patient's export file (argument, default the sample beside it).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every row, mapping and facade call uses this company, and mappings and statuses are
        /// looked up per company, so all of them must share it.
        /// </summary>
        private const int COMPANY_ID = 1;
        private const string USER_NAME = "example";

        public static void Main(string[] args)
        {
            // With no argument, the file next to the built program is used, so the sample must be
            // copied to the output folder.
            string path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "sample-export.xml");
            XmlDocument export = new XmlDocument();
            export.Load(path);
            // A host sets the signed-in user as the current principal.
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity(USER_NAME, COMPANY_ID), null);
            BulkImportFacade facade = BulkImportFacade.Factory();

            // The rest of the system: the office, the patient and its interactions, with their
            // mappings and pending compliance statuses.
            XmlElement patientNode = (XmlElement)export.SelectSingleNode("/EncoreProExport/Patients/Patient");
            // GetAttribute returns an empty string when the attribute is absent, and new Guid then
            // throws FormatException, so an export without PatientGUID stops here.
            Guid patientGuid = new Guid(patientNode.GetAttribute("PatientGUID"));
            // Time-zone offset -5 and start-of-day hour 12 are what
            // OfficeFacade.GetTzOffsetByPatient and PatientFacade.GetPatientStartOfDayHour later
            // read through the patient's office_id.
            int officeId = Insert("INSERT INTO office (company_id, time_zone_offset, start_of_day_hour) VALUES ($1, -5, 12) RETURNING id", COMPANY_ID);
            int patientId = Insert("INSERT INTO patient (company_id, office_id, patient_guid) VALUES ($1, $2, $3) RETURNING id", COMPANY_ID, officeId, patientGuid);
            List<EntityMapping> mappings = new List<EntityMapping>();
            // The "d" format gives the hyphenated 36-character form, and the same string
            // identifies the entity job further down, so the two must match.
            mappings.Add(new EntityMapping { EntityType = EntityType.Patient1_0, EntityId = patientGuid.ToString("d"), EAId = patientId, EAGuid = patientGuid });
            // Each child of Interactions is one interaction, and its element name is stored as the
            // interaction type.
            foreach (XmlElement interaction in patientNode.SelectNodes("Interactions/*"))
            {
                string entityId = interaction.GetAttribute("EntityID");
                int interactionId = Insert("INSERT INTO interaction (company_id, patient_id, type) VALUES ($1, $2, $3) RETURNING id", COMPANY_ID, patientId, interaction.Name);
                // Only an element named exactly "Download" maps as a download; any other name is
                // treated as a phone-in.
                EntityType type = interaction.Name == "Download" ? EntityType.Interaction2_1Download : EntityType.Interaction2_1PhoneIn;
                // EAPatientGuid ties the interaction to the patient, and the pending-compliance
                // counts and GetInteractionMappings join on it.
                mappings.Add(new EntityMapping { EntityType = type, EntityId = entityId, EAId = interactionId, EAPatientGuid = patientGuid });
                // Until the import completes this status, IsImportComplianceInteractionComplete
                // reports false for the entity id.
                facade.InsertImportComplianceInteractionStatus(USER_NAME, COMPANY_ID, entityId, InteractionTypes.DEVICE_OFFLINE_COMPLIANT);
            }
            facade.AddEntityMappings(USER_NAME, COMPANY_ID, mappings);

            // The web service: a job set with the patient's entity job, processed, and the
            // compliance file queued.
            EDIJobSet jobSet = new EDIJobSet { Username = USER_NAME, MachineID = Environment.MachineName, DataSourceType = EDIDataSourceType.CSV };
            // The set's Id is read on the next lines, so the set must be added before the entity
            // job.
            facade.AddEDIJobSet(COMPANY_ID, jobSet);
            int jobId = facade.AddEDIPatientEntityJob(COMPANY_ID, jobSet.Id, patientGuid.ToString("d"), USER_NAME, new PatientDT());
            // The count of 1 matches the single entity job added above.
            facade.UpdateEDIJobSetEDIEntityJobCount(jobSet.Id, 1, USER_NAME, COMPANY_ID);
            facade.SetEDIJobStatus(jobId, EDIJobStatus.PROCESSED);
            // The whole export file is queued, not just the patient node.
            // GetEDIComplianceImportJob maps any non-JSON source type, CSV included, to the
            // TherapyXML job type.
            facade.InsertEDIComplianceImportJob(jobId, GZip(File.ReadAllBytes(path)), EDIDataSourceType.CSV, Compression.CompressionTypes.GZip);

            // The import processor.
            EncoreLegacyDataImport import = new EncoreLegacyDataImport();
            // This asks for up to 10 queued jobs, excluding high-priority ones, and the single job
            // queued above is among them.
            foreach (EDIComplianceImportJob job in facade.GetEDIComplianceImportJobs(10, false))
            {
                import.DoPatientImportWork(job);
            }
            facade.ProcessCompletedJobSets();

            EDIJobStatus status;
            facade.GetEDIJobStatus(jobId, jobSet.MachineID, out status);
            Console.WriteLine("Entity job " + jobId + ": " + status);
            foreach (EDIJobSet set in facade.GetEDIJobSetsForCompanyStatus(COMPANY_ID, 3))
            {
                Console.WriteLine("Job set " + set.Id + ": " + set.DisplayStatus + ", " + set.PatientsImported + " imported, " + set.PatientsNotImported + " not imported");
            }
            // The patient row was inserted above, so Read finds it, and the columns show what the
            // import left on it.
            using (NpgsqlDataReader reader = Query("SELECT quick_score, usage_score, usage_total_days FROM patient WHERE id = $1", patientId))
            {
                reader.Read();
                Console.WriteLine("Patient " + patientId + ": quick score " + reader[0] + ", usage score " + reader[1] + " over " + reader[2] + " days");
            }
        }

        /// <summary>
        /// The GZipStream must be disposed before ToArray so the gzip trailer is written.
        /// MemoryStream.ToArray still works after the stream is closed.
        /// </summary>
        private static byte[] GZip(byte[] data)
        {
            MemoryStream compressed = new MemoryStream();
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(data, 0, data.Length);
            }
            return compressed.ToArray();
        }

        /// <summary>
        /// This returns the first column of the first row, which the INSERT statements supply
        /// through RETURNING id. Disposing the reader also closes its connection.
        /// </summary>
        private static int Insert(string sql, params object[] values)
        {
            using (NpgsqlDataReader reader = Query(sql, values))
            {
                reader.Read();
                return reader.GetInt32(0);
            }
        }

        /// <summary>
        /// Each call opens its own connection, using the EncoreConnectionString environment
        /// variable when it is set. Values bind in array order to the positional $1, $2 markers.
        /// The caller must dispose the reader, because CloseConnection closes the connection only
        /// then.
        /// </summary>
        private static NpgsqlDataReader Query(string sql, params object[] values)
        {
            string connectionString = Environment.GetEnvironmentVariable("EncoreConnectionString");
            NpgsqlConnection connection = new NpgsqlConnection(string.IsNullOrEmpty(connectionString) ? "Host=localhost;Username=encore;Password=encore;Database=encore" : connectionString);
            connection.Open();
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            foreach (object value in values)
            {
                command.Parameters.Add(new NpgsqlParameter { Value = value });
            }
            return command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }
    }
}
