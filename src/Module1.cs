/*
 * Runs the program's entry point and the managed half of a mixed-mode C++ runtime's module setup
 * and teardown. `main` gets a mode from the command line or a chooser dialog. It takes a named
 * mutex for each single-instance mode and then runs `Form1` with the chosen arguments. The
 * remaining code supports module loading. A module reference count decides when default-domain
 * teardown runs. A failure-message string sits behind a GCHandle stored in the image info. A
 * reference-counted monitor object guards the growable exit-callback arrays. Those arrays are kept
 * as encoded pointers, and `_atexit_helper` appends to them. Because DEBUG is defined here, every
 * `Debug.Assert` below is compiled in and checked at run time.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using CrtImplementationDetails;
using ObroRio;
using State = CrtImplementationDetails.Progress.State;

internal partial class Module1 {
	/// <summary>
	/// Set to 1 by `OnDomainUnload` through `Interlocked.Exchange`, so unload work runs at most
	/// once until `ResetExitHandled` writes 0 again.
	/// </summary>
	[FixedAddressValueType]
	internal static int exitHandled;

	/// <summary>
	/// Progress values of type State; each has a Reset method here that writes State 0 to it.
	/// </summary>
	[FixedAddressValueType]
	internal static State firstProgress;

	/// <summary>
	/// Cleared to false by `ResetStartupFlag`.
	/// </summary>
	[FixedAddressValueType]
	internal static bool startupFlag;

	[FixedAddressValueType]
	internal static State secondProgress;

	/// <summary>
	/// `OnDomainUnload` does nothing while this is 0; `ResetAppDomainInitialized` writes 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int appDomainInitialized;

	[FixedAddressValueType]
	internal static State thirdProgress;

	[FixedAddressValueType]
	internal static State fourthProgress;

	/// <summary>
	/// Capacity of the app-domain exit list in four-byte slots; `_initatexit_app_domain` sets it to
	/// 32, matching its 128-byte block.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, held only in `_encode_pointer` form, so it must be
	/// decoded before use.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Encoded pointer one slot past the last registered callback; it equals the begin pointer
	/// while the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the lock object; null means no lock exists, and `GetLockHandle` then
	/// returns null.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;

	/// <summary>
	/// Number of outstanding lock references; `DecrementLockReference` destroys the lock when this
	/// drops to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Win32 window functions take raw HWND pointers rather than IntPtr, so callers need an unsafe
	/// context.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int GetWindowRect(HWND__* p0, tagRECT* p1);

	/// <summary>
	/// Exports from the core library take and return null-terminated byte strings as `sbyte*`, so
	/// managed strings must be converted to byte buffers that stay pinned for the call.
	/// </summary>
	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* getcsv(sbyte* host, ushort port, sbyte* path);

	/// <summary>
	/// Writes the text form of p0 into buffer p1, which is p2 bytes long, using radix p3; it
	/// returns 0 on success.
	/// </summary>
	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _i64toa_s(long p0, sbyte* p1, uint p2, int p3);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* postlogin(sbyte* p0, ushort p1, sbyte* p2, sbyte* p3);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* postservlet(sbyte* p0, ushort p1, sbyte* p2, sbyte* p3);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_WritePrivateProfileString(sbyte* section, sbyte* key, sbyte* value);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_decoder_video_size(sbyte* p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_pip_enable(sbyte* p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_video_preview(sbyte* p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_current_pip_position(sbyte* p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_av_card(sbyte* p0, sbyte* p1);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_decoder_video_size();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_pip_enable();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_video_preview();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_current_pip_position();

	/// <summary>
	/// The list getters return a pointer to an array of byte-string pointers rather than a single
	/// string.
	/// </summary>
	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte** core_get_web_cam_list();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte** core_get_in_sound_card_list();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_current_av_card(sbyte* p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte** core_get_out_sound_card_list();

	/// <summary>
	/// Byte results from the core library are read as booleans, where nonzero means true.
	/// </summary>
	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern byte core_registered();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_set_privacy(int privacy);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int proxy_config_write(sbyte* identity, int enable, sbyte* proxy, sbyte* route, int expires);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int auth_info_new(sbyte* username, sbyte* userid, sbyte* password, sbyte* ha1, sbyte* realm);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_new(int mode);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* Login_get_info(sbyte* key);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte Login_info_new(sbyte* username, sbyte* password);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_play_sound(sbyte* sound);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_hidden_preview(int callidfrom, int callidto, int enable);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_redirect(sbyte* to);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_UnmuteCall(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_MuteCall(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_SendCommand(int callid, sbyte* to, sbyte* type);

	/// <summary>
	/// The window handle crosses this boundary as a 32-bit int, the same pointer width the pointer
	/// arithmetic below assumes.
	/// </summary>
	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_set_window_handle(int handle, int width, int height);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_refer(int callidfrom, sbyte* from, int callidto, sbyte* to);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_terminate_ains_calls();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_off_hold(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_hold(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_invite(sbyte* to, sbyte* address);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_terminate_call(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_accept_call(int callid);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_GetPrivateProfileString(sbyte* section, sbyte* key);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe byte core_set_swfurl(sbyte* url);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ShowWindow(HWND__* p0, int p1);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int IsIconic(HWND__* p0);

	/// <summary>
	/// A nonzero p2 joins the input queues of threads p0 and p1; zero separates them.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int AttachThreadInput(uint p0, uint p1, int p2);

	/// <summary>
	/// Returns the id of the thread that created the window and writes its process id through p1
	/// when p1 is non-null.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetWindowThreadProcessId(HWND__* p0, uint* p1);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HWND__* GetForegroundWindow();

	/// <summary>
	/// Queues the message on the window's thread and returns without waiting for it to be handled.
	/// </summary>
	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int PostMessageA(HWND__* window, uint message, uint wParam, int lParam);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetForegroundWindow(HWND__* window);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void events_log_free();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe _MSList* events_log_get();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void core_iterate();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_am_quit();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int core_destroy();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int register_stop();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe _LinphoneCore* get_core();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* readhtmlfromurl(sbyte* host, ushort port, sbyte* path);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* core_get_swfurl();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int core_am_init(sbyte* path, int mode);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern byte core_SetupCryptoClient();

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HWND__* GetDesktopWindow();

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void setMaxInputCalls(int p0);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void core_set_config_file(sbyte* file);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void core_set_config_dir(sbyte* dir);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* LoadLibraryW(char* p0);

	/// <summary>
	/// Initializes COM on the calling thread; p1 carries the concurrency-model flags.
	/// </summary>
	[DllImport("ole32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CoInitializeEx(void* p0, uint p1);

	[DllImport("Core.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* readhtml(sbyte* p0, ushort p1, byte p2);

	/// <summary>
	/// Carries no DllImport, so its native body has to come from inside this same image.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	/// <summary>
	/// CRT fatal-error routine; it ends the process with a runtime error for code p0.
	/// </summary>
	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	/// <summary>
	/// Suspends the calling thread for p0 milliseconds.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportLoadException(string message, Exception exception);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportLoadException(string message);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RaiseInitError();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportCleanupException(Exception innerException, Exception exception);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterDomainUnload(EventHandler handler);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	/// <summary>
	/// CRT pointer encoding; the exit lists keep begin and end only in encoded form, so each read
	/// decodes and each write re-encodes.
	/// </summary>
	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encode_pointer(void* pointer);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _decode_pointer(void* pointer);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encoded_null();

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// STAThread is needed because WinForms dialogs and forms are created on this thread.
	/// </summary>
	[STAThread]
	internal static int main(string[] args) {
		FSelectUI selectForm = null;
		FSelectUIIP addressForm = null;
		Mutex instanceMutex = null;
		bool cancelled = false;
		bool stylesEnabled = false;
		bool createdNew = false;
		// With no arguments, a chooser dialog fills four slots: mode, address, port and server
		// type. The mode defaults to "runporter" and the other three start blank.
		if (args == null || args.Length == 0) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(defaultValue: false);
			args = new string[4] { "runporter", "", "", "" };
			selectForm = new FSelectUI();
			// The dialog is shown again until the choice is valid. Cancel leaves the loop and ends
			// the program with exit code 0.
			while (true) {
				if (selectForm.ShowDialog() == DialogResult.OK) {
					// Only the configurator needs an address and a port. Example:
					// "runconfigurator" with the address " " trims to "", the test fails, and the
					// dialog reappears.
					if (selectForm.UISelected != "runconfigurator" || selectForm.IpAddress.Trim() != "" && selectForm.IpPort.Trim() != "") {
						args[0] = selectForm.UISelected;
						args[1] = selectForm.IpAddress.Trim();
						args[2] = selectForm.IpPort.Trim();
						args[3] = selectForm.ServerType;
						break;
					}
				} else {
					cancelled = true;
					break;
				}
			}
			if (selectForm != null) {
				selectForm.Dispose();
			}
			if (cancelled) {
				return 0;
			}
			// Remembers that visual styles are set. `SetCompatibleTextRenderingDefault` throws
			// once a window has been created, and the chooser form already was.
			stylesEnabled = true;
		}
		// Each argument is tested by substring, so the last argument that matches decides which
		// mutex is held and the value of `createdNew`. If no argument matches, `createdNew` stays
		// false and the method returns 0 without showing anything.
		for (int i = 0; i < args.Length; i++) {
			if (args[i].IndexOf("runreceiver") >= 0 || args[i].IndexOf("runreceiverhd") >= 0) {
				// If a mutex with this name already exists, `createdNew` comes back false and this
				// process exits quietly. Receiver and porter use different names, so one of each
				// can run at once.
				instanceMutex = new Mutex(initiallyOwned: true, "ZALNEVEL_RECEIVER-088FA840-B10D-11D3-BC36-006067709674", out createdNew);
			} else if (args[i].IndexOf("runporter") >= 0) {
				instanceMutex = new Mutex(initiallyOwned: true, "OBRORIO-088FA840-B10D-11D3-BC36-006067709674", out createdNew);
			} else if (args[i].IndexOf("runconfigurator") >= 0) {
				// Configurator mode takes no mutex, so any number of configurator instances may
				// run.
				createdNew = true;
			}
		}
		// Only the first instance of a mode, or any configurator, goes on to show UI.
		if (createdNew) {
			if (!stylesEnabled) {
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(defaultValue: false);
			}
			// Applies only when "runconfigurator" is the sole command-line argument. The chooser
			// path always makes four arguments, so it skips this. The prompt rebuilds `args` with
			// an empty server type.
			if (args[0].IndexOf("runconfigurator") >= 0 && args.Length == 1) {
				addressForm = new FSelectUIIP();
				if (addressForm.ShowDialog() == DialogResult.OK) {
					args = new string[4];
					args[0] = "runconfigurator";
					args[1] = addressForm.IpAddress;
					args[2] = addressForm.IpPort;
					args[3] = "";
				} else {
					cancelled = true;
				}
				if (addressForm != null) {
					addressForm.Dispose();
				}
			}
			if (!cancelled) {
				// Blocks until `Form1` closes.
				Application.Run(new Form1(args));
			}
			if (instanceMutex != null) {
				// Keeps the mutex reachable until the form has closed, so the collector cannot
				// finalize it and release the name while the application is still running.
				GC.KeepAlive(instanceMutex);
			}
		}
		return 0;
	}

	/// <summary>
	/// `uint.MaxValue` is the sentinel for "no DllMain reason recorded".
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasDllMainReason() {
		int result;
		if (__native_dllmain_reason != uint.MaxValue) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Reason 1 is process attach and reason 0 is process detach, following the Windows DllMain
	/// convention.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainAttach() {
		int result;
		if (__native_dllmain_reason == 1) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsDllMainDetach() {
		int result;
		if (__native_dllmain_reason == 0) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasVcclritReason() {
		int result;
		if (__native_vcclrit_reason != uint.MaxValue) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Returns false only when a DllMain reason is recorded, no vcclrit reason is set, and the
	/// reason is process attach or detach. Example: reason 2 (thread attach) gives true, and reason
	/// 1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode() {
		if (!HasDllMainReason()) {
			return true;
		}
		if (HasVcclritReason()) {
			return true;
		}
		int result;
		if (!IsDllMainAttach() && !IsDllMainDetach()) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Ignores the cookie, has no effect beyond keeping a constant alive, and always returns 0.
	/// </summary>
	internal static unsafe int KeepAliveCallback(void* cookie) {
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when per-process initializers exist and have not run. Also true when native
	/// initializers exist, have not run, and the native startup state is still uninitialized.
	/// Otherwise false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsStartup() {
		int result;
		if ((!HasPerProcessInitializers() || perProcessInitialized) && (!HasNativeInitializers() || nativeInitialized || __native_startup_state != __enative_startup_state.__uninitialized)) {
			result = 0;
		} else {
			result = 1;
		}
		return result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetInitializedFlag() {
		return initialized;
	}

	/// <summary>
	/// Each Reset method writes 0, false or State 0 back into one field.
	/// </summary>
	internal static void ResetAppDomainInitialized() {
		appDomainInitialized = 0;
	}

	internal static void ResetExitHandled() {
		exitHandled = 0;
	}

	internal static void ResetStartupFlag() {
		startupFlag = false;
	}

	internal static void ResetThirdProgress() {
		thirdProgress = (State)0;
	}

	internal static void ResetSecondProgress() {
		secondProgress = (State)0;
	}

	internal static void ResetFourthProgress() {
		fourthProgress = (State)0;
	}

	internal static void ResetFirstProgress() {
		firstProgress = (State)0;
	}

	/// <summary>
	/// The failure message is stored before the work starts, so a later `GetFailureMessage` names
	/// this stage if `InitializeDefaultDomainCore` throws.
	/// </summary>
	internal static unsafe void InitializeDefaultDomain(LanguageSupport* imageInfo) {
		SetFailureMessage((FailureMessageHandle*)imageInfo, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeDefaultDomainCore();
	}

	/// <summary>
	/// Sets the stage message for the same reason, then hooks `OnDomainUnload` to domain unload.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void RegisterUnloadHandler(LanguageSupport* imageInfo) {
		SetFailureMessage((FailureMessageHandle*)imageInfo, "The C++ module failed to load during registration for the unload events.\n");
		RegisterDomainUnload(new EventHandler(OnDomainUnload));
	}

	internal static void RunAppExitCallback() {
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks and clears the per-process flag. Only the domain that brought up
	/// native startup calls `_cexit` and resets the startup state, so native teardown happens once.
	/// `nativeInitialized` is cleared in every case, and the cookie is ignored.
	/// </summary>
	internal static unsafe int UninitializeDefaultDomain(void* cookie) {
		Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
		_exit_callback();
		perProcessInitialized = false;
		if (nativeInitializedByThisDomain) {
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeInitializedByThisDomain = false;
		}
		nativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// The exchange lets only the first unload after initialization proceed. App exit callbacks
	/// always run then, but default-domain teardown runs only when this decrement takes the module
	/// count to 0. Example: a count of 2 becomes 1, so teardown is skipped.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object source, EventArgs arguments) {
		if (appDomainInitialized != 0 && Interlocked.Exchange(ref exitHandled, 1) == 0) {
			int result;
			if (Interlocked.Decrement(ref moduleReferenceCount) == 0) {
				result = 1;
			} else {
				result = 0;
			}
			bool lastReference = result != 0;
			RunAppExitCallback();
			if (lastReference) {
				CallUninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Reverses the reference `LoadModule` took, like `OnDomainUnload` but without its once-only
	/// guard. Any exception here is reported together with the load exception that caused it.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void CleanUpAfterFailure(LanguageSupport* imageInfo, Exception innerException) {
		try {
			int result;
			if (Interlocked.Decrement(ref moduleReferenceCount) == 0) {
				result = 1;
			} else {
				result = 0;
			}
			bool lastReference = result != 0;
			RunAppExitCallback();
			if (lastReference) {
				CallUninitializeDefaultDomain();
			}
		} catch (Exception ex) {
			ReportCleanupException(innerException, ex);
		}
	}

	/// <summary>
	/// `referenceTaken` ensures cleanup decrements only a count that was really incremented. A load
	/// failure is reported with whatever failure message was stored last.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void LoadModule(LanguageSupport* imageInfo) {
		bool referenceTaken = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try {
			SetFailureMessage((FailureMessageHandle*)imageInfo, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in an empty try's finally inside a constrained region, so an
			// asynchronous abort cannot fall between the increment and setting `referenceTaken`.
			try {
			} finally {
				Interlocked.Increment(ref moduleReferenceCount);
				referenceTaken = true;
			}
			InitializeModule(imageInfo);
		} catch (Exception ex) {
			if (referenceTaken) {
				CleanUpAfterFailure(imageInfo, ex);
			}
			ReportLoadException(GetFailureMessage((FailureMessageHandle*)imageInfo), ex);
		}
	}

	/// <summary>
	/// The first four bytes of the image info hold a GCHandle value; this allocates it with a null
	/// target before any stage message is set.
	/// </summary>
	internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* imageInfo) {
		AllocateMessageHandle((FailureMessageHandle*)imageInfo);
		return imageInfo;
	}

	internal static unsafe void DestroyLanguageSupport(LanguageSupport* imageInfo) {
		FreeMessageHandle((FailureMessageHandle*)imageInfo);
	}

	[DebuggerStepThrough]
	internal static unsafe FailureMessageHandle* AllocateMessageHandle(FailureMessageHandle* imageInfo) {
		// The handle is stored as a 32-bit int, which assumes a 32-bit pointer width.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)imageInfo = (int)intPtr.ToPointer();
		return imageInfo;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot, so a later Get or Set would read handle 0.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeMessageHandle(FailureMessageHandle* imageInfo) {
		IntPtr intPtr = new IntPtr(*(int*)imageInfo);
		((GCHandle)intPtr).Free();
		*(int*)imageInfo = 0;
	}

	/// <summary>
	/// Requires `AllocateMessageHandle` first. It replaces the handle's target and returns the same
	/// pointer.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe FailureMessageHandle* SetFailureMessage(FailureMessageHandle* imageInfo, string message) {
		IntPtr intPtr = new IntPtr(*(int*)imageInfo);
		GCHandle handle = (GCHandle)intPtr;
		handle.Target = message;
		return imageInfo;
	}

	internal static unsafe string GetFailureMessage(FailureMessageHandle* imageInfo) {
		IntPtr intPtr = new IntPtr(*(int*)imageInfo);
		GCHandle handle = (GCHandle)intPtr;
		return (string)handle.Target;
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType, or null when no lock has been stored.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe ValueType GetLockHandle() {
		if (lockHandle == null) {
			return null;
		}
		IntPtr intPtr = new IntPtr(lockHandle);
		return GCHandle.FromIntPtr(intPtr);
	}

	/// <summary>
	/// Clears the stored handle before passing the new object to `StoreLockObject`.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void SetLockObject(object value) {
		lockHandle = null;
		StoreLockObject(value);
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool LockExists() {
		int result;
		if (GetLockObject() != null) {
			result = 1;
		} else {
			result = 0;
		}
		return result != 0;
	}

	/// <summary>
	/// Creates the lock on the first reference and resets the count, so that first call leaves it
	/// at 1. Example: no lock gives a new object and a count going from 0 to 1; a second call gives
	/// 2.
	/// </summary>
	[DebuggerStepThrough]
	internal static void IncrementLockReference() {
		if (!LockExists()) {
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	/// <summary>
	/// Asserts that the count is positive. When it reaches 0 the lock object is destroyed. Example:
	/// 1 goes to 0 and the lock is destroyed.
	/// </summary>
	[DebuggerStepThrough]
	internal static void DecrementLockReference() {
		byte result;
		if (lockRefCount > 0) {
			result = 1;
		} else {
			result = 0;
		}
		Debug.Assert(result != 0, "Reference count must be greater than zero");
		lockRefCount--;
		if (lockRefCount == 0) {
			Debug.Assert(LockExists(), "Lock must be initialized");
			DestroyLockObject();
		}
	}

	/// <summary>
	/// Monitor.Enter throws on a null object, which is why the Try variants check `LockExists`
	/// first.
	/// </summary>
	[DebuggerStepThrough]
	internal static void EnterLock() {
		Monitor.Enter(GetLockObject());
	}

	[DebuggerStepThrough]
	internal static void ExitLock() {
		Monitor.Exit(GetLockObject());
	}

	/// <summary>
	/// Returns false only when no lock exists. Otherwise it blocks until the monitor is held and
	/// returns true.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock() {
		bool result = false;
		if (LockExists()) {
			EnterLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock() {
		bool result = false;
		if (LockExists()) {
			ExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Returns whether a lock exists after the increment, which `_initatexit_m` and
	/// `_initatexit_app_domain` test before allocating.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLockReference() {
		IncrementLockReference();
		return LockExists();
	}

	[DebuggerStepThrough]
	internal static void ReleaseLockReference() {
		DecrementLockReference();
	}

	/// <summary>
	/// Appends `func` to an exit list whose begin and end are passed as encoded pointers and whose
	/// capacity is counted in four-byte slots. It returns 0 once the pointer is stored. It returns
	/// -1 if `func` is null, if no lock exists, or if memory runs out.
	/// </summary>
	internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e) {
		int result;
		delegate*<void> registered = null;
		if (func == null) {
			result = -1;
		} else {
			if (TryEnterLock() == true) {
				try {
					try {
						delegate*<void>* begin = (delegate*<void>*)_decode_pointer((void*)(*(int*)__ponexitbegin_e));
						delegate*<void>* end = (delegate*<void>*)_decode_pointer((void*)(*(int*)__ponexitend_e));
						// True when the list is full, that is when the used count is at least the
						// capacity. Example: capacity 32 with 32 entries gives 31 < 32, so it
						// grows; with 31 entries, 31 < 31 is false.
						if ((uint)(*(int*)__pexit_list_size - 1) < (uint)(((int)end - (int)begin) / 4)) {
							try {
								uint growBytes;
								// The list grows by the smaller of its current size or 2048 bytes.
								// Example: capacity 32 grows by 128 bytes to 256 bytes and 64
								// slots. Capacity 600 grows by 2048 bytes to 4448 bytes and 1112
								// slots.
								if ((uint)(*(int*)__pexit_list_size * 4) < 2048u) {
									growBytes = (uint)(*(int*)__pexit_list_size * 4);
								} else {
									growBytes = 2048u;
								}
								IntPtr newSize = new IntPtr(*(int*)__pexit_list_size * 4 + growBytes);
								IntPtr oldBlock = new IntPtr(begin);
								IntPtr newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
								// The end pointer is rebased by its old offset, because the
								// reallocated block may have moved.
								end = (delegate*<void>*)((nint)newBlock.ToPointer() + (nint)end - (nint)begin);
								begin = (delegate*<void>*)newBlock.ToPointer();
								uint growCount;
								if (512u < (uint)(*(int*)__pexit_list_size)) {
									growCount = 512u;
								} else {
									growCount = (uint)(*(int*)__pexit_list_size);
								}
								*(int*)__pexit_list_size = *(int*)__pexit_list_size + (int)growCount;
							} catch (OutOfMemoryException) {
								// If the doubling allocation fails, it retries with just two more
								// slots (8 bytes). If that also fails, the outer catch swallows
								// the error and the result is -1.
								IntPtr newSize = new IntPtr(*(int*)__pexit_list_size * 4 + 8);
								IntPtr oldBlock = new IntPtr(begin);
								IntPtr newBlock = Marshal.ReAllocHGlobal(oldBlock, newSize);
								end = (delegate*<void>*)((nint)newBlock.ToPointer() + (nint)end - (nint)begin);
								begin = (delegate*<void>*)newBlock.ToPointer();
								*(int*)__pexit_list_size = *(int*)__pexit_list_size + 2;
							}
						}
						*(int*)end = (int)func;
						// Advances one four-byte slot; both pointers are then re-encoded and
						// written back.
						end = (delegate*<void>*)((nint)end + 4);
						registered = func;
						*(int*)__ponexitbegin_e = (int)_encode_pointer((void*)begin);
						*(int*)__ponexitend_e = (int)_encode_pointer((void*)end);
					} catch (OutOfMemoryException) {
					}
				} finally {
					// Runs whether or not the append succeeded, so the lock is always released.
					TryExitLock();
				}
			}
			if (registered == null) {
				result = -1;
			} else {
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Asserts the default domain. It allocates 128 bytes (32 slots), sets begin equal to end, and
	/// returns 1 only if a lock reference was obtained.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_m() {
		Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
		int num = 0;
		if (AcquireLockReference() == true) {
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)_encode_pointer((void*)intPtr);
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			num = 1;
		}
		return num;
	}

	/// <summary>
	/// Same setup as `_initatexit_m` for the app-domain list, but it returns 1 even when no lock
	/// reference was obtained.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain() {
		int num;
		if (AcquireLockReference() == true) {
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer((void*)intPtr);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		num = 1;
		return num;
	}

	/// <summary>
	/// Returns the handle of the module that defines `ThisModule`.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle() {
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
