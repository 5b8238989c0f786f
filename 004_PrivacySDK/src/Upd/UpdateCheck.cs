/*
 * Wraps the native updater service of the Ekc DLLs. Every call goes to the 32-bit or 64-bit export
 * according to process bitness, with SRV_UPDATER as the service type. The returned code is stored
 * in m_nErrCode and its text from GetErrStr in m_strErrStr, which ErrCode and ErrStr expose. A
 * caller opens the service with KeyID and ProgramID, then uses KeyIDEx1 for background checks,
 * actions, user IDs and string commands, and closes it with CloseUpdateSrv. With a handler
 * registered, native results pass through ResultProcUpd, which learns the updater folder from
 * MODE_INITIALIZE and raises the static OnResultUpd event; the status and settings properties read
 * that folder's INI files.
 */
using PrivacyCore;
using System;
using System.Text;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using Ekasrv;

namespace Upd
{
    /// <summary>
    /// UpdateCheck.cs : 檢查更新 API-Wrapper
    /// </summary>
    public class UpdateCheck
    {

        /// <summary>
        /// Shape of the native callback; ResultProcUpd matches it and widens the ushort values to
        /// int when it raises evResultProcUpd handlers.
        /// </summary>
        public delegate void cbResultProcUpd(ushort nType, ushort nMode, string strParameter);
        public delegate void evResultProcUpd(int nType, int nMode, string strParameter);

        /// <summary>
        /// Both DLLs serve the same exports. isProcess64 picks which one each call uses, and since
        /// P/Invoke loads a DLL at its first call, a process needs only the DLL matching its
        /// bitness.
        /// </summary>
        public const String EKCDLL32 = "Ekc3220.dll";
        public const String EKCDLL64 = "Ekc6420.dll";

        /// <summary>
        /// Passed as the service type to every native updater call in this class, GetErrStr and
        /// CloseUpdateSrv included.
        /// </summary>
        public const UInt16 SRV_UPDATER = 3;

        /// <summary>
        /// RES_SUCCESS is the only native code treated as success. ERR_EXCEPTION is what
        /// HandleException stores when a managed exception interrupts a call.
        /// </summary>
        public const Int32 RES_SUCCESS = 0;
        public const Int32 ERR_EXCEPTION = 90;

        /// <summary>
        /// Update is read from Status.ini; AutoUpdate and Prompt are read from and written to
        /// Settings.ini.
        /// </summary>
        public const String SECTION_UPDATE = "Update";
        public const String SECTION_AUTOUPDATE = "AutoUpdate";
        public const String SECTION_PROMPT = "Prompt";

        // Cmdline
        public const Int32 CMD_IMMEDIATELY_BACKGROUND_CHECK = 0x0001;

        /// <summary>
        /// Bit flags OR-ed into the command given to OpenUpdateSrv and SetBackgroundCheck; that
        /// value is cut to 16 bits, and every flag here fits.
        /// </summary>
        public const Int32 CMD_CALLBACK_ALL_RESULTS = 0x0002;
        public const Int32 CMD_CALLBACK_WHEN_DOWNLOAD = 0x0010;
        public const Int32 CMD_CALLBACK_WHEN_INSTALL = 0x0020;
        public const Int32 CMD_CALLBACK_WHEN_UPTODATE = 0x0040;

        public const Int32 CMD_SILENT_MODE = 0x0400;
        public const Int32 CMD_ADMIN_MODE = 0x0200;
        public const Int32 CMD_PERMISSION_MODE = 0x0800;
        public const Int32 CMD_FORCE_TO_TERMINATE = 0x1000;

        // Action
        public const Int32 ACTION_CHECK_FOR_UPDATE = 0x00000001;
        /// <summary>
        /// Values for SetAction; they are sequential numbers, not flags, so they are not combined.
        /// </summary>
        public const Int32 ACTION_DOWNLOAD_UPDATE_FILE = 0x00000002;
        public const Int32 ACTION_EXECUTE_UPDATE_FILE = 0x00000003;
        public const Int32 ACTION_CANCEL_DOWNLOAD = 0x00000004;

