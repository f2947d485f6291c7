/*
 * Runs as a Windows service that takes one WMI snapshot of the local machine and writes it to
 * ServerDetails.txt beside the executable. OnStart empties that file and passes a localhost
 * ConnectionDetails to connectAndDisplay, which starts a thread running ConnectQueryUpdate. That
 * thread connects to root\cimv2 and runs every Query from QueryClass.populateQuery through
 * ExecuteQuery, letting each callback fill one shared SysParameters. It then reads thermal zones
 * from root\WMI. ConnectionSuccessUpdate writes the record under gv_fileMutex and stops the
 * service by its own name; a failed connect writes ErrorString instead. TraceService appends
 * progress and errors to ServerLogDetails.txt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Collections;
using System.Management;
using System.Text;



namespace DalsaZa
{
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// Set to true when ManagementScope.Connect fails. writeToFile(null) puts ErrorString into
        /// the output only while this is true, and OnStart clears it before each run.
        /// </summary>
        public static bool ConnectionErrorStatus = false;
        Form newForm = new Form();
        SysParameters gv_SystemInfo = new SysParameters();

        public static bool refreshFlag = false;

        ConnectionDetails newConnection = new ConnectionDetails();

        public static System.Timers.Timer fileTimer = new System.Timers.Timer();

        public static System.Timers.Timer fileTimerRestart = new System.Timers.Timer();

        public static System.Timers.Timer refreshTimer = new System.Timers.Timer();

        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Unnamed, so it only orders writers inside this process. ConnectionSuccessUpdate holds it
        /// around writeToFile; the connect-failure path in ConnectQueryUpdate calls writeToFile
        /// without it.
        /// </summary>
        public static Mutex gv_fileMutex = new Mutex();

        public static Hashtable gv_domainHash = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

        public static Hashtable gv_nodeHash = new Hashtable(StringComparer.InvariantCultureIgnoreCase);

        public static DateTime gv_referenceTime = new DateTime();

        public static DateTime gv_lastUpdateTime = new DateTime();

        private delegate void ConnectSuccessUpdate(SysParameters sysparaDet);

        IContainer components;

        public Thread ConnectThread;

        /// <summary>
        /// Holds "Error : " plus the connect exception's message. It is set just before
        /// writeToFile(null), so that call writes it as the whole file content.
        /// </summary>
        public static string ErrorString;


        public Service1()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "TalteTra";

        }

        /// <summary>
        /// Prepares both text files and then starts one connection thread. It returns as soon as
        /// that thread is running, so the WMI work does not hold up the start request.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                TraceService("******** Service Start at " + DateTime.Now + " **********");
                string debugPath = Application.StartupPath + "\\" + "ServerLogDetails.txt";
                FileInfo fi = new FileInfo(debugPath);
                // Once the trace log passes 10,000,000 bytes it is deleted, and the next
                // TraceService call recreates it empty.
                if ((fi.Length > 10000000) && (File.Exists(debugPath)))
                    File.Delete(debugPath);
                string filePath = Application.StartupPath + "\\" + "ServerDetails.txt";
                // FileMode.Create truncates ServerDetails.txt, and the builder is empty, so the
                // file holds nothing until this run writes its result or its error.
                FileStream fStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter strmWriter = new StreamWriter(fStream);
                StringBuilder strContent = new StringBuilder();
                strContent.Clear();
                strmWriter.Write(strContent.ToString());
                strmWriter.Close();
            }
            catch (Exception e)
            {
                TraceService("Error Exp == " + e.Message);
            }
            ConnectionErrorStatus = false;
            CallLocalConnection();
        }
        /// <summary>
        /// Uses localhost with an empty domain and empty credentials. ConnectQueryUpdate recognises
        /// the name as local and builds its scope without ConnectionOptions, so these credentials
        /// are never used.
        /// </summary>
        private static void CallLocalConnection()
        {
            ConnectionDetails newConnection = new ConnectionDetails();
            newConnection.serverName = "localhost";
            newConnection.domainName = "";
            newConnection.userName = "";
            newConnection.passWord = "";
            newConnection.refreshStatus = false;
            connectAndDisplay(newConnection);
        }

        protected override void OnStop()
        {


        }

        /// <summary>
        /// Opens with OpenOrCreate and seeks to the end, so each call appends one line. The file is
        /// closed before the call returns.
        /// </summary>
        private static void TraceService(string content)
        {
            string debugPath = Application.StartupPath + "\\" + "ServerLogDetails.txt";
            FileStream fs = new FileStream(debugPath, FileMode.OpenOrCreate, FileAccess.Write);

            StreamWriter w_strm = new StreamWriter(fs);
            w_strm.BaseStream.Seek(0, SeekOrigin.End);
            w_strm.WriteLine(content);
            w_strm.Flush();
            w_strm.Close();
        }

        /// <summary>
        /// Serializes a SysParameters into one line, with each field followed by ":;", and returns
        /// true once it is written. Example with two CPUs and one disk:
        /// name:;domain:;ip:;os:;totalGB:;freeGB:;2:;cpu0:;load0:;cpu1:;load1:;1:;C::;size:;free:;temp:;read:;write:;rx:;tx:;bandwidth:;processes.
        /// Disk names such as "C:" hold a colon, so readers must split on ":;" and not on ":". A
        /// null input returns false.
        /// </summary>
        private static bool writeToFile(SysParameters sysDetValue)
        {
            TraceService("Inside the File Writing Method");
            string filePath = Application.StartupPath + "\\" + "ServerDetails.txt";
            FileStream fStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter strmWriter = new StreamWriter(fStream);
            StringBuilder strContent = new StringBuilder();
            string strWriteContent = "";
            try
            {
                if (sysDetValue != null)
                {
                    strContent.Clear();
                    // Calling ToString on a field that no query callback filled throws
                    // NullReferenceException; the catch below logs it and returns false.
                    strWriteContent = sysDetValue.sysName.ToString() + ":;" + sysDetValue.DomainName.ToString() + ":;" + sysDetValue.ipAddress.ToString() + ":;" + sysDetValue.osName.ToString() + ":;" + sysDetValue.totalMemory.ToString() + ":;" + sysDetValue.freeMemory.ToString() + ":;";
                    strContent.Append(strWriteContent);

                    // Each repeated group starts with its count, so a reader knows how many pairs
                    // follow. The count comes from loadCPU, so nameCPU must be at least as long.
                    strWriteContent = System.Convert.ToString(sysDetValue.detCPU.loadCPU.Length) + ":;";
                    strContent.Append(strWriteContent);
                    for (int dispCount = 0; dispCount < sysDetValue.detCPU.loadCPU.Length; dispCount++)
                    {
                        strWriteContent = sysDetValue.detCPU.nameCPU[dispCount].ToString() + ":;" + sysDetValue.detCPU.loadCPU[dispCount].ToString() + ":;";
                        strContent.Append(strWriteContent);
                    }

                    strWriteContent = System.Convert.ToString(sysDetValue.detDisk.totDiskSpace.Length) + ":;";
                    strContent.Append(strWriteContent);
                    for (int dispCount = 0; dispCount < sysDetValue.detDisk.totDiskSpace.Length; dispCount++)
                    {
                        strWriteContent = sysDetValue.detDisk.nameDisk[dispCount].ToString() + ":;" + sysDetValue.detDisk.totDiskSpace[dispCount].ToString() + ":;" + sysDetValue.detDisk.freeSpace[dispCount].ToString() + ":;";
                        strContent.Append(strWriteContent);
                    }
                    strWriteContent = sysDetValue.cpuTemp.ToString() + ":;";
                    strContent.Append(strWriteContent);
                    strWriteContent = sysDetValue.diskReadVal.ToString() + ":;" + sysDetValue.diskWriteVal.ToString() + ":;";
                    strContent.Append(strWriteContent);
                    strWriteContent = sysDetValue.rxVal.ToString() + ":;" + sysDetValue.txVal.ToString() + ":;" + sysDetValue.netWorkBandwidth.ToString() + ":;" + sysDetValue.numberofProcess.ToString();
                    strContent.Append(strWriteContent);

                    strmWriter.Write(strContent.ToString());
                    strmWriter.Close();
                }
                else
                {
                    if (ConnectionErrorStatus == true)
                    {
                        strContent.Clear();
                        strContent.Append(Service1.ErrorString);
                        strmWriter.Write(strContent.ToString());
                        strmWriter.Close();
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                TraceService("Exception ===" + e.Message);
                try
                {
                    strmWriter.Close();
                }
                catch (Exception) { }
                return false;
            }
            return true;

        }

        /// <summary>
        /// Reads connection targets from serverDetails.sdf, or from AllserverDetails.sdf when
        /// refreshState is true. Each line is server:domain:user:password, and the password is
        /// EncryptedString Base64 text. Base64 contains no colon, so splitting on ':' keeps the
        /// four fields apart. Every line starts its own connection thread. A line with fewer than
        /// three colons throws IndexOutOfRangeException, which is logged and returns false after
        /// the earlier lines have already been dispatched.
        /// </summary>
        private static bool readFromFile(bool refreshState)
        {
            if (refreshState == false)
            {
                string serverTextPath = System.Windows.Forms.Application.StartupPath + "\\" + "serverDetails.sdf";
                try
                {
                    if (File.Exists(serverTextPath))
                    {
                        using (StreamReader sr = new StreamReader(serverTextPath))
                        {
                            String line = "";

                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] fieldText = line.Split(':');

                                ConnectionDetails newConnection = new ConnectionDetails();

                                if (!(String.IsNullOrEmpty(fieldText[0])))
                                    newConnection.serverName = fieldText[0];
                                if (!(String.IsNullOrEmpty(fieldText[1])))
                                    newConnection.domainName = fieldText[1];
                                if (!(String.IsNullOrEmpty(fieldText[2])))
                                    newConnection.userName = fieldText[2];
                                if (!(String.IsNullOrEmpty(fieldText[3])))
                                {
                                    // The passphrase must be the one EncryptString used when the
                                    // file was written, or the password will not decrypt to its
                                    // original text.
                                    string passPhrase = "YOUR_ENCRYPTION_KEY";
                                    newConnection.passWord = EncryptedString.DecryptString(fieldText[3], passPhrase);
                                }
                                newConnection.refreshStatus = refreshState;
                                connectAndDisplay(newConnection);
                            }
                        }
                        return true;
                    }
                    return false;
                }
                catch (Exception exp)
                {
                    TraceService("Read From File Exception == " + exp.Message);
                    return false;
                }
            }
            else
            {
                string serverTextPath = System.Windows.Forms.Application.StartupPath + "\\" + "AllserverDetails.sdf";
                try
                {
                    if (File.Exists(serverTextPath))
                    {
                        using (StreamReader sr = new StreamReader(serverTextPath))
                        {
                            String line = "";

                            while ((line = sr.ReadLine()) != null)
                            {
                                string[] fieldText = line.Split(':');

                                ConnectionDetails newConnection = new ConnectionDetails();

                                if (!(String.IsNullOrEmpty(fieldText[0])))
                                    newConnection.serverName = fieldText[0];
                                if (!(String.IsNullOrEmpty(fieldText[1])))
                                    newConnection.domainName = fieldText[1];
                                if (!(String.IsNullOrEmpty(fieldText[2])))
                                    newConnection.userName = fieldText[2];
                                if (!(String.IsNullOrEmpty(fieldText[3])))
                                {
                                    string passPhrase = "YOUR_ENCRYPTION_KEY";
                                    newConnection.passWord = EncryptedString.DecryptString(fieldText[3], passPhrase);
                                }
                                newConnection.refreshStatus = refreshState;
                                connectAndDisplay(newConnection);
                            }
                        }
                        return true;
                    }
                    return false;
                }
                catch (Exception exp)
                {
                    TraceService("Read From File Exception == " + exp.Message);
                    return false;
                }
            }
        }
        private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {

        }


        private void OnTimedEventRestart(object source, System.Timers.ElapsedEventArgs e)
        {
            if (refreshTimer.Enabled == false)
                refreshTimer.Start();
        }

        private void RefreshServer(object source, System.Timers.ElapsedEventArgs e)
        {
            CallLocalConnection();
        }


        /// <summary>
        /// Starts a new foreground thread for each connection and keeps no reference to it, so a
        /// slow WMI call does not block the caller.
        /// </summary>
        static void connectAndDisplay(ConnectionDetails conDetails)
        {

            System.Threading.Thread newThread = new Thread(() => ConnectQueryUpdate(conDetails));
            newThread.Start();
        }

        /// <summary>
        /// Builds a SysParameters for one target. If the connect fails, it writes the error text
        /// and returns without stopping the service. If the connect succeeds, the queries and the
        /// temperature read follow and the work ends in ConnectionSuccessUpdate; a failure in those
        /// steps only leaves fields unset.
        /// </summary>
        public static void ConnectQueryUpdate(ConnectionDetails conDetails)
        {

            TraceService("Inside the Connection Method");
            SysParameters newParameter = new SysParameters();
            ConnectionOptions newOptions = new ConnectionOptions();
            newOptions.Username = conDetails.userName;
            newOptions.Password = conDetails.passWord;
            newOptions.Authentication = AuthenticationLevel.PacketPrivacy;
            newOptions.Impersonation = ImpersonationLevel.Impersonate;
            newParameter.refreshFlag = false;

            // With a domain, Authority selects NTLM for that domain, for example
            // "ntlmdomain:CORP"; without one, the default authority applies.
            if (!String.IsNullOrEmpty(conDetails.domainName))
                newOptions.Authority = "ntlmdomain:" + conDetails.domainName;
            else
                newOptions.Authority = null;
            ManagementScope objScope = new ManagementScope();
            if (string.Compare(conDetails.serverName, "localhost", true) == 0 || string.Compare(conDetails.serverName, SystemInformation.ComputerName, true) == 0 || string.Compare(conDetails.serverName, "127.0.0.1", true) == 0 || string.Compare(conDetails.serverName, GetIP(SystemInformation.ComputerName, conDetails.serverName), true) == 0)
                objScope = new ManagementScope(@"\root\cimv2");
            else
                objScope = new ManagementScope(@"\\" + conDetails.serverName + @"\root\cimv2", newOptions);

            try
            {
                // On failure, the error text becomes the whole of ServerDetails.txt. The thread
                // then ends without calling ConnectionSuccessUpdate, so the service keeps running.
                objScope.Connect();
            }
            catch (Exception exp)
            {
                ConnectionErrorStatus = true;
                ErrorString = "Error : " + exp.Message;
                writeToFile(null);
                return;
            }

            QueryClass newClass = new QueryClass();
            IList queryList = newClass.populateQuery();
            ArrayList retVal = new ArrayList();
            TraceService("Inside the Query Method");
            // Each query is guarded on its own, so one failing class is logged and the rest still
            // run. ExecuteQuery already turns WMI errors into "NA" rows, so what is caught here
            // comes from the callbacks.
            foreach (Query q in queryList)
            {
                try
                {
                    retVal = ExecuteQuery(objScope, q.queryStr, q.searchObj);
                    q.postDetails(retVal, newParameter);
                }
                catch (Exception exp)
                {
                    TraceService("Query Exception == " + exp.Message);
                }

            }
            // ///////////=========CPU Temperature===============
            if (string.Compare(conDetails.serverName, "localhost", true) == 0 || string.Compare(conDetails.serverName, SystemInformation.ComputerName, true) == 0 || string.Compare(conDetails.serverName, "127.0.0.1", true) == 0 || string.Compare(conDetails.serverName, GetIP(SystemInformation.ComputerName, conDetails.serverName), true) == 0)
                objScope = new ManagementScope(@"\root\WMI");
            else
                objScope = new ManagementScope(@"\\" + conDetails.serverName + @"\root\WMI", newOptions);
            // Temperature is optional. cpuTemp starts as "NA", and any failure, such as a missing
            // thermal class or no access to root\WMI, is swallowed so the snapshot is still
            // written.
            try
            {
                newParameter.cpuTemp = "NA";
                objScope.Connect();
                ObjectQuery objectQuery = new ObjectQuery("Select * from MSAcpi_ThermalZoneTemperature");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(objScope, objectQuery))
                using (ManagementObjectCollection moc = searcher.Get())
                {
                    foreach (ManagementObject mo in moc)
                    {
                        int result = Convert.ToInt32(mo["CurrentTemperature"].ToString());

                        // CurrentTemperature is in tenths of a kelvin, so subtracting 2732 and
                        // dividing by 10 gives Celsius: a reading of 3032 becomes (3032 - 2732) /
                        // 10 = 30.0. Only positive results are kept, and with several zones the
                        // last positive one wins.
                        double celsiusTemperature = (result - 2732) / 10.00;

                        if (celsiusTemperature > 0)
                            newParameter.cpuTemp = Convert.ToString(celsiusTemperature);

                    }
                }
            }
            catch (Exception) { }
            // //////////=========End of CPU Temperature===============
            newParameter.ipAddress = GetIP(newParameter.siteName, conDetails.serverName);
            // Reached after any successful connect, whatever the queries returned. ipAddress, set
            // just above, can be "FAILURE:" plus a socket error code.
            ConnectionSuccessUpdate(newParameter);

        }

        /// <summary>
        /// Writes the snapshot while holding gv_fileMutex, then stops this service by name, so a
        /// successful run leaves one record and shuts down. The stop request is sent even when
        /// writeToFile returned false.
        /// </summary>
        public static void ConnectionSuccessUpdate(SysParameters sysPara)
        {


            try
            {
                gv_fileMutex.WaitOne();
                try
                {
                    writeToFile(sysPara);
                }
                finally
                {
                    gv_fileMutex.ReleaseMutex();
                }
                ServiceController controller = new ServiceController("TalteTra");
                // Stop sends the request without waiting for the stopped state. An
                // InvalidOperationException, for a wrong name or missing rights, lands in the
                // catch below.
                controller.Stop();

                TraceService("******** Succesfully completed **********");
            }
            catch (Exception exp)
            {
                TraceService("Exception While Writing ===" + exp.Message);
            }
        }

        private static string GetIP(string sysName, string connectionSysName)
        {
            string ipAddress = null;
            try
            {

                System.Net.IPHostEntry remoteHost = System.Net.Dns.GetHostEntry(sysName);
                foreach (var hostAddress in remoteHost.AddressList)
                {

                    if (hostAddress.AddressFamily.ToString().Equals("InterNetwork"))
                    {
                        ipAddress = hostAddress.ToString();
                        if (connectionSysName.Equals(ipAddress))
                            return ipAddress;
                    }


                }

                return ipAddress;

            }
            catch (System.Net.Sockets.SocketException e)
            {

                string strErrContent = "FAILURE:";
                strErrContent += e.ErrorCode.ToString();
                return strErrContent;
            }
        }
        /// <summary>
        /// Runs one WQL query and returns one string[] per object, where element i holds the
        /// property named searchObj[i], so callers read columns by position. A property whose value
        /// is null becomes "0". Any other error during enumeration appends an all-"NA" row after
        /// the rows already collected. An earlier failure returns only that row. Every row has
        /// searchObj.Length entries.
        /// </summary>
        public static ArrayList ExecuteQuery(ManagementScope scope, string queryStr, string[] searchObj)
        {
            ArrayList result = new ArrayList();
            try
            {
                ObjectQuery query = new ObjectQuery(queryStr);
                using (ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection objCollection = objSearcher.Get())
                {
                    try
                    {
                        foreach (ManagementObject m in objCollection)
                        {
                            string[] svAtr = new string[searchObj.Length];
                            int i = 0;
                            foreach (string str in searchObj)
                            {
                                try
                                {
                                    svAtr[i] = m[str].ToString();
                                }
                                catch (System.NullReferenceException)
                                {
                                    svAtr[i] = "0";
                                }
                                i++;
                            }
                            result.Add(svAtr);
                        }
                        return result;
                    }
                    // End try
                    catch (Exception)
                    {
                        string[] svAtr = new string[searchObj.Length];
                        for (int i = 0; i < searchObj.Length; i++)
                            svAtr[i] = "NA";
                        result.Add(svAtr);
                        return result; // FAILURE;
                    }
                    // End Catch
                }
            }
            catch (Exception)
            {

                string[] svAtr = new string[searchObj.Length];
                for (int i = 0; i < searchObj.Length; i++)
                    svAtr[i] = "NA";
                result.Add(svAtr);
                return result; // FAILURE;
            }
        }

    }
}
//===
public class ProcessorDetails
{
    public string[] nameCPU;
    public string[] deviceIDCPU;
    public string[] loadCPU;
}

public class DiskDetails
{
    public string[] nameDisk;
    public string[] totDiskSpace;
    public string[] freeSpace;
    public DiskDetails()
    {

    }
}

/// <summary>
/// Snapshot filled field by field by the QueryClass callbacks and ConnectQueryUpdate, then turned
/// into one text record by writeToFile. A field that writeToFile reads and that stays null makes
/// the write fail.
/// </summary>
public class SysParameters
{
    public String sysName;
    public String ipAddress;
    public String os;
    public String DomainName;
    public String processorName;
    public String model;
    public double totMem;
    public double freemem;
    public String rxVal;
    public String txVal;
    public String diskType;
    public String diskReadVal;
    public String diskWriteVal;
    public int refreshstatus;
    public double txUtil;
    public double rxUtil;
    public double netWorkBandwidth;
    public String totalMemory;
    public String freeMemory;
    public String totalVirtualMemory;
    public String freeVirtualMemory;
    public String numberofProcess;
    public String siteName;
    public String osName;
    public String osVersion;
    public String cpuTemp;
    public bool refreshFlag;

    public ProcessorDetails detCPU = new ProcessorDetails();
    public DiskDetails detDisk = new DiskDetails();
    public SysParameters()
    {

    }

}

public class ConnectionDetails
{
    public string domainName;
    public string serverName;
    public string userName;
    public string passWord;
    public int newNodeFlag;
    public int eventSource;
    public int checkBoxStatus;
    public int connectStatus;
    public bool refreshStatus;
    public ConnectionDetails()
    {
    }

}
