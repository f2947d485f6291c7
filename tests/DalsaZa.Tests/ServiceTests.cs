/*
 * Runs the service against this machine and against a host that cannot be reached, then reads
 * ServerDetails.txt under the service's file mutex to check what each job wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalsaZa;
using Xunit;

// Both jobs write ServerDetails.txt beside the program: one class, so they never run at once.
public class ServiceTests
{
    /// <summary>
    /// Subclassing makes the protected OnStart callable from the test.
    /// </summary>
    class StartedService : Service1
    {
        public void Start()
        {
            OnStart(new string[0]);
        }
    }

    static string ServerDetails()
    {
        // Holding the service's own mutex keeps the read from landing in the middle of a write.
        Service1.gv_fileMutex.WaitOne();
        try
        {
            return File.ReadAllText(Path.Combine(Application.StartupPath, "ServerDetails.txt"));
        }
        finally
        {
            Service1.gv_fileMutex.ReleaseMutex();
        }
    }

    [Fact]
    public void StartWritesThisMachinesDetails()
    {
        new StartedService().Start();
        string line = "";
        // Polls every 100 ms, up to 300 times (about 30 seconds), until the file has content.
        for (int wait = 0; wait < 300 && line.Length == 0; wait++)
        {
            Thread.Sleep(100);
            line = ServerDetails();
        }

        string[] fields = line.Split(new[] { ":;" }, StringSplitOptions.None);
        double memTotalKB = double.Parse(File.ReadAllLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
        int cpus = int.Parse(fields[6]);
        // The disk count follows the CPU count and two fields per CPU: with 2 CPUs it is at index
        // 7 + 4 = 11.
        int disks = int.Parse(fields[7 + 2 * cpus]);
        Assert.Equal(Environment.MachineName, fields[0]);
        // Total memory is reported in gigabytes: MemTotal in KB divided by 1048576.
        Assert.Equal(Convert.ToString(memTotalKB / 1048576.00), fields[4]);
        // 15 fixed fields plus 2 per CPU plus 3 per disk; for example, 1 CPU and 1 disk give 20.
        Assert.Equal(15 + 2 * cpus + 3 * disks, fields.Length);
    }

    [Fact]
    public void UnreachableServerWritesTheError()
    {
        // The host is not this machine, so Connect throws the RPC COMException, and the service
        // writes "Error : " followed by its message.
        Service1.ConnectQueryUpdate(new ConnectionDetails { serverName = "nohost.invalid", domainName = "", userName = "", passWord = "" });

        Assert.Equal("Error : The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", ServerDetails());
    }
}
