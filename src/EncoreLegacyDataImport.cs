/*
 * Imports one EDI compliance job into patient therapy data. The job payload is decompressed and
 * then either loaded as an EncoreProExport XML document or deserialized as a binary
 * TherapyDownloadsDT. The XML path walks each Patient node, maps its GUID to a stored patient id,
 * splits its interactions into phone-in records and download documents, and inserts both. The
 * binary path inserts each download of one patient in its own transaction. Items already marked
 * complete are skipped, so a rerun of a job does not insert them again. Every path that reaches
 * its end calls FinishPatientImportWork, which turns the success, error and time-out flags into
 * the job's status.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;
using Encore.BL;
using Encore.DI;
using Encore.SqlServer.Contract;
using Zentevik.Obtedex.TherapyParsing.Main;
using Encore.DAL.Interface;
using Encore.DAL.Interface.PatientTherapyData;
using Encore.DataContainers;
using Encore.Exception;
using System.IO;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers;
using Encore.Logger;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using TDP = Zentevik.Obtedex.TherapyDataContainers;
using TDPPartial = Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.XmlEncorePro;
using Encore.Utilities;
using Encore.EDI.DataContainers.Import;
using Encore.BL.DataParsing;

namespace Encore.BulkImport
{
    /// <summary>
    /// Holds two facades created once in the constructor and shared by the insert helpers; some
    /// methods create their own BulkImportFacade through Factory instead.
    /// </summary>
    public class EncoreLegacyDataImport
    {
        /// <summary>
        /// EDIImport compares this with the trimmed SchemaVersion attribute; any other value,
        /// including an empty one, ends the import with XMLVersionError.
        /// </summary>
        private const string ENCOREPRO_SCHEMAVERSION = "6";

        /// <summary>
        /// Used only to insert phone-in compliance details.
        /// </summary>
        private PatientTherapyDataFacade patientTherapyDataFacade;
        /// <summary>
        /// Shared facade for entity-id lookups, completion checks, stub deletion and status updates
        /// in the XML and binary insert paths.
        /// </summary>
        private BulkImportFacade bulkImportFacade;

        public EncoreLegacyDataImport()
        {
            initialize();
        }

        private void initialize()
        {
            this.patientTherapyDataFacade = PatientTherapyDataFacade.Factory();
            this.bulkImportFacade = BulkImportFacade.Factory();
        }

        /// <summary>
        /// Entry point for a queued job: unpacks the payload and sends it to the XML or the binary
        /// worker, each of which finishes the job itself. Any exception in decompression, XML
        /// hand-off set-up or binary deserialization reaches the outer catch, which logs it and
        /// finishes the job as a compliance error.
        /// </summary>
        public void DoPatientImportWork(EDIComplianceImportJob work)
        {
            bool isValid = true;
            Stream stream = null;
            try 
            {
                // The job's own Compression setting tells Decompress how to unpack ComplianceData;
                // the resulting bytes back an in-memory stream.
                stream = new MemoryStream(Zentevik.Obtedex.Compression.Compression.Decompress(work.ComplianceData,work.Compression));

                if (stream != null)
                {
                    // Puts the read position at the start before XmlDocument.Load or Deserialize
                    // reads from the stream.
                    stream.Seek(0, SeekOrigin.Begin);
                }
                else
                {
                    isValid = false;
                }

                if (isValid)
                {
                    // Only TherapyXML and TherapyDeviceData are handled; for any other job type
                    // nothing is imported and FinishPatientImportWork is not called.
                    if (work.ImportJobType == EDIComplianceImportJobType.TherapyXML)
                    {
                        XmlDocument xmlDocument = null;
                        try
                        {
                            xmlDocument = new XmlDocument();
                            if (stream != null)
                            {
                                // If Load throws, the catch below only clears isValid; xmlDocument
                                // stays non-null and is still handed to the worker, where
                                // EDIImport's checks decide the error code.
                                xmlDocument.Load(stream);
                            }
                            else
                            {
                                isValid = false;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            isValid = false;
                        }
                        finally
                        {
                            // Disposes the stream and clears the local so the outer finally does
                            // not dispose it a second time.
                            if (stream != null)
                            {
                                stream.Dispose();
                                stream = null;
                            }
                        }

                        if (xmlDocument != null)
                        {
                            try
                            { 
                                // Passes the job's stored AllInteractionDataSuccessful as the
                                // starting success flag. The called worker finishes the job
                                // itself, and any exception it throws stops here, so the outer
                                // catch does not finish the job again.
                                DoPatientImportWork(xmlDocument, work.CompanyID, work.UserName, work.EDIEntityJobID, work.AllInteractionDataSuccessful);
                            }
                            catch (System.Exception ex)
                            {
                            }
                        }
                    }
                    else if (work.ImportJobType == EDIComplianceImportJobType.TherapyDeviceData)
                    {
                        // The binder restricts which types the formatter may build; a stream
                        // naming any other type makes Deserialize throw SerializationException,
                        // which the outer catch turns into an error finish.
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Binder = new TherapyDownloadsBinder();
                        TherapyDownloadsDT therapyDownloads = (TherapyDownloadsDT)binaryFormatter.Deserialize(stream);
                        // Disposes the stream and clears the local here so the outer finally does
                        // not dispose it again.
                        stream.Dispose();
                        stream = null;
                                    
                        if (therapyDownloads != null)
                        {
                            // The job's EntityIdentifier names the patient that all of these
                            // downloads belong to.
                            DoPatientImportWork(
                                    therapyDownloads,
                                    work.CompanyID,
                                    work.UserName,
                                    work.EDIEntityJobID,
                                    work.AllInteractionDataSuccessful,
                                    work.EntityIdentifier);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                isValid = false;
                // Reached for failures before or during hand-off to a worker.
                Log.LogError("An error occured while executing DoPatientImportWork.", ex,
                     MethodBase.GetCurrentMethod().DeclaringType);
                // Arguments are false for all-successful, true for compliance error and false for
                // time-out, so FinishPatientImportWork marks the interaction data unsuccessful and
                // sets ImportComplianceError.
                FinishPatientImportWork(false, work.EDIEntityJobID, work.UserName, true, false);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }
        
        // Method should take an xmlDocument that represents an Import XML with the data we wish to import.
        public void DoPatientImportWork(XmlDocument xmlDocument, int companyId, string userName, int ediEntityJobID)
        {
            // Starts as true, but is replaced by the stored interaction status for the job before
            // the import runs; a null document does nothing, and the job is left unfinished.
            bool entityJobAllInteractionsSuccessful = true;
            if (xmlDocument != null)
            {
                try
                {
                    BulkImportFacade facade = BulkImportFacade.Factory();
                    // Reads the job's current interaction status so that earlier failures recorded
                    // for this job still count against it.
                    entityJobAllInteractionsSuccessful = facade.GetEDIInteractionStatus(companyId, ediEntityJobID);
                    DoPatientImportWork(xmlDocument, companyId, userName, ediEntityJobID, entityJobAllInteractionsSuccessful);
                }
                catch (System.Exception ex)
                {
                    Log.LogError("An error occured while executing DoPatientImportWork .", ex,
                         MethodBase.GetCurrentMethod().DeclaringType);
                }
            }
        }

        /// <summary>
        /// Runs EDIImport on the document, folds its results into the job-level flags and always
        /// finishes the job, even when xmlDocument is null.
        /// </summary>
        private void DoPatientImportWork(XmlDocument xmlDocument, int companyId, string userName, int ediEntityJobID, bool entityJobAllInteractionsSuccessful)
        {
            bool insertTimeout = false;

            XMLImportException.ErrorCodes errorCode = XMLImportException.ErrorCodes.NoError;

            if (xmlDocument != null)
            {
                try
                {
                    bool allInteractionsSuccessful = false;

                    // EDIImport catches its own exceptions and reports failure through the
                    // returned code and the two out flags.
                    XMLImportException.ErrorCodes newErrorCode = EDIImport(xmlDocument, out allInteractionsSuccessful, companyId, userName, out insertTimeout);

                    // The incoming flag can only be lowered here, never raised, so an earlier
                    // failure recorded for the job is kept.
                    if (!allInteractionsSuccessful)
                    {
                        entityJobAllInteractionsSuccessful = false;
                    }

                    if (newErrorCode != XMLImportException.ErrorCodes.NoError)
                    {
                        errorCode = newErrorCode;
                    }
                }
                catch (XMLImportException xiex)
                {
                    Log.LogError("An error occured while executing DoPatientImportWork.", xiex,
                         MethodBase.GetCurrentMethod().DeclaringType);
                }


            }

            bool complianceInsertError = false; 

            // Only NoError and TherapyDeviceDataError leave complianceInsertError false. For
            // example, XMLVersionError sets it true; because EDIImport also clears
            // allInteractionsSuccessful on every error, the job then ends as
            // ImportComplianceError.
            if (errorCode == XMLImportException.ErrorCodes.NoError ||
                errorCode == XMLImportException.ErrorCodes.TherapyDeviceDataError)
            {
                complianceInsertError = false;
            }
            else
            {
                complianceInsertError = true;
            }

            FinishPatientImportWork(entityJobAllInteractionsSuccessful, ediEntityJobID, userName, complianceInsertError, insertTimeout);

        }

        /// <summary>
        /// Inserts the deserialized downloads of one patient, each in its own transaction, then
        /// updates that patient's statistics and finishes the job.
        /// </summary>
        private void DoPatientImportWork(
            TherapyDownloadsDT therapyDownloads, 
            int companyId, 
            string userName,
            int ediEntityJobID, 
            bool entityJobAllInteractionsSuccessful,
            string entityID)
        {
            BulkImportFacade facade = BulkImportFacade.Factory();

            // Maps the job's entity identifier to the stored patient id that every DownloadInfo
            // below is stamped with.
            int patientId = facade.GetImportEntityEncoreAnywhereID(companyId, EntityType.Patient1_0, entityID);

            // Pause in milliseconds between downloads, read from configuration; with the default
            // of 0 no delay is added.
            int compliancePushPause = Config.GetInt("EDIComplianceProcessPause", 0);
            bool complianceInsertError = false;
            bool insertTimeout = false; 

            foreach (DownloadDT downloadDT in therapyDownloads.Downloads)
            {
                // Downloads already marked complete are skipped, so rerunning a partly processed
                // job does not insert them again.
                if (!bulkImportFacade.IsImportComplianceInteractionComplete(companyId, downloadDT.EntityId))
                {
                    // A transaction object is obtained from the DI container for each download, so
                    // one failed download rolls back only its own work.
                    IDALTransaction tranMgr = (IDALTransaction)DIContext.GetObject("DALTransaction");

                    try
                    {

                        tranMgr.BeginTransaction();


                        // MapTDD converts the download container into TherapyDeviceData, which
                        // DownloadInfo is then built from.
                        MapTDD tdpMapper = new MapTDD();
                        tdpMapper.DownloadInteractionContainer = downloadDT;

                        tdpMapper.Execute();

                        TDP.PTD.DownloadInfo downloadInfo = new TDP.PTD.DownloadInfo(tdpMapper.TherapyDeviceData);
                        // The stored interaction id for this download is written both on
                        // DownloadInfo and on its PTD, when PTD exists.
                        int interactionId = facade.GetImportEntityEncoreAnywhereID(companyId, EntityType.Interaction2_1Download, downloadDT.EntityId);
                        downloadInfo.InteractionId = interactionId;
                        if (downloadInfo.PTD != null)
                        {
                            downloadInfo.PTD.DownloadInteractionID = interactionId;
                        }
                        downloadInfo.PatientId = patientId;

                        // insertTimeout is passed by ref and is never reset inside this loop, so
                        // once any insert reports a time-out the flag stays true for the rest of
                        // the method.
                        DataStore.InsertEDITherapyDeviceData(
                            companyId,
                            downloadInfo,
                            ref insertTimeout,
                            downloadDT.TherapyData,
                            downloadDT.SerialzedType);

                        // Marks the download complete inside the same transaction as the insert,
                        // so a rollback also undoes the completion mark and the download is
                        // retried on a later run.
                        bulkImportFacade.UpdateImportComplianceInteractionStatus(companyId, downloadDT.EntityId);

                        tranMgr.CommitTransaction();
                    }
                    catch (System.Exception ex)
                    {
                        // A failed download is logged and rolled back, and the loop goes on with
                        // the next one.
                        Log.LogError("Unable to insert download " + downloadDT.EntityId, ex,
                            MethodBase.GetCurrentMethod().DeclaringType);
                        // Marks the job as failed; FinishPatientImportWork will set
                        // ImportComplianceError unless a time-out was seen.
                        complianceInsertError = true;
                        entityJobAllInteractionsSuccessful = false;
                        tranMgr.RollbackTransaction();
                    }

                    //A pause here to accomplish some throttling
                    System.Threading.Thread.Sleep(compliancePushPause);

                }
            }

            // Statistics are recalculated only when no insert timed out. The two-argument
            // UpdateStats drops its own time-out flag, and any other failure it rethrows leaves
            // this method before FinishPatientImportWork, so the caller's catch finishes the job
            // as an error.
            if(!insertTimeout)
                UpdateStats(patientId, userName);

            FinishPatientImportWork(entityJobAllInteractionsSuccessful, ediEntityJobID, userName, complianceInsertError, insertTimeout);
        }

        /// <summary>
        /// Turns the run's flags into the job outcome. On a time-out nothing is changed and the job
        /// record is left in place. When all interactions succeeded the job becomes
        /// ImportComplianceComplete and its import job record is deleted. Otherwise interaction
        /// data is marked unsuccessful and the status becomes ImportComplianceError if
        /// complianceInsertError is set, or ImportComplianceIncomplete if not. Failures while
        /// writing these updates are only logged.
        /// </summary>
        private void FinishPatientImportWork(bool entityJobAllInteractionsSuccessful, int ediEntityJobID, string userName, bool complianceInsertError, bool insertTimeout)
        {
            try
            {
                BulkImportFacade facade = BulkImportFacade.Factory();

                if (!insertTimeout)
                {
                    if (entityJobAllInteractionsSuccessful)
                    {
                        // Status is set before the import job record is deleted.
                        facade.SetEDIJobStatus(ediEntityJobID, EDIJobStatus.ImportComplianceComplete);
                        facade.DeleteEDIComplianceImportJob(ediEntityJobID, userName);

                    }
                    else
                    {


                        facade.SetEDIEntityJobInteractionDataSuccess(ediEntityJobID, false);

                        if (!complianceInsertError)
                        {
                            facade.SetEDIJobStatus(ediEntityJobID, EDIJobStatus.ImportComplianceIncomplete);
                        }
                        else
                        {
                            facade.SetEDIJobStatus(ediEntityJobID, EDIJobStatus.ImportComplianceError);
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.LogError("Error while executing FinishPatientImportWork.", ex,
                         MethodBase.GetCurrentMethod().DeclaringType);
            }


        }

        /// <summary>
        /// Checks the export header, then imports patient by patient. Returns NoError only when
        /// every Patient node is processed without an exception. A thrown exception stops the walk,
        /// so later patients are not imported while inserts already committed for earlier ones
        /// stay. insertTimeOut is true if any patient's download inserts or statistics update timed
        /// out.
        /// </summary>
        public XMLImportException.ErrorCodes EDIImport(
                XmlDocument xmlDocument,
                out bool allInteractionsSuccessful,
                int companyId,
                string userName, 
                out bool insertTimeOut)
        {
            XmlNode topNode = null;
            XmlNode patientNode = null;
            XmlNode patientNodes = null;
            XmlNode interactionsNode = null;
            IList<TDP.InteractionData> tdpInteractionDataList = null;
            IList<XmlDocument> xmlDownloads = null;

            string schemaVersion = string.Empty;
            allInteractionsSuccessful = true;
            insertTimeOut = false; 

            int patientId = 0;
            double utcBias;

            XMLImportException.ErrorCodes errorCode;

            try
            {
                // The document must have an EncoreProExport root carrying SchemaVersion and
                // UTCBias attributes.
                topNode = Utility.GetChildNode(xmlDocument, "EncoreProExport");

                // A missing attribute makes the indexer return null and reading Value throws
                // NullReferenceException, which the general catch below maps to ImportFailed.
                if (topNode.Attributes["SchemaVersion"].Value.Trim().Length > 0)
                {
                    schemaVersion = topNode.Attributes["SchemaVersion"].Value.Trim();
                }

                // Given a starting value because the compiler requires utcBias to be assigned
                // before it is passed to EDIComplianceAssign.
                utcBias = 0;

                if (topNode.Attributes["UTCBias"].Value.Trim().Length > 0)
                {
                    utcBias = Utility.GetSafeDouble(topNode.Attributes["UTCBias"].Value.Trim());
                }
                else
                {
                    // An empty UTCBias is a structure error; the bias is needed when
                    // EDIComplianceAssign converts the interactions.
                    throw new XMLImportException("XML import file missing UTCBias", XMLImportException.ErrorCodes.XMLStructureError);
                }

                if (schemaVersion == ENCOREPRO_SCHEMAVERSION)
                {
                    // A file without a Patients node, or with an empty one, still ends with
                    // NoError and imports nothing.
                    patientNodes = Utility.GetChildNode(topNode, "Patients");

                    if (patientNodes != null)
                    {
                        if (patientNodes.HasChildNodes)
                        {
                            foreach (XmlNode childNode in patientNodes)
                            {
                                // Children with any other name are skipped.
                                if (childNode.Name == "Patient")
                                {
                                    patientNode = childNode;

                                    if (patientNode.Attributes["PatientGUID"].Value.Trim().Length > 0)
                                    {
                                        // Parsing and reformatting gives the GUID in the
                                        // lower-case hyphenated form, so braces or upper case in
                                        // the attribute do not affect the lookup; a value that is
                                        // not a GUID throws FormatException, mapped to
                                        // ImportFailed.
                                        string entityId = new Guid(patientNode.Attributes["PatientGUID"].Value).ToString();

                                        if (entityId.Length > 0)
                                        {
                                            patientId = this.bulkImportFacade.GetImportEntityEncoreAnywhereID(companyId, EntityType.Patient1_0, entityId);
                                        }

                                        // A GUID with no stored patient mapping stops the whole
                                        // file with ImportFailed.
                                        if (patientId > 0)
                                        {
                                            interactionsNode = Utility.GetChildNode(patientNode, "Interactions");
                                            // New lists for each patient so that one patient's
                                            // records never reach another patient's inserts.
                                            tdpInteractionDataList = new List<TDP.InteractionData>();
                                            xmlDownloads = new List<XmlDocument>();

                                            if (interactionsNode != null)
                                            {
                                                // Fills tdpInteractionDataList with phone-in
                                                // interaction data and xmlDownloads with one
                                                // document per download, using utcBias for the time
                                                // values.
                                                EDIComplianceAssign assign =
                                                    new EDIComplianceAssign(
                                                        interactionsNode,
                                                        tdpInteractionDataList,
                                                        xmlDownloads,
                                                        utcBias);
                                                assign.Assign();
                                            }

                                            // A failed phone-in insert lowers the success flag,
                                            // but the patient's downloads are still inserted.
                                            if (!AddEDIInteractions(tdpInteractionDataList, patientId, companyId, userName))
                                            {
                                                allInteractionsSuccessful = false;
                                            }

                                            // AddEDIDownloads resets its out parameter, so a
                                            // time-out seen for an earlier patient is kept here
                                            // and merged back in below.
                                            bool earlierInsertTimeOut = insertTimeOut;
                                            bool downloadsNotAdded = false;
                                            if (!AddEDIDownloads(xmlDownloads, patientId, companyId, userName, out insertTimeOut))
                                            {
                                                downloadsNotAdded = true;
                                                allInteractionsSuccessful = false;
                                            }

                                            //update statistic table has to be updated only if there is no timeout on the inserts

                                            bool isUpdateStatsTimeout = false; 
                                            // Statistics are updated only when this patient's
                                            // download inserts did not time out; a time-out in the
                                            // update itself is also reported through
                                            // insertTimeOut.
                                            if (!insertTimeOut)
                                            {
                                                UpdateStats(patientId, userName, out isUpdateStatsTimeout);

                                                if (isUpdateStatsTimeout)
                                                    insertTimeOut = isUpdateStatsTimeout;
                                            }

                                            // An earlier patient's time-out still holds for the whole file.
                                            insertTimeOut = insertTimeOut || earlierInsertTimeOut;

                                            // Only a download failure is logged as a warning here;
                                            // phone-in failures are logged inside
                                            // AddEDIInteractions.
                                            if (downloadsNotAdded)
                                            {
                                                Log.LogWarn("EncoreLegacyDataImport:Import - One or more interactions not imported for patient id " + patientId + ".",
                                                        MethodBase.GetCurrentMethod().DeclaringType);
                                            }
                                        }
                                        else
                                        {
                                            throw new XMLImportException("Patient with matching EntityID does not exist in database, EntityID: " + entityId + ", CompanyID:" + companyId.ToString(), XMLImportException.ErrorCodes.ImportFailed);
                                        }
                                    }
                                    else
                                    {
                                        throw new XMLImportException("PatientGUID missing from the XML file", XMLImportException.ErrorCodes.ImportFailed);
                                    }
                                }


                            }
                        }
                    }
                }
                else
                {
                    // Thrown before any patient is read.
                    throw new XMLImportException("Import file version is not valid.", XMLImportException.ErrorCodes.XMLVersionError);
                }

                // Reached only when the whole walk completed without an exception.
                errorCode = XMLImportException.ErrorCodes.NoError;

            }
            catch (XMLImportException xmlex)
            {
                // Every catch clears allInteractionsSuccessful, so any error code other than
                // NoError also marks the job unsuccessful.
                allInteractionsSuccessful = false;
                errorCode =  xmlex.ErrorCode;
            }
            catch (DataAccessException ex)
            {
                allInteractionsSuccessful = false;
                // DataAccessException covers statistics failures that were not time-outs, rethrown
                // by UpdateStats.
                errorCode = XMLImportException.ErrorCodes.DataBaseError;
            }
            catch (TherapyDeviceDataException tdde)
            {
                allInteractionsSuccessful = false;
                // This code is exempt from complianceInsertError in the caller, so such a job can
                // end ImportComplianceIncomplete instead of ImportComplianceError.
                errorCode = XMLImportException.ErrorCodes.TherapyDeviceDataError;
            }
            catch (System.Exception ex)
            {
                allInteractionsSuccessful = false;
                // Anything else, such as a missing attribute or a malformed GUID, maps to
                // ImportFailed.
                errorCode = XMLImportException.ErrorCodes.ImportFailed;
            }

            return errorCode;
        }

        /// <summary>
        /// Inserts each phone-in interaction not yet marked complete and returns false if any
        /// insert failed or threw. An exception on one interaction is logged and the loop goes on
        /// with the next one.
        /// </summary>
        private bool AddEDIInteractions(IList<TDP.InteractionData> interactions, int patientId, int companyId, string userName)
        {
            bool isValid = true;
            TDP.InteractionData interactionBase = null;

            if (interactions != null)
            {
                if (interactions.Count > 0)
                {
                    for (int i = 0; i < interactions.Count; i++)
                    {
                        try
                        {
                            interactionBase = interactions[i];

                            interactionBase.PatientID = patientId;
                            // Skips interactions already completed on an earlier run.
                            if (!bulkImportFacade.IsImportComplianceInteractionComplete(companyId, interactionBase.EntityId))
                            { 
                                // An interaction with no stored mapping (id 0 or less) is neither
                                // inserted nor marked complete, and does not make the result
                                // false.
                                interactionBase.InteractionID = this.bulkImportFacade.GetImportEntityEncoreAnywhereID(companyId, EntityType.Interaction2_1PhoneIn, interactionBase.EntityId);
                                if (interactionBase.InteractionID > 0)
                                {
                                    bool insertSuccessful = true;
                                    AddEDIInteraction(interactionBase, companyId, userName, out insertSuccessful);

                                    // A failed insert removes the interaction stub that was
                                    // created for it.
                                    if (!insertSuccessful)
                                    {
                                        this.bulkImportFacade.DeleteEDIComplianceInteractionStub(interactionBase.InteractionID, userName, companyId);

                                        isValid = false;
                                    }

                                    // Runs whether the insert succeeded or not, so a later run
                                    // skips this interaction either way.
                                    this.bulkImportFacade.UpdateImportComplianceInteractionStatus(companyId, interactionBase.EntityId); 
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.LogError("Unable to insert Interaction for Patient ID : " + patientId + " Interaction ID : " + interactionBase.InteractionID, ex,
                                MethodBase.GetCurrentMethod().DeclaringType);
                        
                            isValid = false;
                        }
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Only PhoneInCompliance is supported; any other interaction type throws
        /// XMLImportException, which the calling loop logs and counts as a failure.
        /// </summary>
        private void AddEDIInteraction(TDP.InteractionData interactionBase, int companyId, string userName, out bool isValid)
        {
            isValid = true; 

            TDP.InteractionTypes interactionType = interactionBase.InteractionType;
            if (interactionType == TDP.InteractionTypes.PhoneInCompliance)
            {

                // isValid is passed by ref so the facade can report a failed insert without
                // throwing.
                this.patientTherapyDataFacade.InsertPhoneInDataDetails(
                    ConvertPhoneInComplianceInteractionData((TDP.PhoneInComplianceInteractionData)interactionBase),
                    companyId, userName, ref isValid);
            }

            else
                throw new XMLImportException("Error inserting interactions - Invalid interaction type", XMLImportException.ErrorCodes.DataBaseError);
        }

        /// <summary>
        /// Copies the listed fields from the parsing container into the Encore data container; any
        /// field not listed here is not carried over.
        /// </summary>
        private PhoneInComplianceInteractionData ConvertPhoneInComplianceInteractionData(TDP.PhoneInComplianceInteractionData tdpPhoneIn)
        {
            PhoneInComplianceInteractionData encorePhoneIn = new PhoneInComplianceInteractionData();
            encorePhoneIn.Checksum = tdpPhoneIn.Checksum;
            encorePhoneIn.ComplianceDataComplete = tdpPhoneIn.ComplianceDataComplete;
            encorePhoneIn.CreatedByPersonGuid = tdpPhoneIn.CreatedByPersonGuid;
            encorePhoneIn.CreatedByPersonID = tdpPhoneIn.CreatedByPersonID;
            encorePhoneIn.EntityId = tdpPhoneIn.EntityId;
            encorePhoneIn.HumidifierSetting = tdpPhoneIn.HumidifierSetting;
            encorePhoneIn.InteractionCompanyID = tdpPhoneIn.InteractionCompanyID;
            encorePhoneIn.InteractionGUID = tdpPhoneIn.InteractionGUID;
            encorePhoneIn.InteractionID = tdpPhoneIn.InteractionID;
            encorePhoneIn.InteractionTime = tdpPhoneIn.InteractionTime;
            encorePhoneIn.LastUpdateTime = tdpPhoneIn.LastUpdateTime;
            encorePhoneIn.PatientID = tdpPhoneIn.PatientID;
            encorePhoneIn.TherapyStartDate = tdpPhoneIn.TherapyStartDate;
            encorePhoneIn.TotalBlowerHours = tdpPhoneIn.TotalBlowerHours;
            encorePhoneIn.TotalSessions4Hours = tdpPhoneIn.TotalSessions4Hours;
            encorePhoneIn.TotalTherapyHours = tdpPhoneIn.TotalTherapyHours;

            return encorePhoneIn;
        }

        /// <summary>
        /// Inserts each download document in its own transaction and returns false if any was not
        /// imported or threw. On an insert time-out the download is rolled back and skipped. After
        /// a successful commit that also replaced an interaction stub, a therapy-data-received
        /// notice is published for that interaction id.
        /// </summary>
        private bool AddEDIDownloads(IList<XmlDocument> downloads, int patientId, int companyId, string userName, out bool insertTimeOut)
        {
            bool isValid = true;
            insertTimeOut = false; 

            bool downloadImported = true;

            int compliancePushPause = Config.GetInt("EDIComplianceProcessPause", 0);

            // One transaction object is reused for every download; each loop pass begins and then
            // commits or rolls back its own transaction.
            IDALTransaction tranMgr = (IDALTransaction)DIContext.GetObject("DALTransaction");

            if (downloads != null)
            {
                if (downloads.Count > 0)
                {
                    int deleteInteractionId;

                    Log.LogDebug(DateTime.Now.ToString() + "EncoreLegacyDataImport:AddDownloads, pid:" + patientId + " pushing " + downloads.Count + "downloads",
                     MethodBase.GetCurrentMethod().DeclaringType);
                    foreach (XmlDocument download in downloads)
                    {
                        // Reset for each download so an id from the previous document cannot be
                        // deleted or published again.
                        deleteInteractionId = 0;
                        bool downloadCommitted = false;
                        try
                        {
                            tranMgr.BeginTransaction();
                            string interactionEntityId = string.Empty;

                            // Besides the import result, the insert reports by ref the stub
                            // interaction id to remove, the interaction entity id to mark
                            // complete, and whether it timed out.
                            downloadImported = DataStore.InsertXMLTherapyDeviceData(companyId, download, patientId, ref deleteInteractionId, ref interactionEntityId, ref insertTimeOut);

                            // Stub deletion and the completion mark are written only when the
                            // insert did not time out, so they are rolled back or committed
                            // together with it.
                            if (!insertTimeOut)
                            {
                                if (deleteInteractionId > 0)
                                {
                                    this.bulkImportFacade.DeleteEDIComplianceInteractionStub(deleteInteractionId, userName, companyId);
                                }

                                if (!string.IsNullOrEmpty(interactionEntityId))
                                {
                                    this.bulkImportFacade.UpdateImportComplianceInteractionStatus(companyId, interactionEntityId);
                                }
                            }

                            if (insertTimeOut)
                            {
                                tranMgr.RollbackTransaction();
                                // The time-out path skips the pause below and goes straight to the
                                // next download.
                                continue;
                            }
                            else
                            {
                                if (!downloadImported)
                                {
                                    isValid = false;
                                }
                                tranMgr.CommitTransaction();
                                // Set only after the commit, so the notice below goes out only for
                                // data that was saved; for example, an import that returned stub
                                // id 42 publishes for 42, while stub id 0 publishes nothing.
                                downloadCommitted = downloadImported && deleteInteractionId > 0;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.LogError("Unable to insert download",
                                ex, MethodBase.GetCurrentMethod().DeclaringType);

                            tranMgr.RollbackTransaction();
                            isValid = false;
                        }

                        //This means the transaction completed without error
                        if (downloadCommitted)
                        {
                            // Runs outside the try, after the transaction has ended.
                            DataStore.PublishTherapyDataReceived(deleteInteractionId);
                        }

                        System.Threading.Thread.Sleep(compliancePushPause);

                    }

                    Log.LogDebug( DateTime.Now.ToString() + "EncoreLegacyDataImport:AddDownloads, pid:" + patientId +" done pushing downloads" ,
                        MethodBase.GetCurrentMethod().DeclaringType);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Convenience overload for callers that do not need the time-out flag; other failures
        /// still throw.
        /// </summary>
        private void UpdateStats(int patientID, string userName)
        {
            bool insertTimeOut;
            UpdateStats(patientID, userName, out insertTimeOut);
        }

        /// <summary>
        /// Recalculates the patient's quick and usage scores and queues the patient for
        /// recalculation. A SqlException with Number -2, the SqlClient time-out code, found on the
        /// exception or anywhere in its inner-exception chain is reported through insertTimeOut and
        /// only logged; any other failure is rethrown as DataAccessException.
        /// </summary>
        private void UpdateStats(int patientID, string userName, out bool insertTimeOut)
        {
            insertTimeOut = false; 

            try
            {
                PatientQuickAndUsageScoreCalculation oPatientQuickScorecalc = new PatientQuickAndUsageScoreCalculation();
                oPatientQuickScorecalc.CalculatePatientQuickAndUsageScores(patientID, userName);
                IPatientRecalculationDataAccess patientRecalculationQueueDA = (IPatientRecalculationDataAccess)DIContext.GetObject("PatientRecalculationDataAccess");
                patientRecalculationQueueDA.AddPatientToRecalculationQueue(1, patientID, RecalculationTypes.AllPreCalculatedLogDataAndRules, null, null, null);
            }
            catch (System.Exception ex)
            {
                System.Data.SqlClient.SqlException sqlEx = null;

                if(ex.GetType() == typeof(System.Data.SqlClient.SqlException))
                {
                    sqlEx = (System.Data.SqlClient.SqlException)ex;
                }
                else
                {
                    System.Exception iex = ex.InnerException;

                    // Walks the inner-exception chain and stops at the first SqlException found.
                    while(iex != null)
                    {
                        if(iex.GetType() == typeof(System.Data.SqlClient.SqlException))
                        {
                            sqlEx = (System.Data.SqlClient.SqlException)iex;
                            break;
                        }

                        iex = iex.InnerException;
                    }
                }

                if (sqlEx != null && sqlEx.Number == -2)
                {
                    insertTimeOut = true;
                    Log.LogWarn("Statistic update insert timed out for patientId: " + patientID,
                              MethodBase.GetCurrentMethod().DeclaringType);
                }
                else
                {
                    // EDIImport maps this to DataBaseError; in the binary path it reaches the
                    // top-level catch and ends the job as an error.
                    throw new DataAccessException("Error updating statistics patientId: " + patientID, ex);
                }
            }

        }

        /// <summary>
        /// Lets the formatter build only the types that a TherapyDownloadsDT holds.
        /// </summary>
        private class TherapyDownloadsBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Types the formatter may build; a name that is not in this list makes deserialization
            /// fail.
            /// </summary>
            private static readonly Type[] therapyDownloadsTypes = new Type[] { typeof(TherapyDownloadsDT), typeof(List<DownloadDT>), typeof(DownloadDT),
                typeof(TDP.Base.StoredTherapyDataTypes), typeof(TDP.Base.TransportTypes), typeof(List<TDPPartial.ChannelSet>), typeof(TDPPartial.ChannelSet) };

            /// <summary>
            /// Matches on the full type name only; the assembly name written in the stream is not
            /// checked.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Array.Find(therapyDownloadsTypes, t => t.FullName == typeName);
                if (type == null)
                {
                    throw new System.Runtime.Serialization.SerializationException("Type not allowed in therapy downloads: " + typeName);
                }
                return type;
            }
        }
    }
}
