/*
 * Coordinates the outgoing-invoice work from one static settings object: Initialize builds the
 * file manager, file scanner, SEF, Edoks and database handlers, logs in to Edoks and then starts
 * the file workers, and ShutDown stops them before closing the database. The scanner hands found
 * files to SubmitScan, which moves them into the processing folder for the file manager.
 * SlanjeNaEdoks converts an archived document to UBL and may upload it to SEF, SlanjeNaSEF uploads
 * a prepared file, and both store status codes on the database row.
 */
using NorneFen.Utils;
using NorneFen.BusinessObjects;
using System.Text;
using System.Data;

namespace NorneFen
{
    public class DpControlBoard : DpUnit
    {
        /// <summary>
        /// Static, so every instance and every property below reads the same settings, and
        /// SetConfig replaces them for all.
        /// </summary>
        public static DpSettings Settings { get; set; }
        public string OutgoingFilesFolder
        {
            get
            {
                return Settings.OutputPath;
            }
        }
        public string ProcessingFilesFolder
        {
            get
            {
                return Settings.ProcessedFolder;
            }
         }
        public bool ConvertOutgoingFile
        {
            get
            {
                // The flags are integers and only 1 switches a feature on; 0, 2 or any other
                // number reads as false.
                return Settings.AutoConvert == 1;
            }
        }
        public bool SendOutgoingFileToSef
        {
            get
            {
                return Settings.AutoSendToSEF == 1;
            }
        }
        public string ConvertedFilesFolder
        {
            get
            {
                return Settings.OutConvertedFolder;
            }
        }
        public string PDFFilesFolder
        {
            get
            {
                return Settings.PdfFolder;
            }
        }
        public string SuccFilesFolder
        {
            get
            {
                return Settings.OutSentFolder;
            }
        }
        public string ErrorFilesFolder
        {
            get
            {
                return Settings.OutNotSendFolder;
            }
        }
        public string IncomingFilesFolder
        {
            get
            {
                return Settings.IncomingLocation;
            }
        }
        public string IncomingConvertedFilesFolder
        {
            get
            {
                return Settings.UserInDefaultPath;
            }
        }
        public string IncomingUBLFilesFolder
        {
            get
            {
                return Settings.InputPath;
            }
        }
        public string EdoksServer
        {
            get
            {
                return Environment.GetEnvironmentVariable("EDOKS_SERVER") ?? "http://203.0.113.10:5000/api/";
            }
        }
        public string EdoksUser
        {
            get
            {
                return Settings.Username;
            }
        }
        public string EdoksPass
        {
            get
            {
                // The password is stored enciphered and deciphered on each read with a key made
                // from the user name, so the two must stay paired.
                return CeasarCipher.Decipher( Settings.Password,
                    CeasarCipher.MakeKeyFromUserName(Settings.Username));
            }
        }
        public string AppId
        {
            get
            {
                return Settings.AppId;
            }
        }
        public string SEFApiKey
        {
            get
            {
                return Settings.SefKey;
            }
        }
        public string SEFBaseUrl
        {
            get
            {
                return Environment.GetEnvironmentVariable("SEF_BASE_URL") ?? "https://efaktura.mfin.gov.rs/";
            }
        }
        private DpConfigurationHandler dpConfigurationHandler;
        private DpFileScanner dpFileScanner;
        public DpFileManager dpFileManager;
        public DpDbManager dpDbManager;
        public DpSEFHandler dpSEFHandler;
        public DpEdoksHandler dpEdoksHandler;
        private bool isInitialized;

        /// <summary>
        /// Shuts down what an earlier configuration started, stores the new settings and rebuilds
        /// everything; exceptions from Initialize, such as a failed login, reach the caller.
        /// </summary>
        public void SetConfig(DpSettings config)
        {
            if (isInitialized)
            {
                ShutDown();
            }
            if (dpConfigurationHandler == null)
            {
                dpConfigurationHandler = new DpConfigurationHandler();
            }
            

            Settings = config;
            
 
            Initialize();
        }

        public bool Initialize()
        {
            // Without all three folders there is no file manager; Start and Stop use ?. for it, so
            // the scanner still runs alone.
            if (ProcessingFilesFolder != null && SuccFilesFolder != null && ErrorFilesFolder != null)
                {
                    dpFileManager = new DpFileManager(ProcessingFilesFolder, SuccFilesFolder, ErrorFilesFolder,this);

                }
            else
                {
                    dpFileManager = null;
                }
            dpFileScanner = new DpFileScanner(OutgoingFilesFolder,this);

            dpSEFHandler = new DpSEFHandler(SEFBaseUrl, SEFApiKey);
            dpEdoksHandler = new DpEdoksHandler(EdoksServer);

            dpDbManager = new DpDbManager();
            dpDbManager.Initialize();
                        
            // The login can throw from the handler's status check; since it comes before the Start
            // calls, a failed login leaves both workers unstarted and isInitialized false.
            dpEdoksHandler.Login(EdoksUser, EdoksPass, AppId,
                Environment.MachineName, Environment.OSVersion.VersionString);
            dpFileManager?.Start();
            dpFileScanner.Start();
            isInitialized = true;
            return true;
        }

