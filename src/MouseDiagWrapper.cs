using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace MouseDiagEvents
{
    /// <summary>
    /// Runs a native mouse test through unmanaged memory, allowing one call at a time per instance,
    /// and stores a readable outcome in TestResults.
    /// </summary>
    public class MouseDiagWrapper : IDisposable
    {
        unsafe private Diagnostic.TestEvent* MouseTest;
        private Mutex mut;
        public string TestResults;
        private bool _cancel;
        
        unsafe public MouseDiagWrapper()
        {
            // AllocHGlobal leaves memory uninitialized, so the next line writes a default struct
            // into it.
            MouseTest = (Diagnostic.TestEvent*)Marshal.AllocHGlobal(sizeof(Diagnostic.TestEvent));
            *MouseTest = new Diagnostic.TestEvent();
            mut = new Mutex();
            TestResults = "";
        }

        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The block is freed only when Dispose() is called.
                Marshal.FreeHGlobal((IntPtr)MouseTest);
                MouseTest = null;

                if (mut != null)
                    mut.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        unsafe public bool RunTest(int test, string devId)
        {
            TestResults = "";
            bool passed = false;
            // The device id is copied into an ANSI buffer for the native call, and both return
            // paths free it.
            IntPtr pDevId = Marshal.StringToHGlobalAnsi(devId);

            // Only one thread at a time can run the test on this instance.
            mut.WaitOne();

            // A nonzero native result counts as a pass, and zero counts as a fail.
            try
            {
                // true means the test is passed

                if (MouseTest->RunTest(test, (sbyte*)pDevId, 0) == 0)
                    passed = false;
                else
                    passed = true;
            }
            catch (Exception e)
            {
                // With no finally block, this path releases the mutex and buffer itself, then
                // returns false.
                Console.WriteLine(e.Message);
                mut.ReleaseMutex();
                Marshal.FreeHGlobal(pDevId);
                TestResults = "Mouse Test Failed";

                return passed;
            }
 
            mut.ReleaseMutex();
            Marshal.FreeHGlobal(pDevId);

            if (passed)
                TestResults = "Mouse Test Passed";
            else
            {
                // A zero result reads as cancelled only if SetCancelFlag(true) was called earlier,
                // and RunTest never resets the flag.
                if (_cancel)
                    TestResults = "Mouse Test Cancelled";
                else
                    TestResults = "Mouse Test Aborted";
            }

            // Keeps this instance reachable until the native call and cleanup have finished.
            GC.KeepAlive(this);

            return passed;
        }

        public void SetTestResult(bool result)
        {
            if (result == true)
                TestResults = "Mouse Test Passed";
            else
                TestResults = "Mouse Test Failed";
        }

        /// <summary>
        /// RunTest reads this only when a test does not pass.
        /// </summary>
        public void SetCancelFlag(bool cancel)
        {
            _cancel = cancel;
        }
    }
}
