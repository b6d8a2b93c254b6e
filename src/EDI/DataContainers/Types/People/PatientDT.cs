/*
 * Holds a patient's first and last name and a birth date that may be null.
 */
using System;

namespace Encore.EDI.DataContainers.Types.People
{
    public class PatientDT
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime? BirthDate { get; set; }
    }
}
