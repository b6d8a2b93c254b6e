/*
 * Declares storing a note for the EDI bulk import.
 */
using Encore.DataContainers.Communications;

namespace Encore.DAL.Interface.EDIBulkImport
{
    public interface IEDIImportDataAccess
    {
        void InsertNote(Note note);
    }
}
