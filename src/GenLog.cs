/*
 * Persistent logger that writes timestamped lines to a daily file and optionally echoes them to
 * the Unity console. Messages are filtered by a static minimum level. Static Log methods route
 * through the singleton's Write. Before the singleton exists, they keep messages in a static
 * buffer and print them to the console; the next Write flushes that buffer to the file ahead of
 * its own message. Assert writes a stack-traced error and can throw.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using System.Diagnostics;




public class GenLog : MonoBehaviour
{

    static GenLog Singleton = null;
	public static GenLog Instance
	{
		get { return Singleton; }
	}

    void Awake()
    {
        if(Singleton != null)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);
        Singleton = this;

        if (SaveLogToPersistentData)
        {
            // With SaveLogToPersistentData set, LogFile is rewritten once to an absolute path
            // under persistentDataPath before the first stream opens.
            LogFile = Application.persistentDataPath + Path.DirectorySeparatorChar + LogFile;
        }
        OpenNewStream();
    }

    void Start()
    {
        // The inspector level takes effect only from Start. Until then the static default, Debug,
        // lets every level through.
        mDisplayLevel = DisplayLevel;
    }

    void OnDestroy()
    { 
        if (OutputStream != null)
        {
            OutputStream.Close();
            OutputStream = null;
        }
    }

    void Update()
    {
        // Checked every frame: once the date passes the one the stream was opened on, a new file
        // is opened.
        if(DateTime.Now.Date > mStartTime.Date)
        {
            OpenNewStream();
        }
    }

    void OpenNewStream()
    {
        if (OutputStream != null)
        {
            OutputStream.Close();
        }

        mStartTime = DateTime.Now;
        // The name appends year and day of month to LogFile, so "log.txt" with year Y and day D
        // becomes "log.txt_Y_D.txt". The writer appends if that file exists.
        mLogFilePath = LogFile + string.Format("_{0}_{1}.txt",mStartTime.Year,mStartTime.Day);

        OutputStream = new StreamWriter(mLogFilePath, true);
    }

    void Write(string message, LogType pLogType)
    {
        if (AddTimeStamp)
        {
            DateTime time = DateTime.Now;  
            message = string.Format("[{0:d/M/yyyy HH:mm:ss}] {1}", time, message);
        }

		if (OutputStream != null) {
            // Buffered messages were logged before the instance existed. They are written first,
            // without the timestamp added here, so the file keeps call order.
            if(mMsgBuf.Count > 0)
            {
                foreach(string msg in mMsgBuf)
                {
                    OutputStream.WriteLine(msg + '\n');
                }
                mMsgBuf.Clear();
            }

			OutputStream.WriteLine (message + '\n');
			// Flushed on every message, so the file is current even if the process ends without
			// OnDestroy.
			OutputStream.Flush ();
		}

		if (EchoToConsole) {
			if (pLogType == LogType.Info) { 
				UnityEngine.Debug.Log (message);
			} else if (pLogType == LogType.Debug) { 
				UnityEngine.Debug.Log (message);
			} else if (pLogType == LogType.Warning) { 
				UnityEngine.Debug.LogWarning (message);
			} else if (pLogType == LogType.Error) {
				UnityEngine.Debug.LogError (message);
			}
		}
    }

    public string LogFile = "log.txt";
    public bool EchoToConsole = true;
    public LogType DisplayLevel;
    public bool AddTimeStamp = true;
    public bool SaveLogToPersistentData = false;

    StreamWriter OutputStream;
    DateTime mStartTime = DateTime.Now;
    string mLogFilePath;

    static LinkedList<string> mMsgBuf = new LinkedList<string>();
    /// <summary>
    /// Static so the filter works before any instance exists. Levels below this are dropped: set to
    /// Warning, LogDebug and Log return early while warnings and errors pass. None silences every
    /// level.
    /// </summary>
    static LogType mDisplayLevel = LogType.Debug;
    /// <summary>
    /// Debug and Info messages trim the buffer to this many entries by dropping the oldest.
    /// Warnings and errors are appended without trimming.
    /// </summary>
    static int mMsgBufSize = 2048;

    public enum LogType
    {
        Debug, Info, Warning, Error, None
    }

	public static void AllowOutputType(LogType pAllowType){
		mDisplayLevel = pAllowType;
	}


    /// <summary>
    /// Conditional methods are compiled out, arguments included, unless LOG_ENABLED is defined.
    /// LogError has no such attribute and is always compiled in.
    /// </summary>
    [Conditional("LOG_ENABLED")]
    public static void LogDebug(string Message)
	{     
		if (mDisplayLevel > LogType.Debug) {
			return;
		}

        if (Instance != null)
        {
            Instance.Write(Message, LogType.Debug);
        }
        else
        {
            mMsgBuf.AddLast(Message);

            if (mMsgBuf.Count > mMsgBufSize)
            {
                mMsgBuf.RemoveFirst();
            }

            // Without an instance the message reaches the console whatever EchoToConsole says,
            // since that flag belongs to the instance.
            UnityEngine.Debug.Log(Message);
        }
    }

    [Conditional("LOG_ENABLED")]
    public static void LogDebug(string pFormat, params object[] pParams)
	{      		
		if (mDisplayLevel > LogType.Debug) {
			return;
		}


		string tFormatted = string.Format (pFormat, pParams);

        if (Instance != null)
        {
            Instance.Write(tFormatted, LogType.Debug);
        }
        else
        {
            mMsgBuf.AddLast(tFormatted);

            if (mMsgBuf.Count > mMsgBufSize)
            {
                mMsgBuf.RemoveFirst();
            }

            UnityEngine.Debug.Log(tFormatted);
        }
    }

    [Conditional("LOG_ENABLED")]
	public static void Log (string Message)
	{
		if (mDisplayLevel > LogType.Info) {
			return;
		}

        if (Instance != null)
        {
            Instance.Write(Message, LogType.Info);
        }
        else
        {
            mMsgBuf.AddLast(Message);

            if (mMsgBuf.Count > mMsgBufSize)
            {
                mMsgBuf.RemoveFirst();
            }

            UnityEngine.Debug.Log(Message);
        }
    }

    [Conditional("LOG_ENABLED")]
    public static void Log(string pFormat, params object[] pParams)
    {
		if (mDisplayLevel > LogType.Info) {
			return;
		}

        string tFormatted = string.Format(pFormat, pParams);

        if (Instance != null)
        {
            Instance.Write(tFormatted, LogType.Info);
        }
        else
        {
            mMsgBuf.AddLast(tFormatted);

            if (mMsgBuf.Count > mMsgBufSize)
            {
                mMsgBuf.RemoveFirst();
            }

            UnityEngine.Debug.Log(tFormatted);
        }
    }

    [Conditional("LOG_ENABLED")]
	public static void LogWarning (string Message)
	{
		if (mDisplayLevel > LogType.Warning) {
			return;
		}

        if (Instance != null)
        {
            Instance.Write(Message, LogType.Warning);
        }
        else
        {
            mMsgBuf.AddLast(Message);

            UnityEngine.Debug.LogWarning(Message);
        }
    }

    [Conditional("LOG_ENABLED")]
	public static void LogWarning(string pFormat, params object[] pParams)
	{
		if (mDisplayLevel > LogType.Warning) {
			return;
		}

        string tFormatted = string.Format(pFormat, pParams);

        if (Instance != null)
        {
            Instance.Write(tFormatted, LogType.Warning);
        }
        else
        {
            mMsgBuf.AddLast(tFormatted);

            UnityEngine.Debug.LogWarning(tFormatted);
        }
    }

	public static void LogError (string Message)
	{
		if (mDisplayLevel > LogType.Error) {
			return;
		}

        if (Instance != null)
        {
            Instance.Write(Message, LogType.Error);
        }
        else
        {
            mMsgBuf.AddLast(Message);
            UnityEngine.Debug.LogError(Message);
        }
    }

	public static void LogError(string pFormat, params object[] pParams)
	{
		if (mDisplayLevel > LogType.Error) {
			return;
		}

        string tFormatted = string.Format(pFormat, pParams);

        if (Instance != null)
        {
            Instance.Write(tFormatted, LogType.Error);
        }
        else
        {
            mMsgBuf.AddLast(tFormatted);

            UnityEngine.Debug.LogError(tFormatted);
        }
    }


    [Conditional("ASSERT_ENABLED")]
    public static void Assert(bool pCondition)
    {
    }

    [Conditional("ASSERT_ENABLED")]
    public static void Assert(bool pCondition, string pAssertMsg, bool pThrowException = true)
    {
        if (!pCondition)
        {
            // Environment.StackTrace captures the call stack at this point, so the logged message
            // shows where the assert failed.
            string tMsg = "Assert " + pAssertMsg + " Failed: \n" + Environment.StackTrace;

            if(Instance != null)
            {
                Instance.Write(tMsg, LogType.Error);
            }

            if (pThrowException)
            {
                // The failure is raised as a NullReferenceException carrying the same message and
                // stack.
                throw new NullReferenceException(tMsg);
            }
        }
    }

    [Conditional("ASSERT_ENABLED")]
    public static void Assert(bool pCondition, string pFormat, params object[] pParams)
    {

    }

    [Conditional("ASSERT_ENABLED")]
    public static void AssertNoThrow(bool pCondition, string pFormat, params object[] pParams)
    {

    }
}
