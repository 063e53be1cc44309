/*
 * Lists the files directly in its folder on each pass and hands them, as one pool, to the control
 * board together with itself. Change events in the folder or its subfolders cut the wait short.
 */
using System;

namespace NorneFen
{
   class DpFileScanner : DpUnit
   {
      private string subjectPath;
      private DpControlBoard dpControlBoard;

      private System.IO.FileSystemWatcher watcher;

      public DpFileScanner(string subjectPath, DpControlBoard dpControlBoard)
      {
         this.subjectPath = subjectPath;
         this.dpControlBoard = dpControlBoard;

         // Create a new FileSystemWatcher and set its properties.
         watcher = new System.IO.FileSystemWatcher(subjectPath);

         // Add event handlers.
         watcher.Changed += new System.IO.FileSystemEventHandler(OnFileChanged);

         watcher.IncludeSubdirectories = true;
         watcher.EnableRaisingEvents = true;
      }

      /// <summary>
      /// The watcher's event thread sleeps 500 ms and then wakes the unit. A further change inside
      /// that time interrupts the earlier wait, so a burst of changes gives one wake-up.
      /// </summary>
      private void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
      {
         ScheduleWakeUp(500);
      }

      public override void DoLoop()
      {
         System.Console.WriteLine("Scanning {0}...", subjectPath);

         // Only top-level files are listed, though subfolder changes also trigger a scan.
         string[] list = System.IO.Directory.GetFiles(subjectPath);
         if (list.Length == 0)
         {
            // There are no files to process
            return;
         }

         DpFilePool scanFilePool = new DpFilePool(list, this);

         foreach (string p in list)
         {
            System.Console.WriteLine(p);
         }

         dpControlBoard.SubmitScan(scanFilePool, this);
      }
   }
}
