/*
 * Keeps one SQLite connection to a database file under the user's local application data folder
 * and maps four entity types onto its tables. Initialize must run first: it creates every table
 * from sample instances when the file is new, or adds a missing sent column to the two document
 * tables when it exists. Insert, Update and Delete run entity-built SQL under a private lock and
 * raise OnDbOperation afterwards, while the select methods rebuild entities from reader rows
 * through GetEntityInstance.
 */
using NorneFen.BusinessObjects;
using NorneFen.Utils;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;

namespace NorneFen
{
    public class DpDbManager:IDisposable
    {
        /// <summary>
        /// Raised inside the lock after each write, with "INSERT", "UPDATE" or "DELETE" as the
        /// operation, so handlers run before the lock is released.
        /// </summary>
        public delegate void DbOperation(DpEntity dpEntity, String operation);
        public event DbOperation OnDbOperation;

        private SqliteConnection dbConnection;

        private DpObject databaseConfiguration;

        /// <summary>
        /// Serializes the three write methods; the select methods do not take it.
        /// </summary>
        private object _lock=new object();


        public void Insert(DpEntity dpEntity)
        {
            lock (this._lock)
            {
            new SqliteCommand(dpEntity.GetInsertQuery(), dbConnection).ExecuteNonQuery();
            // The new row's id is read back as the largest id in the table and written onto the
            // entity, so with ids 1 to 8 the entity gets 8; holding the lock keeps this manager's
            // other writes from slipping in between.
            var result=(new SqliteCommand("select max(id) from "+ dpEntity.Name, dbConnection).ExecuteScalar());
            dpEntity.id = Convert.ToInt32(result);
            this.OnDbOperation?.Invoke(dpEntity, "INSERT");
            }
        }
        public void Update(DpEntity dpEntity)
        {
            lock (this._lock)
            {

            new SqliteCommand(dpEntity.GetUpdateQuery(), dbConnection).ExecuteNonQuery();
            this.OnDbOperation?.Invoke(dpEntity, "UPDATE");
            }
        }
        public void Delete(DpEntity dpEntity)
        {
            lock (this._lock)
            {
            new SqliteCommand(dpEntity.GetDeleteQuery(), dbConnection).ExecuteNonQuery();
            this.OnDbOperation?.Invoke(dpEntity, "DELETE");
            }
        }

        public void Initialize()
        {
            databaseConfiguration = new DpObject();
            var Samples = new DpArray();
            databaseConfiguration.SetValue("Samples", Samples);
            var sample = new DpObject();
            sample.SetValue("Name", "DolazniDokumentUBL");
            // Instances created with null only supply GetCreateQuery text for new databases below.
            sample.SetValue("Instance", new DolazniDokumentUBL(null));
            Samples.AddElement(sample);
            sample = new DpObject();
            sample.SetValue("Name", "OdlazniDokumentUBL");
            sample.SetValue("Instance", new OdlazniDokumentUBL(null));
            Samples.AddElement(sample);
            sample = new DpObject();
            sample.SetValue("Name", "Settings");
            sample.SetValue("Instance", new Settings(null));
            Samples.AddElement(sample);
            sample = new DpObject();
            sample.SetValue("Name", "Audit");
            sample.SetValue("Instance", new Audit(null));
            Samples.AddElement(sample);
            // The folder is created on demand so the database path below has an existing
            // directory; the backslash separators make this a Windows-style path.
            string targetFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SefLink";
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }
            string custom_fileName = targetFolder + "\\SefLink.db";
            databaseConfiguration.SetValue("FileName", custom_fileName);
            String fileName = databaseConfiguration.GetString("FileName");

            // Existence of the file decides the path: no file means every table is created now,
            // while an existing file is assumed to have its tables and only gets the sent columns
            // checked.
            bool isNew = !File.Exists(fileName);
            if (isNew)
            {
                // Create new DB
                dbConnection = new SqliteConnection("Data Source=" + fileName);
                dbConnection.Open();
                Samples = databaseConfiguration.GetArray("Samples");
                foreach (DpObject item in Samples)
                {
                    var dpEntity = (DpEntity)(item.GetValue("Instance"));
                    new SqliteCommand(dpEntity.GetCreateQuery(), dbConnection).ExecuteNonQuery();
                    
                }
                // Marks the new file hidden once its tables exist.
                File.SetAttributes(fileName, FileAttributes.Hidden);
            }

