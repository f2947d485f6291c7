/*
 * Feeds hand-made result rows to QueryClass's Post methods and checks how each one fills
 * SysParameters: trimming, kilobyte-to-gigabyte conversion, one entry per row, or only the first
 * row.
 */
using System.Collections;
using Xunit;

public class QueryClassTests
{
    /// <summary>
    /// Each string array becomes one element of the ArrayList, standing for one query row whose
    /// columns are in the order the Post method reads them.
    /// </summary>
    static ArrayList Rows(params string[][] rows)
    {
        return new ArrayList(rows);
    }

    [Fact]
    public void OsDetailsTurnKilobytesIntoGigabytesAndKeepNA()
    {
        SysParameters sysInfo = new SysParameters();

        // Columns are name, OS, free, total, free virtual and total virtual memory in KB, then the
        // process count; 1048576 KB / 1048576 gives "1", and "NA" passes through unconverted.
        new QueryClass().PostOSDetails(Rows(new[] { " HOST ", " Some OS ", "1048576", "NA", "2097152", "3145728", "42" }), sysInfo);

        Assert.Equal("HOST", sysInfo.siteName);
        Assert.Equal("Some OS", sysInfo.osName);
        Assert.Equal("1", sysInfo.freeMemory);
        Assert.Equal("NA", sysInfo.totalMemory);
        Assert.Equal("2", sysInfo.freeVirtualMemory);
        Assert.Equal("3", sysInfo.totalVirtualMemory);
        Assert.Equal("42", sysInfo.numberofProcess);
    }

    [Fact]
    public void ProcessorsAndDisksKeepOneEntryPerRow()
    {
        SysParameters sysInfo = new SysParameters();
        QueryClass query = new QueryClass();

        // The first row's name also goes into processorName, while every row adds to the per-CPU
        // arrays.
        query.PostProcessorDetails(Rows(new[] { "cpu a", "CPU0", "10" }, new[] { "cpu b", "CPU1", "20" }), sysInfo);
        query.PostDiskDetails(Rows(new[] { "C:", "100", "40" }, new[] { "D:", "200", "50" }), sysInfo);

        Assert.Equal("cpu a", sysInfo.processorName);
        Assert.Equal(new[] { "cpu a", "cpu b" }, sysInfo.detCPU.nameCPU);
        Assert.Equal(new[] { "10", "20" }, sysInfo.detCPU.loadCPU);
        Assert.Equal(new[] { "C:", "D:" }, sysInfo.detDisk.nameDisk);
        Assert.Equal(new[] { "100", "200" }, sysInfo.detDisk.totDiskSpace);
        Assert.Equal(new[] { "40", "50" }, sysInfo.detDisk.freeSpace);
    }

    [Fact]
    public void TrafficTakesTheFirstRowOnly()
    {
        SysParameters sysInfo = new SysParameters();

        // The second row is ignored; the third column becomes a double, so "1000" gives 1000.0.
        new QueryClass().PostTrafficDetails(Rows(new[] { "5", "6", "1000" }, new[] { "7", "8", "2000" }), sysInfo);

        Assert.Equal("5", sysInfo.rxVal);
        Assert.Equal("6", sysInfo.txVal);
        Assert.Equal(1000.0, sysInfo.netWorkBandwidth);
    }
}