        // Mode
        public const int MODE_INITIALIZE = 0;
        /// <summary>
        /// nMode values arriving in ResultProcUpd; only MODE_INITIALIZE is acted on in this class,
        /// and every mode is passed on to the handlers.
        /// </summary>
        public const int MODE_UP_TO_DATE = 1;
        public const int MODE_READY_TO_DOWNLOAD = 2;
        public const int MODE_READY_TO_INSTALL = 3;
        public const int MODE_DOWNLOAD_PROGRESS = 4;
        public const int MODE_DOWNLOAD_SUCCESS = 5;
        public const int MODE_FORCE_TO_TERMINATE = 6;
        public const int MODE_ERROR = 7;
        public const int MODE_DOWNLOAD_FAIL = 8;
        public const int MODE_DOWNLOAD_ABORT = 9;

        // Do
        public const Int32 DO_SET_OPTIONS = 1;
        /// <summary>
        /// Command numbers passed to DoString with its string.
        /// </summary>
        public const Int32 DO_SET_EXEC_PARAM = 2;
        public const Int32 DO_SET_EXEC_CMDLINE = 3;
        public const Int32 DO_SET_CAPTION_PREFIX = 4;

        /// <summary>
        /// One per instance, so a later instance does not replace the delegate an earlier one
        /// passed to native code, and each callback reaches the instance that registered it. It
        /// stays reachable as long as its instance does (LicenseHelper.Uc holds the app's); if it
        /// were collected, a native callback would call into freed memory.
        /// </summary>
        private cbResultProcUpd fnCallBackUpd = null;

        /// <summary>
        /// Static event raised by ResultProcUpd; the handler-taking SetBackgroundCheck adds and
        /// removes handlers on it.
        /// </summary>
        private static event evResultProcUpd OnResultUpd;
        /// <summary>
        /// The handler this instance added last, kept so the next SetBackgroundCheck call can
        /// remove it.
        /// </summary>
        private evResultProcUpd LastResultProcUpd = null;

        /// <summary>
        /// m_lKeyID and m_nProgramID are used only when opening the service; m_lKeyIDEx1 goes to
        /// every later call that takes a key.
        /// </summary>
        private UInt32 m_lKeyID;
        private Int32 m_nProgramID;
        private UInt32 m_lKeyIDEx1;

        /// <summary>
        /// Written only after the native app path call has returned; it stays null when no path was
        /// ever set.
        /// </summary>
        protected String m_strAppPath;
        private String m_strUpdaterStartup;

        private Int32 m_nErrCode;
        private String m_strErrStr;

        /// <summary>
        /// Built by ResultProcUpd from the MODE_INITIALIZE result and cleared by InitProp, so the
        /// INI-backed properties have a real file only after that callback.
        /// </summary>
        private String m_strStatusFile;
        private String m_strSettingsFile;

