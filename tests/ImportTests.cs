/*
 * Runs the bulk compliance import against the test database. Each test that queues a payload first
 * uses ProcessedEntityJob to build a patient with mapped interactions, pending compliance statuses
 * and an entity job set to PROCESSED. It then hands ImportThroughQueue a payload for that job and
 * checks the job status and row counts. Payloads are export XML (gzip-compressed or plain) or a
 * BinaryFormatter-serialized download list. The other tests call the error-code mapping, MapTDD
 * and EDIImport directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Compression;
using Encore.DataContainers;
using Encore.DataContainers.Security;
using Encore.EDI.DataContainers;
using Encore.EDI.DataContainers.Import;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Encore.Exception;
using Zentevik.Obtedex.TherapyDataContainers.Base;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;
using Xunit;

namespace Encore.BulkImport.Tests
{
    public class ImportTests
    {
        private const int COMPANY = 7;
        private static readonly Guid PATIENT_GUID = new Guid("3f2c9a64-5b1e-4d7a-9c3e-2a8b6d4f1e07");
        /// <summary>
        /// TotalBlowerHours and TotalSessions4Hours are left out on purpose. The shown assigning
        /// code's Number helper reads them as 0, because GetAttribute returns an empty string for a
        /// missing attribute and an empty string is not parsed.
        /// </summary>
        private const string PHONE_IN = "<PhoneInCompliance EntityID=\"PH1\" InteractionTime=\"2026-03-10T08:00:00\" TherapyStartDate=\"2026-03-01\" TotalTherapyHours=\"20\" ComplianceDataComplete=\"true\"/>";

        /// <summary>
        /// Both sessions have positive TherapySeconds (25200 s and 18000 s, that is 7 and 5 hours).
        /// So an empty serialNumber is the only fault the shown device-data validation can find.
        /// The counts below expect two therapy_session rows per imported download.
        /// </summary>
        private static string Download(string entityId, string serialNumber)
        {
            return "<Download EntityID=\"" + entityId + "\" SerialNumber=\"" + serialNumber + "\">" +
                   "<Session Start=\"2026-03-01T03:00:00Z\" TherapySeconds=\"25200\" BlowerSeconds=\"25800\"/>" +
                   "<Session Start=\"2026-03-02T03:00:00Z\" TherapySeconds=\"18000\" BlowerSeconds=\"18000\"/></Download>";
        }

        /// <summary>
        /// schemaVersion and utcBias are inserted verbatim and unescaped, so tests can pass version
        /// "5" or an empty bias to provoke errors. patientGuid decides whether the patient matches
        /// the mapping that ProcessedEntityJob makes.
        /// </summary>
        private static XmlDocument Export(string schemaVersion, string utcBias, string interactions, Guid patientGuid)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<EncoreProExport SchemaVersion=\"" + schemaVersion + "\" UTCBias=\"" + utcBias + "\"><Patients><Patient PatientGUID=\"" + patientGuid +
                             "\"><Interactions>" + interactions + "</Interactions></Patient></Patients></EncoreProExport>");
            return document;
        }

        // The rest of the system and the web service: the patient, its interactions with mappings
        // and pending statuses, and its entity job, processed.
        private static int ProcessedEntityJob(EDIDataSourceType source, params string[] interactionEntityIds)
        {
            TestDb.Reset();
            BulkImportFacade facade = BulkImportFacade.Factory();
            int patientId = TestDb.Patient(COMPANY, TestDb.Office(COMPANY, 0, 12), PATIENT_GUID);
            // Maps the export's PatientGUID string to the patient row. An export carrying any
            // other GUID finds no mapping.
            List<EntityMapping> mappings = new List<EntityMapping> { new EntityMapping { EntityType = EntityType.Patient1_0, EntityId = PATIENT_GUID.ToString(), EAId = patientId } };
            foreach (string entityId in interactionEntityIds)
            {
                // The prefix picks the type: "PH1" maps as a phone-in and "DL1" or any other id as
                // a download. Ids must therefore match the element kind used in the export.
                EntityType type = entityId.StartsWith("PH") ? EntityType.Interaction2_1PhoneIn : EntityType.Interaction2_1Download;
                mappings.Add(new EntityMapping { EntityType = type, EntityId = entityId, EAId = TestDb.Interaction(COMPANY, patientId) });
                facade.InsertImportComplianceInteractionStatus("test", COMPANY, entityId, InteractionTypes.DEVICE_OFFLINE_COMPLIANT);
            }
            facade.AddEntityMappings("test", COMPANY, mappings);
            EDIJobSet jobSet = new EDIJobSet { Username = "test", DataSourceType = source };
            facade.AddEDIJobSet(COMPANY, jobSet);
            // The job is moved to PROCESSED before a payload is queued for it. The returned id is
            // what the queued payload is attached to.
            int jobId = facade.AddEDIPatientEntityJob(COMPANY, jobSet.Id, PATIENT_GUID.ToString(), "test", new PatientDT());
            facade.SetEDIJobStatus(jobId, EDIJobStatus.PROCESSED);
            return jobId;
        }

        // The import processor: queue the data, take the queued jobs and import them.
        private static EDIJobStatus ImportThroughQueue(int jobId, byte[] data, EDIDataSourceType source, CompressionTypes compression)
        {
            BulkImportFacade facade = BulkImportFacade.Factory();
            // The payload is queued together with its source and compression, then read back from
            // the queue, and each returned job is imported in turn, as a polling processor would
            // do.
            facade.InsertEDIComplianceImportJob(jobId, data, source, compression);
            foreach (EDIComplianceImportJob job in facade.GetEDIComplianceImportJobs(5, false))
            {
                new EncoreLegacyDataImport().DoPatientImportWork(job);
            }
            return Status(jobId);
        }

        private static EDIJobStatus Status(int jobId)
        {
            return (EDIJobStatus)(int)TestDb.Scalar("SELECT status FROM edi_entity_job WHERE id = $1", jobId);
        }

        private static long Count(string sqlFrom)
        {
            // sqlFrom is placed after FROM as written, so callers may append a WHERE clause.
            // count(*) comes back as a 64-bit value, hence the long cast and the 1L/0L
            // expectations.
            return (long)TestDb.Scalar("SELECT count(*) FROM " + sqlFrom);
        }

        [Fact]
        public void ListedCodeMapsToItsStatusAndUnlistedCodeRaisesUnexpectedEncounter()
        {
            // A listed code maps to its job status code. An unlisted one, here NoError, is
            // expected to throw with UNEXPECTED_ENCOUNTER rather than return a default.
            Assert.Equal(ImportJobStatusCode.DEVICE_IN_ANOTHER_PATIENTS_DEVICE_LIST,
                BulkImportFacade.mapImportExceptionErrorCodes(XMLImportException.ErrorCodes.DEVICE_IS_IN_ANOTHER_PATIENTS_DEVICE_LIST));
            XMLImportException ex = Assert.Throws<XMLImportException>(() => BulkImportFacade.mapImportExceptionErrorCodes(XMLImportException.ErrorCodes.NoError));
            Assert.Equal(XMLImportException.ErrorCodes.UNEXPECTED_ENCOUNTER, ex.ErrorCode);
        }

        [Fact]
        public void QueuedExportXmlIsImported()
        {
            int jobId = ProcessedEntityJob(EDIDataSourceType.CSV, "PH1", "DL1");
            MemoryStream compressed = new MemoryStream();
            // The gzip stream must be disposed before ToArray is called so that its final block is
            // written. MemoryStream.ToArray still works after the stream has been closed.
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                byte[] xml = Encoding.UTF8.GetBytes(Export("6", "300", PHONE_IN + Download("DL1", "S1"), PATIENT_GUID).OuterXml);
                gzip.Write(xml, 0, xml.Length);
            }

            Assert.Equal(EDIJobStatus.ImportComplianceComplete, ImportThroughQueue(jobId, compressed.ToArray(), EDIDataSourceType.CSV, CompressionTypes.GZip));
            Assert.Equal(1L, Count("phone_in_compliance"));
            Assert.Equal(2L, Count("therapy_session"));
            Assert.Equal(1L, Count("interaction WHERE status = 'ARCHIVED'"));
            Assert.Equal(0L, Count("compliance_interaction_status WHERE NOT complete"));
            Assert.Equal(1L, Count("therapy_data_received_event"));
            Assert.Equal(1L, Count("patient_recalculation_queue"));
            // A complete job is expected to leave no queue row. In the validation test the job
            // ends incomplete, so its entry stays and is polled a second time.
            Assert.Equal(0L, Count("edi_compliance_import_queue"));
            Assert.Equal(100, TestDb.Scalar("SELECT usage_score FROM patient"));
        }

        [Fact]
        public void QueuedTherapyDownloadsAreImportedThroughMapTDD()
        {
            int jobId = ProcessedEntityJob(EDIDataSourceType.JSON, "DL1", "DL2");
            MemoryStream storedXml = new MemoryStream();
            // DL2 is converted to device data and XML-serialized, the form that
            // PatientTherapyDevice denotes. The two downloads therefore cover both stored types.
            new XmlSerializer(typeof(PatientTherapyDeviceData)).Serialize(storedXml, TherapyDataConversion.ConvertByteArrayToPTD(Encoding.UTF8.GetBytes(Download("DL2", "S2")), StoredTherapyDataTypes.XmlDownload));
            TherapyDownloadsDT downloads = new TherapyDownloadsDT { Downloads = new List<DownloadDT>
            {
                new DownloadDT { EntityId = "DL1", SerialzedType = StoredTherapyDataTypes.XmlDownload, TherapyData = Encoding.UTF8.GetBytes(Download("DL1", "")), DeviceSerial = "S1" },
                new DownloadDT { EntityId = "DL2", SerialzedType = StoredTherapyDataTypes.PatientTherapyDevice, TherapyData = storedXml.ToArray() }
            } };
            MemoryStream data = new MemoryStream();
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(data, downloads);
#pragma warning restore SYSLIB0011

            Assert.Equal(EDIJobStatus.ImportComplianceComplete, ImportThroughQueue(jobId, data.ToArray(), EDIDataSourceType.JSON, CompressionTypes.None));
            Assert.Equal(2L, Count("therapy_download WHERE serial_number IN ('S1', 'S2')"));
            Assert.Equal(4L, Count("therapy_session"));
            Assert.Equal(0L, Count("compliance_interaction_status WHERE NOT complete"));
        }

        [Fact]
        public void DownloadThatFailsValidationIsNotImported()
        {
            // MapTDD is run on its own, with a current principal for the company. The principal is
            // cleared afterwards so it does not carry into the queued part of the test.
            Thread.CurrentPrincipal = new GenericPrincipal(new EncoreIdentity("test", COMPANY), null);
            MapTDD mapper = new MapTDD { DownloadInteractionContainer = new DownloadDT { SerialzedType = StoredTherapyDataTypes.XmlDownload, TherapyData = Encoding.UTF8.GetBytes(Download("DL1", "")) } };
            // With an empty serial and no DeviceSerial, the mapper is expected to throw rather
            // than store the download.
            Assert.Throws<EncoreNetException>(() => mapper.Execute());
            Thread.CurrentPrincipal = null;

            int jobId = ProcessedEntityJob(EDIDataSourceType.CSV, "DL1", "DL2");
            byte[] xml = Encoding.UTF8.GetBytes(Export("6", "300", Download("DL1", "") + Download("DL2", "S2"), PATIENT_GUID).OuterXml);
            Assert.Equal(EDIJobStatus.ImportComplianceIncomplete, ImportThroughQueue(jobId, xml, EDIDataSourceType.CSV, CompressionTypes.None));
            Assert.Equal(2L, Count("therapy_session"));

            // Polled again, the download already imported is not stored twice.
            new EncoreLegacyDataImport().DoPatientImportWork(BulkImportFacade.Factory().GetEDIComplianceImportJobs(5, false)[0]);
            // Taking [0] relies on the incomplete job's queue entry surviving the first import.
            // These counts show that DL2 is not stored a second time.
            Assert.Equal(1L, Count("therapy_download"));
            Assert.Equal(2L, Count("therapy_session"));
        }

        [Fact]
        public void EDIImportReportsVersionStructureAndUnmappedPatientErrors()
        {
            ProcessedEntityJob(EDIDataSourceType.CSV);
            EncoreLegacyDataImport import = new EncoreLegacyDataImport();
            bool allSuccessful, timeout;
            // Each call changes one input from the valid export ("6", "300", mapped GUID): first
            // the version, then the bias, then the patient. That way each error code traces to a
            // single input; the out flags are not checked.
            Assert.Equal(XMLImportException.ErrorCodes.XMLVersionError, import.EDIImport(Export("5", "300", "", PATIENT_GUID), out allSuccessful, COMPANY, "test", out timeout));
            Assert.Equal(XMLImportException.ErrorCodes.XMLStructureError, import.EDIImport(Export("6", "", "", PATIENT_GUID), out allSuccessful, COMPANY, "test", out timeout));
            Assert.Equal(XMLImportException.ErrorCodes.ImportFailed, import.EDIImport(Export("6", "300", "", Guid.NewGuid()), out allSuccessful, COMPANY, "test", out timeout));
        }
    }
}
