/*
 * Runs all MAPI work on one shared worker thread in a single-threaded apartment and lets other
 * threads hand calls to it. GetThreadAndAddRef either creates and publishes the single instance or
 * adds a reference to the live one. Each reference is returned through Release, which stops the
 * worker when the count reaches zero. Invoke uses a mutex so only one caller at a time passes a
 * delegate and its arguments through shared fields. It then signals the worker, waits for the end
 * signal and rethrows any stored exception.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.Threading;

namespace Garviria.Mapi
{
    /// <summary>
    /// this class serves to make calls in a single-thread "appartment"
    /// </summary>
    internal partial class MapiThread
    {
        #region Fields
        /// <summary>
        /// Starts at 1 for the creating caller; a value below 1 means the instance is being torn
        /// down and must not be reused.
        /// </summary>
        private int fRefCount;
        /// <summary>
        /// Typed as object so Interlocked.CompareExchange can publish it atomically.
        /// </summary>
        static object/*MapiThread*/ sThreadInstance;

        Thread fThread;

        /// <summary>
        /// Set only through Shutdown, which Release runs on the worker.
        /// </summary>
        bool fExitThread;

        Mutex fInvokeMutex;
        /// <summary>
        /// The caller sets this after storing the delegate and arguments, and then waits on
        /// fInvokeEnd.
        /// </summary>
        AutoResetEvent fInvokeBegin;
        AutoResetEvent fInvokeEnd;

        /// <summary>
        /// Hold one pending call at a time, guarded by fInvokeMutex. Whatever sets fInvokeEnd must
        /// store fInvokeResult and fInvokeException first, because Invoke reads them right after
        /// the wait.
        /// </summary>
        Delegate fInvokeDelegate;
        object[] fInvokeArguments;
        object fInvokeResult;
        System.Exception fInvokeException;

        #endregion
        #region MAPI functions
        private unsafe HINSTANCE__* m_hModuleMapi32;

        private bool fMapiInitialized;

        /// <summary>
        /// Appends a fixed hint about the MAPI setup after basicMessage, on new lines separated by
        /// CRLF, so users get more than the bare failure text.
        /// </summary>
        internal static string FormatMapiInitializationError(string basicMessage)
        {
            // Providing detailed information as a workaround for intermittent failures to
            // call MAPI functions.
            string message = basicMessage +
                "\r\nMicrosoft Outlook may not be installed or MAPI configuration may be incorrect." +
                "\r\nTry 'FixMAPI.exe' or view Microsoft KnowledgeBase articles KB288836 and KB228457";
            return message;
        }
        #endregion
        #region Constructor & Destructor
        /// <summary>
        /// Clears the singleton and zeroes the shared static fields before any instance exists.
        /// </summary>
        static unsafe MapiThread()
        {
            sThreadInstance = null;
            ms_pMAPIInitialize = 0;
            ms_pMAPIUninitialize = 0;
            ms_pMAPILogonEx = 0;
            ms_pMAPIAdminProfiles = 0;
            ms_pMAPIAllocateBuffer = 0;
            ms_pMAPIAllocateMore = 0;
            ms_pMAPIFreeBuffer = 0;
            ms_pWrapCompressedRTFStream = 0;
            ms_pRTFSync = 0;
        }

        void Shutdown()
        {
            //now mark the end
            fExitThread = true;
        }
        #endregion
        #region Properties
        /// <summary>
        /// True on every thread except the worker, so callers know whether to go through Invoke.
        /// </summary>
        internal bool InvokeRequired
        {
            get
            {
                return Thread.CurrentThread != fThread;
            }
        }
        #endregion
        #region Methods

        //get and create the singleton

        internal static MapiThread GetThread()
        {
            // Unlike GetThreadAndAddRef, this never creates an instance and adds no reference.
            if (sThreadInstance == null)
            {
                throw new InvalidOperationException("MapiThread::GetThread: Thread hasn't been created.");
            }

            return (MapiThread)sThreadInstance;
        }

        delegate void VoidDelegate();

        /// <summary>
        /// The apartment state must be set before Start. The reference count starts at 1 for the
        /// caller that creates the instance.
        /// </summary>
        private MapiThread()
        {
            fRefCount = 1;
            fInvokeMutex = new Mutex();
            fInvokeBegin = new AutoResetEvent(false);
            fInvokeEnd = new AutoResetEvent(false);

            //create the actual thread
            fThread = new Thread(new ThreadStart(ThreadMain));
            fThread.Name = "MAPI";
            fThread.ApartmentState = ApartmentState.STA;
            fThread.Start();
        }

        internal Object Invoke(Delegate @delegate, object[] arguments)
        {
            object result = null;
            System.Exception exception = null;

            // A call made on the worker itself runs directly. Going through the events would make
            // the worker wait on itself until the four-minute timeout.
            if (Thread.CurrentThread == fThread)
            {
                return @delegate.DynamicInvoke(arguments);
            }

            result = null;
            exception = null;

            // 4*60*1000 = 240000 ms, four minutes. The mutex keeps a second caller from
            // overwriting the shared call fields.
            if (!fInvokeMutex.WaitOne(4*60*1000, false))
            {
                throw new ApplicationException("Timeout waiting for MapiThread!");
            }

            try
            {
                //save delegate and arguments for later call
                fInvokeDelegate = @delegate;
                fInvokeArguments = arguments;

                //let caller run
                fInvokeBegin.Set();

                //and wait until he's done
                if (!fInvokeEnd.WaitOne(4*60*1000, false))
                {
                    throw new ApplicationException("Timeout waiting for MapiThread invocation to end!");
                }

                result = fInvokeResult;
                exception = fInvokeException;
            }
            finally
            {
                // Clearing these lets the next caller start without stale values, and the objects
                // are no longer kept alive.
                fInvokeDelegate = null;
                fInvokeArguments = null;
                fInvokeResult = null;
                fInvokeException = null;

                fInvokeMutex.ReleaseMutex();
            }
            if (exception != null)
            {
                // The exception stored from the delegate is raised on the calling thread.
                throw exception;
            }
            return result;
        }

        internal static MapiThread GetThreadAndAddRef()
        {
            for (; ; )
            {
                Debug.WriteLine("sThreadInstance: " + sThreadInstance);
                MapiThread oThread = (MapiThread)sThreadInstance;
                if (oThread != null)
                {
                    // An increment from 1 gives 2, so the instance is live and kept. An increment
                    // from 0 gives 1, which means Release already reached zero, so the increment
                    // is undone and a new instance is made.
                    if (Interlocked.Increment(ref oThread.fRefCount) < 2)
                    {
                        Debug.WriteLine("RefCount: " + oThread.fRefCount);
                        Interlocked.Decrement(ref oThread.fRefCount);
                        oThread = null;
                    }
                }

                if (oThread == null)
                {
                    MapiThread oThread2 = new MapiThread();
                    try
                    {
                        // Initialize runs on the new worker before the instance is published, so
                        // no other thread can obtain an uninitialized instance.
                        oThread2.Invoke(new VoidDelegate(oThread2.Initialize), null);

                        Trace.WriteLine(string.Format("sThreadInstance == null: {0}", sThreadInstance == null));
                        // The instance is published only if the slot is still null. If another
                        // thread won, oRetval is that winner and this instance stays in oThread2.
                        MapiThread oRetval = (MapiThread)Interlocked.CompareExchange(ref sThreadInstance, oThread2, null);
                        Trace.WriteLine(string.Format("sThreadInstance != null: {0}", sThreadInstance != null));

                        Debug.WriteLine("sThreadInstance: " + sThreadInstance);

                        if (oRetval == null)
                        {
                            //we own the global instance
                            oThread = oThread2;
                            oThread2 = null;
                        }
                    }
                    finally
                    {
                        // This also handles a throw from Initialize. Releasing drops the count
                        // from 1 to 0, which stops this worker, and then either the exception
                        // propagates or the loop retries with the published instance.
                        if (oThread2 != null)
                        {
                            //someone else is already created a MapiThread instance, delete us
                            oThread2.Release();
                        }
                    }
                }

                if (oThread != null)
                {
                    return oThread;
                }
            }
        }

        internal int Release()
        {
            int retval = Interlocked.Decrement(ref fRefCount);
            // Only the caller that brings the count to zero tears the instance down.
            if (retval == 0)
            {
                Interlocked.CompareExchange(ref sThreadInstance, null, this);
                try
                {
                    //last reference gone, throw out instance
                    if (InvokeRequired)
                    {
                        // Shutdown is sent through Invoke so the flag is set on the worker.
                        Invoke(new VoidDelegate(Shutdown), null);
                    }
                    else
                    {
                        Shutdown();
                    }
                }
                finally
                {
                    //disconnect us from the caller
                    if (!fThread.Join(1000))
                    {
                        fThread.Abort();
                    }

                    fInvokeException = null;
                    fInvokeResult = null;
                    fInvokeArguments = null;
                    fInvokeDelegate = null;

                    fInvokeEnd.Close();
                    fInvokeBegin.Close();
                    fInvokeMutex.Close();
                    fInvokeEnd = null;
                    fInvokeBegin = null;
                    fInvokeMutex = null;

                    fThread = null;
                }
            }
            return retval;
        }
        #endregion
    }
}
