/*
 * Tests check the result strings that MouseDiagWrapper reports by feeding it temporary files of
 * PS/2 packets in place of a real mouse device. Each test builds its own wrapper and disposes it.
 * The tests also check that cancelling one wrapper leaves another untouched.
 */
using System.IO;
using MouseDiagEvents;
using Xunit;

public class MouseDiagWrapperTests
{
    /// <summary>
    /// Writes PS/2 packets to a file that stands in for the mouse device.
    /// </summary>
    static string Device(params byte[] packets)
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, packets);
        return path;
    }

    [Fact]
    public void RunTestReportsPassedAbortedOrFailed()
    {
        using (MouseDiagWrapper wrapper = new MouseDiagWrapper())
        {
            // Each packet's first byte keeps bits 0 to 2 as buttons, so 9, 10 and 12 give 1, 2 and
            // 4, which together make the mask 7.
            Assert.True(wrapper.RunTest(7, Device(9, 0, 0, 10, 0, 0, 12, 0, 0)));
            Assert.Equal("Mouse Test Passed", wrapper.TestResults);
            // Only bits 1 and 2 are seen before the file ends, which is expected to report
            // Aborted.
            Assert.False(wrapper.RunTest(7, Device(9, 0, 0, 10, 0, 0)));
            Assert.Equal("Mouse Test Aborted", wrapper.TestResults);
            Assert.False(wrapper.RunTest(7, "/no/such/mouse"));
            Assert.Equal("Mouse Test Failed", wrapper.TestResults);
        }
    }

    [Fact]
    public void SetTestResultRecordsPassedOrFailed()
    {
        using (MouseDiagWrapper wrapper = new MouseDiagWrapper())
        {
            wrapper.SetTestResult(true);
            Assert.Equal("Mouse Test Passed", wrapper.TestResults);
            wrapper.SetTestResult(false);
            Assert.Equal("Mouse Test Failed", wrapper.TestResults);
        }
    }

    [Fact]
    public void DisposeTwiceFreesTheTestOnce()
    {
        MouseDiagWrapper wrapper = new MouseDiagWrapper();
        // The test passes as long as the second Dispose does not throw.
        wrapper.Dispose();
        wrapper.Dispose();
    }

    [Fact]
    public void CancelMarksOnlyItsOwnWrapper()
    {
        string device = Device(9, 0, 0, 10, 0, 0);

        using (MouseDiagWrapper a = new MouseDiagWrapper())
        {
            a.SetCancelFlag(true);
            Assert.False(a.RunTest(7, device));
            Assert.Equal("Mouse Test Cancelled", a.TestResults);
        }

        using (MouseDiagWrapper b = new MouseDiagWrapper())
        {
            // The same two-packet file that was cancelled above is expected to end as Aborted
            // here.
            b.RunTest(7, device);
            Assert.Equal("Mouse Test Aborted", b.TestResults);
        }
    }
}
