using System;
using System.Threading;

namespace NorneFen
{
   /// <summary>
   /// Base for background workers; each runs DoLoop on its own thread, sleeping 5 s between passes
   /// unless more work was flagged.
   /// </summary>
   public class DpUnit
   {
      /// <summary>
      /// Starts true so the first pass runs at once instead of after a sleep.
      /// </summary>
      internal bool processNext = true;

      internal Thread myThread;
      internal bool isRunning;
      internal bool isWaiting;
      private Semaphore stopSemaphore;

      private bool scheduledWakeup;
      private Thread wakingUpThread;

      public void Start()
      {
         // Set before the thread starts, so a Stop that follows at once finds the unit running
         // and waits for Run to end.
         isRunning = true;
         stopSemaphore = new Semaphore(0, 1);
         Thread newOneThread = new Thread(Run);
         newOneThread.Start();
      }

      public void Stop()
      {
         if (!isRunning)
         {
            // Not running so no need to stop it
            return;
         }

         isRunning = false;
         // The loop thread may be asleep, so it is interrupted; Stop then blocks until Run
         // releases the semaphore on exit.
         WakeUp();
         stopSemaphore.WaitOne();
      }

      // Thread run
      public virtual void Run()
      {
         myThread = Thread.CurrentThread;

         try
         {
            while (isRunning)
            {
               try
               {
                  if (!processNext)
                  {
                     isWaiting = true;
                     // An interrupt from WakeUp ends the sleep with an exception, which the inner
                     // catch logs as a normal wake-up.
                     Thread.Sleep(5000);
                     isWaiting = false;
                  }
                  // Cleared before DoLoop so that work flagged during the pass triggers another
                  // run immediately.
                  processNext = false;
               }
               catch(Exception e) {
                  System.Console.WriteLine("---- Exception -----");
                  System.Console.WriteLine(e.Message);
                  System.Console.WriteLine(e.StackTrace);
                  System.Console.WriteLine("---- /Exception -----");
               };

               if (isRunning)
               {
                  System.Console.WriteLine("Processing...");

                  // A pass that throws is logged, and the loop goes on with the next one.
                  try
                  {
                     DoLoop();
                  }
                  catch (Exception e)
                  {
                     Console.WriteLine(e.ToString());
                  }
               }
            }
         }
         catch (Exception e)
         {
            Console.WriteLine(e.ToString());
         }

         stopSemaphore.Release();
      }


      // One iteration of useful work
      public virtual void DoLoop()
      {
      }

      // Interrupt the Unit from sleeping in case something of interest happened
      public void WakeUp()
      {
         // Interrupts only while sleeping; an Interrupt sent during DoLoop would hit the next
         // blocking call inside the work.
         if (isWaiting)
         {
            myThread.Interrupt();
         }
      }

      // Wake up the unit after certain millisecond interval
      public void ScheduleWakeUp(int milliseconds)
      {
         // A newer request cancels the pending one, so only the last wake-up in a burst fires.
         if (scheduledWakeup)
         {
            wakingUpThread.Interrupt();
         }

         try
         {
            // Sleeps on the caller's thread, which for the scanner is the file watcher's event
            // thread.
            wakingUpThread = Thread.CurrentThread;
            scheduledWakeup = true;
            Thread.Sleep(milliseconds);
            WakeUp();
            scheduledWakeup = false;
         }
         catch
         {
            //this doesn't have to mean big problem
         }         
      }
   }
}