            //Opens existing DB
            else
            {
                try
                {
                    dbConnection = new SqliteConnection("Data Source=" + fileName);
                    dbConnection.Open();

                    // check column sent
                    bool incomingHasSent = false;
                    bool outgoingHasSent = false;
                    using var checkIncomingCommand = dbConnection.CreateCommand();
                    checkIncomingCommand.CommandText = "SELECT name FROM pragma_table_info('DolazniDokumentUBL') WHERE name = 'sent'";
                    using var checkIncomingReader = checkIncomingCommand.ExecuteReader();
                    using var checkOutgoingCommand = dbConnection.CreateCommand();
                    checkOutgoingCommand.CommandText = "SELECT name FROM pragma_table_info('OdlazniDokumentUBL') WHERE name = 'sent'";
                    using var checkOutgoingReader = checkOutgoingCommand.ExecuteReader();
                    while (checkIncomingReader.Read())
                    {
                        incomingHasSent = true;

                    }
                    if (!incomingHasSent)
                    {
                        using var addIncomingCommand = dbConnection.CreateCommand();
                        // Adds sent as a nullable int, so rows stored before this read NULL in it.
                        addIncomingCommand.CommandText = "ALTER TABLE DolazniDokumentUBL ADD COLUMN sent int";
                        using var addIncomingReader = addIncomingCommand.ExecuteReader();

                    }

                    while (checkOutgoingReader.Read())
                    {
                        outgoingHasSent = true;

                    }
                    if (!outgoingHasSent)
                    {
                        using var addOutgoingCommand = dbConnection.CreateCommand();
                        addOutgoingCommand.CommandText = "ALTER TABLE OdlazniDokumentUBL ADD COLUMN sent int";
                        using var addOutgoingReader = addOutgoingCommand.ExecuteReader();

                    }

                }
                catch (Exception)
                {
                    // an old database that can't be opened or given the sent columns is not used
                    throw;
                }
            }
        }

        public void Close()
        {
            dbConnection.Close();
        }

        /// <summary>
        /// Reads every matching row into a fresh entity from GetEntityInstance; where is raw SQL
        /// text appended after WHERE, so callers quote values themselves, as SqlText in the control
        /// board does.
        /// </summary>
        public List<DpEntity> SelectList(string tableName, string where = null)
        {
            var lista = new List<DpEntity>();
            var selectCommand = dbConnection.CreateCommand();
            selectCommand.CommandText = $"SELECT * FROM {tableName}" + (where != null ? $" WHERE {where}" : "");
            using SqliteDataReader query = selectCommand.ExecuteReader();
            while (query.Read())
            {
                var entity = GetEntityInstance(tableName);
                entity.SubmitReader(query);
                lista.Add(entity);
               
            }
            return lista;
        }
        /// <summary>
        /// Same as SelectList, but only opening the reader is awaited; the rows are then read
        /// synchronously.
        /// </summary>
        public async Task<List<DpEntity>> SelectListAsync(string tableName, string where = null)
        {
            var result = new List<DpEntity>();
            var selectCommand = dbConnection.CreateCommand();
            selectCommand.CommandText = $"SELECT * FROM {tableName}" + (where != null ? $" WHERE {where}" : "");
            using SqliteDataReader query = await selectCommand.ExecuteReaderAsync();
            while (query.Read())
            {
                var entity = GetEntityInstance(tableName);
                entity.SubmitReader(query);
                result.Add(entity);

            }
            return result;
        }
        /// <summary>
        /// Only the four table names set up in Initialize are recognized; any other name returns
        /// null.
        /// </summary>
        private DpEntity GetEntityInstance(string tableName)
        {

            if (tableName.Equals("DolazniDokumentUBL"))
            {
                return new DolazniDokumentUBL(new DpDokument());
            }
            if (tableName.Equals("OdlazniDokumentUBL"))
            {
                return new OdlazniDokumentUBL(new DpDokument());
            }
            if (tableName.Equals("Settings"))
            {
                return new Settings(new DpSettings());
            }
            if (tableName.Equals("Audit"))
            {
                return new Audit(new DpAudit());
            }
            return null;
        }
        /// <summary>
        /// Loads the whole result of an arbitrary query into a DataTable, which reads the reader to
        /// its end.
        /// </summary>
        public DataTable SelectDataTable(string query)
        {
            var selectCommand = dbConnection.CreateCommand();
            selectCommand.CommandText = query;
            SqliteDataReader queryResult = selectCommand.ExecuteReader();
            var dataTable = new DataTable();
            dataTable.Load(queryResult);
            return dataTable;
        }

        /// <summary>
        /// Same effect as Close; Initialize must have run, since dbConnection is only assigned
        /// there.
        /// </summary>
        public void Dispose()
        {
            dbConnection.Close();
        }

    }
}
