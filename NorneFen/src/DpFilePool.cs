/*
 * Holds one batch of file paths, the scanner that produced it when there is one, and a list of
 * paths reported as processed.
 */
using System;
using System.Collections.Generic;

namespace NorneFen
{
   class DpFilePool
   {
      private string[] fileList;
      private DpFileScanner dpFileScanner;

      private List<string> processedFileList = new List<string>();
      public DpFilePool(string[] fileList, DpFileScanner dpFileScanner = null)
      {
         this.FileList = fileList;
         this.dpFileScanner = dpFileScanner;
      }

      public string[] FileList { get => fileList; set => fileList = value; }

      internal void ReportProcessed(string path)
      {
         processedFileList.Add(path);
      }

      /// <summary>
      /// Exact, case-sensitive match, found by a linear search of the reported paths.
      /// </summary>
      internal bool IsProcessed(string path)
      {
         if (processedFileList.Contains(path))
         {
            return true;
         }
         return false;
      }
   }
}
