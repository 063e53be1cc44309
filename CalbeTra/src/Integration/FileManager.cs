/*
 * Turns DpDokument records into DocumentModel items and prepares a local folder layout under
 * Documents\SefLink. DocumentCreate maps each field and uses ConvertIntegerToStatusType and
 * ConvertIntegerToDocumentType to turn raw integers into enums, falling back to an unknown value.
 * GetDefaultPaths builds the outgoing and incoming folder paths, creates any that are missing,
 * hides the processing folder, adds two desktop shortcuts and returns the paths under fixed key
 * names. Failures while making the shortcuts are written through log rather than thrown.
 */
using NorneFen.BusinessObjects;
using CalbeTra.BusinessLogic;
using CalbeTra.BusinessLogic.Models;
using CalbeTra.Helpers;
using CalbeTra.Resources;
using IWshRuntimeLibrary;
using System.Globalization;
using System.IO;

namespace CalbeTra.Integration
{
    public class FileManager
    {
        /// <summary>
        /// Each access creates a new LoggingManager, and no instance is kept.
        /// </summary>
        public LoggingManager log
        {
            get
            {
                return new LoggingManager();
            }
        }

        /// <summary>
        /// When odlazni is true the model gets FileType.Outgoing and the receiver's name; otherwise
        /// it gets FileType.Incoming and the sender's name. fileId becomes the model Id.
        /// </summary>
        public DocumentModel DocumentCreate(DpDokument doc, bool odlazni, int fileId, DpSettings settings)
        {
            DocumentModel model = new();
            model.Id = fileId;
            model.SefId = doc.sefId ?? default;
            model.FileType = odlazni ? FileType.Outgoing : FileType.Incoming;
            model.Name = doc.fileName;
            model.StatusType = ConvertIntegerToStatusType(doc.statusCode);
            model.StatusMessage = doc.statusMsg;
            model.SenderOrReceiver = odlazni ? doc.receiverName : doc.senderName;
            model.DocumentNumber = doc.docNo;
            model.Type = ConvertIntegerToDocumentType(doc.docType);
            model.Sent = doc.sent == 1;
            model.PdfFile = doc.pdfArchivePath;
            // UBLFile always ends in .xml, and the check is case-sensitive: 'inv/001' becomes
            // 'inv/001.xml', while 'a.XML' becomes 'a.XML.xml'.
            if (doc.archivePath.EndsWith(".xml"))
            {
                model.UBLFile = doc.archivePath;
            }
            else
            {
                model.UBLFile = doc.archivePath + ".xml";
            }

            // doc.date must read as exactly eight digits of year, month and day. Text with
            // separators or a different digit count leaves Date at its default value.
            if (DateTime.TryParseExact(doc.date.ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var adjustedDate))
            {
                model.Date = adjustedDate;
            }
            else
            {
                model.Date = default;
            }

            return model;
        }

        /// <summary>
        /// A code that matches a DocStatus member is cast straight through, and any other value
        /// maps to UnknownStatus. A null code is tested as 0.
        /// </summary>
        public DocStatus ConvertIntegerToStatusType(int? statusCode)
        {
            if (Enum.IsDefined(typeof(DocStatus), statusCode ?? default))
            {
                return (DocStatus)statusCode;
            }

            return DocStatus.UnknownStatus;
        }

        /// <summary>
        /// Only the five listed types are recognised, and null or any other integer gives
        /// UnknownType.
        /// </summary>
        public DocType ConvertIntegerToDocumentType(int? docType)
        {
            if (docType != null)
            {
                switch (docType)
                {
                    case (int)DocType.ComericalInvoice:
                        return DocType.ComericalInvoice;
                    case (int)DocType.CreditNote:
                        return DocType.CreditNote;
                    case (int)DocType.BookDebt:
                        return DocType.BookDebt;
                    case (int)DocType.CorrectedInvoice:
                        return DocType.CorrectedInvoice;
                    case (int)DocType.PrepaidInvoice:
                        return DocType.PrepaidInvoice;
                }
            }
            return DocType.UnknownType;
        }

