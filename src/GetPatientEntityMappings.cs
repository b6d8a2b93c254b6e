/*
 * Builds, for one EDI job set, a list that pairs each mapped patient's GUID with that patient's
 * reminder and interaction mappings. PatientEntityMappings is null until Get is called, and each
 * call to Get replaces the list with a new one. Patient mappings come from the job set id, and the
 * reminder and interaction mappings for each patient are looked up by that patient's EAGuid.
 */
using System;
using System.Collections.Generic;
using Encore.EDI.DataContainers.Import;
using Encore.BL;

namespace Encore.BulkImport
{
    public class GetPatientEntityMappings
    {
        private int _ediJobSetId;
        private List<PatientEntityMapping> _patientEntityMappings;
        private BulkImportFacade _bulkImportFacade;

        public GetPatientEntityMappings(int ediJobSetId)
        {
            _ediJobSetId = ediJobSetId;
            _bulkImportFacade = BulkImportFacade.Factory();
        }

        public int EDIJobSetId
        {
            get { return _ediJobSetId; }
        }

        public List<PatientEntityMapping> PatientEntityMappings
        {
            get { return _patientEntityMappings; }
        }

        public void Get()
        {
            _patientEntityMappings = new List<PatientEntityMapping>();

            List<EntityMapping> listEntriesPatient     = null;
            List<EntityMapping> listEntriesInteraction = null;
            List<EntityMapping> listEntriesReminder    = null;

            this._bulkImportFacade.GetPatientMappings(_ediJobSetId, out listEntriesPatient);

            foreach (EntityMapping em in listEntriesPatient)
            {
                // Patient mappings with an empty EntityId are skipped; any other EntityId must
                // parse as a GUID, or the Guid constructor throws and Get stops.
                if (em.EntityId.Length > 0)
                {
                    // The out lists are fetched again for each patient, so each mapping gets that
                    // patient's own lists.
                    this._bulkImportFacade.GetReminderMappings(em.EAGuid, out listEntriesReminder);

                    this._bulkImportFacade.GetInteractionMappings(em.EAGuid, out listEntriesInteraction);

                    PatientEntityMapping patientEntityMapping = new PatientEntityMapping();
                    patientEntityMapping.PatientGuid          = new Guid(em.EntityId);
                    patientEntityMapping.ReminderMappings     = listEntriesReminder;
                    patientEntityMapping.InteractionMappings  = listEntriesInteraction;
                    _patientEntityMappings.Add(patientEntityMapping);
                }
            }
        }
    }
}
