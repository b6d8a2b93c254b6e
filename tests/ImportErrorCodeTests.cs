using Encore.DataContainers;
using Zentevik.Obtedex.TherapyDataContainers.Exception;
using Xunit;

namespace Encore.BulkImport.Tests
{
    public class ImportErrorCodeTests
    {
        [Fact]
        public void ListedCodeMapsToItsStatusAndUnlistedCodeRaisesUnexpectedEncounter()
        {
            Assert.Equal(ImportJobStatusCode.DEVICE_IN_ANOTHER_PATIENTS_DEVICE_LIST,
                BulkImportFacade.mapImportExceptionErrorCodes(XMLImportException.ErrorCodes.DEVICE_IS_IN_ANOTHER_PATIENTS_DEVICE_LIST));

            XMLImportException ex = Assert.Throws<XMLImportException>(() => BulkImportFacade.mapImportExceptionErrorCodes(XMLImportException.ErrorCodes.NoError));
            Assert.Equal(XMLImportException.ErrorCodes.UNEXPECTED_ENCOUNTER, ex.ErrorCode);
        }
    }
}
