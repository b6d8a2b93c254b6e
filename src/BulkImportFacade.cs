using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Encore.DI;
using Encore.EDI.DataContainers;
using Encore.DAL.Interface.BulkImport;
using Encore.EDI.DataContainers.Import;
using Encore.SqlServer.Contract;
using Encore.DAL.Interface.EDIBulkImport;
using Encore.Exception;
using Encore.DataContainers;
using Encore.DataContainers.Communications;
using Encore.DataContainers.Prescription;
using Encore.DAL.Interface.Prescription;
using Encore.Logger;
using Encore.EDI.DataContainers.Types.Interaction;
using Encore.EDI.DataContainers.Types.People;
using Compression;
using Encore.BL.Interface.Notification;

namespace Encore.BulkImport
{
	public class BulkImportFacade
	{
		private IBulkImportDataAccess _bida;
		private IEDIImportDataAccess _iEdiImportDataAccess;
		private IDeviceRxDataAccess _deviceRxDA;

		/// <summary>
		/// Instances come only through Factory, and each one resolves its data access objects by
		/// name from the DI container.
		/// </summary>
		private BulkImportFacade()
		{
			_bida			= (IBulkImportDataAccess)DIContext.GetObject("BulkImportDataAccess");
			_iEdiImportDataAccess	= (IEDIImportDataAccess)DIContext.GetObject("EDIImportDataAccess");
			_deviceRxDA		= (IDeviceRxDataAccess)DIContext.GetObject("DeviceRxDataAccess");
		}
		public static BulkImportFacade Factory()
		{
			return new BulkImportFacade();
		}

		public void UpdateAllPatientSummarizedData(int patientId)
		{
			this._bida.UpdateAllPatientSummarizedData(patientId);
		}

		public void UpdateAllPatientSummarizedData(int patientId, string username)
		{
			this._bida.UpdateAllPatientSummarizedData(patientId, username);
		}
		public static ImportJobStatusCode mapImportExceptionErrorCodes(XMLImportException.ErrorCodes importError)
		{
			// This starting value is replaced in every listed case. Any code not listed throws, so
			// this value is never returned.
			ImportJobStatusCode status = ImportJobStatusCode.BILL_DATE_INVALID;

			switch (importError)
			{
				case XMLImportException.ErrorCodes.CANT_ASSIGN_DEVICE_RX_TO_PATIENT:
					status = ImportJobStatusCode.CANT_ASSIGN_DEVICE_RX_TO_PATIENT;
					break;
				case XMLImportException.ErrorCodes.DEVICE_HAS_MULTIPLE_RXS:
					status = ImportJobStatusCode.DEVICE_HAS_MULTIPLE_RXS;
					break;
				case XMLImportException.ErrorCodes.DEVICE_IS_IN_ANOTHER_PATIENTS_DEVICE_LIST:
					status = ImportJobStatusCode.DEVICE_IN_ANOTHER_PATIENTS_DEVICE_LIST;
					break;
				case XMLImportException.ErrorCodes.DEVICE_NOT_FOUND_AND_NO_CREATION_INFO:
					status = ImportJobStatusCode.DEVICE_NOT_FOUND_AND_NO_CREATION_INFO;
					break;
				case XMLImportException.ErrorCodes.HISTORY_REP_DUP_FAIL:
					status = ImportJobStatusCode.HISTORY_REP_DUP_FAIL;
					break;
				case XMLImportException.ErrorCodes.LOAD_HIST_FAIL:
					status = ImportJobStatusCode.LOAD_HIST_FAIL;
					break;
				case XMLImportException.ErrorCodes.NONE:
					status = ImportJobStatusCode.NO_IMPORT_ERROR;
					break;
				case XMLImportException.ErrorCodes.NO_VALID_RX_FOUND_IN_DEVICE:
					status = ImportJobStatusCode.NO_VALID_RX_FOUND_IN_DEVICE;
					break;
				case XMLImportException.ErrorCodes.PARSE_FAILURE:
					status = ImportJobStatusCode.PARSE_FAILURE;
					break;
				case XMLImportException.ErrorCodes.RXNOTTHERAPY_AND_NETWORKPATIENT_EXCEPTION:
					status = ImportJobStatusCode.RXNOTTHERAPY_AND_NETWORKPATIENT_EXCEPTION;
					break;
				case XMLImportException.ErrorCodes.RX_INDEX_KEY_NULL:
					status = ImportJobStatusCode.RX_INDEX_KEY_NULL;
					break;
				case XMLImportException.ErrorCodes.SEQ_TRANSACTION_FAIL:
					status = ImportJobStatusCode.SEQ_TRANSACTION_FAIL;
					break;
				case XMLImportException.ErrorCodes.SP_MASK_NOT_SET:
					status = ImportJobStatusCode.SP_MASK_NOT_SET;
					break;
				case XMLImportException.ErrorCodes.SUMMARY_CREATION_FAIL:
					status = ImportJobStatusCode.SUMMARY_CREATION_FAIL;
					break;
				case XMLImportException.ErrorCodes.SUMMARY_LOAD_FAILURE:
					status = ImportJobStatusCode.SUMMARY_LOAD_FAILURE;
					break;
				case XMLImportException.ErrorCodes.UNEXPECTED_ENCOUNTER:
					status = ImportJobStatusCode.UNEXPECTED_ENCOUNTER;
					break;
                case XMLImportException.ErrorCodes.UNSUPPORTED_XML_SCHEMA:
					status = ImportJobStatusCode.UNSUPPORTED_XML_SCHEMA;
                    break;
                case XMLImportException.ErrorCodes.DEVICE_HAS_MULTIPLE_PATIENTS:
					status = ImportJobStatusCode.DEVICE_HAS_MULTIPLE_PATIENTS;
                    break;
				case XMLImportException.ErrorCodes.MASK_COUNT_EXCEEDED:
					status = ImportJobStatusCode.MASK_COUNT_EXCEEDED;
					break;
				default:
					// An unmapped code raises another import exception carrying
					// UNEXPECTED_ENCOUNTER.
					throw new XMLImportException("Unsupported XmlImport Error Code", XMLImportException.ErrorCodes.UNEXPECTED_ENCOUNTER);
			}

			return status;
		}


