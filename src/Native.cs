using System.Runtime.InteropServices;

// The native types that the Core.dll and Windows declarations in Module1 and Form1 use.

internal struct HWND__ {
	public int unused;
}

internal struct HINSTANCE__ {
	public int unused;
}

internal struct tagRECT {
	public int left;
	public int top;
	public int right;
	public int bottom;
}

internal struct _EXCEPTION_POINTERS {
	public unsafe void* ExceptionRecord;
	public unsafe void* ContextRecord;
}

internal struct _LinphoneCore {
}

[StructLayout(LayoutKind.Sequential)]
internal struct _MSList {
	public unsafe _MSList* next;
	public unsafe _MSList* prev;
	public unsafe void* data;
}

/// <summary>
/// One event of the core: the same fields in the same order as the C struct.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct events_log_data {
	public int type;
	public int callid;
	public int replacedid;
	public unsafe sbyte* from;
	public unsafe sbyte* address;
	public unsafe sbyte* error;
	public unsafe sbyte* command;
}

internal partial class Module1 {
	/// <summary>
	/// The core that get_core() handed out once it was created; null while no core exists.
	/// </summary>
	internal static unsafe _LinphoneCore* core;
}

internal static class Program {
	[System.STAThread]
	private static int Main(string[] args) {
		return Module1.main(args);
	}
}
