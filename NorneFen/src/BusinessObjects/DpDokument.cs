/*
 * Holds one invoice document record and fills it from two sources: a SQLite row through
 * SubmitReader, or UBL 2.1 invoice XML through SubmitUblIncoming and SubmitUBL. Most data
 * properties live in the DpObject value store, under keys that match the column names SubmitReader
 * reads. Path and OperationSuccess are ordinary fields instead. The XML methods look up elements
 * by namespace-qualified name and pull out the document number, type code, issue date, and both
 * parties' endpoint IDs and names. They report failure as a return value instead of throwing, and
 * fields assigned before a failure stay set, so a failed parse can leave the object partly filled.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NorneFen.BusinessObjects
{
    public class DpDokument : Utils.DpObject
    {
        /// <summary>
        /// Lookups match on these namespace URIs, not on the prefixes used in the file, so an
        /// invoice whose elements sit in another namespace yields null elements and the parse
        /// fails.
        /// </summary>
        XNamespace xmlns = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        XNamespace env = "urn:eFaktura:MinFinrs:envelop:schema";
        XNamespace cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        XNamespace cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        XNamespace ext = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
        XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
        XNamespace schemaLocation = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2 /2.1/maindoc/UBL-Invoice-2.1.xsd";
        /// <summary>
        /// These are plain fields outside the value store that the record properties use, so
        /// SubmitReader never fills them.
        /// </summary>
        private string path;
        private bool operationSuccess;
        public string Path { get => path; set => path = value; }
        public bool OperationSuccess { get => operationSuccess; set => operationSuccess = value; }

        /// <summary>
        /// Each record property reads and writes the DpObject value store under its own name. The
        /// cast on read throws if the stored value has another type, such as a long stored under an
        /// int? key.
        /// </summary>
        public int? sefId { get => (int?)GetValue("sefId"); set => SetValue("sefId", value); }
        public int? docType { get => (int?)GetValue("docType"); set => SetValue("docType", value); }
        public string docNo { get => (string)GetValue("docNo"); set => SetValue("docNo", value); }
        public int? date { get => (int?)GetValue("date"); set => SetValue("date", value); }
        public long? timeStamp { get => (long?)GetValue("timeStamp"); set => SetValue("timeStamp", value); }
        public string senderTID { get => (string)GetValue("senderTID"); set => SetValue("senderTID", value); }
        public string senderName { get => (string)GetValue("senderName"); set => SetValue("senderName", value); }

        public string receiverTID { get => (string)GetValue("receiverTID"); set => SetValue("receiverTID", value); }
        public string receiverName { get => (string)GetValue("receiverName"); set => SetValue("receiverName", value); }
        public string archivePath { get => (string)GetValue("archivePath"); set => SetValue("archivePath", value); }

        public string convertedFilePath { get => (string)GetValue("convertedFilePath"); set => SetValue("convertedFilePath", value); }
        public string fileName { get => (string)GetValue("fileName"); set => SetValue("fileName", value); }
        public string pdfArchivePath { get => (string)GetValue("pdfArchivePath"); set => SetValue("pdfArchivePath", value); }
        public int? statusCode { get => (int?)GetValue("statusCode"); set => SetValue("statusCode", value); }
        public string statusMsg { get => (string)GetValue("statusMsg"); set => SetValue("statusMsg", value); }
        public int? deleted { get => (int?)GetValue("deleted"); set => SetValue("deleted", value); }
        public string rejectionReason { get => (string)GetValue("rejectionReason"); set => SetValue("rejectionReason", value); }
        public int? sent { get => (int?)GetValue("sent"); set => SetValue("sent", value); }

        /// <summary>
        /// Copies one row into the properties, turning SQL NULL into null. Columns read before the
        /// first try block must exist in the result set, or the lookup throws to the caller. The
        /// sender and receiver columns are optional: if one is absent the exception is swallowed,
        /// and the rest of that pair keeps its earlier values.
        /// </summary>
        internal void SubmitReader(SqliteDataReader reader)
        {
            sefId = reader.IsDBNull("sefId") ? default(int?) : reader.GetInt32(reader.GetOrdinal("sefId"));
            docType = reader.IsDBNull("docType") ? default(int?) : reader.GetInt32(reader.GetOrdinal("docType"));
            docNo = !reader.IsDBNull("docNo") ? reader.GetString(reader.GetOrdinal("docNo")) : null;
            date = reader.IsDBNull("date") ? default(int?) : reader.GetInt32(reader.GetOrdinal("date"));
            // timeStamp is read as a 64-bit integer, unlike the other numeric columns, which are
            // read with GetInt32.
            timeStamp = reader.IsDBNull("timeStamp") ? default(long?) : reader.GetInt64(reader.GetOrdinal("timeStamp"));
            archivePath = !reader.IsDBNull("archivePath") ? reader.GetString(reader.GetOrdinal("archivePath")) : null;
            pdfArchivePath = !reader.IsDBNull("pdfArchivePath") ? reader.GetString(reader.GetOrdinal("pdfArchivePath")) : null;
            convertedFilePath = !reader.IsDBNull("convertedFilePath") ? reader.GetString(reader.GetOrdinal("convertedFilePath")) : null;
            fileName = !reader.IsDBNull("fileName") ? reader.GetString(reader.GetOrdinal("fileName")) : null;
            statusCode = reader.IsDBNull("statusCode") ? default(int?) : reader.GetInt32(reader.GetOrdinal("statusCode"));
            statusMsg = !reader.IsDBNull("statusMsg") ? reader.GetString(reader.GetOrdinal("statusMsg")) : null;
            rejectionReason = !reader.IsDBNull("rejectionReason") ? reader.GetString(reader.GetOrdinal("rejectionReason")) : null;
            deleted = reader.IsDBNull("deleted") ? default(int?) : reader.GetInt32(reader.GetOrdinal("deleted"));
            sent = reader.IsDBNull("sent") ? default(int?) : reader.GetInt32(reader.GetOrdinal("sent"));
            try
            {
                // If senderTID is present but senderName is missing, senderTID is still set before
                // the exception ends this block.
                senderTID = !reader.IsDBNull("senderTID") ? reader.GetString(reader.GetOrdinal("senderTID")) : null;
                senderName = !reader.IsDBNull("senderName") ? reader.GetString(reader.GetOrdinal("senderName")) : null;
                
            }
            catch (Exception e)
            {
            }
            try
            {
                
                receiverTID = !reader.IsDBNull("receiverTID") ? reader.GetString(reader.GetOrdinal("receiverTID")) : null;

                receiverName = !reader.IsDBNull("receiverName") ? reader.GetString(reader.GetOrdinal("receiverName")) : null;
            }
            catch (Exception e)
            {
            }
            
        }

        /// <summary>
        /// Parses an enveloped invoice from an XML string and returns true when every required
        /// element was found. The envelope is mandatory here: the root must hold DocumentBody in
        /// the envelope namespace, with an Invoice child in the UBL namespace. Any missing required
        /// element causes a null dereference, which the catch turns into false.
        /// </summary>
        public bool SubmitUblIncoming(string file) 
        { 

            try
            {
                XDocument doc = XDocument.Parse(file);
                XElement root = doc.Root;


                XElement invoice = root.Element(GetFieldName("DocumentBody", env)).Element(xmlns + "Invoice");

                docNo = invoice.Element(GetFieldName("ID", cbc)).Value;
                // InvoiceTypeCode must be plain integer text; non-numeric text throws and the
                // method returns false.
                docType = int.Parse(invoice.Element(GetFieldName("InvoiceTypeCode", cbc)).Value);
                date = Utils.DpTools.DateToInt(invoice.Element(GetFieldName("IssueDate", cbc)).Value);
                XElement supplier = invoice.Element(GetFieldName("AccountingSupplierParty", cac)).Element(GetFieldName("Party", cac));
                senderTID = supplier.Element(GetFieldName("EndpointID", cbc)).Value;
                // PartyName is optional, and when it is absent the name property is left
                // unchanged. A PartyName without a Name child still throws.
                if (supplier.Element(GetFieldName("PartyName", cac)) != null)
                {
                    senderName = supplier.Element(GetFieldName("PartyName", cac)).Element(GetFieldName("Name", cbc)).Value;
                }

                XElement customer = invoice.Element(GetFieldName("AccountingCustomerParty", cac)).Element(GetFieldName("Party", cac));
                receiverTID = customer.Element(GetFieldName("EndpointID", cbc)).Value;
                if (customer.Element(GetFieldName("PartyName", cac)) != null)
                {
                    receiverName = customer.Element(GetFieldName("PartyName", cac)).Element(GetFieldName("Name", cbc)).Value;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads invoice bytes with or without the envelope, fills the header properties, and can
        /// check the tax ID against a token. Returns an empty string on success. Returns the
        /// mismatch message when the token's pib claim differs from the relevant party's
        /// EndpointID. Returns "Error" for any parse failure, missing element or missing claim.
        /// </summary>
        public string SubmitUBL(byte[] result, string token, bool outgoing)
        {
            // Check if the invoice is wrapped in the envelope and unwrap it
            try
            {
                // The bytes are always decoded as UTF-8, whatever encoding the XML declaration
                // names; a leading byte order mark is dropped.
                XDocument doc = XDocument.Parse(Encoding.UTF8.GetString(result).TrimStart('\uFEFF'));
                XElement root = doc.Root;
                XElement documentBody = root.Element(env + "DocumentBody");

                if (documentBody != null)
                {
                    // Descendants() yields elements in document order, so the first element inside
                    // DocumentBody becomes the invoice root whatever its name. An empty
                    // DocumentBody gives null, and the next lookup fails into "Error".
                    root = documentBody.Descendants().FirstOrDefault();
                }

                docNo = root.Element(cbc + "ID").Value;
                docType = int.Parse(root.Element(cbc + "InvoiceTypeCode").Value);
                date = Utils.DpTools.DateToInt(root.Element(cbc + "IssueDate").Value);

                XElement supplier = root.Element(cac + "AccountingSupplierParty").Element(cac + "Party");
                senderTID = supplier.Element(GetFieldName("EndpointID", cbc)).Value;
                if (supplier.Element(GetFieldName("PartyName", cac)) != null)
                {
                    senderName = supplier.Element(GetFieldName("PartyName", cac)).Element(GetFieldName("Name", cbc)).Value;
                }

                XElement customer = root.Element(cac + "AccountingCustomerParty").Element(cac + "Party");
                receiverTID = customer.Element(GetFieldName("EndpointID", cbc)).Value;
                if (customer.Element(GetFieldName("PartyName", cac)) != null)
                {
                    receiverName = customer.Element(GetFieldName("PartyName", cac)).Element(GetFieldName("Name", cbc)).Value;
                }
                
                // With a null token the tax ID check is skipped, and a successful parse alone
                // returns an empty string.
                if (token != null)
                {
                    JwtSecurityToken jwtSecurityToken = new JwtSecurityToken(token);
                    // A token without a pib claim gives null here, and ToString throws, which the
                    // catch reports as "Error".
                    string pib = jwtSecurityToken.Payload.GetValueOrDefault("pib").ToString();
                    // Outgoing invoices must carry the token's tax ID as supplier and incoming
                    // ones as customer. The comparison is exact and ordinal, so "123" against "
                    // 123" fails.
                    if (outgoing)
                    {
                        if (senderTID != pib)
                        {
                            return "PIB na fakturi ne odgovara Vašem PIB-u.";
                        }
                    }
                    else
                    {
                        if (receiverTID != pib)
                        {
                            return "PIB na fakturi ne odgovara Vašem PIB-u.";
                        }
                    }

                }
                
            }
            catch 
            {
                return "Error";
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the same qualified name as the namespace + name operator used elsewhere in this
        /// class.
        /// </summary>
        private XName GetFieldName(string fieldName, XNamespace xNamespace)
        {
            return XName.Get(fieldName, xNamespace.NamespaceName);
        }

        private void LoadEmbeddedFile(XElement root)
        {
            root
            .Element(GetFieldName("Signature", cac))
            .Element(GetFieldName("DigitalSignatureAttachment", cac));

        }
    }
}
