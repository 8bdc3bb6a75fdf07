using System.Threading;
using System.Collections.Generic;

namespace Welbeza.Services.WindowsService.DashboardGenerator
{
    /// <summary>
    /// Base for throttled generators: at most MaxRequestCount requests run on the thread pool at
    /// once, the rest wait in RequestQueue until a running request finishes.
    /// </summary>
    public abstract class Generator
    {
        //protectetd fields
        protected System.Threading.AutoResetEvent Waitforall = new System.Threading.AutoResetEvent(false);
        protected System.Threading.AutoResetEvent Waitforany = new System.Threading.AutoResetEvent(false);

        //private fields
        private List<QSlot> RequestQueue = new List<QSlot>();
        private int MaxRequestCount;
        /// <summary>
        /// Starts at -1, so -1 means idle and the value is one less than the number of running
        /// requests; every comparison against it relies on that offset.
        /// </summary>
        private int ActiveRequestCount = -1;
        private int PendingRequestCount = 0;
        private readonly object CountLock = new object();
        
        //defining the max request count
        public Generator(int MaximumRequestCount)
        {
            // With a limit of 3, IsMyThreadAvailable stays true while ActiveRequestCount is -1, 0
            // or 1, so three requests run and the fourth is queued.
            MaxRequestCount = MaximumRequestCount;
        }

        //Qslot will have generator instance and the context data to invoke
        private class QSlot
        {
            public object GeneratorInstance;
            public GeneratorThreadContextData TCData;
            public QSlot(object GeneratorInstance, GeneratorThreadContextData TCData)
            {
                this.GeneratorInstance = GeneratorInstance;
                this.TCData = TCData;
            }
        }
        
