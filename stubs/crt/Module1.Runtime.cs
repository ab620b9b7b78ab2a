// Stand-in for the C++/CLI runtime's start-up members that Module1 names and no file holds.
// Plainest members that compile: nothing in this build starts that code (it is 32-bit runtime
// plumbing), so none of them does any work.

using CrtImplementationDetails;

namespace CrtImplementationDetails {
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

internal struct FailureMessageHandle {
}

internal class ThisModule {
}

internal partial class Module1 {
	internal static bool perProcessInitialized;
	internal static bool initialized;
	internal static bool nativeInitialized;
	internal static int moduleReferenceCount;
	internal static bool nativeInitializedByThisDomain;
	internal static uint __exit_list_size_m;
	internal static unsafe delegate*<void>* __onexitbegin_m;
	internal static unsafe delegate*<void>* __onexitend_m;
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static __enative_startup_state __native_startup_state;

	internal static bool HasPerProcessInitializers() {
		return false;
	}

	internal static bool HasNativeInitializers() {
		return false;
	}

	internal static void InitializeDefaultDomainCore() {
	}

	internal static unsafe void InitializeModule(LanguageSupport* imageInfo) {
	}

	internal static void CallUninitializeDefaultDomain() {
	}

	internal static void StoreLockObject(object value) {
	}

	internal static object GetLockObject() {
		return null;
	}

	internal static void DestroyLockObject() {
	}

	internal static void _exit_callback() {
	}

	internal static void _app_exit_callback() {
	}
}
