/*
 * Queues pools of outgoing invoice files and works through them one pool per pass of the unit's
 * loop. Other threads add pools through SubmitFilePool, and DoLoop takes the oldest one out. Every
 * access to the queue locks it. For each file, ProcessFilePool checks the bytes as UBL, may
 * convert them and check again, and uploads to SEF when the control board allows it. It then moves
 * the original into the success or error folder under year and month subfolders, and inserts an
 * outgoing-document row and an audit row. The status code and message set along the way are what
 * those rows record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NorneFen.BusinessObjects;
using NorneFen.Utils;

namespace NorneFen
{
   public class DpFileManager : DpUnit
   {
      private string processingFilesFolder;
      private string succFilesFolder;
      private string errorFilesFolder;
      /// <summary>
      /// The control board supplies the folders, the SEF, conversion and send flags, the SEF and
      /// conversion handlers, and the database manager used by ProcessFilePool.
      /// </summary>
      private DpControlBoard dpControlBoard;

      /// <summary>
      /// First-in first-out list of DpFilePool items. SubmitFilePool runs on callers' threads and
      /// DoLoop on the unit's own thread, so every read and write locks this list.
      /// </summary>
      private ArrayList filePoolQueue = new ArrayList();

      public DpFileManager(string processingFilesFolder, string succFilesFolder, string errorFilesFolder, DpControlBoard dpControlBoard)
      {
         this.processingFilesFolder = processingFilesFolder;
         this.succFilesFolder = succFilesFolder;
         this.errorFilesFolder = errorFilesFolder;
         this.dpControlBoard = dpControlBoard;
      }

      /// <summary>
      /// Takes at most one pool per pass. The lock is released before processing, so submitters are
      /// not blocked during the slow file and network work.
      /// </summary>
      public override void DoLoop()
      {
         DpFilePool actPool = null;

         lock (filePoolQueue)
         {
            if (filePoolQueue.Count >= 1)
            {
               // Index 0 is the oldest pool, because SubmitFilePool always appends at the end.
               actPool = (DpFilePool)filePoolQueue[0];
               filePoolQueue.Remove(actPool);
            }
         }

         if (actPool != null)
         {
            ProcessFilePool(actPool);
         }
         
         // If pools remain, setting processNext makes the base loop skip its 5-second sleep and
         // start the next pass at once. With an empty queue the unit sleeps until it is woken or
         // the sleep ends.
         lock (filePoolQueue)
         {
            if (filePoolQueue.Count > 0)
            {
               // You have more work te do;
               processNext = true;
            }
         }
      }

      /// <summary>
      /// Moves every file of the pool into targetPath and returns a new pool listing only the files
      /// that actually moved. A move that throws is ignored and that file is left out. targetPath
      /// is joined by plain concatenation, so it must carry its own trailing separator.
      /// </summary>
      internal DpFilePool MoveToFolder(DpFilePool actFilePool, string targetPath, Boolean addTimestamp = false)
      {
         List<string> newPath = new List<string>();
         foreach (string f in actFilePool.FileList)
         {
            // I have one file to Move

            System.Console.WriteLine("Trying to move: " + f);

            string fileName; string filePath;
            DpTools.DetermineFileNameAndPath(f, out fileName, out filePath);
            string newFileName = fileName;
            // The timestamp goes before the last dot, so "a.b.xml" becomes "a.b", a space, the
            // timestamp, then ".xml". A name with no dot gets the space and timestamp at its end.
            if (addTimestamp)
            {
               string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff");
               int position = fileName.LastIndexOf('.');
               if (position != -1)
               {
                  newFileName = fileName.Substring(0, position) + " " + timestamp + fileName.Substring(position);
               }
               else
               {
                  newFileName = fileName + " " + timestamp;
               }
            }

            try
            {
               System.IO.File.Move(filePath + fileName, targetPath + newFileName);
               newPath.Add(targetPath + newFileName);
            }
            catch { }
         }
         // The returned pool has no scanner attached.
         return new DpFilePool(newPath.ToArray());
      }

      /// <summary>
      /// Appends under the queue lock, and the pool waits for a later DoLoop pass. It does not wake
      /// the unit, so the pool may sit until the current sleep ends.
      /// </summary>
      internal void SubmitFilePool(DpFilePool dpFilePool)
      {
         lock (filePoolQueue)
         {
            filePoolQueue.Add(dpFilePool);
         }
      }

      /// <summary>
      /// Handles each file of the pool in turn. Only a file uploaded to SEF with status 200 keeps
      /// success true. Every other outcome, including 100 for a file only prepared for SEF, sends
      /// the original to the error folder. An exception in any step ends the loop for the remaining
      /// files, and DoLoop has already removed this pool from the queue.
      /// </summary>
      internal void ProcessFilePool(DpFilePool sourceFilePool)
      {
         foreach (string actFile in sourceFilePool.FileList)
         {
            Boolean success = true;
            string statusMsg = null;

            // A fresh document per file collects the name, check results, status and paths, and is
            // later turned into the database row.
            DpDokument myDokument = new DpDokument();
            byte[] ublContent = System.IO.File.ReadAllBytes(actFile);

            string fileName; string filePath;
            DpTools.DetermineFileNameAndPath(actFile, out fileName, out filePath);
            myDokument.fileName = fileName;

            // An empty string means the content passed as UBL; the exact text "Error" means it did
            // not and conversion may be tried; any other text (the pib mismatch) is a failure: 500.
            statusMsg = myDokument.SubmitUBL(ublContent, DpControlBoard.Settings.Token, true);

            // GetReceiverName gets the document after SubmitUBL has run on it. It is called again
            // after the converted content is submitted.
            myDokument.receiverName = dpControlBoard.GetReceiverName(myDokument);

            OdlazniDokumentUBL myOutgoingSubmittedUBL;

            if (statusMsg == String.Empty)
            {
               if (dpControlBoard.SendOutgoingFileToSef)
               {
                  string sefResult;
                  // The current tick count serves as the upload's request id. On failure sefResult
                  // still holds SEF's reply body, which is why its ErrorCode can be read below.
                  if (!dpControlBoard.dpSEFHandler.SalesInvoiceUploadUBL(DateTime.Now.Ticks.ToString(), ublContent, out sefResult))
                  {
                     // there was a problem with submiting outgoing file to SEF

                     // A reply without an ErrorCode (an empty one too) is an unknown error; any
                     // other error code keeps SEF's reply as the message.
                     string errorCode = JsonProcessor.GetObjectFromJSON(sefResult)?.GetString("ErrorCode");
                     switch (errorCode)
                     {
                        case "IssueDateCannotBeDifferentFromTodays":
                           myDokument.statusMsg = "Pogrešan datum fakture.";
                           break;
                        case null:
                           myDokument.statusMsg = "Nepoznata greška";
                           break;
                        default:
                           myDokument.statusMsg = sefResult;
                           break;
                     }

                     // Every SEF rejection is recorded as 500, whatever the error code.
                     myDokument.statusCode = 500;
                     success = false;
                  }
                  else
                  {
                     myDokument.statusMsg = "Poslato na SEF";
                     myDokument.statusCode = 200;

                     DpObject dp = JsonProcessor.GetObjectFromJSON(sefResult);
                     // On success the reply must hold a numeric SalesInvoiceId; otherwise
                     // int.Parse throws.
                     myDokument.sefId = int.Parse(dp.GetString("SalesInvoiceId"));

                  }
               }
               else
               {
                  // not set to send to SEF

                  myDokument.statusCode = 100;
                  // 100 means valid UBL that was not sent because SendOutgoingFileToSef is off. It
                  // still counts as a failure, so the file goes to the error folder.
                  myDokument.statusMsg  = "Pripremljeno za slanje na SEF";
                  success = false;
               }
            }
            else
            {
               // Only the exact text "Error" leads to conversion.
               if (statusMsg == "Error")
               {
                  // whole thing did not went well
                  if (dpControlBoard.ConvertOutgoingFile)
                  {
                     byte[] convertedFileContent;
                     string convertedFileMessage = null;
                     int? convertedFileEndpointStatusCode;

                     // ConvertToUbl reports through out parameters: the converted bytes, a
                     // message, and an endpoint status in which -1 marks a failed connection.
                     dpControlBoard.dpEdoksHandler.ConvertToUbl(ublContent, out convertedFileContent, fileName, out convertedFileMessage, out convertedFileEndpointStatusCode);

                     if (convertedFileEndpointStatusCode == -1)
                     {
                        myDokument.statusCode = 501;     // Connection to conversion endpoint did not work
                        myDokument.statusMsg = convertedFileMessage;
                        success = false;       // did not succede to convert outgoing file
                     }
                     else
                     {
                        // Empty converted content means the endpoint answered but produced
                        // nothing, so 401 is recorded with its message.
                        if (convertedFileContent.Length == 0)
                        {
                           myDokument.statusCode = 401;     // Conversion did not work
                           myDokument.statusMsg = convertedFileMessage;
                           success = false;                  // did not succede to convert outgoing file
                        }
                        else
                        {
                           // outgoing file sucessfully converted to UBL format

                           myDokument.convertedFilePath = WriteFile(convertedFileContent, dpControlBoard.ConvertedFilesFolder, "To UBL " + fileName + ".xml", myDokument.date);

                           // The converted bytes go through the same UBL check. statusMsg now
                           // holds this second result, and the branches below mirror the first
                           // attempt.
                           statusMsg = myDokument.SubmitUBL(convertedFileContent, DpControlBoard.Settings.Token, true);
                           myDokument.receiverName = dpControlBoard.GetReceiverName(myDokument);

                           if (statusMsg == String.Empty)
                           {
                              // outgoing converted file went OK
                              if (dpControlBoard.SendOutgoingFileToSef)
                              {
                                 string sefResult;
                                 // Uploads the converted bytes, not the original file content.
                                 if (!dpControlBoard.dpSEFHandler.SalesInvoiceUploadUBL(DateTime.Now.Ticks.ToString(), convertedFileContent, out sefResult))
                                 {
                                    // there was a problem with submiting outgoing file to SEF

                                    string errorCode = JsonProcessor.GetObjectFromJSON(sefResult)?.GetString("ErrorCode");
                                    switch (errorCode)
                                    {
                                       case "IssueDateCannotBeDifferentFromTodays":
                                          myDokument.statusMsg = "Pogrešan datum fakture.";
                                          break;
                                       case null:
                                          myDokument.statusMsg = "Nepoznata greška";
                                          break;
                                       default:
                                          myDokument.statusMsg = sefResult;
                                          break;
                                    }

                                    myDokument.statusCode = 500;
                                    success = false;
                                 }
                                 else
                                 {
                                    myDokument.statusMsg = "Poslato na SEF";
                                    myDokument.statusCode = 200;

                                    DpObject dp = JsonProcessor.GetObjectFromJSON(sefResult);
                                    myDokument.sefId = int.Parse(dp.GetString("SalesInvoiceId"));

                                 }
                              }
                              else
                              {
                                 // outgoing file not set to go to SEF

                                 myDokument.statusCode = 100;
                                 myDokument.statusMsg  = "Pripremljeno za slanje na SEF";
                                 success = false;
                              }
                           }
                           else
                           {
                              // "Error" here means the converted output still failed the UBL
                              // check, which is recorded as 400.
                              if (statusMsg == "Error")
                              {
                                 // outgoing file could be converted but it is still not in proper UBL format

                                 myDokument.statusCode = 400;
                                 myDokument.statusMsg  = "Neispravan UBL format";
                                 success = false;
                              }
                              else
                              {
                                 // some other error ocured
                                 myDokument.statusCode = 500;
                                 myDokument.statusMsg = statusMsg;

                                 success                = false;
                              }
                           }
                        }
                     }
                  }
                  else
                  {
                     // no conversion should take place
                     // file is in other format because it was marked for EDEX sending

                     myDokument.statusCode = 101;
                     // 101 marks a non-UBL file left unconverted because ConvertOutgoingFile is
                     // off. It also goes to the error folder.
                     myDokument.statusMsg  = "Pripremljeno za slanje na EDEX";
                     success = false;                  
                  }
               }
               else
               {
                  myDokument.statusCode = 500;
                  myDokument.statusMsg = statusMsg;
                  success = false;
               }
            }

            // The original is moved, not copied, so it leaves its source folder. The recorded
            // archive path is its new location.
            if (success)
            {
               // all went fine so original file should be moved to success folder
               string movedToPath = MoveFile(actFile, dpControlBoard.SuccFilesFolder, fileName, myDokument.date);

               myDokument.archivePath = movedToPath;
            }
            else
            {
               // the error occured so the original file should be moved to error folder
               string movedToPath = MoveFile(actFile, dpControlBoard.ErrorFilesFolder, fileName, myDokument.date);

               myDokument.archivePath = movedToPath;
            }

            // timeStamp is today as a yyyyMMdd integer, separate from the document date that picks
            // the archive folders.
            myDokument.timeStamp = DpTools.DateToInt(DateTime.Now.ToString("yyyy-MM-dd"));
            myOutgoingSubmittedUBL = new OdlazniDokumentUBL(myDokument);

            dpControlBoard.dpDbManager.Insert(myOutgoingSubmittedUBL);

            int odlazniDokumentUBLId = 0;
            // The new row's id is taken as the highest id in the table, read right after the
            // insert.
            DpEntity lastOutgoing = dpControlBoard.dpDbManager.SelectList(
                          "OdlazniDokumentUBL",
                          "id =(select max(id) from OdlazniDokumentUBL) limit 1").FirstOrDefault();

            odlazniDokumentUBLId = ((OdlazniDokumentUBL)lastOutgoing).id.GetValueOrDefault();

            // The audit row is written only for a positive id. GetValueOrDefault turns a null id
            // into 0, which skips it.
            if (odlazniDokumentUBLId > 0)
            {
               // The audit entry stores the time as ticks, marks the row as not deleted, and
               // copies the final status code as text together with the message.
               DpAudit dpAudit = new DpAudit
               {
                  Date = DateTime.Now.Ticks,
                  Deleted = 0,
                  DocumentType = "Outgoing",
                  DocumentId = odlazniDokumentUBLId,
                  StatusCode = myDokument.statusCode.ToString(),
                  StatusMessage = myDokument.statusMsg
               };

               Audit audit = new Audit(dpAudit);
               dpControlBoard.dpDbManager.Insert(audit);
            }
         }
      }

      /// <summary>
      /// The yyyyMMdd text of date; a null date (a file that is not UBL) gives today's, so such a
      /// file is archived under the current year and month.
      /// </summary>
      private static string DateText(int? date)
      {
         return (date ?? DpTools.DateToInt(DateTime.Now.ToString("yyyy-MM-dd"))).ToString();
      }

      /// <summary>
      /// date is a yyyyMMdd int; example: 20240305 gives the folder path/2024/03. Answers the
      /// written file's path.
      /// </summary>
      public string WriteFile(byte[] content, string path, string name, int? date)
      {
         string date_string = DateText(date);
         // Year and month come from the first six characters of the yyyyMMdd text; a shorter
         // string makes Substring throw ArgumentOutOfRangeException.
         string year = date_string.Substring(0, 4);
         string month = date_string.Substring(4, 2);

         string fullPath = System.IO.Path.Combine(path, year, month);
         // CreateDirectory also creates missing parent folders, so a new year folder and its month
         // folder appear in one call.
         if (!System.IO.Directory.Exists(fullPath))
         {
            System.IO.Directory.CreateDirectory(fullPath);
         }
         // WriteAllBytes overwrites an existing file of the same name.
         System.IO.File.WriteAllBytes(System.IO.Path.Combine(fullPath, name), content);
         return System.IO.Path.Combine(fullPath, name);
      }

      /// <summary>
      /// Moves pathFrom to pathTo/year/month/fileName, creating the folders when needed, and
      /// returns that destination. The two-argument File.Move does not overwrite, so an existing
      /// file of that name makes it throw IOException.
      /// </summary>
      public string MoveFile(string pathFrom, string pathTo, string fileName, int? date)
      {
         string date_string = DateText(date);
         string year = date_string.Substring(0, 4);
         string month = date_string.Substring(4, 2);
         string path_to_write = System.IO.Path.Combine(pathTo, year, month);

         if (!System.IO.Directory.Exists(path_to_write))
         {
            System.IO.Directory.CreateDirectory(path_to_write);
         }
         System.IO.File.Move(pathFrom, System.IO.Path.Combine(path_to_write, fileName));

         return System.IO.Path.Combine(path_to_write, fileName);
      }

      /// <summary>
      /// Uses the same year and month layout as WriteFile but writes text and returns nothing.
      /// WriteAllText overwrites an existing file.
      /// </summary>
      public void WriteFileText(string content, string path, string name, int? date)
      {
         string date_string = DateText(date);
         string year = date_string.Substring(0, 4);
         string month = date_string.Substring(4, 2);

         string fullPath = System.IO.Path.Combine(path, year, month);
         if (!System.IO.Directory.Exists(fullPath))
         {
            System.IO.Directory.CreateDirectory(fullPath);
         }
         System.IO.File.WriteAllText(System.IO.Path.Combine(fullPath, name), content);

      }
   }
}