        //invokes the parent class 
        public void Run(object Context)
        {
            //if EnforceExecution is set in TCData then do not queue up the request just run the request
            //This will happen because this is invoked from the pending chain
            if (((GeneratorThreadContextData)Context).EnforceExecution)
            {
                // EnforceExecution is set only on a request taken from the queue, so it runs
                // without rechecking the limit; it takes the slot its finishing predecessor just
                // released.
                lock (CountLock)
                {
                    AllocateThread();
                    // Balances the increment made when this request was queued, so WaitForAll does not
                    // wait on a request that is already running.
                    if (PendingRequestCount > 0)
                    {
                        PendingRequestCount--;
                    }
                }
                ThreadPool.QueueUserWorkItem(new WaitCallback(RunInvoke), Context);
            }
            else
            {
                lock (CountLock)
                {
                //if current generator has no threads left then 
                if (IsMyThreadAvailable)
                {
                    AllocateThread();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RunInvoke), Context);
                }
                else
                {
                    //just queueup and return 
                    //the queued up request will be taken care when one of the running thread finishes the job
                    QueuetheRequest(this, (GeneratorThreadContextData)Context);
                    // Counted so WaitForAll and WaitForAny keep waiting while queued work has not
                    // started yet.
                    PendingRequestCount++;
                }
                }
            }

        }

        /// <summary>
        /// Invokes the derived class Invoke Method
        /// </summary>
        /// <param name="Context"></param>
        private void RunInvoke(object Context)
        {
            //execute the preexecute function
            if (((GeneratorThreadContextData)Context).PreExecutefunction != null)
            {
                ((GeneratorThreadContextData)Context).PreExecutefunction(Context);
            }

            try
            {
            //invokes the actual implementation of derived
            Invoke(Context);

            //PostExecute Function
            if (((GeneratorThreadContextData)Context).PostExecutefunction != null)
            {
                ((GeneratorThreadContextData)Context).PostExecutefunction(Context);
            }
            }
            catch
            {
                // A failing request must not end the service from the pool thread; the derived
                // generators report their own errors in OutputData.
            }
            finally
            {
            
            // From here to EndCriticalRegion the counters are updated and the next queued request
            // is started; Highest priority makes that hand-off run before other pool work.
            System.Threading.Thread.BeginCriticalRegion();
            System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
            lock (CountLock)
            {

            //reduces the thread used by its parent class
            //decreases the overall thread avaialbilit count for its parent class 
            ReleaseThread();

            //announces that there is a free thread is available 
            Waitforany.Set();

            //all the threads are free and there is no pending request
            if (ActiveRequestCount == -1 && PendingRequestCount == 0)
            {
                // Only signalled when nothing is running and nothing is queued; WaitForAll loops
                // on the counts again in case it wakes early.
                Waitforall.Set();
            }

            //Announces that this thread has finished executing 
            //this is used by the run when called by threads from the queue
            ((GeneratorThreadContextData)Context).WaitForMe.Set();

            // Dequeues one request per finished request, so queued work drains at the rate slots
            // free up.
            lock (RequestQueue)
            if (RequestQueue.Count > 0)
            {
                QSlot Slot = RequestQueue[0];
                // Run on a queued item would queue it again once the limit is reached; forcing
                // execution starts it in this freed slot.
                Slot.TCData.EnforceExecution = true;
                ((Generator)Slot.GeneratorInstance).Run(Slot.TCData);
                // Removed only after Run has started it; a request queued in the meantime sits
                // behind it in the list.
                RequestQueue.Remove(Slot);
            }

            }
            System.Threading.Thread.EndCriticalRegion();
            }

        }

        //returns true if the parent class has a thread free 
        //also the ptool can create threads 
        public bool IsThreadAvailable
        {
            get
            {
                int Threads;
                int CpIO;
                ThreadPool.GetAvailableThreads(out Threads, out CpIO);

                // Like IsMyThreadAvailable, but also needs at least one free worker thread in the
                // process-wide pool.
                if (ActiveRequestCount < (MaxRequestCount - 1) && Threads > 0)
                {
                    return true;
                }

                return false;
            }
        }

        //returns true if its parent class has thread available 
        public bool IsMyThreadAvailable
        {
            get
            {
                // True while fewer than MaxRequestCount requests run, because ActiveRequestCount
                // is offset by -1.
                if (ActiveRequestCount < (MaxRequestCount - 1))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// incresse the current thraed used by its parent class by one
        /// </summary>
        private void AllocateThread()
        {

            lock (CountLock)
            {
                ActiveRequestCount++;
            }

        }

        /// <summary>
        /// decreses the currrten thread used by its parent class by one
        /// </summary>
        private void ReleaseThread()
        {

            lock (CountLock)
            {
                ActiveRequestCount--;
            }

        }

        //applicaiton waits on this call till all the threads complete
        public void WaitForAll()
        {
            //if there are no free threads and there is no pending
            if (ActiveRequestCount > -1 || PendingRequestCount > 0)
            {
                // Loops because the event may be set while another request is still pending;
                // waking is not taken as proof that all work is done.
                do
                {
                    Waitforall.WaitOne();
                }
                while (ActiveRequestCount != -1 || PendingRequestCount != 0);
            }
        }

        //waits until one thread is free
        public void WaitForAny()
        {
            //no thread is free
            if (ActiveRequestCount > -1)
            {
                // Waits on Waitforany while requests are running.
                Waitforany.WaitOne();
            }
            else if (PendingRequestCount > 0)
            {
                Waitforany.WaitOne();
            }
        }

        //Qeue the request 
        public void QueuetheRequest(object GeneratorDerviedObject, GeneratorThreadContextData TCData)
        {
            // The cast throws InvalidCastException early when the object is not a Generator,
            // before it is queued and later cast again in RunInvoke.
            Generator obj = (Generator)GeneratorDerviedObject;

            QSlot Slot = new QSlot(GeneratorDerviedObject, TCData);
            // Add is locked, and RunInvoke reads and removes entries under this lock too.
            lock (RequestQueue)
            {
                RequestQueue.Add(Slot);
            }
        }

        /// <summary>
        /// defines the body for the generators
        /// it should have the implementation which can generate the content, and output the content in xml
        /// the structure of the of the xml is not generalised as(normally applications don't need that flexiablity),
        /// the derived class is responsible about the structuture of the xml       
        /// </summary>
        /// <param name="Context"></param>
        public abstract void Invoke(object Context);

    }
}
