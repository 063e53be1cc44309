/*
 * Queues file pools handed in from another thread and, one pool per pass, turns each .json file
 * into a document marked successful, then reports that file's path back to its pool as processed.
 * SubmitFilePoolRequest adds pools under a lock on the queue, and DoLoop takes the oldest pool
 * under the same lock but works on it outside the lock. DoLoop never sets processNext, so a second
 * queued pool waits for the base loop's next pass after its sleep.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.BusinessObjects;

namespace NorneFen
{
    /// <summary>
    /// Unit with its own queue of file pools; at present it only marks .json files as processed.
    /// </summary>
    public class DpSef : DpUnit
   {
      private string sefApiKey;
      private DpControlBoard dpControlBoard;


      public Boolean spinner = true;

      /// <summary>
      /// Both the submitting thread and the loop thread use this list, so each access locks on the
      /// list itself.
      /// </summary>
      private ArrayList filePoolQueue = new ArrayList();

      public DpSef(string sefApiKey, DpControlBoard dpControlBoard)
      {
         this.sefApiKey = sefApiKey;
         this.dpControlBoard = dpControlBoard;
      }

      public override void DoLoop()
      {
         DpFilePool actPool = null;
         lock (filePoolQueue)
         {
            if(filePoolQueue.Count >= 1)
            {
               actPool = (DpFilePool) filePoolQueue[0];
               // The pool is removed inside the lock, so only one pass ever handles it.
               filePoolQueue.Remove(actPool);
            }
         }

         if (actPool != null)
         {
            List<DpDokument> dokumenti = new List<DpDokument>();
            // Files other than .json are skipped and never reported, so IsProcessed stays false
            // for them.
            foreach (string fileName in actPool.FileList)
            {
               DpDokument myDokument;
               if (ExtractDokument(fileName, out myDokument))
               {
                  dokumenti.Add(myDokument);
               }
            }

            if (dokumenti.Count > 0)
            {
               SubmitDokument(dokumenti);
            }

            foreach (DpDokument dok in dokumenti)
            {
               // ExtractDokument and SubmitDokument both set OperationSuccess, so every collected
               // .json file is reported here.
               if (dok.OperationSuccess)
               {
                  actPool.ReportProcessed(dok.Path);
               }
            }
         }
      }
      /// <summary>
      /// Does no upload; every document is just marked as successful.
      /// </summary>
      private void SubmitDokument(List<DpDokument> dokumenti)
      {
         foreach (DpDokument dok in dokumenti)
         {
            dok.OperationSuccess = true;
         }
      }

      private bool ExtractDokument(string path, out DpDokument dokument)
      {
         // The match is case-sensitive, so a file named "data.JSON" is skipped.
         if (path.EndsWith(".json"))
         {
            dokument = new DpDokument {
               OperationSuccess = true,
               Path = path
            };
            return true;
         }

         dokument = null;
         return false;
      }

      internal void SubmitFilePoolRequest(DpFilePool sourceFilePool)
      {
         lock (filePoolQueue)
         {
            filePoolQueue.Add(sourceFilePool);
         }
      }
   }
}
