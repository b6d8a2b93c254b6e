/*
 * Gives the tests direct SQL access to the shared PostgreSQL database: one helper runs a single
 * parameterized statement and returns its first value, and the others wipe every table or insert
 * office, patient and interaction rows. The assembly attribute turns off parallel test runs, since
 * all tests share the database that Reset truncates.
 */
using System;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Encore.BulkImport.Tests
{
    /// <summary>
    /// Test rows: empties the database and inserts what the rest of the system would make.
    /// </summary>
    public static class TestDb
    {
        /// <summary>
        /// Opens a new connection per call; the result has the first column's type, such as int for
        /// an id or long for count(*), and is null for SQL NULL or no row.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            string connectionString = Environment.GetEnvironmentVariable("EncoreConnectionString");
            // The environment variable wins when set and not empty; otherwise a local default is
            // used.
            using (NpgsqlConnection connection = new NpgsqlConnection(string.IsNullOrEmpty(connectionString) ? "Host=localhost;Username=encore;Password=encore;Database=encore" : connectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    foreach (object value in values)
                    {
                        // Unnamed parameters bind by position to $1, $2 and so on, in the order of
                        // values.
                        command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                    }
                    object result = command.ExecuteScalar();
                    return result == DBNull.Value ? null : result;
                }
            }
        }

        public static void Reset()
        {
            // CASCADE also empties referencing tables, and RESTART IDENTITY puts ids back at 1.
            Scalar("DO $$ DECLARE t text; BEGIN FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP " +
                   "EXECUTE 'TRUNCATE TABLE ' || quote_ident(t) || ' RESTART IDENTITY CASCADE'; END LOOP; END $$");
        }

        public static int Office(int companyId, double timeZoneOffset, int startOfDayHour)
        {
            return (int)Scalar("INSERT INTO office (company_id, time_zone_offset, start_of_day_hour) VALUES ($1, $2, $3) RETURNING id", companyId, timeZoneOffset, startOfDayHour);
        }

        public static int Patient(int companyId, int officeId, Guid patientGuid)
        {
            return (int)Scalar("INSERT INTO patient (company_id, office_id, patient_guid) VALUES ($1, $2, $3) RETURNING id", companyId, officeId, patientGuid);
        }

        public static int Interaction(int companyId, int patientId)
        {
            return (int)Scalar("INSERT INTO interaction (company_id, patient_id, type) VALUES ($1, $2, 'DEVICE') RETURNING id", companyId, patientId);
        }
    }
}
