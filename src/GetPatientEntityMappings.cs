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
                if (em.EntityId.Length > 0)
                {
                    listEntriesReminder = new List<EntityMapping>();
                    this._bulkImportFacade.GetReminderMappings(em.EAGuid, out listEntriesReminder);

                    listEntriesInteraction = new List<EntityMapping>();
                    this._bulkImportFacade.GetInteractionMappings(em.EAGuid, out listEntriesInteraction);

                    PatientEntityMapping _patientEM = new PatientEntityMapping();
                    _patientEM.PatientGuid          = new Guid(em.EntityId);
                    _patientEM.ReminderMappings     = listEntriesReminder;
                    _patientEM.InteractionMappings  = listEntriesInteraction;
                    _patientEntityMappings.Add(_patientEM);
                }
            }
        }
    }
}