		public int RecoverStalledEDIPatientCreationJobs(TimeSpan stallTime)
		{
			return _bida.RecoverStalledEDIPatientCreationJobs(stallTime);
		}

		#region EDI Bulk Import Methods
		public List<EDIJobSet> GetActiveEDIJobSetsForCompany(int companyId)
		{
			return this._bida.GetEDIJobSetsForCompany(companyId, true);
		}

		/// <summary>
		/// Kind of confusing name, but, it returns ALL job sets for a company including completed sets. 
		/// It also does some work to figure out totals for each jobset.
		/// </summary>
		/// <param name="companyId"></param>
		/// <param name="ediJobTimeOutInDays"></param>
		/// <returns></returns>
		public List<EDIJobSet> GetEDIJobSetsForCompanyStatus(int companyId, int ediJobTimeOutInDays)
		{
			List<EDIJobSet> jobSets;
			int numMatched;
			int numNotMatched;
			// Passing false brings back completed sets as well, and their counts are filled in
			// below.
			jobSets = this._bida.GetEDIJobSetsForCompany(companyId, false);
			foreach (EDIJobSet jobset in jobSets)
			{
				numMatched = 0;
				numNotMatched = 0;
				this._bida.GetJobStatusCounts(jobset.Id, out numMatched, out numNotMatched);
				jobset.PatientsImported = numMatched;
				jobset.PatientsNotImported = numNotMatched;
				// Display status comes from the counts just loaded, so it must be set after
				// PatientsImported and PatientsNotImported.
				if (jobset.Status == EDIJobSetStatus.COMPLETED)
				{
					// A single patient not imported turns a completed set into
					// COMPLETED_WITH_ERRORS.
					if (jobset.PatientsNotImported == 0)
					{
						jobset.DisplayStatus = EDIJobSetDisplayStatus.COMPLETED;
					}
					else
					{
						jobset.DisplayStatus = EDIJobSetDisplayStatus.COMPLETED_WITH_ERRORS;
					}
				}
				else
				{
					TimeSpan diff = DateTime.UtcNow - jobset.LastUpdatedDate;

					// The cast truncates partial days, so 2.9 days against a three-day timeout
					// counts as 2 and the set still shows NEW.
					if ((int)diff.TotalDays >= ediJobTimeOutInDays)
					{
						jobset.DisplayStatus = EDIJobSetDisplayStatus.NEW_TRASHABLE;
					}
					else
					{
						jobset.DisplayStatus = EDIJobSetDisplayStatus.NEW;
					}
				}//else
			}//foreach

			return jobSets;

		}//GetEDIJobSetsForCompanyStatus

