/*
 * Inserts one note for a company's patient, stamped with the database time, with its author taken
 * from the note's CreatedBy.
 */
using Encore.DAL.Interface.EDIBulkImport;
using Encore.DataContainers.Communications;

namespace Encore.DAL
{
    public class EDIImportDataAccess : IEDIImportDataAccess
    {
        public void InsertNote(Note note)
        {
            SqlHelper.Execute("INSERT INTO note (company_id, patient_id, note_text, created_by, created_date) VALUES ($1, $2, $3, $4, now())",
                note.CompanyID, note.PatientID, note.Text, note.CreatedBy);
        }
    }
}
