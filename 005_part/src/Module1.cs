/*
 * Provides the module-level runtime for a mixed native and managed library. It declares
 * fixed-address state, and binds entry points both in system DLLs (Windows, WinHTTP, the C
 * runtime) and in native code inside this image. It also bridges native token-consumption calls to
 * TokenConsumptionService. Load and unload are coordinated through a shared reference count and
 * one-shot shutdown flag, and load failures are reported with an error message held in a GC
 * handle. Callers must allocate that handle before setting or reading its message and free it
 * last. A nestable lock object and the per-module and per-appdomain exit lists are also set up
 * here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Welvidex.AIAssistantManager.Native;
using static WelvidexAiAssistantManagerNet.TokenConsumptionService;

internal partial class Module1
{
	/// <summary>
	/// Set to 1 by the first OnProcessExit call through Interlocked.Exchange, so later calls skip
	/// the exit work. ClearShutdownFlag resets it to 0. The attribute keeps every static in this
	/// class at one address that native code can hold.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int ShutdownStarted;

	/// <summary>
	/// Cleared to its default value by ClearInitializerProgress; the same holds for ExitProgress,
	/// ModuleProgress and CallbackProgress through their own Clear methods.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ModuleRuntime.Progress InitializerProgress;

	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ModuleRuntime.Progress ExitProgress;

	/// <summary>
	/// While this is 0, OnProcessExit returns without doing anything. ClearUnloadRegistered resets
	/// it.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int UnloadRegistered;

	/// <summary>
	/// Reset to false by ClearInitialized.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static bool IsInitialized;

	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ModuleRuntime.Progress ModuleProgress;

	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ModuleRuntime.Progress CallbackProgress;

	/// <summary>
	/// Nesting count kept by IncrementLockDepth and DecrementLockDepth. When it returns to 0, the
	/// stored lock is cleared.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static int LockDepth;

	/// <summary>
	/// Raw GCHandle pointer. GetStoredValue turns it back into a handle only when it is non-null,
	/// and SetStoredValue nulls it before storing a new lock.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe void* LockOwnerHandle;

	/// <summary>
	/// End of the appdomain exit list. _initatexit_app_domain sets it equal to the begin pointer,
	/// which marks an empty list.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Capacity of the appdomain exit list in entries, not in bytes.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the appdomain exit list, stored in EncodePointer form. It must go through
	/// DecodePointer before it is dereferenced.
	/// </summary>
	[global::System.Runtime.CompilerServices.FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Windows reverses the per-process encoding applied by EncodePointer. A pointer that was never
	/// encoded comes back as a different value.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, PreserveSig = true)]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[global::System.Security.SecurityCritical]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Windows scrambles the pointer with a per-process secret, so the stored exit-list address
	/// cannot be used directly.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", ExactSpelling = true, PreserveSig = true)]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[global::System.Security.SecurityCritical]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// MarshalAs U1 reads the native return as a single byte, where zero means false.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IsNativeValueSet(std.NativeObject* p0);

	/// <summary>
	/// These MethodImpl(Unmanaged) externs have no DllImport, so the runtime binds them to native
	/// code inside this same image rather than to a named DLL. SuppressUnmanagedCodeSecurity skips
	/// the unmanaged-code permission demand on each call.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* AssignCString(std.NativeObject* retval, char* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* AssignNativeObject(std.NativeObject* retval, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* AppendCString(std.NativeObject* retval, char* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* AppendNativeObject(std.NativeObject* retval, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ReleaseNativeObject(std.NativeObject* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe char* GetNativeCharPointer(std.NativeObject* p0);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* CompareCString(std.NativeObject* retval, char* p1);

	/// <summary>
	/// The VCRUNTIME140 imports handle native C++ exception objects as they cross managed frames.
	/// SetLastError lets Marshal.GetLastWin32Error read the Windows error after a call.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern int __CxxQueryExceptionSize();

	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxDetectRethrow(void* p0);

	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConcatNativeObjects(std.NativeObject* retval, std.NativeObject* p1);

	/// <summary>
	/// Releases what a NativeObject holds through its pointer; it returns nothing.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyNativeObject(std.NativeObject* p0);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe B2CTokenProvider* GetB2CTokenProvider();

	/// <summary>
	/// Twenty-one overloads, ConstructFromCallbackB through ConstructFromCallbackV, share one
	/// shape: a callback pointer of a distinct type plus a NativeObject pointer.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackB(NativeCallbackB* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackC(NativeCallbackC* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackD(NativeCallbackD* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackE(NativeCallbackE* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackF(NativeCallbackF* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackG(NativeCallbackG* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackH(NativeCallbackH* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackI(NativeCallbackI* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackJ(NativeCallbackJ* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackK(NativeCallbackK* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackL(NativeCallbackL* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackM(NativeCallbackM* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackN(NativeCallbackN* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackO(NativeCallbackO* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackP(NativeCallbackP* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackQ(NativeCallbackQ* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackR(NativeCallbackR* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackS(NativeCallbackS* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackT(NativeCallbackT* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackU(NativeCallbackU* p0, std.NativeObject* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ConstructFromCallbackV(NativeCallbackV* p0, std.NativeObject* p1);

	/// <summary>
	/// Both NativeStringRef arguments are passed by value, not by pointer, unlike most imports
	/// here.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void AssignStringRange(std.NativeStringRef p0, std.NativeStringRef p1, char* p2);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* ReplaceNativeRange(std.NativeObject* retval, std.NativeStringView p1, std.NativeStringView p2, std.NativeIterator* p3);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringRef* GetStringRefA(std.NativeObject* p0, std.NativeStringRef* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringRef* GetStringRefB(std.NativeObject* p0, std.NativeStringRef* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ClearNativeObject(std.NativeObject* p0);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringBuffer* AssignBufferRange(std.NativeStringBuffer* retval, std.NativeStringBuffer* p1, ulong p2, ulong p3);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ulong FindBufferChar(std.NativeStringBuffer* p0, sbyte p1, ulong p2);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe ulong FindBufferBuffer(std.NativeStringBuffer* p0, std.NativeStringBuffer* p1, ulong p2);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringView* GetBufferView(std.NativeStringBuffer* p0, std.NativeStringView* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringView* GetBufferViewEnd(std.NativeStringBuffer* p0, std.NativeStringView* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringBuffer* AssignBufferBytes(std.NativeStringBuffer* p0, sbyte* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringBuffer* AppendBufferBytes(std.NativeStringBuffer* p0, sbyte* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringBuffer* ClearBuffer(std.NativeStringBuffer* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringA* AssignStringA(std.NativeStringA* retval, char* p1, std._Container_base0* p2);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeStringB* AssignStringB(std.NativeStringB* retval, sbyte* p1, std._Container_base0* p2);

	/// <summary>
	/// Treats the NativeStringRef storage as a NativeStringA and forwards to AssignStringA, so both
	/// types must share one layout. Returning retval lets calls be chained.
	/// </summary>
	internal static unsafe std.NativeStringRef* AssignStringRef(std.NativeStringRef* retval, char* text, std._Container_base0* container)
	{
		AssignStringA((std.NativeStringA*)retval, text, container);
		return retval;
	}

	/// <summary>
	/// Same pattern as AssignStringRef: the NativeStringView storage is handled as a NativeStringB
	/// and filled by AssignStringB.
	/// </summary>
	internal static unsafe std.NativeStringView* AssignStringView(std.NativeStringView* retval, sbyte* text, std._Container_base0* container)
	{
		AssignStringB((std.NativeStringB*)retval, text, container);
		return retval;
	}

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeIterator* AdvanceIterator(std.NativeIterator* retval);

	/// <summary>
	/// WinHTTP is used in its documented order: WinHttpOpen, WinHttpConnect, WinHttpOpenRequest,
	/// WinHttpSendRequest, WinHttpReceiveResponse, then WinHttpReadData until no bytes remain. Each
	/// handle is closed with WinHttpCloseHandle. The int results are Win32 BOOLs, where zero means
	/// failure.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int WinHttpReadData(void* p0, void* p1, uint p2, uint* p3);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseBuffer(std.NativeStringBuffer* p0);

	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int WinHttpReceiveResponse(void* p0, void* p1);

	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int WinHttpSendRequest(void* p0, char* p1, uint p2, void* p3, uint p4, uint p5, ulong p6);

	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* WinHttpOpenRequest(void* p0, char* p1, char* p2, char* p3, char* p4, char** p5, uint p6);

	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int WinHttpCloseHandle(void* p0);

	/// <summary>
	/// The ushort is the server port, and the returned pointer is a connection handle. It is null
	/// on failure.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* WinHttpConnect(void* p0, char* p1, ushort p2, uint p3);

	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe void* WinHttpOpen(char* p0, uint p1, char* p2, char* p3, uint p4);

	/// <summary>
	/// Splits a URL into host, path and port fields of the given components structure. The
	/// structure must be prepared before the call.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("WINHTTP.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int WinHttpCrackUrl(char* p0, uint p1, uint p2, _WINHTTP_URL_COMPONENTS* p3);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.NativeObject* GetNativeObjectCopy(std.NativeObject* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseExceptionPointer(std.exception_ptr* p0);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.exception_ptr* AssignExceptionPointer(std.exception_ptr* retval, std.exception_ptr* p1);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ReleaseTokenTracker(TokenConsumptionTracker* p0);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe TokenConsumptionTracker* CopyTokenTracker(TokenConsumptionTracker* retval);

	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* _getFiberPtrId();

	/// <summary>
	/// Runs the C runtime's termination work, such as atexit handlers and stream flushing, without
	/// ending the process. CleanupNativeRuntime calls it only while NativeExitPending is set.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("api-ms-win-crt-runtime-l1-1-0.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void _cexit();

	/// <summary>
	/// Blocks the calling thread for the given number of milliseconds.
	/// </summary>
	[global::System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void Sleep(uint p0);

	[global::System.Runtime.InteropServices.DllImport("api-ms-win-crt-runtime-l1-1-0.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern void abort();

	/// <summary>
	/// Sets up the C runtime's stack-buffer-overrun cookie. The cookie has to be in place before
	/// protected native code runs.
	/// </summary>
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	[global::System.Runtime.InteropServices.DllImport("VCRUNTIME140.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
	[global::System.Security.SuppressUnmanagedCodeSecurity]
	[global::System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.Unmanaged)]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// Allocates nothing: it returns the caller's storage _Where, so size and the tag are ignored.
	/// Construction then happens in memory the caller already owns.
	/// </summary>
	internal static unsafe void* PlacementAllocate(ulong size, void* _Where, global::d.__clr_placement_new_t tag)
	{
		return _Where;
	}

	/// <summary>
	/// Native entry point for the token check. It converts the UTF-16 feature name to a string,
	/// calls the static TrackTokenConsumption from TokenConsumptionService, and copies the three
	/// ref results back through the caller's pointers.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TrackTokenConsumptionNative(TokenConsumptionTracker* t, char* featureName, double inputTokens, double outputTokens, double cacheTokens, int* statusCode, double* maximum, double* current)
	{
		// new string(char*) reads up to the first null character, so featureName must be
		// null-terminated.
		string featureName2 = new string(featureName);
		// The locals start at zero. If the service leaves a value untouched, the caller receives 0
		// rather than whatever its buffer held.
		int StatusCode = 0;
		double Maximum = 0;
		double Current = 0;
		// The three out pointers are written unconditionally after this call, so each must point
		// to writable memory even when the result is false.
		bool result = TrackTokenConsumption(featureName2, inputTokens, outputTokens, cacheTokens, ref StatusCode, ref Maximum, ref Current);
		*statusCode = StatusCode;
		*maximum = Maximum;
		*current = Current;
		return result;
	}

	/// <summary>
	/// Same bridge as TrackTokenConsumptionNative, with a second null-terminated string naming the
	/// consumption type and InspectTokenConsumption as the target.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool InspectTokenConsumptionNative(TokenConsumptionTracker* t, char* featureName, char* consumptionType, int* statusCode, double* maximum, double* current)
	{
		string featureName2 = new string(featureName);
		string consumptionType2 = new string(consumptionType);
		int StatusCode = 0;
		double Maximum = 0;
		double Current = 0;
		bool result = InspectTokenConsumption(featureName2, consumptionType2, ref StatusCode, ref Maximum, ref Current);
		*statusCode = StatusCode;
		*maximum = Maximum;
		*current = Current;
		return result;
	}

	/// <summary>
	/// Every Throw helper here always throws, so a call to one never returns to its caller.
	/// </summary>
	internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
	{
		// Carries both exceptions: innerException is the failure that stopped loading, and
		// nestedException came from cleaning up after it.
		throw new global::ModuleRuntime.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new global::ModuleRuntime.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadExceptionWithInner(string errorMessage, Exception innerException)
	{
		throw new global::ModuleRuntime.ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds the handler to the module uninitializer's unload handler list.
	/// </summary>
	internal static void RegisterUnloadHandler(EventHandler handler)
	{
		global::ModuleRuntime.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reports whether managed code may run for the current native DllMain reason.
	/// </summary>
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		uint reason = __scrt_native_dllmain_reason;
		// Windows uses 0 for process detach and 1 for process attach. Both return false, and any
		// reason of 2 or more returns true.
		if (reason <= 1u)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns 0 regardless of cookie. GC.KeepAlive receives a boxed int.MaxValue.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe int KeepAliveCookie(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool CanRunShutdownCleanup()
	{
		// True in two cases: a managed part exists but is not yet initialized, or a native part
		// exists, is not initialized and its startup state is still the default value. In all
		// other cases it is false.
		return (HasManagedPart() && !ManagedInitialized) || (HasNativePart() && !NativeInitialized && __scrt_current_native_startup_state == default(__scrt_native_startup_state));
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool IsShutdownComplete()
	{
		return ShutdownComplete;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearUnloadRegistered()
	{
		UnloadRegistered = 0;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearShutdownFlag()
	{
		ShutdownStarted = 0;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearInitialized()
	{
		IsInitialized = false;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearModuleProgress()
	{
		ModuleProgress = default;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearInitializerProgress()
	{
		InitializerProgress = default;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearCallbackProgress()
	{
		CallbackProgress = default;
	}

	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ClearExitProgress()
	{
		ExitProgress = default;
	}

	/// <summary>
	/// Stores the default-appdomain message in the handle first, so whatever FailModuleLoad does
	/// afterwards can report it.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void OnDefaultAppDomainLoadFailed(global::ModuleRuntime.LanguageSupport* t)
	{
		SetHandleMessage((NativeLong8*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		FailModuleLoad();
	}

	/// <summary>
	/// Records the registration-failure message, then registers OnProcessExit through the module
	/// uninitializer.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void OnUnloadRegistrationFailed(global::ModuleRuntime.LanguageSupport* t)
	{
		SetHandleMessage((NativeLong8*)t, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUnloadHandler(OnProcessExit);
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Clears managed and native state in a fixed order. The exit callback runs first, then the
	/// managed flag is cleared. The C runtime is torn down only if a native exit is pending, and
	/// the native flag is cleared last. It returns 0 whatever cookie holds.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe int CleanupNativeRuntime(void* cookie)
	{
		_exit_callback();
		ManagedInitialized = false;
		if (NativeExitPending)
		{
			// _cexit runs before the startup state is reset. The state is reset and the pending
			// flag cleared only after that teardown has happened.
			_cexit();
			__scrt_current_native_startup_state = default(__scrt_native_startup_state);
			NativeExitPending = false;
		}
		// This is cleared on both paths, whether or not a native exit was pending.
		NativeInitialized = false;
		return 0;
	}

	/// <summary>
	/// Process-exit handler. Only the first call after unload registration does any work.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[global::System.Runtime.ConstrainedExecution.PrePrepareMethod]
	internal static void OnProcessExit(object sender, EventArgs e)
	{
		// Exchange returns the previous value, so exactly one caller sees 0 and continues. Any
		// concurrent or repeated call sees 1 and falls through.
		if (UnloadRegistered != 0 && global::System.Threading.Interlocked.Exchange(ref ShutdownStarted, 1) == 0)
		{
			// The decrement result is captured before the callback runs. For example, a count of 2
			// drops to 1: the callback runs but shutdown is not marked complete. A count of 1
			// drops to 0 and also marks completion.
			bool isLast = global::System.Threading.Interlocked.Decrement(ref ModuleReferenceCount) == 0;
			RunAppExitCallback();
			if (isLast)
			{
				MarkShutdownComplete();
			}
		}
	}

	/// <summary>
	/// Undoes the reference taken by InitializeWithHandle after a load failure. It repeats
	/// OnProcessExit's decrement, callback and completion steps without the one-shot guard.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[global::System.Runtime.ConstrainedExecution.PrePrepareMethod]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void ReleaseHandleOnFailure(global::ModuleRuntime.LanguageSupport* t, Exception innerException)
	{
		try
		{
			bool isLast = global::System.Threading.Interlocked.Decrement(ref ModuleReferenceCount) == 0;
			RunAppExitCallback();
			if (isLast)
			{
				MarkShutdownComplete();
			}
		}
		catch (Exception nestedException)
		{
			// A failure during cleanup is rethrown together with the original load error, so
			// neither exception is lost.
			ThrowNestedLoadException(innerException, nestedException);
		}
	}

	/// <summary>
	/// Gives the support block a fresh GC handle with a null target. It returns the same pointer so
	/// the call can be chained.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe global::ModuleRuntime.LanguageSupport* AllocateNativeHandle(global::ModuleRuntime.LanguageSupport* t)
	{
		AllocateGcHandle((NativeLong8*)t);
		return t;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeNativeHandle(global::ModuleRuntime.LanguageSupport* t)
	{
		FreeGcHandle((NativeLong8*)t);
	}

	/// <summary>
	/// Load entry: sets a default error message, takes a module reference, then runs
	/// InitializeRuntime. Any failure undoes the reference and rethrows as a ModuleLoadException.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Runtime.ConstrainedExecution.ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void InitializeWithHandle(global::ModuleRuntime.LanguageSupport* t)
	{
		bool countIncremented = false;
		try
		{
			// This message is in place before any work starts, so a failure at any later point
			// still has text to report.
			SetHandleMessage((NativeLong8*)t, "The C++ module failed to load.\n");
			try
			{
			}
			finally
			{
				// The increment sits in a finally block so it cannot be split from setting
				// countIncremented. The catch then undoes it only when it actually happened.
				global::System.Threading.Interlocked.Increment(ref ModuleReferenceCount);
				countIncremented = true;
			}
			InitializeRuntime(t);
		}
		catch (Exception innerException)
		{
			// If the failure came before the increment, no reference exists to give back, and
			// ReleaseHandleOnFailure is skipped.
			if (countIncremented)
			{
				ReleaseHandleOnFailure(t, innerException);
			}
			// The message is read from the handle at failure time, so it reflects the latest
			// SetHandleMessage call rather than only the default set above.
			ThrowModuleLoadExceptionWithInner(GetHandleMessage((NativeLong8*)t), innerException);
		}
	}

	/// <summary>
	/// The first eight bytes at t hold a GCHandle as a long. This rebuilds the handle and casts its
	/// target to string, so a null target gives null.
	/// </summary>
	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe string GetHandleMessage(NativeLong8* t)
	{
		long handleValue = *(long*)t;
		IntPtr value = new IntPtr(handleValue);
		GCHandle handle = (GCHandle)value;
		return (string)handle.Target;
	}

	/// <summary>
	/// Replaces the handle's target in place. The handle value stored at t does not change, so
	/// earlier readers of the slot still see the new message.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe NativeLong8* SetHandleMessage(NativeLong8* t, string message)
	{
		long handleValue = *(long*)t;
		IntPtr value = new IntPtr(handleValue);
		GCHandle handle = (GCHandle)value;
		handle.Target = message;
		return t;
	}

	/// <summary>
	/// Frees the GCHandle and then zeroes the slot. The slot must not be passed to the Get or Set
	/// helpers again until AllocateGcHandle fills it.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void FreeGcHandle(NativeLong8* t)
	{
		long handleValue = *(long*)t;
		IntPtr value = new IntPtr(handleValue);
		GCHandle handle = (GCHandle)value;
		handle.Free();
		*(long*)t = 0L;
	}

	[global::System.Security.SecuritySafeCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe NativeLong8* AllocateGcHandle(NativeLong8* t)
	{
		// GCHandle.Alloc(null) creates a normal (strong) handle with no target yet.
		// SetHandleMessage fills the target later.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)t = intPtr.ToInt64();
		return t;
	}

	/// <summary>
	/// Returns the boxed GCHandle stored in LockOwnerHandle, or null when no pointer is held.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe ValueType GetStoredValue()
	{
		if (LockOwnerHandle != null)
		{
			IntPtr value = new IntPtr(LockOwnerHandle);
			return GCHandle.FromIntPtr(value);
		}
		return null;
	}

	/// <summary>
	/// LockOwnerHandle is nulled first, then the object is handed to SetStoredLock.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe void SetStoredValue(object value)
	{
		LockOwnerHandle = null;
		SetStoredLock(value);
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool HasStoredValue()
	{
		return GetStoredLock() != null;
	}

	/// <summary>
	/// Creates the lock object on first entry and starts the depth at 0, then counts this entry.
	/// For example, the first call leaves the depth at 1 and a nested call raises it to 2.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void IncrementLockDepth()
	{
		if (!HasStoredValue())
		{
			SetStoredValue(new object());
			LockDepth = 0;
		}
		LockDepth++;
	}

	/// <summary>
	/// Each IncrementLockDepth must be matched by one call here. The stored lock is cleared when
	/// the count returns to 0, so a later increment creates a new lock object.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void DecrementLockDepth()
	{
		LockDepth--;
		if (LockDepth == 0)
		{
			ClearStoredLock();
		}
	}

	/// <summary>
	/// Monitor.Enter and Monitor.Exit both work on the object returned by GetStoredLock, so the
	/// matching exit must happen before that object is cleared or replaced.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void EnterStoredLock()
	{
		global::System.Threading.Monitor.Enter(GetStoredLock());
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ExitStoredLock()
	{
		global::System.Threading.Monitor.Exit(GetStoredLock());
	}

	/// <summary>
	/// Enters the monitor only when a lock object exists, and returns whether it did. A false
	/// result means there is nothing for TryExitStoredLock to release.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterStoredLock()
	{
		bool result = false;
		if (HasStoredValue())
		{
			EnterStoredLock();
			result = true;
		}
		return result;
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitStoredLock()
	{
		bool result = false;
		if (HasStoredValue())
		{
			ExitStoredLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Increments the nesting depth, which also creates the lock object if needed, then reports
	/// whether a lock is now stored.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal static bool IncrementAndCheckStored()
	{
		IncrementLockDepth();
		return HasStoredValue();
	}

	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static void ReleaseLockDepth()
	{
		DecrementLockDepth();
	}

	/// <summary>
	/// Sets up the per-module exit list, returning 1 when it was created and 0 otherwise.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe int _initatexit_m()
	{
		int result = 0;
		if (IncrementAndCheckStored())
		{
			// 256 bytes hold 32 eight-byte function pointers on a 64-bit process, which matches
			// the capacity of 32 set below.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			// The end pointer takes the encoded begin value, so begin equals end and the list
			// starts empty.
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m, applied to the appdomain exit list. This one returns 1 whether
	/// or not the list was created.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		if (IncrementAndCheckStored())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// Returns the handle of the module that defines ModuleRuntime.ThisModule, which is the module
	/// holding this code.
	/// </summary>
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(global::ModuleRuntime.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Resolves a method token to a callable native entry point in this module.
	/// </summary>
	[global::System.Security.SecurityCritical]
	[global::System.Diagnostics.DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		// The pointer's value is used as a 32-bit metadata token, keeping only its low 32 bits.
		// For example, 0x06000012 names row 0x12 of the MethodDef table. ResolveMethodHandle finds
		// that method, and GetFunctionPointer returns its entry address.
		return (delegate*<void*>)moduleHandle.ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
	}
}
