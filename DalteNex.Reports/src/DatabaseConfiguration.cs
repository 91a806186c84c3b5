/*
 * Holds the settings for reaching a database, either through an ODBC data source or by a
 * PostgreSQL database name; ODBC wins whenever a DSN is set. The settings round-trip through
 * ISerializable under fixed keys. ToString builds one text form, and equality, hashing, ordering
 * and the masked form all rely on it. CreateDatabaseConnection turns the settings into a
 * connection, and Edit hands them to a dialog and returns a result only when the user actually
 * changed something.
 */
using System;
using System.Data;
using System.Configuration;
using System.Windows.Forms;

using System.Runtime.Serialization;

using DalteNex.Data;
using DalteNex.Util;
using DalteNex.VersionControl;

namespace DalteNex.Reports {
    [Serializable()]
    public class DatabaseConfiguration : ISerializable, IComparable {
        public string PostgresDatabase = "";
        public string OdbcDsn = "";
        public string OdbcUsername = "";
        public string OdbcPassword = "";
        public string OdbcConnectionParameters = "";

        public DatabaseConfiguration() { }

        public DatabaseConfiguration(string dsn) {
            if (dsn != null) {
                this.OdbcDsn = dsn;
            }
        }

        /// <summary>
        /// The first three keys must be present. The last two are read inside try blocks so that
        /// data lacking them still loads, leaving those fields empty.
        /// </summary>
        public DatabaseConfiguration(SerializationInfo info, StreamingContext context) {
            OdbcDsn = info.GetString("odbcDsn");
            OdbcUsername = info.GetString("odbcUsername");
            OdbcPassword = info.GetString("odbcPassword");

            try { PostgresDatabase = info.GetString("postgresDatabase"); }
            catch { }

            try { OdbcConnectionParameters = info.GetString("odbcConnection"); }
            catch { }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("odbcDsn", OdbcDsn);
            info.AddValue("odbcUsername", OdbcUsername);
            info.AddValue("odbcPassword", OdbcPassword);
            // Key names here must match the ones the deserializing constructor reads back.
            info.AddValue("odbcConnection", OdbcConnectionParameters);
            info.AddValue("postgresDatabase", PostgresDatabase);
        }

        /// <summary>
        /// When both a DSN and a PostgreSQL name are set, only the DSN form is produced, so
        /// PostgresDatabase then plays no part in equality or ordering.
        /// </summary>
        public override string ToString() {
            if (OdbcDsn.Length > 0) {
                return
                    String.Format(
                        "DSN={0};Username={1};Password={2};{3}",
                        this.OdbcDsn,
                        this.OdbcUsername,
                        ByteForm.EncodeString(this.OdbcPassword),
                        this.OdbcConnectionParameters
                    );
            }
            else if (PostgresDatabase.Length > 0) {
                return String.Format("PostgreSQL={0}", PostgresDatabase);
            }
            return "No Configuration";
        }

        /// <summary>
        /// Masks the text after "Password=" up to the next semicolon. Replace masks every
        /// occurrence of that text and keeps its length, so a captured value abc becomes ***.
        /// </summary>
        public string ToSanitizedString() {
            var cfg = ToString();
            var match = System.Text.RegularExpressions.Regex.Match(cfg, "Password=([^;]+)");
            if (match.Success && match.Groups.Count > 1 && match.Groups[1].Value.Length > 0) {
                 return cfg.Replace(match.Groups[1].Value, new string('*', match.Groups[1].Value.Length));
            }
            return cfg;
        }

        public override int GetHashCode() {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Two configurations are equal exactly when their ToString forms match, which keeps this
        /// consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object x) {
            return x != null && ToString() == x.ToString();
        }

        public int CompareTo(object x) {
            return ToString().CompareTo(x.ToString());
        }

        public DatabaseConfiguration Clone() {
            return (DatabaseConfiguration)Transform.CopyBySerialization(this);
        }

        /// <summary>
        /// True if either kind of target is named; for example, a DSN alone is enough even with no
        /// username.
        /// </summary>
        public bool IsSufficient {
            get {
                return PostgresDatabase.Length > 0 || OdbcDsn.Length > 0;
            }
        }

        /// <summary>
        /// With DSN Reports, user u and password p, the string is DSN=Reports;UID=u;PWD=p, followed
        /// by any extra parameters after a semicolon. Empty fields are omitted. Returns null when
        /// neither target is set.
        /// </summary>
        public DatabaseConnection CreateDatabaseConnection(bool asClient) {
            if (OdbcDsn != null && OdbcDsn.Length > 0) {
                System.Text.StringBuilder connectionString = new System.Text.StringBuilder();
                connectionString.AppendFormat("DSN={0}", OdbcDsn);
                if (OdbcUsername != null && OdbcUsername.Length > 0) connectionString.AppendFormat(";UID={0}", OdbcUsername);
                if (OdbcPassword != null && OdbcPassword.Length > 0) connectionString.AppendFormat(";PWD={0}", OdbcPassword);
                if (OdbcConnectionParameters != null && OdbcConnectionParameters.Length > 0) connectionString.AppendFormat(";{0}", OdbcConnectionParameters);

                return new DatabaseConnection(new OdbcProvider(connectionString.ToString()));
            }
            else if (PostgresDatabase.Length > 0) {
                return PostgresProvider.GetCodeReportsStandardConnection(asClient, PostgresDatabase);
            }
            return null;
        }

        public static DatabaseConfiguration Edit(Form parent, DatabaseConfiguration config) {
            DatabaseConfiguration c = config;

            c = DatabaseConnectionConfiguration.Show(parent, config);
            if (c == null) return null;
            // Returns null both when the dialog is cancelled and when nothing changed, so null
            // means there is nothing to apply.
            if (c.Equals(config)) return null;

            return c;
        }
    }
}