        public void ShutDown()
        {
            // Each worker is stopped on its own task so both Stop calls run at once; the database
            // closes only after both Wait calls return.
            Task taskFileManager = new Task(() =>
            {
                dpFileManager?.Stop();
            });
            Task taskFileScanner = new Task(() =>
            {
                dpFileScanner.Stop();
            });
            taskFileManager.Start();
            taskFileScanner.Start();
            taskFileManager.Wait();
            taskFileScanner.Wait();
            if (dpDbManager != null)
            {
                dpDbManager.Close();
            }
        }

        /// <summary>
        /// Reads every outgoing row while holding a lock on the manager instance, then rewrites the
        /// whole snapshot file from that table on each pass.
        /// </summary>
        public override void DoLoop()
        {
            DataTable table;
            if (dpDbManager == null)
            {
                return;
            }
            lock (dpDbManager)
            {
                table = dpDbManager.SelectDataTable("Select * FROM OdlazniDokumentUBL");
            }
            String fileName = "OdlazniDokumentUBL.tsv";
            var builder= new StringBuilder();
            // Every name is followed by a tab, so columns id and sent give the header
            // "id\tsent\t", and data rows follow the same pattern.
            foreach (DataColumn column in table.Columns)
            {
                builder.Append(column.ColumnName);
                builder.Append("\t");//tab-delimited  
            }
            builder.AppendLine();
            foreach (DataRow row in table.Rows)
            {
                foreach (var item in row.ItemArray)
                {
                    // Database nulls arrive as DBNull, whose text is empty, so both null forms
                    // give an empty cell and the tab keeps the columns aligned.
                    if (item != null)
                    {
                        builder.Append(item.ToString());

                    }
                    builder.Append("\t");
                }
                builder.AppendLine();
            }
            File.WriteAllText(this.PDFFilesFolder + fileName, builder.ToString());

        }

        public void SetConfigFilePath(string filepath)
        {
            // A new handler is built each time because Load returns false without reading when its
            // handler is already loaded.
            dpConfigurationHandler=new DpConfigurationHandler(filepath);
            dpConfigurationHandler.Load();
        }