        /// <summary>
        /// The outgoing subfolder paths end in a backslash, but the base outgoing path and the
        /// incoming paths do not.
        /// </summary>
        public Dictionary<string, string> GetDefaultPaths()
        {
            Dictionary<string, string> paths = new();

            string baseFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\SefLink";
            string outgoingfilesFolder = baseFolderPath + "\\" + Strings.Outgoing;
            string succFilesFolder = outgoingfilesFolder + "\\" + Strings.Sent + "\\";
            string errorFilesFolder = outgoingfilesFolder + "\\" + Strings.NotSent + "\\";
            string convertedFilesFolder = outgoingfilesFolder + "\\" + Strings.Converted + "\\";
            string processingFilesFolder = outgoingfilesFolder + "\\" + Strings.Processed + "\\";
            string pdfFilesFolder = outgoingfilesFolder + "\\" + Strings.Pdf + "\\";
            string incomingublFilesFolder = baseFolderPath + "\\Dolazni dokumenti\\" + Strings.IncomingUBL;
            string incomingConvertedFilesFolder = baseFolderPath + "\\Dolazni dokumenti\\" + Strings.IncomingUser;
            #region Create folders
            // Directory.CreateDirectory also creates missing parents, so SefLink and the incoming
            // parent folder need no separate call.
            CreateFoldersIfDontExist(outgoingfilesFolder, succFilesFolder, errorFilesFolder, convertedFilesFolder, processingFilesFolder);
            CreateFoldersIfDontExist(incomingublFilesFolder, incomingConvertedFilesFolder, pdfFilesFolder);
            // This must run after the folders are created, because setting attributes on a missing
            // path throws. It replaces the folder's attributes with Hidden.
            File.SetAttributes(processingFilesFolder, FileAttributes.Hidden);
            CreateDesktopShortcut(baseFolderPath + "\\Dolazni dokumenti", outgoingfilesFolder);
            #endregion

            paths["OutgoingFilesFolder"] = outgoingfilesFolder;
            paths["SuccFilesFolder"] = succFilesFolder;
            paths["ErrorFilesFolder"] = errorFilesFolder;
            paths["ConvertedFilesFolder"] = convertedFilesFolder;
            paths["ProcessingFilesFolder"] = processingFilesFolder;
            paths["PDFFilesFolder"] = pdfFilesFolder;
            paths["IncomingConvertedFilesFolder"] = incomingConvertedFilesFolder;
            paths["IncomingUBLFilesFolder"] = incomingublFilesFolder;

            return paths;
        }

        /// <summary>
        /// If either shortcut already exists, neither one is created, so a deleted shortcut is not
        /// restored while the other remains. Icons are read from the current working directory.
        /// </summary>
        private void CreateDesktopShortcut(string incomingFolderPath, string outgoingFolderPath)
        {
            try
            {
                var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                if (File.Exists(Path.Combine(desktopPath, "SEF_Dolazni.lnk")))
                {
                    return;
                }

                if (File.Exists(Path.Combine(desktopPath, "SEF_Odlazni.lnk")))
                {
                    return;
                }

                WshShell shell = new();
                IWshShortcut incomingShortcut = (IWshShortcut)shell.CreateShortcut(Path.Combine(desktopPath, "SEF_Dolazni.lnk"));
                incomingShortcut.IconLocation = Path.Combine(Environment.CurrentDirectory, "doc_in.ico");
                incomingShortcut.TargetPath = incomingFolderPath;
                incomingShortcut.Save();

                IWshShortcut outgoingShortcut = (IWshShortcut)shell.CreateShortcut(Path.Combine(desktopPath, "SEF_Odlazni.lnk"));
                outgoingShortcut.IconLocation = Path.Combine(Environment.CurrentDirectory, "doc_out.ico");
                outgoingShortcut.TargetPath = outgoingFolderPath;
                outgoingShortcut.Save();
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, so GetDefaultPaths still returns its paths.
                log.Log(GetType().ToString(), "CreateDesktopShortcut", e.Message, LogType.Error);
            }
        }

        /// <summary>
        /// Existing folders are skipped, so repeated calls change nothing.
        /// </summary>
        public static void CreateFoldersIfDontExist(params string[] folderPaths)
        {
            foreach (var folderPath in folderPaths)
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
        }
    }
}
