/*
 * Defines the WMI queries for a snapshot and the callbacks that turn their rows into SysParameters
 * fields. populateQuery pairs each WQL statement with the property names to read and a FUNC
 * callback. ConnectQueryUpdate runs each one through ExecuteQuery and hands the resulting rows to
 * the callback. Each callback switches on a column's position, so its cases must follow the order
 * of the property array given for that query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Management;



 /// <summary>
 /// Callback that copies query rows into a SysParameters. ConnectQueryUpdate ignores the returned
 /// int, and every callback here returns 1.
 /// </summary>
 public delegate int FUNC( System.Collections.IList lst,SysParameters sysInfo );
 

   /// <summary>
   /// Pairs a WQL statement with the properties to read and the callback that receives
   /// ExecuteQuery's rows, whose columns come in searchObj order.
   /// </summary>
   public class Query
   {
        public string queryStr;
        public string[] searchObj;
        public FUNC postDetails;

      public  Query( string str, string[] searchObj,FUNC fn)
        {
            this.queryStr = str;
            this.searchObj = searchObj;
            this.postDetails = fn;
        }

    } 



    public class QueryClass
    {
        private IList queryList;

        /// <summary>
        /// Builds a fresh list of six queries on every call. Each callback writes its own
        /// SysParameters fields, so no query depends on the results of an earlier one.
        /// </summary>
        public IList populateQuery()
        {
            queryList = new ArrayList();
            Query newQuery;
            // 'For OS
            string[] searchObj;
            FUNC CallbackFunct = new FUNC(PostOSDetails);
            // This order fixes the cases in PostOSDetails: 0 CSName to siteName, 1 Caption to
            // osName, 2 to 5 the memory values, 6 NumberOfProcesses. Reordering one side without
            // the other swaps fields.
            searchObj = new string[] { "CSName", "Caption", "FreePhysicalMemory", "TotalVisibleMemorySize", "FreeVirtualMemory", "TotalVirtualMemorySize", "NumberOfProcesses" };
            newQuery = new Query("SELECT * FROM Win32_OperatingSystem", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            //'For SysName and Domain
            CallbackFunct = new FUNC(PostSystemDetails);
            searchObj = new string[] { "Name", "Domain" };
            newQuery = new Query("SELECT * FROM Win32_ComputerSystem", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            //'For Processor
            CallbackFunct = new FUNC(PostProcessorDetails);
            searchObj = new string[] { "Name", "DeviceID", "LoadPercentage" };
            newQuery = new Query("SELECT * FROM Win32_Processor", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            //'For Hard disk
            searchObj = new string[] { "Name", "Size", "FreeSpace" };
            CallbackFunct = new FUNC(PostDiskDetails);
            // DriveType=3 keeps only local fixed disks, leaving out removable, network and optical
            // drives.
            newQuery = new Query("Select * from Win32_LogicalDisk where DriveType=3", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            //'For TRAFFIC PERF data
            searchObj = new string[] { "BytesReceivedPerSec", "BytesSentPerSec", "CurrentBandwidth" };
            CallbackFunct = new FUNC(PostTrafficDetails);
            // Returns one row per network interface; PostTrafficDetails reads only the first.
            newQuery = new Query("Select * from Win32_PerfFormattedData_Tcpip_NetworkInterface", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            //'For Disk Perf data
            searchObj = new string[] { "DiskReadBytesPersec", "DiskWriteBytesPersec" };
            CallbackFunct = new FUNC(PostDiskTrafficDetails);
            // The '_Total' instance sums all logical disks, so one row comes back.
            newQuery = new Query("Select * from Win32_PerfFormattedData_PerfDisk_LogicalDisk Where Name='_Total'", searchObj, CallbackFunct);
            queryList.Add(newQuery);

            return queryList;
        }

        public int PostOSDetails(IList result, SysParameters sysInfo)// 'For OS GETS CSNAME OS NAME,MEMORY
        {
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            sysInfo.siteName = val[i].Trim();
                            break;//  ''this will Get the SiteName
                        case 1:
                            {
                                sysInfo.osName = val[i].Trim();
                                break;
                            }
                        case 2:
                            {
                                // A property that was null arrives as "0", passes this test and
                                // converts to 0.
                                if (string.Compare(val[i], "NA", true) != 0)
                                {
                                    double freemem = Convert.ToDouble(val[i]) / 1048576.00;
                                    sysInfo.freeMemory = Convert.ToString(freemem);
                                }
                                else
                                    sysInfo.freeMemory = "NA";
                                //this is the Free Memory	
                                break;
                            }
                        case 3:
                            {
                                if (string.Compare(val[i], "NA", true) != 0)
                                {
                                    double totmem = Convert.ToDouble(val[i]) / 1048576.00;
                                    sysInfo.totalMemory = Convert.ToString(totmem);
                                }
                                else
                                    sysInfo.totalMemory = "NA";
                                break;
                            }
                        case 4:
                            {
                                if (string.Compare(val[i], "NA", true) != 0)
                                {
                                    double freemem = Convert.ToDouble(val[i]) / 1048576.00;
                                    sysInfo.freeVirtualMemory = Convert.ToString(freemem);
                                }
                                else
                                    sysInfo.freeVirtualMemory = "NA";
                                //this is the Free Virtual Memory	
                                break;
                            }
                        case 5:
                            {
                                if (string.Compare(val[i], "NA", true) != 0)
                                {
                                    double totmem = Convert.ToDouble(val[i]) / 1048576.00;
                                    sysInfo.totalVirtualMemory = Convert.ToString(totmem);
                                }
                                else
                                    sysInfo.totalVirtualMemory = "NA";
                                break;
                            }
                        case 6:
                            {
                                // The process count is stored as WMI returned it, with no "NA"
                                // check.
                                sysInfo.numberofProcess = val[i].ToString();
                                break;
                            }
                    }
                }
            }
            return 1;
        }
        // ' This fills the SysParameters fields values with the Host name and Domain Name
        public int PostSystemDetails(IList result, SysParameters sysInfo)
        {
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            sysInfo.sysName = val[i].Trim();
                            break;// ''this will Get the System Name
                        case 1:
                            {
                                sysInfo.DomainName = val[i].Trim();
                                break;
                            }
                    }//End Of Switch Statement
                }
            }
            return 1;
        }
        /// <summary>
        /// Appends one line to the same ServerLogDetails.txt that Service1.TraceService writes,
        /// opening and closing the file on each call.
        /// </summary>
        private void TraceService(string content)
        {
            string debugPath = Application.StartupPath + "\\" + "ServerLogDetails.txt";
            FileStream fs = new FileStream(debugPath, FileMode.OpenOrCreate, FileAccess.Write);

            StreamWriter w_strm = new StreamWriter(fs);
            w_strm.BaseStream.Seek(0, SeekOrigin.End);
            w_strm.WriteLine(content);
            w_strm.Flush();
            w_strm.Close();
        }
        // 'For CPU Performance
        public int PostProcessorDetails(IList result, SysParameters sysInfo)
        {
            ProcessorDetails cpuDet = new ProcessorDetails();
            string[] nameCPU = new string[result.Count];
            String[] devIDCPU = new string[result.Count];
            String[] loadCpu = new string[result.Count];
            int count = 0;
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                nameCPU[count] = val[i].Trim();
                                break;
                            }
                        case 1:
                            {
                                devIDCPU[count] = val[i].Trim();
                                break;
                            }
                        case 2:
                            {
                                try
                                {
                                    loadCpu[count] = val[i].Trim();
                                }
                                catch (FormatException)
                                {
                                    loadCpu[count] = "NA";
                                }
                                break;
                            }
                    }
                }
                count++;
            }
            sysInfo.processorName = nameCPU[0];
            cpuDet.nameCPU = nameCPU;
            cpuDet.deviceIDCPU = devIDCPU;
            cpuDet.loadCPU = loadCpu;
            sysInfo.detCPU = cpuDet;
            return 1;
        }


        // ''For Physical Disk Details
        public int PostDiskDetails(IList result, SysParameters sysInfo)
        {
            DiskDetails diskDet = new DiskDetails();
            string[] diskName = new string[result.Count];
            string[] diskFreeSpace = new string[result.Count];
            string[] totDiskSpace = new string[result.Count];
            int count = 0;
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                diskName[count] = val[i].Trim();
                                break;
                            }
                        case 1:
                            {
                                totDiskSpace[count] = val[i].Trim();
                                break;
                            }
                        case 2:
                            {
                                diskFreeSpace[count] = val[i].Trim();
                                break;
                            }
                    }
                }
                count++;
            }
            diskDet.nameDisk = diskName;
            diskDet.totDiskSpace = totDiskSpace;
            diskDet.freeSpace = diskFreeSpace;
            sysInfo.detDisk = diskDet;
            return 1;
        }//End of Physical Disk details method

        // ''For Traffic Details
        public int PostTrafficDetails(IList result, SysParameters sysInfo)
        {
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                sysInfo.rxVal = val[i];
                                break;
                            }
                        case 1:
                            {
                                sysInfo.txVal = val[i];
                                break;
                            }
                        case 2:
                            {
                                sysInfo.netWorkBandwidth = Convert.ToDouble(val[i]);
                                break;
                            }

                    }
                }
                return 1;
            }
            return 1;
        }

        // ''For Disk Read/Write Traffic Details
        public int PostDiskTrafficDetails(IList result, SysParameters sysInfo)
        {
            foreach (string[] val in result)
            {
                for (int i = 0; i < val.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                sysInfo.diskReadVal = val[i];
                                break;
                            }
                        case 1:
                            {
                                sysInfo.diskWriteVal = val[i];
                                break;
                            }
                    }
                }
            }
            return 1;
        }
        //End of Disk Read/Write Traffic Details
    }
