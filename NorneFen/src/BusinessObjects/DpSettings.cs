/*
 * Holds the application's settings record: paths, folder names, login values, token and integer
 * flags, each kept in the DpObject value store. SubmitReader copies one settings row into these
 * properties. It turns SQL NULL into 0 for the integer settings and into null for the text
 * settings. So after a load every integer setting holds a number, while an unset text setting
 * stays null.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Data.Common;

namespace NorneFen.BusinessObjects
{
    public class DpSettings : Utils.DpObject
    {
        public DpSettings() { }

        /// <summary>
        /// The integer settings are declared int? so the cast on read matches the boxed int values
        /// that SubmitReader and the setters store.
        /// </summary>
        public int? AutoSendToSEF { get => (int?)GetValue("AutoSendToSEF"); set => SetValue("AutoSendToSEF", value); }
        public int? AutoConvert { get => (int?)GetValue("AutoConvert"); set => SetValue("AutoConvert", value); }
        public string InputPath { get => (string)GetValue("InputPath"); set => SetValue("InputPath", value); }
        public string OutputPath { get => (string)GetValue("OutputPath"); set => SetValue("OutputPath", value); }
        public int? RememberUser { get => (int?)GetValue("RememberUser"); set => SetValue("RememberUser", value); }
        public int? FirstLogin { get => (int?)GetValue("FirstLogin"); set => SetValue("FirstLogin", value); }
        public string Username { get => (string)GetValue("Username"); set => SetValue("Username", value); }
        public string Password { get => (string)GetValue("Password"); set => SetValue("Password", value); }
        public string DocFormat { get => (string)GetValue("DocFormat"); set => SetValue("DocFormat", value); }
        public string OutgoingLocation { get => (string)GetValue("OutgoingLocation"); set => SetValue("OutgoingLocation", value); }
        public string IncomingLocation { get => (string)GetValue("IncomingLocation"); set => SetValue("IncomingLocation", value); }
        /// <summary>
        /// The store key here is AutoConverIncoming, not the column name AutoConvertIncoming that
        /// SubmitReader reads, so the value is found in the store only under this key.
        /// </summary>
        public int? AutoConvertIncoming { get => (int?)GetValue("AutoConverIncoming"); set => SetValue("AutoConverIncoming", value); }
        public string SefKey { get => (string)GetValue("SefKey"); set => SetValue("SefKey", value); }

        /// <summary>
        /// SettingId is stored under the key id, the same as the table column, rather than under
        /// the property name.
        /// </summary>
        public int? SettingId { get => (int?)GetValue("id"); set => SetValue("id", value); }
        public string Token { get => (string)GetValue("Token"); set => SetValue("Token", value); }
        public string Package { get => (string)GetValue("Package"); set => SetValue("Package", value); }
        public string OutSentFolder { get => (string)GetValue("OutSentFolder"); set => SetValue("OutSentFolder", value); }
        public string OutNotSendFolder { get => (string)GetValue("OutNotSendFolder"); set => SetValue("OutNotSendFolder", value); }
        public string OutConvertedFolder { get => (string)GetValue("OutConvertedFolder"); set => SetValue("OutConvertedFolder", value); }
        public string ProcessedFolder { get => (string)GetValue("ProcessedFolder"); set => SetValue("ProcessedFolder", value); }
        public string PdfFolder { get => (string)GetValue("PdfFolder"); set => SetValue("PdfFolder", value); }
        public string OutDefaultPath { get => (string)GetValue("OutDefaultPath"); set => SetValue("OutDefaultPath", value); }
        public string UBLInDefaultPath { get => (string)GetValue("UBLInDefaultPath"); set => SetValue("UBLInDefaultPath", value); }
        public string UserInDefaultPath { get => (string)GetValue("UserInDefaultPath"); set => SetValue("UserInDefaultPath", value); }
        public string AppId { get => (string)GetValue("AppId"); set => SetValue("AppId", value); }

        /// <summary>
        /// Copies the current row of the reader into the properties. Every column listed must exist
        /// in the result set: there is no try block, so a missing name throws to the caller.
        /// Integer columns are read with GetInt32 and NULL maps to 0. For example, a row with
        /// AutoSendToSEF NULL loads as AutoSendToSEF == 0, the same as an explicit 0.
        /// </summary>
        internal void SubmitReader(SqliteDataReader reader)
        {
            // A NULL id also loads as 0, so SettingId alone cannot tell a missing id from a stored
            // 0.
            SettingId = reader.IsDBNull("id") ? 0 : reader.GetInt32(reader.GetOrdinal("id"));
            AutoSendToSEF = reader.IsDBNull("AutoSendToSEF") ? 0 : reader.GetInt32(reader.GetOrdinal("AutoSendToSEF"));
            AutoConvert = reader.IsDBNull("AutoConvert") ? 0 : reader.GetInt32(reader.GetOrdinal("AutoConvert"));
            // Text columns keep NULL as null, not as an empty string, so callers must handle null
            // paths and folder names.
            InputPath = !reader.IsDBNull("InputPath") ? reader.GetString(reader.GetOrdinal("InputPath")) : null;
            OutputPath = !reader.IsDBNull("OutputPath") ? reader.GetString(reader.GetOrdinal("OutputPath")) : null;
            RememberUser = reader.IsDBNull("RememberUser") ? 0 : reader.GetInt32(reader.GetOrdinal("RememberUser"));
            FirstLogin = reader.IsDBNull("FirstLogin") ? 0 : reader.GetInt32(reader.GetOrdinal("FirstLogin"));
            Username = !reader.IsDBNull("Username") ? reader.GetString(reader.GetOrdinal("Username")) : null;
            Password = !reader.IsDBNull("Password") ? reader.GetString(reader.GetOrdinal("Password")) : null;
            DocFormat = !reader.IsDBNull("DocFormat") ? reader.GetString(reader.GetOrdinal("DocFormat")) : null;
            OutgoingLocation = !reader.IsDBNull("OutgoingLocation") ? reader.GetString(reader.GetOrdinal("OutgoingLocation")) : null;
            IncomingLocation = !reader.IsDBNull("IncomingLocation") ? reader.GetString(reader.GetOrdinal("IncomingLocation")) : null;
            AutoConvertIncoming = reader.IsDBNull("AutoConvertIncoming") ? 0 : reader.GetInt32(reader.GetOrdinal("AutoConvertIncoming"));
            SefKey = !reader.IsDBNull("SefKey") ? reader.GetString(reader.GetOrdinal("SefKey")) : null;
            Token = !reader.IsDBNull("Token") ? reader.GetString(reader.GetOrdinal("Token")) : null;
            Package = !reader.IsDBNull("Package") ? reader.GetString(reader.GetOrdinal("Package")) : null;
            OutSentFolder = !reader.IsDBNull("OutSentFolder") ? reader.GetString(reader.GetOrdinal("OutSentFolder")) : null;
            OutNotSendFolder = !reader.IsDBNull("OutNotSendFolder") ? reader.GetString(reader.GetOrdinal("OutNotSendFolder")) : null;
            OutConvertedFolder = !reader.IsDBNull("OutConvertedFolder") ? reader.GetString(reader.GetOrdinal("OutConvertedFolder")) : null;
            ProcessedFolder = !reader.IsDBNull("ProcessedFolder") ? reader.GetString(reader.GetOrdinal("ProcessedFolder")) : null;
            PdfFolder = !reader.IsDBNull("PdfFolder") ? reader.GetString(reader.GetOrdinal("PdfFolder")) : null;
            OutDefaultPath = !reader.IsDBNull("OutDefaultPath") ? reader.GetString(reader.GetOrdinal("OutDefaultPath")) : null;
            UBLInDefaultPath = !reader.IsDBNull("UBLInDefaultPath") ? reader.GetString(reader.GetOrdinal("UBLInDefaultPath")) : null;
            UserInDefaultPath = !reader.IsDBNull("UserInDefaultPath") ? reader.GetString(reader.GetOrdinal("UserInDefaultPath")) : null;
            AppId = !reader.IsDBNull("AppId") ? reader.GetString(reader.GetOrdinal("AppId")) : null;
        }
    }
}
