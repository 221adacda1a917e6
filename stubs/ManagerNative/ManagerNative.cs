// STAND-IN: replaces the C++ half of 005_part's mixed assembly, which the repository does not hold: the C++
// runtime's start-up and shutdown state that Module1 uses (the other half of the partial class Module1), the
// C++ standard-library and module-runtime types, the native callback and WinHTTP structures, and the native
// B2CTokenProvider and TokenConsumptionTracker classes. Native types are opaque here; Module1's unmanaged
// externs have no body on this runtime, which refuses to load the class Module1 at all, so none of this
// runs: it lets Module1 compile. Compiled into WelvidexAiAssistantManagerNet (005_part).
#pragma warning disable CS8981 // the native names are lower-case
using System;

internal partial class Module1
{
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static bool ShutdownComplete, ManagedInitialized, NativeExitPending, NativeInitialized;
	internal static int ModuleReferenceCount;
	internal static unsafe delegate*<void>* __onexitbegin_m, __onexitend_m;
	internal static ulong __exit_list_size_m;
	private static object storedLock;

	internal static bool HasManagedPart() => ManagedInitialized;
	internal static bool HasNativePart() => NativeInitialized;
	internal static void FailModuleLoad() => throw new ModuleRuntime.ModuleLoadException("The C++ module failed to load.");
	internal static unsafe void InitializeRuntime(ModuleRuntime.LanguageSupport* t) { ManagedInitialized = true; NativeInitialized = true; }
	internal static void MarkShutdownComplete() => ShutdownComplete = true;
	internal static void SetStoredLock(object value) => storedLock = value;
	internal static object GetStoredLock() => storedLock;
	internal static void ClearStoredLock() => storedLock = null;
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }
}

internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

internal struct NativeLong8 { }
internal struct _WINHTTP_URL_COMPONENTS { }
internal struct _EXCEPTION_POINTERS { }
internal struct NativeCallbackB { } internal struct NativeCallbackC { } internal struct NativeCallbackD { } internal struct NativeCallbackE { } internal struct NativeCallbackF { }
internal struct NativeCallbackG { } internal struct NativeCallbackH { } internal struct NativeCallbackI { } internal struct NativeCallbackJ { } internal struct NativeCallbackK { }
internal struct NativeCallbackL { } internal struct NativeCallbackM { } internal struct NativeCallbackN { } internal struct NativeCallbackO { } internal struct NativeCallbackP { }
internal struct NativeCallbackQ { } internal struct NativeCallbackR { } internal struct NativeCallbackS { } internal struct NativeCallbackT { } internal struct NativeCallbackU { }
internal struct NativeCallbackV { }

namespace d
{
	internal struct __clr_placement_new_t { }
}

namespace std
{
	internal struct NativeObject { }
	internal struct NativeIterator { }
	internal struct NativeStringA { }
	internal struct NativeStringB { }
	internal struct NativeStringBuffer { }
	internal struct NativeStringRef { }
	internal struct NativeStringView { }
	internal struct _Container_base0 { }
	internal struct exception_ptr { }
}

namespace ModuleRuntime
{
	internal struct Progress { }
	internal struct LanguageSupport { }
	internal sealed class ThisModule { }

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message) { }
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
	}

	internal sealed class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException) { NestedException = nestedException; }

		public Exception NestedException { get; }
	}

	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal void AddHandler(EventHandler handler) => AppDomain.CurrentDomain.ProcessExit += handler;
	}
}

namespace Welvidex.AIAssistantManager.Native
{
	internal struct B2CTokenProvider { }
	internal struct TokenConsumptionTracker { }
}