        // Updater : Open
        [DllImportAttribute(EKCDLL32, EntryPoint = "H33",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncOpenUpdateSrv32(UInt16 sType, UInt32 KeyID, UInt16 ProgramID);

        /// <summary>
        /// Each export is declared twice under one entry point name, once per DLL; the 32 and 64
        /// suffixes exist only on the managed side.
        /// </summary>
        [DllImportAttribute(EKCDLL64, EntryPoint = "H33",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncOpenUpdateSrv64(UInt16 sType, UInt32 KeyID, UInt16 ProgramID);

        // UpdateCheck : Close
        [DllImportAttribute(EKCDLL32, EntryPoint = "H34",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncCloseUpdateSrv32(UInt16 sType);

        [DllImportAttribute(EKCDLL64, EntryPoint = "H34",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncCloseUpdateSrv64(UInt16 sType);

        // UpdateCheck : Get error description
        [DllImportAttribute(EKCDLL32, EntryPoint = "H35",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncGetErrStr32(UInt16 sType, UInt16 ErrCode, Byte[] ErrStr);

        /// <summary>
        /// The caller owns the output buffer; GetErrStr passes 128 bytes and reads the text up to
        /// the first zero.
        /// </summary>
        [DllImportAttribute(EKCDLL64, EntryPoint = "H35",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncGetErrStr64(UInt16 sType, UInt16 ErrCode, Byte[] ErrStr);

        // UpdateCheck : Background check
        [DllImportAttribute(EKCDLL32, EntryPoint = "H37",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetBackgroundCheck32(UInt16 sType, UInt32 KeyIDEx1,
            UInt16 Reserved1, UInt16 Reserved2, UInt16 Reserved3, Int32 Reserved4, UInt16 wCmd, cbResultProcUpd CallBackUpd);
        
        /// <summary>
        /// Both SetBackgroundCheck overloads pass 0, 0, 0 and -5 for the reserved parameters. The
        /// callback-less overload passes null for the delegate.
        /// </summary>
        [DllImportAttribute(EKCDLL64, EntryPoint = "H37",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetBackgroundCheck64(UInt16 sType, UInt32 KeyIDEx1,
            UInt16 Reserved1, UInt16 Reserved2, UInt16 Reserved3, Int32 Reserved4, UInt16 wCmd, cbResultProcUpd CallBackUpd);

        // UpdateCheck : Perform an action
        [DllImportAttribute(EKCDLL32, EntryPoint = "HFA",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetAction32(UInt16 sType, UInt32 KeyIDEx1, UInt32 Action);

        [DllImportAttribute(EKCDLL64, EntryPoint = "HFA",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetAction64(UInt16 sType, UInt32 KeyIDEx1, UInt32 Action);

        // UpdateCheck : User ID
        [DllImportAttribute(EKCDLL32, EntryPoint = "HFB",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetUserID32(UInt16 sType, UInt32 KeyIDEx1, String UserID, UInt16 Flag);

        /// <summary>
        /// CharSet.Ansi makes the marshaler convert UserID to a zero-terminated ANSI string.
        /// </summary>
        [DllImportAttribute(EKCDLL64, EntryPoint = "HFB",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncSetUserID64(UInt16 sType, UInt32 KeyIDEx1, String UserID, UInt16 Flag);

        // UpdateCheck : String Command
        [DllImportAttribute(EKCDLL32, EntryPoint = "HFE",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncDoString32(UInt16 sType, UInt32 KeyIDEx1, String Str, UInt16 Cmd);

        [DllImportAttribute(EKCDLL64, EntryPoint = "HFE",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern ushort fncDoString64(UInt16 sType, UInt32 KeyIDEx1, String Str, UInt16 Cmd);

        // UpdateCheck : Startup Parameters
        [DllImportAttribute(EKCDLL32, EntryPoint = "H9D",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncSetUpdaterStartup32(String StartupParam);

        [DllImportAttribute(EKCDLL64, EntryPoint = "H9D",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncSetUpdaterStartup64(String StartupParam);

        // UpdateCheck : Set application path
        [DllImportAttribute(EKCDLL32, EntryPoint = "H9A",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncSetAppPath32(String AppPath);

        [DllImportAttribute(EKCDLL64, EntryPoint = "H9A",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi,
        PreserveSig = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern void fncSetAppPath64(String AppPath);

        // UpdateCheck : Ini file parsing
        [DllImportAttribute("kernel32", EntryPoint = "GetPrivateProfileString",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi, PreserveSig = true)]
        private static extern UInt32 fncGetPrivateProfileString(String lpApplicationName, String lpKeyName,
            String lpDefault, Byte[] lpReturnedString,
            UInt32 nSize, String lpFileName);

        /// <summary>
        /// Returns the given default, 0 in every call here, when the key is missing.
        /// </summary>
        [DllImportAttribute("kernel32", EntryPoint = "GetPrivateProfileInt",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi, PreserveSig = true)]
        private static extern UInt32 fncGetPrivateProfileInt(String lpApplicationName,
            String lpKeyName, Int32 nDefault, String lpFileName);

        [DllImportAttribute("kernel32", EntryPoint = "WritePrivateProfileString",
        CharSet = System.Runtime.InteropServices.CharSet.Ansi, PreserveSig = true)]
        private static extern Boolean fncWritePrivateProfileString(String lpApplicationName, String lpKeyName, String lpString, String lpFileName);

        /// <summary>
        /// Leaves KeyID, ProgramID and KeyIDEx1 at 0 and sets no app path. Set the IDs through
        /// their properties before opening the service.
        /// </summary>
        public UpdateCheck()
        {
            try
            {
                // 初始化
                InitProp();
                InitResProp();

                LastResultProcUpd = null;

                // 初始化函數
                fnCallBackUpd = new cbResultProcUpd(ResultProcUpd);

                // 防止記憶體因呼叫Native code而被設定回收
                GC.KeepAlive(fnCallBackUpd);
                // GC.KeepAlive only keeps an object alive up to this point. Lifetime across native
                // calls comes from this instance holding fnCallBackUpd.
                GC.KeepAlive(this);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck");
            }
        }

        /// <summary>
        /// Assigning AppPath also calls the native app path export. If that throws, the setter
        /// swallows it and m_strAppPath stays null.
        /// </summary>
        public UpdateCheck(UInt32 lKeyID, Int32 nProgramID, UInt32 lKeyIDEx1, String strAppPath)
        {
            try
            {
                // 初始化
                InitProp();
                InitResProp();

                KeyID = lKeyID;
                ProgramID = nProgramID;
                KeyIDEx1 = lKeyIDEx1;
                AppPath = strAppPath;

                LastResultProcUpd = null;

                // 初始化函數
                fnCallBackUpd = new cbResultProcUpd(ResultProcUpd);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck");
            }
        }

        /// <summary>
        /// Same as the four-argument form, but the native app path is left untouched.
        /// </summary>
        public UpdateCheck(UInt32 lKeyID, Int32 nProgramID, UInt32 lKeyIDEx1)
        {
            try
            {
                // 初始化
                InitProp();
                InitResProp();

                KeyID = lKeyID;
                ProgramID = nProgramID;
                KeyIDEx1 = lKeyIDEx1;

                LastResultProcUpd = null;

                // 初始化函數
                fnCallBackUpd = new cbResultProcUpd(ResultProcUpd);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck");
            }
        }

        /// <summary>
        /// Hands command value 4097 to the UInt32 overload, so a background check is registered
        /// without a managed callback.
        /// </summary>
        public Boolean OpenUpdateSrv()
        {
            return OpenUpdateSrv(4097);
        }

        /// <summary>
        /// Assigning UpdaterStartup passes the string to the native startup export before the open
        /// call. This overload registers no background check.
        /// </summary>
        public Boolean OpenUpdateSrv(String strUpdaterParam)
        {
            try
            {
                UpdaterStartup = strUpdaterParam;

                InitResProp();

                if (isProcess64())
                {
                    // ProgramID is narrowed to UInt16 in the default unchecked context, so 65537
                    // would reach the DLL as 1.
                    m_nErrCode = fncOpenUpdateSrv64(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }
                else
                {
                    m_nErrCode = fncOpenUpdateSrv32(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The background check is attempted only after RES_SUCCESS from the open.
        /// SetBackgroundCheck resets and rewrites ErrCode and ErrStr, so after a failed check they
        /// describe the check, not the open.
        /// </summary>
        public Boolean OpenUpdateSrv(UInt32 dwCmd)
        {
            try
            {
                InitResProp();

                if (isProcess64())
                {
                    m_nErrCode = fncOpenUpdateSrv64(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }
                else
                {
                    m_nErrCode = fncOpenUpdateSrv32(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS && SetBackgroundCheck(dwCmd))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses command value 3 and routes results to the given handler.
        /// </summary>
        public ReturnStatus OpenUpdateSrv(evResultProcUpd EventProcUpd)
        {
            return OpenUpdateSrv(3, EventProcUpd);
        }

        /// <summary>
        /// ErrorMessage holds only the open call's text; a failing SetBackgroundCheck leaves its
        /// text in ErrStr. If the open fails, ErrorStatus keeps the bool default false.
        /// </summary>
        public ReturnStatus OpenUpdateSrv(UInt32 dwCmd, evResultProcUpd EventProc)
        {
            ReturnStatus re = new ReturnStatus();

            try
            {
                InitResProp();

                if (isProcess64())
                {
                    m_nErrCode = fncOpenUpdateSrv64(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }
                else
                {
                    m_nErrCode = fncOpenUpdateSrv32(SRV_UPDATER, m_lKeyID, (UInt16)m_nProgramID);
                }

                m_strErrStr = GetErrStr(m_nErrCode);
                re.ErrorMessage = m_strErrStr;

                if (m_nErrCode == RES_SUCCESS)
                {
                    if (SetBackgroundCheck(dwCmd, EventProc))
                        re.ErrorStatus = true;
                    else
                        re.ErrorStatus = false;
                }
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                re.ErrorMessage = e.Message;
                re.ErrorStatus = false;
            }

            return re;
        }

        /// <summary>
        /// No key ID is passed, only the service type; the result is stored like any other call but
        /// not returned.
        /// </summary>
        public void CloseUpdateSrv()
        {
            try
            {
                InitResProp();

                if (isProcess64())
                {
                    m_nErrCode = fncCloseUpdateSrv64(SRV_UPDATER);
                }
                else
                {
                    m_nErrCode = fncCloseUpdateSrv32(SRV_UPDATER);
                }

                m_strErrStr = GetErrStr(m_nErrCode);
            }
            catch (Exception e)
            {
                HandleException(e.Message);
            }
        }

        /// <summary>
        /// The action goes to the DLL as a full 32-bit value, unlike commands, which are cut to 16
        /// bits.
        /// </summary>
        public Boolean SetAction(UInt32 dwAction)
        {
            try
            {
                InitResProp();

                if (isProcess64())
                {
                    m_nErrCode = fncSetAction64(SRV_UPDATER, m_lKeyIDEx1, dwAction);
                }
                else
                {
                    m_nErrCode = fncSetAction32(SRV_UPDATER, m_lKeyIDEx1, dwAction);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Flag defaults to 0.
        /// </summary>
        public Boolean SetUserID(String strUserID)
        {
            return SetUserID(strUserID, 0);
        }

        public Boolean SetUserID(String strUserID, UInt16 wFlage)
        {
            try
            {
                InitResProp();

                if (isProcess64())
                {
                    m_nErrCode = fncSetUserID64(SRV_UPDATER, m_lKeyIDEx1, strUserID, wFlage);
                }
                else
                {
                    m_nErrCode = fncSetUserID32(SRV_UPDATER, m_lKeyIDEx1, strUserID, wFlage);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// A null callback is passed, so no managed code is registered to receive this check's
        /// results.
        /// </summary>
        public Boolean SetBackgroundCheck(UInt32 dwCmd)
        {
            try
            {
                InitResProp();

                if (isProcess64())
                {
                    // dwCmd is cut to 16 bits: 0x10001 would reach the DLL as 0x0001.
                    m_nErrCode = fncSetBackgroundCheck64(SRV_UPDATER, m_lKeyIDEx1, 0, 0, 0, -5, (UInt16)dwCmd, null);
                }
                else
                {
                    m_nErrCode = fncSetBackgroundCheck32(SRV_UPDATER, m_lKeyIDEx1, 0, 0, 0, -5, (UInt16)dwCmd, null);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        public Boolean SetBackgroundCheck(UInt32 dwCmd, evResultProcUpd Event)
        {
            try
            {
                // The handler of the previous call is removed and this one recorded, so only the
                // latest handler stays subscribed.
                if (LastResultProcUpd == null)
                    LastResultProcUpd = Event;
                else
                    OnResultUpd -= LastResultProcUpd;

                // The handler is subscribed before the native call, so it stays subscribed even
                // when that call fails. Passing the same handler twice removes it and adds it
                // back, leaving one copy.
                OnResultUpd += Event;
                LastResultProcUpd = Event;
                GC.KeepAlive(OnResultUpd);

                InitResProp();

                if (isProcess64())
                {
                    // Results come back through fnCallBackUpd into ResultProcUpd, which raises
                    // OnResultUpd.
                    m_nErrCode = fncSetBackgroundCheck64(SRV_UPDATER, m_lKeyIDEx1, 0, 0, 0, -5, (UInt16)dwCmd, fnCallBackUpd);
                }
                else
                {
                    m_nErrCode = fncSetBackgroundCheck32(SRV_UPDATER, m_lKeyIDEx1, 0, 0, 0, -5, (UInt16)dwCmd, fnCallBackUpd);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// There is no InitResProp call here, but both error fields are overwritten on the success
        /// path and in the catch.
        /// </summary>
        public Boolean DoString(String str, UInt32 dwCmd)
        {
            try
            {
                if (isProcess64())
                {
                    m_nErrCode = fncDoString64(SRV_UPDATER, m_lKeyIDEx1, str, (UInt16)dwCmd);
                }
                else
                {
                    m_nErrCode = fncDoString32(SRV_UPDATER, m_lKeyIDEx1, str, (UInt16)dwCmd);
                }

                m_strErrStr = GetErrStr(m_nErrCode);

                if (m_nErrCode == RES_SUCCESS)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                HandleException(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The code is narrowed to UInt16 and the native text is written into a fixed 128-byte
        /// buffer. Any exception gives an empty string, so this method does not throw.
        /// </summary>
        public String GetErrStr(Int32 nErrCode)
        {
            try
            {
                Byte[] ErrStr = new Byte[128];

                if (isProcess64())
                {
                    fncGetErrStr64(SRV_UPDATER, (UInt16)nErrCode, ErrStr);
                }
                else
                {
                    fncGetErrStr32(SRV_UPDATER, (UInt16)nErrCode, ErrStr);
                }

                return CStrToStr(ErrStr);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Example: a MODE_INITIALIZE parameter of D\Upd gives D\Upd\Status.ini and
        /// D\Upd\..\Settings.ini, so Settings.ini sits in the parent folder. Every mode is then
        /// passed on with values widened to int. Exceptions from handlers are logged here instead
        /// of returning to the DLL.
        /// </summary>
        private void ResultProcUpd(UInt16 sType, UInt16 nMode, String strParameter)
        {
            try
            {
                if (nMode == MODE_INITIALIZE)
                {
                    m_strStatusFile = strParameter + "\\Status.ini";
                    m_strSettingsFile = strParameter + "\\..\\Settings.ini";
                }

                OnResultUpd(sType, nMode, strParameter);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => ResultProcUpd");
            }
        }

        /// <summary>
        /// Stored only; it takes effect at the next OpenUpdateSrv call.
        /// </summary>
        public UInt32 KeyID
        {
            get
            {
                return m_lKeyID;
            }
            set
            {
                m_lKeyID = value;
            }
        }

        public Int32 ProgramID
        {
            get
            {
                return m_nProgramID;
            }
            set
            {
                m_nProgramID = value;
            }
        }


        /// <summary>
        /// Read by each later native call that takes a key, so a change affects only calls made
        /// after it.
        /// </summary>
        public UInt32 KeyIDEx1
        {
            get
            {
                return m_lKeyIDEx1;
            }
            set
            {
                m_lKeyIDEx1 = value;
            }
        }

        /// <summary>
        /// Each assignment calls the native app path export first. An exception there is swallowed
        /// and the getter keeps returning the previous path.
        /// </summary>
        public String AppPath
        {
            get
            {
                return m_strAppPath;
            }
            set
            {
                try
                {
                    if (isProcess64())
                    {
                        fncSetAppPath64(value);
                    }
                    else
                    {
                        fncSetAppPath32(value);
                    }

                    m_strAppPath = value;
                }
                catch
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Same pattern as AppPath: the native startup export runs first, and the stored value
        /// changes only if it returns.
        /// </summary>
        public String UpdaterStartup
        {
            get
            {
                return m_strUpdaterStartup;
            }
            set
            {
                try
                {
                    if (isProcess64())
                    {
                        fncSetUpdaterStartup64(value);
                    }
                    else
                    {
                        fncSetUpdaterStartup32(value);
                    }

                    m_strUpdaterStartup = value;
                }
                catch
                {
                    ;
                }
            }
        }

        /// <summary>
        /// Describes the latest native call or caught managed exception only, since most calls
        /// reset it first.
        /// </summary>
        public Int32 ErrCode
        {
            get
            {
                return m_nErrCode;
            }
        }

        public String ErrStr
        {
            get
            {
                return m_strErrStr;
            }
        }

        /// <summary>
        /// Read from Status.ini on each access, not cached; a missing key reads as 0.
        /// </summary>
        public Int32 Status
        {
            get
            {
                return ReadProfileInteger(SECTION_UPDATE, "Status", m_strStatusFile);
            }
        }

        public String Title
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "Title", m_strStatusFile);
            }
        }

        /// <summary>
        /// A missing or empty key gives an empty string, and a long value is cut to fit the
        /// 256-byte read buffer.
        /// </summary>
        public String VersionStr
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "Version", m_strStatusFile);
            }
        }

        public String ReleaseDateStr
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "ReleaseDate", m_strStatusFile);
            }
        }

        public String DescriptionURL
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "DescriptionURL", m_strStatusFile);
            }
        }

        public String DownloadURL
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "DownloadURL", m_strStatusFile);
            }
        }

        /// <summary>
        /// The integer read is widened to double, so the value is always a whole number.
        /// </summary>
        public double DownloadSize
        {
            get
            {
                return ReadProfileInteger(SECTION_UPDATE, "DownloadSize", m_strStatusFile);
            }
        }

        public String DownloadSizeStr
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "DownloadSizeStr", m_strStatusFile);
            }
        }

        public String UpdateFile
        {
            get
            {
                return ReadProfileString(SECTION_UPDATE, "UpdateFile", m_strStatusFile);
            }
        }

        /// <summary>
        /// Any nonzero integer reads as true; assigning writes 1 or 0 to Settings.ini.
        /// </summary>
        public Boolean DisabledAutoUpdate
        {
            get
            {
                return ReadProfileBoolean(SECTION_AUTOUPDATE, "Disabled", m_strSettingsFile);
            }
            set
            {
                WriteProfileBoolean(SECTION_AUTOUPDATE, "Disabled", value, m_strSettingsFile);
            }
        }

        /// <summary>
        /// Written as decimal text through ToString and read back as an integer.
        /// </summary>
        public Int32 PromptInterval
        {
            get
            {
                return ReadProfileInteger(SECTION_PROMPT, "Interval", m_strSettingsFile);
            }
            set
            {
                WriteProfileInteger(SECTION_PROMPT, "Interval", value, m_strSettingsFile);
            }
        }

        // 轉換C Style字串
        private String CStrToStr(Byte[] CStr)
        {
            // Decodes bytes up to the first zero, or the whole array when there is none, in the
            // system ANSI code page the native side writes.
            try
            {
                Int32 i;

                // On .NET Framework Encoding.Default is the system ANSI code page; on .NET Core
                // and later it is UTF-8.
                Encoding ansi = Encoding.Default;

                // Example: bytes 41 42 00 43 stop at index 2 and decode to "AB"; the byte after
                // the zero is ignored.
                for (i = 0; i < CStr.Length; i++)
                {
                    if (CStr[i] == 0)
                        break;
                }

                return ansi.GetString(CStr, 0, i);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => CStrToStr");
                return string.Empty;
            }
        }

        // 轉換C Style字串
        private String CStrToStr(Byte[] CStr, Int32 nCount)
        {
            try
            {
                // Decodes exactly nCount bytes, zeros included. A count past the array end makes
                // GetString throw, which is logged and gives an empty string.
                Encoding ansi = Encoding.Default;

                return ansi.GetString(CStr, 0, nCount);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => CStrToStr");
                return string.Empty;
            }
        }

        /// <summary>
        /// Encodes in the system ANSI code page with no terminating zero, so callers must add one
        /// for native use.
        /// </summary>
        private Byte[] StrToCStr(String str)
        {
            try
            {
                Encoding ansi = Encoding.Default;

                return ansi.GetBytes(str);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => StrToCStr");
                return new byte[0];
            }
        }

        /// <summary>
        /// Lets ErrCode and ErrStr report a managed failure in the same fields a native code would
        /// use.
        /// </summary>
        private void HandleException(String strMessage)
        {
            m_nErrCode = ERR_EXCEPTION;
            m_strErrStr = strMessage;
        }

        // 屬性初始化
        private void InitProp()
        {
            m_lKeyID = 0;
            m_nProgramID = 0;
            m_lKeyIDEx1 = 0;

            m_strStatusFile = "";
            m_strSettingsFile = "";
        }

        /// <summary>
        /// Called at the start of most public calls so ErrCode and ErrStr reflect only the latest
        /// call.
        /// </summary>
        private void InitResProp()
        {
            m_nErrCode = 0;
            m_strErrStr = "";
        }

        private Boolean isProcess64()
        {
            // IntPtr is 8 bytes only in a 64-bit process, so this selects the Ekc6420.dll exports
            // there and the Ekc3220.dll ones otherwise.
            if (IntPtr.Size == 8)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // IniFile.ReadString
        private String ReadProfileString(String strSectionName, String strKeyName, String strFileName)
        {
            try
            {
                Byte[] strBuffer = new byte[256];
                // The call returns the count of characters copied, without the terminating zero,
                // so 0 means a missing or empty value, reported as an empty string.
                if (fncGetPrivateProfileString(strSectionName, strKeyName, "", strBuffer, (UInt32)strBuffer.Length, strFileName) > 0)
                {
                    return CStrToStr(strBuffer);
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => ReadProfileString");
                return "";
            }
        }

        // IniFile.ReadInteger
        private Int32 ReadProfileInteger(String strSectionName, String strKeyName, String strFileName)
        {
            // The unsigned result is reinterpreted as Int32, with 0 as the default for a missing
            // key.
            return (Int32)fncGetPrivateProfileInt(strSectionName, strKeyName, 0, strFileName);
        }

        // IniFile.ReadBoolean
        private Boolean ReadProfileBoolean(String strSectionName, String strKeyName, String strFileName)
        {
            if (fncGetPrivateProfileInt(strSectionName, strKeyName, 0, strFileName) == 0)
                return false;
            else
                return true;
        }

        // IniFile.WriteString
        private Boolean WriteProfileString(String strSectionName, String strKeyName, String strString, String strFileName)
        {
            return fncWritePrivateProfileString(strSectionName, strKeyName, strString, strFileName);
        }

        // IniFile.WriteInteger
        private Boolean WriteProfileInteger(String strSectionName, String strKeyName, Int32 nValue, String strFileName)
        {
            // The integer is written as decimal text, the form ReadProfileInteger reads back.
            return fncWritePrivateProfileString(strSectionName, strKeyName, nValue.ToString(), strFileName);
        }

        // IniFile.WriteBoolean
        private Boolean WriteProfileBoolean(String strSectionName, String strKeyName, Boolean bValue, String strFileName)
        {
            try
            {
                int value;

                if (bValue == true)
                    value = 1;
                else
                    value = 0;

                // Writes "1" or "0", which ReadProfileBoolean reads back as true or false.
                return fncWritePrivateProfileString(strSectionName, strKeyName, value.ToString(), strFileName);
            }
            catch (Exception e)
            {
                var logHelper = PrivacyCore.PrivacyCore.Instance.LogHelper;
                logHelper.Logger?.Error(e, "UpdateCheck => WriteProfileBoolean");
                return false;
            }
        }
    }

    /// <summary>
    /// Result of the event-based OpenUpdateSrv overload. ErrorStatus is true only when both the
    /// open and the background check succeeded. ErrorMessage holds the open step's text or the
    /// exception message.
    /// </summary>
    public class ReturnStatus
    {
        public string ErrorMessage { get; set; }
        public bool ErrorStatus { get; set; }
    }
}
