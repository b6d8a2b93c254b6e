using System;
using System.Collections.Generic;
using Encore.BL;
using Encore.DAL;

namespace Encore.DI
{
    /// <summary>
    /// The library's container: each name stands for one class, and every request makes a new
    /// instance of it.
    /// </summary>
    public static class DIContext
    {
        private static readonly Dictionary<string, Type> _registrations = new Dictionary<string, Type>
        {
            { "BulkImportDataAccess", typeof(BulkImportDataAccess) },
            { "EDIImportDataAccess", typeof(EDIImportDataAccess) },
            { "DeviceRxDataAccess", typeof(DeviceRxDataAccess) },
            { "DALTransaction", typeof(DALTransaction) },
            { "Notifications", typeof(Notifications) },
            { "PatientTherapyDataDataAccess", typeof(PatientTherapyDataDataAccess) },
            { "PatientRecalculationDataAccess", typeof(PatientRecalculationDataAccess) }
        };

        /// <summary>
        /// A new instance of the class registered under the name.
        /// </summary>
        public static object GetObject(string name)
        {
            Type type;
            if (!_registrations.TryGetValue(name, out type))
            {
                throw new ArgumentException("No object is registered under the name " + name, "name");
            }
            return Activator.CreateInstance(type);
        }
    }
}
