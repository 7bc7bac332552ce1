using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace garvafen.ViewModel
{
    class CommandlineListener
    {
        #region Variable Definition
        static readonly Mutex OutputMsgMutex = new Mutex();
        static CommandlineDebugger Debugger = new CommandlineDebugger();
        private readonly string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";
        private string m_strActionStateFile = ".state";
        private string m_strActionErrorFile = ".error";
        private string m_strActionFinishFile = ".finish";
        private string m_strAllFinishFile = "all.finish";
        private string m_strAllErrorFile = "all.error";
        private string m_strAllOverFile = "all.over";

        private Thread m_pExecuteThread = null;
        private Thread m_pFileListener = null;
        //for Command List
        private Mutex mutex;
        ReaderWriterLock StateMutex;
        ReaderWriterLock FileListenerMutex;

        private bool m_bRunning = false;
        private bool m_bListening = false;
        private bool m_bStartMonitor = false;
        private bool m_bGlobal = false;
        private bool m_bIsStateCmd = false;
        private bool m_bFirstTimeInit = false;
        private string m_strFilePath = "";
        private List<string> m_strFileCheckList;
        private Queue<Tuple<string, string, string[]>> m_CommandList { get; set; }
        #endregion
        public delegate bool ParseCommandLineDelegate(string[] strParams, bool bPreview = false);
        public ParseCommandLineDelegate PCLD = null;
        public CommandlineListener()
        {
            mutex = new Mutex();
            StateMutex = new ReaderWriterLock();
            FileListenerMutex = new ReaderWriterLock();
            m_CommandList = new Queue<Tuple<string, string, string[]>>();
            m_strFileCheckList = new List<string>();
        }

        ~CommandlineListener()
        {
            m_bRunning = false;
            m_bListening = false;

            if (m_pExecuteThread != null) m_pExecuteThread.Join();

            if (m_pFileListener != null) m_pFileListener.Join();
        }

        #region Thread and Process

        private void InitThreadObject()
        {
            m_pExecuteThread = new Thread(new ThreadStart(ExecuteThread));
            m_pFileListener = new Thread(new ThreadStart(OutputListener));
            m_pExecuteThread.Start();
            m_pFileListener.Start();
        }

        #endregion

        #region Files

        private void GetOutputFilePath(ref string strFilePath, string strIP, string strExtends)
        {
            strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";
            strFilePath += strIP + strExtends;

            OutputMessage("[GetOutputFilePath] Start");

            try
            {
                if (File.Exists(strFilePath))
                {
                    File.Delete(strFilePath);
                    OutputMessage("[GetOutputFilePath] Deleted: " + strFilePath);
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[GetOutputFilePath] Exception Err: " + ex.Message);
            }

            OutputMessage("[GetOutputFilePath] End");
        }

        private void GetOutputFilePath(ref string strFilePath, string ListeningFile)
        {
            strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\BeamOp\\logs\\";
            strFilePath += ListeningFile;

            OutputMessage("[GetOutputFilePath] Start");

            try
            {
                if (File.Exists(strFilePath))
                {
                    File.Delete(strFilePath);
                    OutputMessage("[GetOutputFilePath] Deleted: " + strFilePath);
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[GetOutputFilePath] Exception Err: " + ex.Message);
            }

            OutputMessage("[GetOutputFilePath] End");
        }

        private void DeleteCmdLineLog(string strIP)
        {
            string strStateFile = appDataFolder + strIP + m_strActionStateFile;
            string strErrorFile = appDataFolder + strIP + m_strActionErrorFile;
            string strFinishFile = appDataFolder + strIP + m_strActionFinishFile;

            OutputMessage("[DeleteCmdLineLog] Start");

            try
            {
                if (File.Exists(strStateFile))
                {
                    File.Delete(strStateFile);
                    OutputMessage("[DeleteCmdLineLog] Deleted: " + strStateFile);
                }

                if (File.Exists(strErrorFile))
                {
                    File.Delete(strErrorFile);
                    OutputMessage("[DeleteCmdLineLog] Deleted: " + strErrorFile);
                }

                if (File.Exists(strFinishFile))
                {
                    File.Delete(strFinishFile);
                    OutputMessage("[DeleteCmdLineLog] Deleted: " + strFinishFile);
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[DeleteCmdLineLog] Exception Err:" + ex.Message);
            }

            OutputMessage("[DeleteCmdLineLog] End");
        }

        private void CompensationCmdLineErrLog(string strIP, int err = -6)
        {
            //format {0}, {1}
            string strState = "State: IP={0}, ERROR={1}";

            string strMsg = String.Format(strState, strIP, err);
            string strFilePath = appDataFolder + strIP + m_strActionErrorFile;

            OutputMessage("[CompensationErrFile] Start: " + strFilePath);

            StreamWriter sw = null;
            try
            {
                using (sw = new StreamWriter(strFilePath, false))
                {
                    sw.WriteLine(strMsg);
                    OutputMessage("[CompensationErrFile] Write: " + strMsg);
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[CompensationErrFile] Exception Err:" + ex.Message);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    OutputMessage("[CompensationErrFile] Close: " + strFilePath);
                }
            }

            Thread.Sleep(200);

            CompensationCmdLineFinishLog(strIP);
        }

        private void CompensationCmdLineFinishLog(string strIP)
        {
            string strFilePath = appDataFolder + strIP + m_strActionFinishFile;

            OutputMessage("[CompensationFinishFile] Start: " + strFilePath);

            StreamWriter sw = null;
            try
            {
                using (sw = new StreamWriter(strFilePath, false))
                {
                    sw.WriteLine(string.Empty);
                    OutputMessage("[CompensationFinishFile] Write");
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[CompensationFinishFile] Exception Err:" + ex.Message);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    OutputMessage("[CompensationFinishFile] Close: " + strFilePath);
                }
            }
        }

        private void DeleteAllLog()
        {
            string strErrorFile = appDataFolder + m_strAllErrorFile;
            string strFinishFile = appDataFolder + m_strAllFinishFile;
            string strOverFile = appDataFolder + m_strAllOverFile;

            OutputMessage("[DeleteAllLog] Start");

            try
            {
                if (File.Exists(strErrorFile))
                {
                    File.Delete(strErrorFile);
                    OutputMessage("[DeleteAllLog] Deleted: " + strErrorFile);
                }

                if (File.Exists(strFinishFile))
                {
                    File.Delete(strFinishFile);
                    OutputMessage("[DeleteAllLog] Deleted: " + strFinishFile);

                }

                if (File.Exists(strOverFile))
                {
                    File.Delete(strOverFile);
                    OutputMessage("[DeleteAllLog] Deleted: " + strOverFile);
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[DeleteAllLog] Exception Err:" + ex.Message);
            }

            OutputMessage("[DeleteAllLog] End");
        }

        private void CompensationAllErrLog()
        {
            string strFilePath = appDataFolder + m_strAllErrorFile;

            OutputMessage("[CompensationAllErrLog] Start: " + strFilePath);

            StreamWriter sw = null;
            try
            {
                using (sw = new StreamWriter(strFilePath, false))
                {
                    sw.WriteLine(string.Empty);
                    OutputMessage("[CompensationAllErrLog] Write");
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[CompensationAllErrLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    OutputMessage("[CompensationAllErrLog] Close: " + strFilePath);
                }
            }

            Thread.Sleep(200);

            CompensationAllOverLog();
        }

        private void CompensationAllOverLog()
        {
            string strFilePath = appDataFolder + m_strAllOverFile;

            OutputMessage("[CompensationAllOverLog] Start: " + strFilePath);

            StreamWriter sw = null;
            try
            {
                using (sw = new StreamWriter(strFilePath, false))
                {
                    sw.WriteLine(string.Empty);
                    OutputMessage("[CompensationAllOverLog] Write");
                }
            }
            catch (Exception ex)
            {
                OutputMessage("[CompensationAllOverLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                    OutputMessage("[CompensationAllOverLog] Close: " + strFilePath);
                }
            }
        }


        #endregion


        #region IPC4Cmdline Debuuger
        public static void OutputMessage(string strMsg)
        {
            try
            {
                OutputMsgMutex.WaitOne();
                Debugger.Output(strMsg);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[OutputMessages] Exception Err: " + ex.Message);
            }
            finally
            {
                OutputMsgMutex.ReleaseMutex();
            }
        }
        #endregion


        #region Threading
        private void ExecuteThread()
        {
            m_bRunning = true;

            while (m_bRunning)
            {
                if (GetCommandCounter() > 0)
                {
                    OutputMessage("******************** Loop Start ********************");
                    #region Started
                    int localperiodic = 25;
                    string strIP = "";
                    string strCmd = "";
                    string strOutputFilePath = "";
                    bool bIsGlobal = false;
                    string[] resultlist = new string[10];
                    Tuple<string, string, string[]> DataPackage = new Tuple<string, string, string[]>(strCmd, strIP, resultlist);

                    m_strFileCheckList.Clear(); //clear the value watcher list
                    #endregion
                    #region GetCommand and Ouput your current Item1/Cmd, Item2/IP

                    try
                    {
                        if (DataPackage != null)
                        {
                            GetCommand(ref DataPackage);
                        }
                    }
                    catch (Exception ex)
                    {
                        string strMsg = string.Format("[ExecuteThread] Exception Err:{0}", ex.ToString());
                        OutputMessage(strMsg);
                    }

                    string strLogEx = string.Empty;

                    if (DataPackage.Item2 == string.Empty)
                    {
                        strLogEx = string.Format("Extract Command: {0} to All", DataPackage.Item1);
                    }
                    else
                    {
                        strLogEx = string.Format("Extract Command: {0} to {1}", DataPackage.Item1, DataPackage.Item2);
                    }

                    OutputMessage(strLogEx);
                    #endregion
                    #region Check Command Type
                    if (DataPackage.Item1 == "-K" || DataPackage.Item1 == "-?")
                    {
                        localperiodic = 0;

                        bIsGlobal = true;
                    }
                    else if (DataPackage.Item1 == "-H" || DataPackage.Item1 == "-G" || DataPackage.Item1 == "-M")
                    {
                        strOutputFilePath = string.Empty;
                        GetOutputFilePath(ref strOutputFilePath, m_strAllFinishFile);
                        m_strFileCheckList.Add(strOutputFilePath);
                        localperiodic = 20;
                        bIsGlobal = true;
                    }
                    else if (DataPackage.Item1 == "-S")
                    {
                        if (DataPackage.Item2 == "")
                        {
                            strOutputFilePath = string.Empty;
                            GetOutputFilePath(ref strOutputFilePath, m_strAllFinishFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 100;
                            bIsGlobal = true;
                        }
                        else
                        {
                            string strStartPath = "";
                            string strStartErrPath = "";
                            GetOutputFilePath(ref strStartPath, DataPackage.Item2, m_strActionStateFile);
                            GetOutputFilePath(ref strStartErrPath, DataPackage.Item2, m_strActionErrorFile);
                            m_strFileCheckList.Add(strStartPath);
                            m_strFileCheckList.Add(strStartErrPath);
                            localperiodic = 50;
                            bIsGlobal = false;
                        }
                    }
                    else if (DataPackage.Item1 == "-F" || DataPackage.Item1 == "-X" || DataPackage.Item1 == "-D")
                    {
                        if (DataPackage.Item2 == "")
                        {
                            strOutputFilePath = string.Empty;
                            GetOutputFilePath(ref strOutputFilePath, m_strAllFinishFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 75;
                            bIsGlobal = true;
                        }
                        else
                        {
                            strOutputFilePath = "";
                            GetOutputFilePath(ref strOutputFilePath, DataPackage.Item2, m_strActionErrorFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 50;
                            bIsGlobal = false;
                        }
                    }
                    else if (DataPackage.Item1 == "-P")
                    {
                        if (DataPackage.Item2 == "")
                        {
                            strOutputFilePath = string.Empty;
                            GetOutputFilePath(ref strOutputFilePath, m_strAllFinishFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 75;
                            bIsGlobal = true;
                        }
                        else
                        {
                            strOutputFilePath = "";
                            GetOutputFilePath(ref strOutputFilePath, DataPackage.Item2, m_strActionErrorFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 50;
                            bIsGlobal = false;
                        }
                    }
                    else if (DataPackage.Item1 == "-A")
                    {
                        if (DataPackage.Item2 == "")
                        {
                            strOutputFilePath = string.Empty;
                            GetOutputFilePath(ref strOutputFilePath, m_strAllFinishFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 75;
                            bIsGlobal = true;
                        }
                        else
                        {
                            strOutputFilePath = "";
                            GetOutputFilePath(ref strOutputFilePath, DataPackage.Item2, m_strActionErrorFile);
                            m_strFileCheckList.Add(strOutputFilePath);
                            localperiodic = 50;
                            bIsGlobal = false;
                        }
                    }
                    else if (DataPackage.Item1 == "-L")
                    {
                        strOutputFilePath = "";
                        GetOutputFilePath(ref strOutputFilePath, DataPackage.Item2, m_strActionErrorFile);
                        m_strFileCheckList.Add(strOutputFilePath);
                        localperiodic = 25;
                        bIsGlobal = false;
                    }
                    #endregion
                    #region
                    if (DataPackage.Item2 == "")
                    {
                        DeleteAllLog();
                    }
                    else
                    {
                        DeleteCmdLineLog(DataPackage.Item2);
                    }
                    #endregion

                    try
                    {
                        if (DataPackage.Item3.Count() > 1)
                        {
                            if (PCLD != null)
                            {
                                Thread myThread = new Thread(delegate () { PCLD(DataPackage.Item3); });
                                myThread.Start();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string strMsg = string.Format("[ExecuteThread] Exception Err:{0}", ex.ToString());
                        OutputMessage(strMsg);
                    }

                    SetTaskState(false, bIsGlobal);//before just sending the command dont block the process

                    //countdown for Task Timeout
                    for (; localperiodic > 0; localperiodic--)
                    {
                        System.Threading.Thread.Sleep(200);

                        if (GetTaskState())
                        {
                            break;
                        }
                        OutputMessage("Waiting...");
                    }
                    SetTaskState(true, false);

                    if (DataPackage.Item1 != "-K" && DataPackage.Item1 != "-?")
                    {
                        if (localperiodic == 0)
                        {
                            if (bIsGlobal)
                            {
                                OutputMessage(DataPackage.Item1 + " to All is Timeout");
                                CompensationAllErrLog();
                            }
                            else
                            {
                                OutputMessage(DataPackage.Item1 + " to " + DataPackage.Item2 + " is Timeout");
                                CompensationCmdLineErrLog(DataPackage.Item2, -6);
                            }

                            OutputMessage("////////////////// Timeout for " + DataPackage.Item1 + " //////////////////");
                        }
                        else
                        {
                            if (bIsGlobal)
                            {
                                OutputMessage(DataPackage.Item1 + " to All is completed");
                            }
                            else
                            {
                                OutputMessage(DataPackage.Item1 + " to " + DataPackage.Item2 + " is completed");
                            }
                        }
                    }

                }
                System.Threading.Thread.Sleep(1500);
            }
        }

        private void OutputListener()
        {
            m_bListening = true;
            while (m_bListening)
            {
                int iCounter = GetFileListenerCounter();
                if (iCounter > 0 && !GetTaskState())
                {
                    foreach (var strPath in m_strFileCheckList.ToArray())
                    {
                        if (File.Exists(strPath))
                        {
                            string strMsg = string.Format("Find... {0}", strPath);
                            OutputMessage(strMsg);
                            ChangeFileListener(strPath);
                        }
                    }

                    if (GetFileListenerCounter() == 0)
                    {
                        SetTaskState(true, false);
                        OutputMessage("Find Out... ");
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
        }
        #endregion

        #region CommandLine
        public void AddCommandEx(string strParam)
        {
            string[] strParams = strParam.Split(',');

            if (strParams.Count() > 1)
            {
                AddCommand(strParams);
            }
        }

        public void AddCommand(string[] strParams)
        {
            //form Time
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
            DateTime dt = DateTime.Now;
            OutputMessage("---------- " + dt.ToString("F", ci) + " ----------");

            string strCmd = "";
            string strIP = "";
            if (ParserCommand(strParams, ref strCmd, ref strIP))
            {
                if (!m_bFirstTimeInit)
                {
                    InitThreadObject();
                    m_bFirstTimeInit = true;
                }

                try
                {
                    mutex.WaitOne();
                    Tuple<string, string, string[]> DataPackage = new Tuple<string, string, string[]>(strCmd, strIP, strParams);

                    OutputMessage(string.Format("Cmd: {0} IP: {1}", strCmd, strIP));
                    m_CommandList.Enqueue(DataPackage);
                }
                catch (System.ApplicationException ex)
                {
                    string strMsg = string.Format("AddCommand: {0}", ex.ToString());
                    OutputMessage(strMsg);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        private bool ParserCommand(string[] strParams, ref string strCmd, ref string strIP)
        {
            string hFlag = strParams.Where(i => i.ToUpper() == "-H").FirstOrDefault();
            if (hFlag != null)
            {
                if (strParams.Count() != 2) //just only one parameters
                {
                    return false;
                }

                strCmd = "-H";
                return true;
            }

            string gFlag = strParams.Where(i => i.ToUpper() == "-G").FirstOrDefault();
            if (gFlag != null)
            {
                if (strParams.Count() != 2)
                {
                    return false;
                }

                strCmd = "-G";
                return true;

            }

            string kFlag = strParams.Where(i => i.ToUpper() == "-K").FirstOrDefault();
            if (kFlag != null)
            {
                if (strParams.Count() != 2)
                {
                    return false;
                }

                strCmd = "-K";
                return true;
            }

            string mFlag = strParams.Where(i => i.ToUpper() == "-M").FirstOrDefault();
            if (mFlag != null)
            {
                if (strParams.Count() != 2)
                {
                    return false;
                }

                strCmd = "-M";
                return true;
            }

            string helpFlag = strParams.Where(i => i.ToUpper() == "-?").FirstOrDefault();
            if (helpFlag != null)
            {
                if (strParams.Count() != 2)
                {
                    return false;
                }

                strCmd = "-?";
                return true;
            }

            int pCount = strParams.Count(i => i.ToUpper() == "-P");
            if (pCount > 1)
            {
                return false;
            }
            else if (pCount == 1)
            {
                strCmd = "-P";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int lCount = strParams.Count(i => i.ToUpper() == "-L");
            if (lCount > 1)
            {
                return false;
            }
            else if (lCount == 1)
            {
                strCmd = "-L";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int dCount = strParams.Count(i => i.ToUpper() == "-D");
            if (dCount > 1)
            {
                return false;
            }
            else if (dCount == 1)
            {
                strCmd = "-D";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int aCount = strParams.Count(i => i.ToUpper() == "-A");
            if (aCount > 1)
            {
                return false;
            }
            else if (aCount == 1)
            {
                strCmd = "-A";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int fCount = strParams.Count(i => i.ToUpper() == "-F");
            if (fCount > 1)
            {
                return false;
            }
            else if (fCount == 1)
            {
                strCmd = "-F";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int xCount = strParams.Count(i => i.ToUpper() == "-X");
            if (xCount > 1)
            {
                return false;
            }
            else if (xCount == 1)
            {
                strCmd = "-X";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            int sCount = strParams.Count(i => i.ToUpper() == "-S");
            if (sCount > 1)
            {
                return false;
            }
            else if (sCount == 1)
            {
                strCmd = "-S";
                ParseIPAddress(strParams, strCmd, ref strIP);
                return true;
            }

            return false; //you cannot find out the commandline
        }

        private void ParseIPAddress(string[] strPatams, string strCmd, ref string strIPAddress)
        {
            int index = -1;
            if (strCmd == "-L") //list
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-L", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-P") //Preview
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-P", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-F") //Full Text
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-F", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-X") //Stop Capture/Present
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-X", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-D") //Breakdown
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-D", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-S") //Start Preview (wivia r+)
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-S", StringComparison.InvariantCultureIgnoreCase));
            }
            else if (strCmd == "-A")
            {
                index = Array.FindIndex(strPatams, t => string.Equals(t, "-A", StringComparison.InvariantCultureIgnoreCase));
            }
            else
            {
                return;
            }

            if (strPatams.Count() == (index + 1)) return;

            strIPAddress = strPatams[index + 1];
            if (!IsValidIP(strIPAddress))
            {
                strIPAddress = getLoginIP(strIPAddress);
            }
        }

        private void GetCommand(ref Tuple<string, string, string[]> DataPackage)
        {
            try
            {
                mutex.WaitOne();
                DataPackage = m_CommandList.Dequeue();
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[GetCommand] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private int GetCommandCounter()
        {
            int iCounter = 0;

            try
            {
                mutex.WaitOne();
                iCounter = m_CommandList.Count();
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[GetCommandCounter] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                mutex.ReleaseMutex();
            }

            return iCounter;
        }

        private void ChangeFileListener(string strPath)
        {
            try
            {
                FileListenerMutex.AcquireWriterLock(100);
                m_strFileCheckList.Remove(strPath);
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[ChangeFileListener] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                FileListenerMutex.ReleaseWriterLock();
            }
        }

        private int GetFileListenerCounter()
        {
            int iCounter = 0;

            try
            {
                FileListenerMutex.AcquireReaderLock(100);
                iCounter = m_strFileCheckList.Count();
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[GetFileListenerCounter] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                FileListenerMutex.ReleaseReaderLock();
            }

            return iCounter;
        }

        private void SetTaskState(bool bState, bool bIsGlobal = false)
        {
            try
            {
                StateMutex.AcquireWriterLock(100);
                m_bStartMonitor = bState;
                m_bGlobal = bIsGlobal;
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[SetTaskState] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                StateMutex.ReleaseWriterLock();
            }
        }

        private bool GetTaskState()
        {
            bool bTaskState = false;
            try
            {
                StateMutex.AcquireReaderLock(100);
                bTaskState = m_bStartMonitor;
            }
            catch (System.ApplicationException ex)
            {
                string strMsg = string.Format("[GetTaskState] Exception Err:{0}", ex.ToString());
                OutputMessage(strMsg);
            }
            finally
            {
                StateMutex.ReleaseReaderLock();
            }

            return bTaskState;
        }

        private string getLoginIP(string host)
        {
            bool bIsIP = IsValidIP(host);
            bool bIsHostname = IsValidHostname(host);
            string tmpIP = string.Empty;
            string hostname = string.Empty;
            if (bIsIP || bIsHostname)
            {
                if (bIsIP)
                {
                    IPAddress ip;
                    if (IPAddress.TryParse(host, out ip))
                    {
                        tmpIP = ip.ToString();
                    }
                    else
                    {
                        tmpIP = string.Empty;
                    }
                }
                else if (bIsHostname)
                {
                    if (host.EndsWith(".local", StringComparison.OrdinalIgnoreCase))
                    {
                        hostname = host;
                    }
                    else
                    {
                        hostname = host + ".local";
                    }

                    try
                    {
                        IPHostEntry entry = Dns.GetHostEntry(hostname);
                        foreach (IPAddress item in entry.AddressList)
                        {
                            if (item.AddressFamily == AddressFamily.InterNetwork)
                            {
                                tmpIP = item.ToString();
                                break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        tmpIP = string.Empty;
                    }
                }
            }

            if (string.IsNullOrEmpty(tmpIP))
            {
                tmpIP = string.Empty;
            }

            return tmpIP;
        }

        private bool IsValidIP(string strHost)
        {
            return Regex.IsMatch(strHost, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        private bool IsValidHostname(string strHost)
        {
            return Regex.IsMatch(strHost, @"^([a-z0-9](?:[a-z0-9-]*[a-z0-9]))", RegexOptions.IgnoreCase);
        }
        #endregion
    }
}
