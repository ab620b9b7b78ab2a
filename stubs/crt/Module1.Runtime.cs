// Stand-in for the C++/CLI runtime's start-up members that Module1 names and no file holds.
// Plainest members that compile: nothing in this build starts that code (it is 32-bit runtime
// plumbing), so none of them does any work.

using b;

namespace b {
	internal class Progress {
		internal enum State {
		}
	}
}

internal enum __enative_startup_state {
	__uninitialized
}

internal struct LanguageSupport {
}

internal struct bh {
}

internal class ThisModule {
}

internal partial class Module1 {
	internal static bool dk;
	internal static bool dl;
	internal static bool dm;
	internal static int dn;
	internal static bool dw;
	internal static uint ea;
	internal static unsafe delegate*<void>* eb;
	internal static unsafe delegate*<void>* ec;
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;

	internal static bool el() {
		return false;
	}

	internal static bool em() {
		return false;
	}

	internal static void ep() {
	}

	internal static unsafe void fe(LanguageSupport* imageInfo) {
	}

	internal static void fh() {
	}

	internal static void ft(object value) {
	}

	internal static object fu() {
		return null;
	}

	internal static void fv() {
	}

	internal static void _exit_callback() {
	}

	internal static void _app_exit_callback() {
	}
}