        /// <summary>
        /// Moves the scanner's batch into the processing folder, queues the moved pool with the
        /// file manager and wakes it to handle the files.
        /// </summary>
        internal void SubmitScan(DpFilePool dpFilePool, DpFileScanner dpFileScanner)
        {
            var target = this.dpFileManager.MoveToFolder(dpFilePool, this.ProcessingFilesFolder, true);
            this.dpFileManager.SubmitFilePool(target);
            dpFileManager.WakeUp();
        }
        /// <summary>
        /// Converts one archived document to UBL, saves and submits it, may upload it to SEF, and
        /// sets statusCode: 501 request failed, 401 empty result, 400 SubmitUBL rejected, 100 SEF
        /// sending off, 500 SEF refused, 200 uploaded. Only 200 returns true, and the row is
        /// updated on every path that does not throw.
        /// </summary>
        public bool SlanjeNaEdoks(OdlazniDokumentUBL odlazniDokumentUBL)
        {
            bool status=true;
            DpDokument dokument = odlazniDokumentUBL.dokument;

            var data = File.ReadAllBytes(odlazniDokumentUBL.dokument.archivePath);


            string filename;
            string filepath;
            DpTools.DetermineFileNameAndPath(dokument.archivePath, out filename, out filepath);

            byte[] output;
            string Result;
            dpEdoksHandler.ConvertToUbl(data, out output, filename, out Result, out var statusCode);

            // -1 marks a request that never completed; output is then null and Result holds a
            // serialized error, so this check must come before output.Length.
            if (statusCode==-1)
            {
                dokument.statusCode = 501;
                dokument.statusMsg = Result;
                status=false;
            }
            else if (output.Length==0)
            {
                dokument.statusCode = 401;
                dokument.statusMsg = Result;
                status = false;
            }
            else
            {
                // Only -1 and an empty body count as failures, so any other HTTP status with a
                // body lands here; a file named inv7 is written as ConvertedFilesFolder + "To UBL
                // inv7.xml".
                dokument.convertedFilePath= this.ConvertedFilesFolder+ "To UBL " +filename+".xml";

                File.WriteAllBytes(dokument.convertedFilePath, output);

                var resultMsg =dokument.SubmitUBL(output,Settings.Token, true);
                dokument.receiverName = GetReceiverName(dokument);
                // An empty string from SubmitUBL means acceptance; any other text counts as
                // rejection and leads to status 400.
                if (resultMsg == string.Empty)
                {
                    if (SendOutgoingFileToSef)
                    {
                        string responseResult;
                        var outgoingResult=dpSEFHandler.SalesInvoiceUploadUBL(DateTime.Now.Ticks.ToString(),
                        output, out responseResult);
                        if (outgoingResult==false)
                        {
                            dokument.statusMsg = responseResult;
                            dokument.statusCode=500;
                            status = false;
                        }
                        else
                        {
                            dokument.statusMsg= responseResult;
                            dokument.statusCode = 200;
                            var res=JsonProcessor.GetObjectFromJSON(responseResult);
                            // SalesInvoiceId is read from the success response as text; if it is
                            // not a whole number int.Parse throws and the row update below is
                            // skipped.
                            dokument.sefId =int.Parse(res.GetString("SalesInvoiceId"));
                        }
                    }
                    else
                    {
                        dokument.statusCode = 100;
                        status=false;
                    }

                }
                else
                {
                    dokument.statusCode = 400;
                    status = false;
                }
            }
            dpDbManager.Update(odlazniDokumentUBL);
            return status;
        }
        /// <summary>
        /// Uploads an already prepared UBL file to SEF; on success the archived source moves into
        /// the success folder, and each outcome is written to the row and, when the row has an id,
        /// to the audit table.
        /// </summary>
        public bool SlanjeNaSEF(OdlazniDokumentUBL odlazniDokumentUBL)
        {
            bool status = true;
            DpDokument dokument = odlazniDokumentUBL.dokument;
            
            string path = dokument.convertedFilePath;
            if (path==null)
            {
                path = dokument.archivePath;

            }


            var data = File.ReadAllBytes(path);


            string filename;
            string filepath;
            DpTools.DetermineFileNameAndPath(dokument.archivePath, out filename, out filepath);

            string responseResult;

            var outgoingResult = dpSEFHandler.SalesInvoiceUploadUBL(DateTime.Now.Ticks.ToString(),
                data, out responseResult);
            if (outgoingResult == false)
            {
                var resultObject = JsonProcessor.GetObjectFromJSON(responseResult);
                var eCode = resultObject?.GetString("ErrorCode");
                if (eCode!=null && eCode=="IssueDateCannotBeDifferentFromTodays")
                {
                    dokument.statusMsg = "Pogrešan datum fakture.";
                }
                else
                {
                    dokument.statusMsg = responseResult;
                }
                dokument.statusCode = 500;
                status = false;
                
            }
            else
            {
                dokument.statusMsg = responseResult;
                dokument.statusCode = 200;
                var res = JsonProcessor.GetObjectFromJSON(responseResult);
                dokument.sefId = int.Parse(res.GetString("SalesInvoiceId"));
            }
            // Only a successful upload moves the archived file, and archivePath follows it so the
            // row saved below points to the new place.
            if (status)
            {
                File.Move(dokument.archivePath, SuccFilesFolder + filename);
                dokument.archivePath= SuccFilesFolder + filename;
            }
            odlazniDokumentUBL.dokument = dokument;
            dpDbManager.Update(odlazniDokumentUBL);

            // A null id becomes 0 through GetValueOrDefault, so only rows stored with a positive
            // id get an audit entry.
            var id=odlazniDokumentUBL.id.GetValueOrDefault();
            if (id>0)
            {
                var audit = new DpAudit()
                {
                    Date = DateTime.Now.Ticks,
                    Deleted = 0,
                    DocumentType = "Outgoing",
                    DocumentId = id,
                    StatusCode = odlazniDokumentUBL.dokument.statusCode.ToString(),
                    StatusMessage = odlazniDokumentUBL.dokument.statusMsg
                };
                dpDbManager.Insert(new Audit(audit));

            }
            return status;
        }

        /// <summary>
        /// Keeps the document's own name when set; otherwise tries the first stored outgoing row
        /// with the same receiverTID, then the company-info service.
        /// </summary>
        public string GetReceiverName(DpDokument document)
        {
            var name = document.receiverName;
            if (string.IsNullOrEmpty(name))
            {
                var entity = dpDbManager.SelectList("OdlazniDokumentUBL", "receiverTID=" + SqlText(document.receiverTID)).FirstOrDefault();
                if (entity != null)
                {
                    name=((OdlazniDokumentUBL)entity).dokument.receiverName;
                }
                // a document whose pib could not be read has no company to ask the registry for
                if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(document.receiverTID))
                {
                    name = dpEdoksHandler.GetCompanyName(document.receiverTID);
                }
            }
            return name;
        }
        /// <summary>
        /// Like GetReceiverName for incoming rows, but the service is asked only when no row
        /// matches at all: a matching row with an empty name yields that empty name, and an empty
        /// senderTID is still sent to the service.
        /// </summary>
        public string GetSenderName(DpDokument document)
        {
            var name = document.senderName;
            if (string.IsNullOrEmpty(name))
            {
                var entity = dpDbManager.SelectList("DolazniDokumentUBL", "senderTID=" + SqlText(document.senderTID)).FirstOrDefault();
                if (entity != null)
                {
                    name = ((DolazniDokumentUBL)entity).dokument.senderName;
                }
                else
                {
                    name = dpEdoksHandler.GetCompanyName(document.senderTID);
                }
            }
            return name;
        }

        /// <summary>
        /// Wraps the value in single quotes and doubles any quote inside, so ab'c becomes 'ab''c'
        /// and null becomes ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}