		public void GetEDIPatientJobs(out List<EDIPatientJob> ediPatientJobs)
		{
			this._bida.GetEDIPatientJobs(out ediPatientJobs);
		}
		public void GetEDIPatientJobs(string machineId, out List<EDIPatientJob> ediPatientJobs)
		{
			this._bida.GetEDIPatientJobs(machineId, out ediPatientJobs);
		}

		public void GetEDIJobsPendingCompliance(int ediJobSetId, string machineId, out List<EDIJob> ediJobs)
		{
			this._bida.GetEDIJobsPendingCompliance(ediJobSetId, machineId, out ediJobs);
		}

		/// <summary>
		/// Relevant to the machine id calling.  If its incoming json, it will update the patients
		/// json job ids, too.
		/// 
		/// Uses defined state machine so we don't get invalid states
		/// </summary>
		/// <param name="ediJobId"></param>
		/// <param name="ediJobStatus"></param>
		public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus, string machineId)
		{
			// The write happens only when IsValidEDIJobState allows the move from the current
			// stored status, so a refused move leaves the job unchanged.
			if (IsValidEDIJobState(ediJobId, ediJobStatus, machineId))
			{
				this._bida.SetEDIJobStatus(ediJobId, ediJobStatus, machineId);
			}
		}

		/// <summary>
		/// Uses defined state machine so we don't get invalid states
		/// 
		/// Update 6/29/11:
		/// This can only be relevant to csv.
		/// </summary>
		/// <param name="ediJobId"></param>
		/// <param name="ediJobStatus"></param>
		public void SetEDIJobStatus(int ediJobId, EDIJobStatus ediJobStatus)
		{
			if (IsValidEDIJobState(ediJobId, ediJobStatus))
			{
				this._bida.SetEDIJobStatus(ediJobId, ediJobStatus);
			}
		}
		/// <summary>
		/// Relevant to the machine id calling.  If its incoming json, it will update the patients
		/// json job ids, too.
		/// </summary>
		/// <param name="ediJobId"></param>
		/// <param name="ediJobStatus"></param>
		public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus)
		{
			this._bida.GetEDIJobStatus(ediJobId, machineId, out ediJobStatus);
		}

        /// <summary>
        /// Relevant to the machine id calling.  If its incoming json, it will update the patients
        /// json job ids, too.
        /// </summary>
        /// <param name="ediJobId"></param>
        /// <param name="ediJobStatus"></param>
        /// <param name="ediJobSetID"></param>
        public void GetEDIJobStatus(int ediJobId, string machineId, out EDIJobStatus ediJobStatus, out int ediJobSetID)
        {
            this._bida.GetEDIJobStatus(ediJobId, machineId, out ediJobStatus, out ediJobSetID);
        }



		public void SetEDIJobSetStatus(int ediJobSetId, EDIJobSetStatus ediJobSetStatus, string machineId)
		{
			this._bida.SetEDIJobSetStatus(ediJobSetId, ediJobSetStatus, machineId);
		}


		/// <summary>
		/// Updates how many patients are at this company in db.
		/// </summary>
		/// <param name="ediJobSetId"></param>
		/// <param name="ediEntityJobCount"></param>
		public void UpdateEDIJobSetEDIEntityJobCount(int ediJobSetID, int ediEntityJobCount, string userName, int companyId)
		{
			this._bida.UpdateEDIJobSetEDIEntityJobCount(ediJobSetID, ediEntityJobCount, userName, companyId);
		}

		/// <summary>
		/// Gets any old jobset for company out!  If there isn't one, CreateImportEDIJob will throw.
		/// </summary>		
		/// <param name="companyId"></param>
		/// <param name="ediJobSet"></param>
		public void GetEDIMappingJobSet(int companyId, out EDIJobSet ediJobSet)
		{
			this._bida.GetEDIMappingJobSet(companyId, out ediJobSet);
		}



		/// <summary>
		/// Gets the number of demographic entity jobs in the jobset
		/// </summary>
		/// <param name="ediJobSetID"></param>
		/// <param name="processedDemoCount"></param>
		public void GetEDIJobSetPatientDemographicsTransferCount(int ediJobSetID, out int processedDemoCount)
		{
			this._bida.GetEDIJobSetPatientDemographicsTransferCount(ediJobSetID, out processedDemoCount);
		}

		/// <summary>
		/// Loads EDI job into import queue, processed by _ImportProcessor.
		/// </summary>
		/// <param name="ediEntityJobID"></param>
		/// <param name="complianceData"></param>
		public void InsertEDIComplianceImportJob(int ediEntityJobID, byte[] complianceData, EDIDataSourceType dataSourceType, Compression.CompressionTypes compression)
		{
			// The job is raised to priority 1 only while the count returned here is below 10,
			// which caps how many high priority jobs pile up. Past that, new jobs keep their
			// existing priority.
			int numHighPriorityJobs = this._bida.GetEDIHighPriorityJobCountForJobSet(ediEntityJobID);
			if (numHighPriorityJobs < 10)
			{
				this._bida.SetEDIEntityJobPriority(ediEntityJobID, 1);
			}
			// The queue row is inserted whether or not the priority was raised.
			this._bida.InsertEDIComplianceImportJob(ediEntityJobID, complianceData, dataSourceType, compression);

		}
		/// <summary>
		/// Clears out all the jobs in the whole job set
		/// </summary>
		/// <param name="ediJobSetId"></param>
		public void ClearEDIEntityJobs(List<int> ediEntityJobIDs)
		{
            this._bida.ClearEDIEntityJobs(ediEntityJobIDs);
		}

		/// <summary>
		/// Note: Don't load job information!  Call getimportentityjobid after
		/// making this call.
		/// </summary>
		/// <param name="ediJobSetId"></param>
		/// <returns></returns>
		public EDIJobSet GetJobSetInfo(int ediJobSetId)
		{
			return this._bida.GetJobSetInfo(ediJobSetId);
		}
		public EDIJobSet GetJobSetInfo(int ediJobSetId, string machineID)
		{
			return this._bida.GetJobSetInfo(ediJobSetId, machineID);
		}

		/// <summary>
		/// Adds the blueprint.  Doesn't overwrite anything.
		/// </summary>
		/// <param name="ediJobSet"></param>
		public void AddEDIJobSet(int companyId, EDIJobSet ediJobSet)
		{
			this._bida.AddEDIJobSet(companyId, ediJobSet);
		}

		public bool IsImportComplianceInteractionComplete(int companyId, string entityID)
		{
			return this._bida.IsImportComplianceInteractionComplete(companyId, entityID);
		}

		/// <summary>
		/// Sets the interaction as completed.
		/// </summary>
		/// <param name="companyID"></param>
		/// <param name="entityID"></param>
		public void UpdateImportComplianceInteractionStatus(int companyID, string entityID)
		{
			this._bida.UpdateImportComplianceInteractionStatus(companyID, entityID); 
		}

		/// <summary>
		/// Gets number of patients that are still pending being processed.
		/// </summary>
		/// <param name="companyID"></param>
		/// <param name="jobSetID"></param>
		/// <returns></returns>
		public int GetPatientsPendingComplianceCountbyJobSet(int companyID, int jobSetID)
		{
			return this._bida.GetPatientsPendingComplianceCountbyJobSet(companyID, jobSetID);
		}

		//To not break EDI Compliance and Bulk Import, we don't
		//delete the row, we simply set it to ARCHIVED so it wil not be a blocker in the web service
		public void DeleteEDIComplianceInteractionStub(int interactionID, string userName, int companyId)
		{
            this._bida.DeleteEDIComplianceInteractionStub(interactionID, userName, companyId);
		}

		
		/// <summary>
		/// Loads EDI job into import queue, processed by _ImportProcessor.
		/// </summary>
		/// <param name="ediEntityJobID"></param>
		/// <param name="patientData"></param>
		public void InsertEDIPatientCreationJob(int ediEntityJobSetID, byte[] patientData, CompressionTypes compression)
		{
			this._bida.InsertEDIPatientCreationJob(ediEntityJobSetID, patientData, compression);
		}


		/// <summary>
		/// Returns true if the EDIEntityJob exists already, false otherwise.
		/// </summary>
		/// <param name="companyID"></param>
		/// <param name="ediJobSetID"></param>
		/// <param name="entityID"></param>
		/// <returns></returns>
		public bool DoesEDIEntityJobExistByEntityID(int companyId, int ediJobSetID, string entityID)
		{
			return this._bida.DoesEDIEntityJobExistByEntityID(companyId, ediJobSetID, entityID);
		}

		/// <summary>
		/// Adds Patient entity.  Inserts the pending record, and adds the packet to 
		/// import queue
		/// </summary>
		/// <param name="ediJobSetId"></param>
		/// <param name="entityIdentifier"></param>
		/// <param name="IsUpdated"></param>
		public int AddEDIPatientEntityJob(int companyId, int ediJobSetID, string entityIdentifier, string userName, PatientDT patientContainer)
		{
			return this._bida.AddEDIPatientEntityJob(companyId, ediJobSetID, entityIdentifier, userName, 
				patientContainer);
		}
		public void SetEDIEntityJobInteractionDataSuccess(int ediEntityJobID, bool success)
		{
			this._bida.SetEDIEntityJobInteractionDataSuccess(ediEntityJobID, success);
		}

		public int GetIncompleteComplianceCountForEDIImportPatient(int companyID, Guid patientGUID)
		{
			return this._bida.GetIncompleteComplianceCountForEDIImportPatient(companyID, patientGUID);
		}

		/// <summary>
		/// Get the EntityEncoreAnywhere id (int) for an imported entity
		/// </summary>
		/// <param name="companyID">Encore Company ID</param>
		/// <param name="entityType">See EDI.DataContainers.EntityType</param>
		/// <param name="entityID">EntityID from the EDI Import file</param>
		/// <returns>Encore Anywhere DB entity id</returns>
		public int GetImportEntityEncoreAnywhereID(int companyID, EntityType entityType, string entityID)
		{
			return this._bida.GetImportEntityEncoreAnywhereID(companyID, entityType, entityID);
		}

        /// <summary>
        /// Gets the mappings for a given entity type. When entity type is MLEvents, loads all mappings related to
        /// compliance (MLEvent, MaskFitting, Rx)
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="entityType"></param>
        /// <param name="entityMappings"></param>
        public void GetEntityMappings(int companyId, EntityType entityType, out List<EntityMapping> entityMappings)
        {           
            entityMappings = new List<EntityMapping>();
            // Asking for MLEVENTS loads the compliance types MLEVENTS, MASKFITTING and RX.
            if(entityType != EntityType.MLEVENTS)
            {
                this._bida.GetEntityMappings(companyId, entityType, out entityMappings);
            } 
            else
            {
                // Load all compliance elements into one collection: the MASKFITTING and RX lists
                // are added to the MLEVENTS list
                List<EntityMapping> maskFittingMappings, rxMappings;
                this._bida.GetEntityMappings(companyId, EntityType.MLEVENTS, out entityMappings);
                this._bida.GetEntityMappings(companyId, EntityType.MASKFITTING, out maskFittingMappings);
                this._bida.GetEntityMappings(companyId, EntityType.RX, out rxMappings);
                entityMappings.AddRange(maskFittingMappings);
                entityMappings.AddRange(rxMappings);
            }
        }

        public void AddEntityMapping(string username, int companyId, EntityMapping entityMapping)
        {
            this._bida.AddEntityMapping(username, companyId, entityMapping);
        }

        public void AddEntityMappings(string username, int companyId, List<EntityMapping> entityMappings)
        {
            // All mappings are added in one transaction, so a failure on any of them rolls back
            // the ones already added in this call.
            IDALTransaction transaction = (IDALTransaction)DIContext.GetObject("DALTransaction");
            transaction.BeginTransaction();
            try
            {
                foreach (EntityMapping newMapping in entityMappings)
                {
                    // Mappings that already exist are skipped, so repeated or duplicate input adds
                    // nothing new.
                    if (!_bida.DoesEntityMappingExist(companyId, newMapping))
                    {
                        _bida.AddEntityMapping(username, companyId, newMapping);
                    }
                }
                transaction.CommitTransaction();
            }
            catch (System.Exception ex)
            {
                transaction.RollbackTransaction();
                // Any failure comes out as DataAccessException, with the cause kept as the inner
                // exception.
                throw new DataAccessException("Could not add entity mappings", ex);
            }
        }

        public bool DoesEntityMappingExist(int companyId, EntityMapping entityMapping)
        {
            return _bida.DoesEntityMappingExist(companyId, entityMapping);
        }

        /// <summary>
        /// Overload of the above to get the guid rather than the int
        /// </summary>
        public Guid GetImportEntityEncoreAnywhereGUID(int companyID, EntityType entityType, string entityID)
        {
            return this._bida.GetImportEntityEncoreAnywhereGUID(companyID, entityType, entityID);
        }

        /// <summary>
        ///  Get all patient mappings by jobSet, including null patient guid mappings
        /// </summary>
        /// <param name="ediJobSetID"></param>
        /// <param name="entityMappings"></param>
        public void GetPatientEntityMappingsByJobSet(int ediJobSetID, out List<EntityMapping> entityMappings)
        {
            this._bida.GetPatientEntityMappingsByJobSet(ediJobSetID, out entityMappings);
        }

        /// <summary>
        /// Get only patient mappings that were identified by jobSetID (not all patient mappings in the mapping table).
        /// </summary>
        /// <param name="ediJobSetId"></param>
        /// <param name="patientMappings"></param>
        public void GetPatientMappings(int ediJobSetId, out List<EntityMapping> patientMappings)
        {
            this._bida.GetPatientMappings(ediJobSetId, out patientMappings);
        }

        public void GetReminderMappings(Guid eaPatientGuid, out List<EntityMapping> reminderMappings)
        {
          this._bida.GetReminderMappings(eaPatientGuid, out reminderMappings);
        }
        public void GetInteractionMappings(Guid eaPatientGuid, out List<EntityMapping> interactionMappings)
        {
            this._bida.GetInteractionMappings(eaPatientGuid, out interactionMappings);
        }

		/// <summary>
		/// Inserts a pending compliance interaction record for interaction types that depend on compliance data.
		/// </summary>
		/// <param name="companyId"></param>
		public void InsertImportComplianceInteractionStatus(string username, int companyId, string entityID, InteractionTypes interactionType)
		{
			// Only interaction types that depend on device compliance data get a pending status
			// record. Every other type returns without writing anything.
			switch (interactionType)
			{
				case InteractionTypes.DEVICE_NO_COMPLIANCE_UNDER_THRESHOLD:
				case InteractionTypes.DEVICE_NO_COMPLIANCE_OVER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_NO_COMPLIANCE_UNDER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_NO_COMPLIANCE_OVER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_COMPLIANT:
				case InteractionTypes.DEVICE_LEAK_OVER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_MEASURE_COMPLIANT:
				case InteractionTypes.DEVICE_OFFLINE_MEASURE_NON_COMPLIANT_UNDER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_MEASURE_NON_COMPLIANT_OVER_THRESHOLD:
				case InteractionTypes.DEVICE_OFFLINE_MEASURE_DAYS_USED_UNKNOWN:
					this._bida.InsertImportComplianceInteractionStatus(companyId, username, entityID);
					break;
				default:
					return;
			}
		}

		/// <summary>
		/// Scans job list, finds stalled ones, and resets their status
		/// </summary>
		/// <param name="stallTime"></param>
		/// <returns>number of jobs scanned</returns>
		public int RecoverStalledEDIEntityJobs(TimeSpan stallTime)
		{
			int numRecovered = 0;
			IList<int> stalledJobs = this._bida.GetStalledEDIEntityJobs(stallTime);
			// The count is the number of stalled jobs found, and every one of them is requeued
			// without the state check.
			numRecovered = stalledJobs.Count;
			foreach (int job in stalledJobs)
			{
				this._bida.SetEDIJobStatus(job, EDIJobStatus.ENTERED_QUEUE);
			}

			return numRecovered;

		}//RecoverStalledEDIEntityJobs

		public int RecoverStalledEDIEntityJobs(TimeSpan stallTime, EDIJobStatus ediEntityJobStatus, EDIJobStatus recoverToStatus)
		{
			int numRecovered = 0;
			// Only jobs stalled in the given status are picked up, and each is written to
			// recoverToStatus directly, even when that move goes backward.
			IList<int> stalledJobs = this._bida.GetStalledEDIEntityJobs(stallTime, ediEntityJobStatus);
			numRecovered = stalledJobs.Count;
			foreach (int job in stalledJobs)
			{
				this._bida.SetEDIJobStatus(job, recoverToStatus);
			}

			return numRecovered;
		}

		public IList<EDIComplianceImportJob> GetEDIComplianceImportJobs(int requestedAmount, bool highPriorityOnly)
		{
			IList<EDIComplianceImportJob> ediComplianceImportJobs = new List<EDIComplianceImportJob>();
			// A zero or negative amount gives an empty list and makes no data access call.
			if (requestedAmount <= 0)
			{
				return ediComplianceImportJobs;
			}

			try
			{
				// The first query always asks for high priority jobs, whatever highPriorityOnly
				// says. The flag only decides whether the quota is topped up afterwards.
				bool highPriority = true;

				//First get the jobs in order of the toggle
				IList<int> entityJobIDs = this._bida.GetEDIComplianceImportJobs(requestedAmount, highPriority);

				//If the toggle isn't true, we need to grab another batch of random jobs to fill the quota
				if (!highPriorityOnly)
				{
					int numToGetAgain = 0;

					//If no jobs found last time, we need to get them all again
					if (entityJobIDs == null)
					{
						numToGetAgain = requestedAmount;
						entityJobIDs = new List<int>();
					}

					//If number of jobs found is lower than upper limit,
					//see if we need to grab more jobs to satisfy our quota
					else if (entityJobIDs.Count < requestedAmount)
					{
						// Example: requested 20, found 14, so 6 more are fetched.
						numToGetAgain = requestedAmount - entityJobIDs.Count;
					}

					//Get em another round, dawg! @_@)
					if (numToGetAgain > 0)
					{
						IList<int> normalPriorityJobIDs = _bida.GetEDIComplianceImportJobs(numToGetAgain, false);
						foreach (int entityJobID in normalPriorityJobIDs)
						{
							entityJobIDs.Add(entityJobID);
						}
					}
				}//If not toggle

				// Process config ids and add to processing queue
				EDIComplianceImportJob importJob = null;
				// Ids whose job record comes back null are dropped, so the list may hold fewer
				// jobs than requested.
				foreach (int entityJobID in entityJobIDs)
				{
					importJob = _bida.GetEDIComplianceImportJob(entityJobID);
					if (importJob != null)
					{
						ediComplianceImportJobs.Add(importJob);
					}
				} // foreach
			}
			catch (System.Exception ex)
			{
				Log.LogError("Error while getting EDI compliance import jobs.", ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			}//catch

			return ediComplianceImportJobs;

		}//GetEDIComplianceImportJobs

        public void ProcessCompletedJobSets()
        {
            List<int> completedJobSetIds = _bida.GetJobSetsThatNeedMarkedAsCompleted();

            foreach (int jobSetId in completedJobSetIds)
            {
                //1.) Set the job set status to COMPLETED, which will also do some cleanup
                _bida.SetEDIJobSetStatus(jobSetId, EDIJobSetStatus.COMPLETED);

                EDIJobSet jobSet = GetJobSetInfo(jobSetId);

                // When no set info comes back, the user is not notified and the notified flag
                // stays unset.
                if (jobSet != null)
                {
					//2.) Notify User that job set is completed
					INotifications notifications = (INotifications)DIContext.GetObject("Notifications");
					// The notification goes to the set's company, and the flag is recorded under
					// the set's user.
					notifications.GenerateEDIRelatedNotifications(jobSet.CompanyID,
						NotificationEvent.EDI_ACTION,
						NotificationType.EDI_JOB_SET_COMPLETED);

                    //3.) Set this job set to have the user already been notified
                    _bida.UpdateEDIJobSetUserNotifiedFlag(jobSetId, true, jobSet.Username);
                }

            }//foreach
        }


        public void DeleteEDIComplianceImportJob(int ediEntityJobID, string userName)
        {
            _bida.DeleteEDIComplianceImportJob(ediEntityJobID, userName);
        }

        /// <summary>
        /// If for whatever reason it can't get deleted, need to send notification to Users indicating
        /// some files/folders are left on the server
        /// </summary>
		public List<EDIJobSet> GetStaleEDIJobSets(int daysOfStaleness)
        {
            return _bida.GetStaleEDIJobSets(daysOfStaleness);
        }

        public void UpdateEDIJobSetUserNotifiedFlag(int ediJobSetID, bool userNotified, string userName)
        {
            _bida.UpdateEDIJobSetUserNotifiedFlag(ediJobSetID, userNotified, userName); 
        }

        /// <summary>
        /// Scans job list, finds stalled ones, and resets their status.  
        /// 
        /// If the job is present in the jobsToNotRecover, then its omitted from the stalled jobs list.  This is done
        /// because sometimes the file gets deleted, but then they do actually later process it.  When that happens, we don't
        /// want to requeue it for processing, nor notify the user its missing
        /// </summary>
        /// <param name="stallTime"></param>
        /// <param name="jobsToNotRecover"></param>
        /// <returns></returns>
		public IList<int> RecoverStalledEDIEntityJobs(TimeSpan stallTime, IList<int> jobsToNotRecover)
        {
            // The list returned by data access is changed in place and then handed back to the
            // caller.
            IList<int> stalledJobs = _bida.GetStalledEDIEntityJobs(stallTime);
            bool bRecovered;
            
            // Stalled jobs go straight back to ENTERED_QUEUE without the state check used by
            // SetEDIJobStatus.
            foreach (int job in stalledJobs)
            {
                bRecovered = true;
                foreach (int jobToNotRecover in jobsToNotRecover)
                {
                    if (job == jobToNotRecover)
                    { 
                        bRecovered = false; 
                        break;
                    }
                }

                if (bRecovered)
                {
                    _bida.SetEDIJobStatus(job, EDIJobStatus.ENTERED_QUEUE);
                }
            }

            
            //Take the jobs not to recover out of the stalled list, so only the recovered ones get notified that they are missing!
            foreach (int job in jobsToNotRecover)
            {
                for (int i = 0; i < stalledJobs.Count; i++)
                {
                    if (stalledJobs[i] == job)
                    {
                        stalledJobs.RemoveAt(i);
                        break;
                    }
                }
            }


            return stalledJobs;

        }//RecoverStalledEDIEntityJobs

		public IList<EDIPatientCreationJob> GetEDIPatientCreationJobs(int requestedAmount)
        {
			IList<EDIPatientCreationJob> ediPatientCreationJobs = null;
            // Unlike the compliance fetch, this one gives null, not an empty list, when the amount
            // is zero or negative or when no jobs come back, so callers must check for null.
            if (requestedAmount <= 0)
            {
                return ediPatientCreationJobs;
            }

            try
            {
				IList<EDIPatientCreationJob> jobs = this._bida.GetEDIPatientCreationJobs(requestedAmount);
                if (jobs != null && jobs.Count > 0)
                {
					ediPatientCreationJobs = jobs;
                }

            }
            catch (System.Exception ex)
            {
                Log.LogError("Error while getting EDI patient creation jobs.", ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            }//catch

            return ediPatientCreationJobs;

        }//GetEDIPatientCreationJobs

        public void InsertNote(Note note)
        {
            _iEdiImportDataAccess.InsertNote(note);
        }

        public void InsertDevicePrecription(DeviceRxData devicePrescription, IList<PrescriptionHistoryDT> histories, string userName)
        {
            _deviceRxDA.Save(devicePrescription, userName, histories);
        }

        public void DeleteEDIPatientCreationJob(int ediPatientCreationJobID, string userName)
        {
            _bida.DeleteEDIPatientCreationJob(ediPatientCreationJobID, userName);
        }

		public bool GetEDIInteractionStatus(int companyID, int ediEntityJobID)
		{
			return this._bida.GetEDIInteractionStatus(companyID, ediEntityJobID);
		}

		public EDIDataSourceType GetEDIJobSetDataSourceTypeByEntityJobID(int ediEntityJobID)
		{
			return this._bida.GetEDIJobSetDataSourceTypeByEntityJobID(ediEntityJobID);
		}

		/// <summary>
		/// Check for valid state.  Only prevent goofus states.
		/// </summary>
		/// <param name="ediJobId"></param>
		/// <param name="wantedState"></param>
		/// <returns></returns>
		private bool IsValidEDIJobState(int ediJobId, EDIJobStatus wantedState, string machineId)
		{
			// This value is only a placeholder; the out call overwrites it with the stored status.
			EDIJobStatus currentState = EDIJobStatus.CREATED_NEW;
			GetEDIJobStatus(ediJobId, machineId, out currentState);
			return IsValidEDIJobState(currentState, wantedState);
		}


		private bool IsValidEDIJobState(int ediJobId, EDIJobStatus wantedState)
		{
			EDIJobStatus currentState = EDIJobStatus.CREATED_NEW;
			this._bida.GetEDIJobStatus(ediJobId, out currentState);
			return IsValidEDIJobState(currentState, wantedState);
		}


		private bool IsValidEDIJobState(EDIJobStatus currentState, EDIJobStatus wantedState)
		{
			bool bTransition = false;
			
			int iCurrent = (int)currentState;
			int iWanted = (int)wantedState;
			// Moves go forward only, judged by the numeric value of the status enum; for example,
			// 2 to 5 is allowed but 5 to 2 is not, and the same status again is refused.
			if (iWanted > iCurrent)
			{
				bTransition = true;
			}
			else if ((currentState == EDIJobStatus.BAD_JSON_VERSION)  && (wantedState == EDIJobStatus.PROCESSED))
			{
				bTransition = true;
			}
            else if ((currentState == EDIJobStatus.CANCELLED) && (wantedState == EDIJobStatus.ENTERED_QUEUE))
            {
                bTransition = true;
            }
			else
			{
				bTransition = false;
			}

			// A refused move only logs a warning, and the callers then skip the write without
			// raising an error.
			if (bTransition == false)
			{
				Log.LogWarn("Tried to go to invalid state. Current State  : " + iCurrent + "Wanted State  : " + iWanted, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
			}

			return bTransition;
		}
		#endregion

	}
}
