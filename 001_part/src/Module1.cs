/*
 * Connects native provider and list structures to managed cloud-storage picker objects, and
 * carries the module's load, unload and exit-table state. Static fields marked
 * FixedAddressValueType hold initialization progress, a per-domain exit table and a
 * reference-counted lock object. InitializeModule raises appDomainCount, and OnDomainUnload or
 * CleanupOnFailure lower it, tearing the module down when it reaches zero. Native structs keep
 * GCHandles in pointer-sized slots at fixed byte offsets, and paired Alloc, Set, Get and Free
 * helpers turn those slots into managed strings, pickers, callbacks and lists. Provider entry
 * points run their managed work inside try/catch, pass any exception to RecordError and return -1,
 * null or false instead, while the Base methods answer with fixed values, do nothing or call
 * delete.
 */
using global::System;
using global::System.Reflection;
using global::System.Diagnostics;
using global::System.Threading;
using global::System.Runtime.CompilerServices;
using global::System.Runtime.InteropServices;
using global::System.Runtime.ConstrainedExecution;
using global::System.Security;
using global::Microsoft.Win32;

internal unsafe partial class Module1
{
    /// <summary>
    /// Set to 1 by the first OnDomainUnload call that passes its exchange, which keeps later unload
    /// events from repeating the teardown; ResetUninitialized sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleUninitialized;

    /// <summary>
    /// Progress value for one startup stage; like nativeInitState, processInitState and
    /// domainInitState below, it is cleared through its own Reset method, which writes the zero
    /// state.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State vtableInitState;

    [FixedAddressValueType]
    internal static bool defaultDomainFlag;

    [FixedAddressValueType]
    internal static b.Progress.State nativeInitState;

    /// <summary>
    /// OnDomainUnload skips all teardown while this is 0, so an unload event that arrives before
    /// the module is marked initialized does nothing.
    /// </summary>
    [FixedAddressValueType]
    internal static int moduleInitialized;

    [FixedAddressValueType]
    internal static b.Progress.State processInitState;

    [FixedAddressValueType]
    internal static b.Progress.State domainInitState;

    /// <summary>
    /// Slot capacity of the per-domain exit table; _initatexit_app_domain sets it to 32 together
    /// with a 128-byte block.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Holds the address returned by _encode_pointer for the per-domain exit table, not the raw
    /// block address, so it has to go through _decode_pointer before use.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Starts equal to the begin pointer, which marks the table as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Raw value of the GCHandle for the shared lock object; null means no handle is held, and
    /// GetLockHandle then returns null.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;

    /// <summary>
    /// Count of references taken with AddLockReference; when RemoveLockReference or
    /// ReleaseLockReference brings it to 0, FreeLockHandle runs and the next AddLockReference
    /// starts a new lock object at count 1.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _getFiberPtrId();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int code);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowLoadFailure(string message, Exception innerException);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowLoadFailure(string message);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AbortModule();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void ThrowNestedLoadFailure(Exception innerException, Exception nestedException);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void RegisterUnloadHandler(EventHandler handler);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    /// <summary>
    /// Both exit-table initializers use this so that their begin and end fields hold encoded
    /// addresses.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encode_pointer(void* pointer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _decode_pointer(void* pointer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* _encoded_null();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* pointers);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    /// <summary>
    /// Takes a byte count; the list factories below request 12 bytes and treat a null result as an
    /// allocation that did not happen.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxDetectRethrow(void* exception);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* pointer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxExceptionFilter(void* exception, void* type, int adjustment, void* buffer);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int __CxxRegisterExceptionObject(void* exception, void* storage);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* DeleteProvider(WzWXF.CloudProvider* provider, uint flags);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern WzWXF.WzSvcProviderIDs GetProviderId(WzWXF.CloudProvider* provider);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int ProviderGetValue(WzWXF.CloudProvider* provider);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ProviderCheckA(WzWXF.CloudProvider* provider);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ProviderCheckB(WzWXF.CloudProvider* provider);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ProviderCheckC(WzWXF.CloudProvider* provider);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ProviderCheckD(WzWXF.CloudProvider* provider);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern char* _wcsdup(char* source);

    /// <summary>
    /// Returns 0 on success and a nonzero CRT error code otherwise; GetErrorDescription tests for
    /// that.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int wcscpy_s(char* destination, uint size, char* source);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int _purecall();

    /// <summary>
    /// Returns 0 when the handle does not identify an existing window, which ValidateWindow turns
    /// into nint.Zero.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int IsWindow(HWND__* hwnd);

    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void free(void* pointer);

    /// <summary>
    /// The CopyString wrappers call this with fixed destination capacities.
    /// </summary>
    [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int wcsncpy_s(char* destination, uint size, char* source, uint count);

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInDllMain()
    {
        // uint.MaxValue in __native_dllmain_reason marks that no DllMain call is in progress; any
        // other value is a DllMain reason code.
        return __native_dllmain_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessAttach()
    {
        // Reason 1 is the Windows DLL_PROCESS_ATTACH code.
        return (__native_dllmain_reason == 1);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessDetach()
    {
        // Reason 0 is the Windows DLL_PROCESS_DETACH code.
        return (__native_dllmain_reason == 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInVcclrit()
    {
        // Same uint.MaxValue marker, read from __native_vcclrit_reason.
        return __native_vcclrit_reason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        // True outside DllMain, whenever __native_vcclrit_reason is set, or inside DllMain for any
        // reason other than attach (1) or detach (0); e.g. DllMain reason 2 with no vcclrit reason
        // returns true, while reason 1 returns false.
        return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (!(__native_dllmain_reason == 1) && !(__native_dllmain_reason == 0));
    }

    internal static int DoNothing(void* cookie)
    {
        // Ignores the cookie and returns 0; KeepAlive here receives a boxed constant, so it holds
        // no object of the caller's.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsNativeInitialization()
    {
        // The second branch also requires __native_startup_state to be __uninitialized, so once
        // native startup has moved past that state only the first branch can still ask for
        // initialization.
        return gf() && !cu || (gg() && !cw && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsUninitialization()
    {
        return cv;
    }

    internal static void ResetInitialized()
    {
        // OnDomainUnload tests this field first, so clearing it makes any later unload event skip
        // teardown until the module is marked initialized again.
        moduleInitialized = 0;
    }

    internal static void ResetUninitialized()
    {
        // Clearing this lets the exchange in OnDomainUnload succeed once more, so a later unload
        // event can run teardown again.
        moduleUninitialized = 0;
    }

    internal static void ResetDefaultDomainFlag()
    {
        defaultDomainFlag = false;
    }

    internal static void ResetProcessInitState()
    {
        processInitState = (b.Progress.State)0;
    }

    internal static void ResetNativeInitState()
    {
        nativeInitState = (b.Progress.State)0;
    }

    internal static void ResetDomainInitState()
    {
        domainInitState = (b.Progress.State)0;
    }

    internal static void ResetVtableInitState()
    {
        vtableInitState = (b.Progress.State)0;
    }

    internal static void InitializeDefaultAppDomain(b.LanguageSupport* s)
    {
        // The message is stored before the work starts so that, if the next call throws, the text
        // ReadMessage later gives back names this step.
        AssignMessage((MessageHandle*)s, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        gj();
    }

    [DebuggerStepThrough]
    internal static void InitializeUnloadHandler(b.LanguageSupport* s)
    {
        // Records the failure text for this step first, then subscribes OnDomainUnload through
        // RegisterUnloadHandler so unload events reach the teardown logic.
        AssignMessage((MessageHandle*)s, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(OnDomainUnload);
    }

    internal static void RunAppExitCallbacks()
    {
        // CleanupOnFailure calls this wrapper, while OnDomainUnload calls _app_exit_callback
        // directly.
        _app_exit_callback();
    }

    internal static int UninitializeNative(void* cookie)
    {
        // The exit callbacks run before the flags are cleared, and the CRT is torn down only when
        // this module started it.
        _exit_callback();
        cu = false;
        // Resetting __native_startup_state to __uninitialized lets the second branch of
        // NeedsNativeInitialization ask for startup again later.
        if (nativeStartedByModule)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            // Cleared so that a repeated call still runs the exit callbacks but does not call
            // _cexit a second time.
            nativeStartedByModule = false;
        }
        cw = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        // The exchange makes sure the unload path runs once even if the unload event fires
        // repeatedly. The module's native teardown runs only when the last domain reference
        // counted in appDomainCount is released.
        if ((moduleInitialized != 0) && Interlocked.Exchange(ref moduleUninitialized, 1) == 0 )
        {
            // With appDomainCount at 1 the decrement yields 0, so after this domain's exit
            // callbacks UninitializeDefaultDomain also runs; at 2 it yields 1 and only the
            // callbacks run.
            bool lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
            _app_exit_callback();
            if (lastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
    }

    /// <summary>
    /// Runs after a failed load in which InitializeModule had already raised appDomainCount, and
    /// undoes that count the same way OnDomainUnload does. If the cleanup itself throws,
    /// ThrowNestedLoadFailure receives both the original failure and the new one, so the first
    /// error is not lost; the bare catch covers throws that do not arrive as Exception and passes
    /// null as the nested one.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static void CleanupOnFailure(b.LanguageSupport* s, Exception innerException)
    {
        try
        {
            bool lastDomain = Interlocked.Decrement(ref appDomainCount) == 0;
            RunAppExitCallbacks();
            if (lastDomain)
            {
                UninitializeDefaultDomain();
            }
        }
        catch (Exception ex)
        {
            ThrowNestedLoadFailure(innerException, ex);
        }
        catch
        {
            ThrowNestedLoadFailure(innerException, null);
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static void InitializeModule(b.LanguageSupport* s)
    {
        // Tells the catch blocks whether appDomainCount was raised, so cleanup only lowers a count
        // this call actually added.
        bool domainCounted = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            AssignMessage((MessageHandle*)s, "The C++ module failed to load.\n");
            // The increment and the flag sit in the finally of an empty try inside a constrained
            // region, which keeps a thread abort from landing between them; the count and
            // domainCounted therefore change together.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref appDomainCount);
                domainCounted = true;
            }
            gx(s);
        }
        catch (Exception ex)
        {
            // Without this check a failure before the increment would lower a count this domain
            // never added.
            if (domainCounted)
            {
                CleanupOnFailure(s, ex);
            }
            // The reported message is whatever AssignMessage stored last, so it names the most
            // recent step that began before the failure.
            ThrowLoadFailure(ReadMessage((MessageHandle*)s), ex);
        }
        catch
        {
            if (domainCounted)
            {
                CleanupOnFailure(s, null);
            }
            ThrowLoadFailure(ReadMessage((MessageHandle*)s), (Exception)null);
        }
    }

    /// <summary>
    /// Treats the start of the block as a MessageHandle slot and fills it with a new GCHandle;
    /// DestroyLanguageSupport frees it and has to run once for each construction.
    /// </summary>
    internal static b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* s)
    {
        AllocMessageHandle((MessageHandle*)s);
        return s;
    }

    internal static void DestroyLanguageSupport(b.LanguageSupport* s)
    {
        FreeMessageHandle((MessageHandle*)s);
    }

    [DebuggerStepThrough]
    internal static MessageHandle* AllocMessageHandle(MessageHandle* s)
    {
        // GCHandle.Alloc(null) makes a normal handle with no target yet; its IntPtr value goes
        // into the first pointer-sized slot, so native memory can carry a reference to the managed
        // string that AssignMessage sets later.
        nint value = (nint)GCHandle.Alloc(null);
        *(void**)s = value.ToPointer();
        return s;
    }

    [DebuggerStepThrough]
    internal static void FreeMessageHandle(MessageHandle* s)
    {
        // After this the slot holds null, so AssignMessage and ReadMessage need a new
        // AllocMessageHandle before they can use it again.
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    [DebuggerStepThrough]
    internal static MessageHandle* AssignMessage(MessageHandle* s, string value)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        // handle is a local copy of the struct, but setting Target updates the shared handle-table
        // entry, so every holder of the same slot value sees the new text.
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return s;
    }

    internal static string ReadMessage(MessageHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        // Returns null when no message has been assigned since the handle was allocated.
        return (string)((GCHandle)handlePtr).Target;
    }

    [DebuggerStepThrough]
    internal static ValueType GetLockHandle()
    {
        // Returns the GCHandle boxed as ValueType, or null when no handle is stored, so callers
        // can test for absence without touching a handle.
        if (lockHandle != null)
        {
            nint handlePtr = new IntPtr(lockHandle);
            GCHandle handle = GCHandle.FromIntPtr(handlePtr);
            return (ValueType)handle;
        }
        return null;
    }

    [DebuggerStepThrough]
    internal static void SetLockObject(object value)
    {
        // Clears the stored handle value and has AllocLockHandle store one for the given object in
        // its place.
        lockHandle = null;
        AllocLockHandle(value);
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LockExists()
    {
        // The answer comes from GetLockObject, so it is true exactly when that call yields a
        // non-null object.
        return GetLockObject() != null;
    }

    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        // Creates the lock object on demand: with no lock, a new object is stored and the count
        // restarts at 0 before the increment, so the first caller leaves lockRefCount at 1 and
        // each further call adds one.
        if (!LockExists())
        {
            object value = new object();
            lockHandle = null;
            AllocLockHandle(value);
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    [DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
        // Each call balances an earlier AddLockReference; e.g. two adds then two removes take the
        // count 1, 2, 1, 0, and only the last remove frees the handle.
        lockRefCount--;
        // When the last reference is dropped, FreeLockHandle releases the lock object, and the
        // next AddLockReference creates a new one.
        if (lockRefCount == 0)
        {
            FreeLockHandle();
        }
    }

    [DebuggerStepThrough]
    internal static void EnterLock()
    {
        // Does not check LockExists; with no lock object Monitor.Enter receives null and throws
        // ArgumentNullException, so a reference has to be taken first.
        Monitor.Enter(GetLockObject());
    }

    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        // Has to run on the thread that entered, since Monitor.Exit throws
        // SynchronizationLockException otherwise, and ArgumentNullException when there is no lock
        // object.
        Monitor.Exit(GetLockObject());
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        // Returns false at once only when there is no lock object; when one exists it blocks on
        // the monitor just as EnterLock does, with no timeout.
        if (LockExists())
        {
            Monitor.Enter(GetLockObject());
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        // Exits the monitor when a lock object exists and reports whether it did; with no lock
        // object it returns false without touching any monitor.
        if (LockExists())
        {
            Monitor.Exit(GetLockObject());
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLockReference()
    {
        // Takes a reference, then reports the result of LockExists, so the exit-table initializers
        // go ahead only when a lock object is in place.
        AddLockReference();
        return LockExists();
    }

    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        // Same decrement-and-free as RemoveLockReference; it is the counterpart of
        // AcquireLockReference.
        lockRefCount--;
        if (lockRefCount == 0)
        {
            FreeLockHandle();
        }
    }

    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        // Allocates a 128-byte unmanaged block, stores its encoded address as both begin and end
        // so the table starts empty, and records 32 slots; returns 1 on success and 0 when no lock
        // object is available. A successful call keeps the lock reference it took.
        int result = 0;
        if (AcquireLockReference())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32u;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        // Same setup for the per-domain table, but 1 is returned even when no lock object is
        // available, in which case the table fields are left as they were.
        if (AcquireLockReference())
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // The module that defines the b.ThisModule type is taken as this code's own module for
        // token lookups.
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The argument carries a metadata method token, not a callable address: its value is cast
        // to int, resolved against this module, and the entry point from GetFunctionPointer is
        // returned. Bits above the low 32 are dropped by the cast.
        ModuleHandle moduleHandle = GetThisModuleHandle();
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
        nint functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseInitialize(WzWXF.WzCloudSvcProvider* s)
    {
        // Reports success without touching the provider; the neighbouring Base methods likewise
        // answer with fixed values or do nothing.
        return true;
    }

    internal static void BaseShutdown(WzWXF.WzCloudSvcProvider* s)
    {
    }

    internal static long BaseGetContext(WzWXF.WzCloudSvcProvider* s)
    {
        return 0L;
    }

    internal static void BaseNotifyA(WzWXF.WzCloudSvcProvider* s)
    {
    }

    internal static void BaseNotifyB(WzWXF.WzCloudSvcProvider* s)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseShowOptions(WzWXF.WzCloudSvcProvider* s, HWND__* hwndParent, WzWXF.WzSvcProviderCaps spc, WzWXF.WzWizardPageTypes wpt)
    {
        return true;
    }

    internal static WzWXF.WzOptionsDlgCommandIDs BaseGetOptionsCommand(WzWXF.WzCloudSvcProvider* s)
    {
        return (WzWXF.WzOptionsDlgCommandIDs)0;
    }

    internal static void BaseNotifyC(WzWXF.WzCloudSvcProvider* s)
    {
    }

    internal static WzWXF.WzSvcProviderIDs BaseGetProviderId(WzWXF.WzCloudSvcProvider* s)
    {
        // The default identity is WZ_OPENMIX_ID, and BaseGetCaps below advertises only
        // WZ_SPC_SUPPORT_SHORT_DESC.
        return WzWXF.WzSvcProviderIDs.WZ_OPENMIX_ID;
    }

    internal static WzWXF.WzSvcProviderCaps BaseGetCaps(WzWXF.WzCloudSvcProvider* s)
    {
        return WzWXF.WzSvcProviderCaps.WZ_SPC_SUPPORT_SHORT_DESC;
    }

    internal static int BaseGetShortDesc(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderCaps spc, char* pwszShortDesc, int* pcchwShortDesc)
    {
        // Returns 0 without writing the buffer or the count, so a caller asking for the size first
        // gets neither a size nor text.
        return 0;
    }

    internal static int BaseGetLongDesc(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderCaps spc, char* pwszLongDesc, int* pcchwLongDesc)
    {
        return 0;
    }

    internal static void BaseSetCaps(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderCaps spc)
    {
    }

    internal static WzWXF.WzExecutePriorities BaseGetExecutePriority(WzWXF.WzCloudSvcProvider* s)
    {
        return (WzWXF.WzExecutePriorities)0;
    }

    internal static WzWXF.WzTransformDisplayGroups BaseGetDisplayGroup(WzWXF.WzCloudSvcProvider* s)
    {
        return (WzWXF.WzTransformDisplayGroups)0;
    }

    internal static WzWXF.WzOsVersionInfo BaseGetOsVersion(WzWXF.WzCloudSvcProvider* s)
    {
        // The default OS value is WZ_OS_WINX64 whatever the process runs on.
        return WzWXF.WzOsVersionInfo.WZ_OS_WINX64;
    }

    internal static WzWXF.WzWizardPageTypes BaseGetWizardPage(WzWXF.WzCloudSvcProvider* s)
    {
        return (WzWXF.WzWizardPageTypes)0;
    }

    internal static void BaseSetWizardPage(WzWXF.WzCloudSvcProvider* s, WzWXF.WzWizardPageTypes wpt)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckA(WzWXF.WzCloudSvcProvider* s)
    {
        // BaseCheckA through BaseCheckE here, and BaseCheckF through BaseCheckI below, each return
        // false.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckB(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckC(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckD(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckE(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    internal static WzWXF.WXFDownloadList* BaseGetDownloadList(WzWXF.WzCloudSvcProvider* s)
    {
        // The default list getters return null, so a caller receives no list to add to or free.
        return null;
    }

    internal static void BaseFreeDownloadList(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFDownloadList* pList)
    {
        // Hands the list straight to the native delete; with the null that BaseGetDownloadList
        // returns, delete receives null.
        delete(pList);
    }

    internal static WzWXF.WXFUploadList* BaseGetUploadList(WzWXF.WzCloudSvcProvider* s)
    {
        return null;
    }

    internal static void BaseFreeUploadList(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFUploadList* pList)
    {
        delete(pList);
    }

    internal static WzWXF.WXFSharedList* BaseGetSharedList(WzWXF.WzCloudSvcProvider* s)
    {
        return null;
    }

    internal static void BaseFreeSharedList(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFSharedList* pList)
    {
        delete(pList);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseGetUserInfo(WzWXF.WzCloudSvcProvider* s, char* pwszUserName, uint ccNameLen, char* pwszEmail, uint ccEmailLen)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseGetSpaceInfo(WzWXF.WzCloudSvcProvider* s, ulong* cbFree, ulong* cbTotal)
    {
        return false;
    }

    internal static int BaseGetCount(WzWXF.WzCloudSvcProvider* s)
    {
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckF(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckG(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckH(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseCheckI(WzWXF.WzCloudSvcProvider* s)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseOpenPicker(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFDownloadList* pItemList, HWND__* hwndParent, char* pwszTitle, char* pwszBtnText1, char* pwszBtnText2, [MarshalAs(UnmanagedType.U1)] bool multiSelect, [MarshalAs(UnmanagedType.U1)] bool showURLButton, [MarshalAs(UnmanagedType.U1)] bool allowFolderSelect, [MarshalAs(UnmanagedType.U1)] bool keepFoldersAsFolders, [MarshalAs(UnmanagedType.U1)] bool includePaths, [MarshalAs(UnmanagedType.U1)] bool includeFullPath, char* pwszFilter, int* filterIdx, char* pwszFolder)
    {
        // The default refuses the picker request and writes nothing to the item list, filter index
        // or folder buffer.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseSavePicker(WzWXF.WzCloudSvcProvider* s, WzWXF.WzCloudItem* item, HWND__* hwndParent, char* pwszTitle, char* pwszBtnText, [MarshalAs(UnmanagedType.U1)] bool folderOnly, char* pwszFilename, char* pwszDefaultExt, char* pwszFilter, int* filterIdx, char* pwszFolder)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseDownload(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFDownloadList* pItemList, char* pwszDestPath, HWND__* hwndParent, char* pwszTitle, char* pwszBtnText, [MarshalAs(UnmanagedType.U1)] bool usePaths, [MarshalAs(UnmanagedType.U1)] bool overwrite)
    {
        // The download, upload and share defaults return false without touching their lists or
        // paths.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseUpload(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFUploadList* pItemList, HWND__* hwndParent, char* pwszTitle, char* pwszBtnText, [MarshalAs(UnmanagedType.U1)] bool usePaths, [MarshalAs(UnmanagedType.U1)] bool overwrite)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseShare(WzWXF.WzCloudSvcProvider* s, WzWXF.WXFDownloadList* pItemList, WzWXF.WXFSharedList* pSharedList)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseAuthorize(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderIDs id, HWND__* hwndParent, char* pwszName)
    {
        // The authorization defaults ignore id and name: nothing is reported as authorized, and
        // authorize and logout both report failure.
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseIsAuthorized(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderIDs id, char* pwszName)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseLogout(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderIDs id, char* pwszName)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseRegisterCallback(WzWXF.WzCloudSvcProvider* s, WzWXF.WzWxfCallback* pwcb)
    {
        // Registration reports failure and keeps no pointer to the callback.
        return false;
    }

    internal static void BaseUnregisterCallback(WzWXF.WzCloudSvcProvider* s)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseOpenFileLink(WzWXF.WzCloudSvcProvider* s, char* pwszFileLink)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseShowAccount(WzWXF.WzCloudSvcProvider* s, HWND__* hwndParent)
    {
        return false;
    }

    internal static int BaseGetConfig(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderCaps spc, char* pwszConfig, int* pcchwConfig)
    {
        // Like the description defaults, returns 0 and leaves pwszConfig and its count untouched.
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseProcessTargetFile(WzWXF.WzCloudSvcProvider* s, char* pwszTargetFile)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BaseRenameFile(WzWXF.WzCloudSvcProvider* s, HWND__* hwndParent, char* pwszTargetFile, char* pwszNewName, int cchwNewName)
    {
        return false;
    }

    internal static WzWXF.WzSvcProviderErrors GetLastErrorKind(WzWXF.WzCloudSvcProvider* s)
    {
        // The provider's error state lives at fixed byte offsets: the error kind as a 32-bit int
        // at 8, a 64-bit code at 16 and a wide-character description from 24, while the int at 4
        // is the count that IncrementReferenceCount bumps.
        return (WzWXF.WzSvcProviderErrors)(*(int*)((nint)s + 8));
    }

    internal static long GetLastErrorCode(WzWXF.WzCloudSvcProvider* s)
    {
        return *(long*)((nint)s + 16);
    }

    internal static int GetErrorDescription(WzWXF.WzCloudSvcProvider* s, char* pwszErrorDecc, int* pcchwErrorDesc)
    {
        char* description = (char*)((nint)s + 24);
        char* end = description;
        // Counts characters up to the terminator the way wcslen does; e.g. a stored description of
        // seven characters gives length 7.
        while (*end != 0)
        {
            end++;
        }
        // e.g. with length 7, a count of 7 is too small and becomes 8 with 0 returned, while a
        // count of 8 or more copies the text and returns 7.
        int length = (int)(end - description);
        // When the caller's buffer has no room for the stored text and its terminator, the
        // required size including the terminator is written back and 0 is returned, so a caller
        // can query the size first with a count of 0.
        if (pcchwErrorDesc != null && *pcchwErrorDesc <= length)
        {
            *pcchwErrorDesc = length + 1;
            return 0;
        }
        // With no count there is no buffer size to copy into, so nothing is copied.
        if (pcchwErrorDesc == null)
        {
            return 0;
        }
        // A failed copy resets the count to 0 and returns 0.
        if (wcscpy_s(pwszErrorDecc, (uint)(*pcchwErrorDesc), description) != 0)
        {
            *pcchwErrorDesc = 0;
            return 0;
        }
        return length;
    }

    internal static void SetLastErrorKind(WzWXF.WzCloudSvcProvider* s, WzWXF.WzSvcProviderErrors spe)
    {
        *(int*)((nint)s + 8) = (int)spe;
    }

    internal static void SetLastErrorCode(WzWXF.WzCloudSvcProvider* s, long i64err)
    {
        *(long*)((nint)s + 16) = i64err;
    }

    internal static void SetErrorDescription(WzWXF.WzCloudSvcProvider* s, char* pwsz)
    {
        // wcscpy_s gets a capacity of 2048 characters including the terminator, so descriptions of
        // up to 2047 characters are stored whole.
        wcscpy_s((char*)((nint)s + 24), 2048u, pwsz);
    }

    /// <summary>
    /// Adds one to the int at offset 4 with an ordinary, non-interlocked write.
    /// </summary>
    internal static void IncrementReferenceCount(WzWXF.WzCloudSvcProvider* s)
    {
        *(int*)((nint)s + 4) = *(int*)((nint)s + 4) + 1;
    }

    internal static int ProviderGetShortDesc(WzWXF.CloudProvider* s, WzWXF.WzSvcProviderCaps spc, char* short_desc, int* short_desc_len)
    {
        try
        {
            // The picker's GCHandle is read from byte offset 4140 of the provider. A null buffer
            // together with a count of 0 is the size query: the required count including the
            // terminator is written back and 0 returned, e.g. a 12-character description yields
            // 13.
            string shortDesc = GetPickerTarget((PickerHandle*)((nint)s + 4140)).ShortDesc;
            if ((null == short_desc) && *short_desc_len == 0 )
            {
                *short_desc_len = shortDesc.Length + 1;
                return 0;
            }
            // Otherwise the text is copied into the caller's buffer with the caller's count as its
            // capacity, and the string length without the terminator is returned. Any exception is
            // recorded through RecordError and the caller sees -1.
            CopyStringToBuffer(short_desc, (uint)(*short_desc_len), shortDesc, uint.MaxValue);
            return shortDesc.Length;
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return -1;
    }

    internal static int ProviderGetLongDesc(WzWXF.CloudProvider* s, WzWXF.WzSvcProviderCaps spc, char* long_desc, int* long_desc_len)
    {
        try
        {
            // Same protocol as ProviderGetShortDesc applied to the long description: size query
            // with a null buffer and a 0 count, otherwise copy and return the length, and -1 after
            // a recorded exception.
            string longDesc = GetPickerTarget((PickerHandle*)((nint)s + 4140)).LongDesc;
            if ((null == long_desc) && *long_desc_len == 0 )
            {
                *long_desc_len = longDesc.Length + 1;
                return 0;
            }
            CopyStringToBuffer(long_desc, (uint)(*long_desc_len), longDesc, uint.MaxValue);
            return longDesc.Length;
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return -1;
    }

    internal static WzWXF.WXFDownloadList* ProviderCreateDownloadList(WzWXF.CloudProvider* s)
    {
        try
        {
            // Allocates 12 bytes with the native new and builds the list in place with
            // ConstructDownloadList, which receives the provider. constructed is set only after
            // the constructor returns, so if it throws, the finally deletes the raw block before
            // the outer catch records the error and returns null. When @new returns null,
            // construction is skipped and null comes back with no error recorded.
            WzWXF.CloudDownloadList* ptr = (WzWXF.CloudDownloadList*)@new(12u);
            WzWXF.CloudDownloadList* list;
            bool constructed = false;
            try
            {
                list = ((ptr != null) ? ConstructDownloadList(ptr, s) : null);
                constructed = true;
                return (WzWXF.WXFDownloadList*)list;
            }
            finally
            {
                if (!constructed)
                {
                    delete(ptr);
                }
            }
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return null;
    }

    internal static void* DeleteDownloadListObject(WzWXF.CloudDownloadList* s, uint flags)
    {
        // Frees the GCHandle kept at offset 4 first, then releases the block only when bit 0 of
        // flags is set: flags 1 frees both, flags 0 leaves the 12 bytes to their owner. The
        // pointer is returned either way.
        DownloadListHandle* holder = (DownloadListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
        if ((flags & 1) != 0)
        {
            delete(s);
        }
        return s;
    }

    internal static void DestroyDownloadListObject(WzWXF.CloudDownloadList* s)
    {
        // Frees only the list's handle and nulls the slot; the block itself stays with the caller.
        DownloadListHandle* holder = (DownloadListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
    }

    internal static WzWXF.WXFUploadList* ProviderCreateUploadList(WzWXF.CloudProvider* s)
    {
        try
        {
            // Same allocate, construct or delete sequence as ProviderCreateDownloadList, using
            // ConstructUploadList.
            WzWXF.CloudUploadList* ptr = (WzWXF.CloudUploadList*)@new(12u);
            WzWXF.CloudUploadList* list;
            bool constructed = false;
            try
            {
                list = ((ptr != null) ? ConstructUploadList(ptr, s) : null);
                constructed = true;
                return (WzWXF.WXFUploadList*)list;
            }
            finally
            {
                if (!constructed)
                {
                    delete(ptr);
                }
            }
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return null;
    }

    internal static void* DeleteUploadListObject(WzWXF.CloudUploadList* s, uint flags)
    {
        // Same handle-first, bit-0-controlled release as DeleteDownloadListObject.
        UploadListHandle* holder = (UploadListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
        if ((flags & 1) != 0)
        {
            delete(s);
        }
        return s;
    }

    internal static void DestroyUploadListObject(WzWXF.CloudUploadList* s)
    {
        UploadListHandle* holder = (UploadListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
    }

    internal static WzWXF.WXFSharedList* ProviderCreateSharedList(WzWXF.CloudProvider* s)
    {
        try
        {
            // Same allocate, construct or delete sequence as ProviderCreateDownloadList, using
            // ConstructSharedList.
            WzWXF.CloudSharedList* ptr = (WzWXF.CloudSharedList*)@new(12u);
            WzWXF.CloudSharedList* list;
            bool constructed = false;
            try
            {
                list = ((ptr != null) ? ConstructSharedList(ptr, s) : null);
                constructed = true;
                return (WzWXF.WXFSharedList*)list;
            }
            finally
            {
                if (!constructed)
                {
                    delete(ptr);
                }
            }
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return null;
    }

    internal static void* DeleteSharedListObject(WzWXF.CloudSharedList* s, uint flags)
    {
        // Same handle-first, bit-0-controlled release as DeleteDownloadListObject.
        SharedListHandle* holder = (SharedListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
        if ((flags & 1) != 0)
        {
            delete(s);
        }
        return s;
    }

    internal static void DestroySharedListObject(WzWXF.CloudSharedList* s)
    {
        SharedListHandle* holder = (SharedListHandle*)((nint)s + 4);
        nint handlePtr = new IntPtr(*(void**)holder);
        ((GCHandle)handlePtr).Free();
        *(void**)holder = null;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ProviderIsAuthorized(WzWXF.CloudProvider* s, WzWXF.WzSvcProviderIDs id, char* name)
    {
        try
        {
            // A null name is passed on as null, not as an empty string, and the id argument is not
            // used. Because an exception also yields false after RecordError, false can mean
            // either not authorized or a failed check.
            string nameText = ((null == name) ? null : new string(name));
            return GetPicker((PickerHandle*)((nint)s + 4140)).IsAuthorized(nameText);
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ProviderLogout(WzWXF.CloudProvider* s, WzWXF.WzSvcProviderIDs id, char* name)
    {
        try
        {
            // As in ProviderIsAuthorized, a null name reaches Logout as null.
            string nameText = ((null == name) ? null : new string(name));
            GetPicker((PickerHandle*)((nint)s + 4140)).Logout(nameText);
            // Success only means Logout returned without throwing; any exception is recorded
            // through RecordError and reported as false.
            return true;
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ProviderRegisterCallback(WzWXF.CloudProvider* s, WzWXF.WzWxfCallback* callback)
    {
        try
        {
            // The callback object's GCHandle sits at offset 4136, just before the picker's at
            // 4140; the native callback pointer is reinterpreted as WzWxfCloudCallback* and handed
            // to Register, and true means Register returned without throwing.
            GetCallback((CallbackHandle*)((nint)s + 4136)).Register((WzWXF.WzWxfCloudCallback*)callback);
            return true;
        }
        catch (Exception ex)
        {
            RecordError(s, ex);
        }
        return false;
    }

    internal static void FillCloudItem(WzWXF.CloudProvider* s, CloudStorageService.ICloudEntry entry, WzWXF.WzCloudItem* item)
    {
        // Reads the picker through the handle at offset 4140 and the provider id stored as an int
        // at 4120, then FillCloudItemForProvider writes the entry into item using that id and the
        // picker's Profile.
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4140));
        CloudStoragePicker.Picker target = (CloudStoragePicker.Picker)((GCHandle)handlePtr).Target;
        FillCloudItemForProvider((WzWXF.WzSvcProviderIDs)(*(int*)((nint)s + 4120)), target.Profile, entry, item);
    }

    internal static void FillSharedUri(WzWXF.CloudProvider* s, CloudStoragePicker.SharedEntry entry, WzWXF.WzSharedURI* item)
    {
        // Same lookup as FillCloudItem, writing a shared entry into a WzSharedURI.
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4140));
        CloudStoragePicker.Picker target = (CloudStoragePicker.Picker)((GCHandle)handlePtr).Target;
        FillSharedUriForProvider((WzWXF.WzSvcProviderIDs)(*(int*)((nint)s + 4120)), target.Profile, entry, item);
    }

    internal static RegistryKey OpenSettingsKey(WzWXF.CloudProvider* s)
    {
        // Wraps the raw registry handle stored as a 32-bit int at offset 4128 in a RegistryKey by
        // reflection, binding to whichever API the runtime offers: the public static
        // RegistryKey.FromHandle(SafeRegistryHandle) when present, otherwise a non-public
        // five-argument constructor. It then opens or creates the subkey named by the wide string
        // whose pointer is at offset 4132.
        object[] parameters;
        Type[] types;
        object[] handleParameters;
        Type[] handleTypes;
        // The SafeRegistryHandle owns, and so closes, the handle only when the stored value equals
        // -2147483644; any other value is wrapped without ownership.
        bool ownsHandle = *(int*)((nint)s + 4128) == -2147483644;
        Type handleType = Type.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
        handleTypes = new Type[2];
        handleTypes[0] = typeof(nint);
        handleTypes[1] = typeof(bool);
        ConstructorInfo constructor = handleType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, handleTypes, null);
        handleParameters = new object[2];
        // The 32-bit value is sign-extended to nint, so a negative stored value stays negative at
        // pointer width.
        nint value = (nint)(*(int*)((nint)s + 4128));
        handleParameters[0] = value;
        handleParameters[1] = ownsHandle;
        object safeHandle = constructor.Invoke(handleParameters);
        Type typeFromHandle = typeof(RegistryKey);
        types = new Type[1];
        types[0] = handleType;
        MethodInfo method = typeFromHandle.GetMethod("FromHandle", BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public, null, types, null);
        object key;
        if (method != null)
        {
            parameters = new object[1];
            parameters[0] = safeHandle;
            key = method.Invoke(null, parameters);
        }
        else
        {
            types = new Type[5];
            types[0] = handleType;
            types[1] = typeof(bool);
            types[2] = typeof(bool);
            types[3] = typeof(bool);
            types[4] = typeof(bool);
            ConstructorInfo keyConstructor = typeFromHandle.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
            parameters = new object[5];
            parameters[0] = safeHandle;
            parameters[1] = true;
            parameters[2] = false;
            parameters[3] = false;
            parameters[4] = ownsHandle;
            key = keyConstructor.Invoke(parameters);
        }
        // CreateSubKey opens the subkey when it exists and creates it otherwise, returning a
        // writable key.
        return ((RegistryKey)key).CreateSubKey(new string(*(char**)((nint)s + 4132)));
    }

    internal static nint ValidateWindow(WzWXF.CloudProvider* s, HWND__* hwnd)
    {
        // A null hwnd passes through as zero, and a non-null value that IsWindow rejects also
        // becomes zero, so the caller gets either a handle that named a window at the time of the
        // check or nint.Zero. The provider is not used.
        if (hwnd != null && IsWindow(hwnd) == 0 )
        {
            return nint.Zero;
        }
        return (nint)hwnd;
    }

    [DebuggerStepThrough]
    internal static CallbackHandle* AllocCallbackHandle(CallbackHandle* s)
    {
        // Same slot pattern as AllocMessageHandle: a handle with no target is stored, SetCallback
        // fills it, GetCallback casts it back, and FreeCallbackHandle releases it and nulls the
        // slot.
        nint value = (nint)GCHandle.Alloc(null);
        *(void**)s = value.ToPointer();
        return s;
    }

    [DebuggerStepThrough]
    internal static void FreeCallbackHandle(CallbackHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    [DebuggerStepThrough]
    internal static CallbackHandle* SetCallback(CallbackHandle* s, WzWXF.CloudCallback value)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        // handle is a copy of the struct, but setting Target changes the shared entry, so the slot
        // keeps the same value.
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return s;
    }

    internal static WzWXF.CloudCallback GetCallback(CallbackHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        // The cast throws InvalidCastException when the target is some other type; an unset target
        // comes back as null.
        return (WzWXF.CloudCallback)((GCHandle)handlePtr).Target;
    }

    [DebuggerStepThrough]
    internal static PickerHandle* AllocPickerHandle(PickerHandle* s)
    {
        // Picker slots follow the same pattern; the provider keeps its picker slot at offset 4140.
        nint value = (nint)GCHandle.Alloc(null);
        *(void**)s = value.ToPointer();
        return s;
    }

    [DebuggerStepThrough]
    internal static void FreePickerHandle(PickerHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    [DebuggerStepThrough]
    internal static PickerHandle* SetPicker(PickerHandle* s, CloudStoragePicker.Picker value)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return s;
    }

    internal static CloudStoragePicker.Picker GetPicker(PickerHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.Picker)((GCHandle)handlePtr).Target;
    }

    internal static CloudStoragePicker.Picker GetPickerTarget(PickerHandle* s)
    {
        // Same lookup as GetPicker; the two description getters call this one.
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.Picker)((GCHandle)handlePtr).Target;
    }

    [DebuggerStepThrough]
    internal static void FreeDownloadListHandle(DownloadListHandle* s)
    {
        // Releases a bare download-list handle slot the same way DestroyDownloadListObject does,
        // leaving null behind.
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    [DebuggerStepThrough]
    internal static void FreeUploadListHandle(UploadListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    [DebuggerStepThrough]
    internal static void FreeSharedListHandle(SharedListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        ((GCHandle)handlePtr).Free();
        *(void**)s = null;
    }

    /// <summary>
    /// Writes the eight 16-bit SYSTEMTIME fields in struct order: year, month, day of week, day,
    /// hour, minute, second, millisecond. DayOfWeek counts from Sunday as 0, as wDayOfWeek does, so
    /// a Friday is stored as 5. The DateTime's Kind is not consulted, so local and UTC values are
    /// copied without conversion.
    /// </summary>
    internal static void CopyToSystemTime(_SYSTEMTIME* system_time, DateTime date_time)
    {
        *(ushort*)((nint)system_time + 0) = (ushort)(uint)date_time.Year;
        *(ushort*)((nint)system_time + 2) = (ushort)date_time.Month;
        *(ushort*)((nint)system_time + 4) = (ushort)date_time.DayOfWeek;
        *(ushort*)((nint)system_time + 6) = (ushort)date_time.Day;
        *(ushort*)((nint)system_time + 8) = (ushort)date_time.Hour;
        *(ushort*)((nint)system_time + 10) = (ushort)date_time.Minute;
        *(ushort*)((nint)system_time + 12) = (ushort)date_time.Second;
        *(ushort*)((nint)system_time + 14) = (ushort)date_time.Millisecond;
    }

    internal static int CopyString51(a.be* _Dest, char* _Source, uint _Count)
    {
        // Fixed-capacity wrapper around wcsncpy_s: the destination is treated as a 51-character
        // buffer including the terminator, so at most 50 characters fit, and _Count caps how many
        // are taken from the source; the CRT result comes back, 0 on success.
        return wcsncpy_s((char*)_Dest, 51u, _Source, _Count);
    }

    internal static int CopyString257(a.bf* _Dest, char* _Source, uint _Count)
    {
        // Same wrapper with a 257-character capacity, room for 256 characters plus the terminator.
        return wcsncpy_s((char*)_Dest, 257u, _Source, _Count);
    }

    internal static int CopyString501(a.bg* _Dest, char* _Source, uint _Count)
    {
        // Same wrapper with a 501-character capacity, room for 500 characters plus the terminator.
        return wcsncpy_s((char*)_Dest, 501u, _Source, _Count);
    }

    internal static int CopyString301(a.bh* _Dest, char* _Source, uint _Count)
    {
        // Same wrapper with a 301-character capacity, room for 300 characters plus the terminator.
        return wcsncpy_s((char*)_Dest, 301u, _Source, _Count);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AddDownloadItem(WzWXF.CloudDownloadList* s, WzWXF.WzCloudItem* item)
    {
        try
        {
            // Both timestamps are rebuilt from SYSTEMTIME-shaped fields that skip the day-of-week
            // word, so year, month, day, hour, minute and second are read and the milliseconds are
            // ignored. An out-of-range field makes DateTime throw, and the item is then rejected
            // with false after RecordError records the error.
            DateTime firstTime = new DateTime(*(ushort*)((nint)item + 3446), *(ushort*)((nint)item + 3448), *(ushort*)((nint)item + 3452), *(ushort*)((nint)item + 3454), *(ushort*)((nint)item + 3456), *(ushort*)((nint)item + 3458));
            DateTime secondTime = new DateTime(*(ushort*)((nint)item + 3462), *(ushort*)((nint)item + 3464), *(ushort*)((nint)item + 3468), *(ushort*)((nint)item + 3470), *(ushort*)((nint)item + 3472), *(ushort*)((nint)item + 3474));
            // The three wide strings begin at offsets 108, 622 and 1828, the two flags are single
            // bytes at 3444 and 3445, and a 32-bit value comes from 3480; whatever Add returns
            // becomes the result.
            return AccessDownloadList((DownloadListHandle*)((nint)s + 4)).Add(new string((char*)((nint)item + 108)), new string((char*)((nint)item + 622)), new string((char*)((nint)item + 1828)), *(byte*)((nint)item + 3444) != 0 , *(byte*)((nint)item + 3445) != 0 , firstTime, secondTime, *(int*)((nint)item + 3480));
        }
        catch (Exception ex)
        {
            // The list keeps its owning provider pointer at offset 8, and the error is recorded on
            // that provider.
            RecordError(*(WzWXF.CloudProvider**)((nint)s + 8), ex);
        }
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool DeleteDownloadItem(WzWXF.CloudDownloadList* s, int idx)
    {
        try
        {
            // Index rules belong to DownloadList.Delete; an index that makes it throw is recorded
            // and gives false.
            return AccessDownloadList((DownloadListHandle*)((nint)s + 4)).Delete(idx);
        }
        catch (Exception ex)
        {
            RecordError(*(WzWXF.CloudProvider**)((nint)s + 8), ex);
        }
        return false;
    }

    internal static CloudStoragePicker.DownloadList GetDownloadList(WzWXF.CloudDownloadList* s)
    {
        // Reads the handle at offset 4 directly; AccessDownloadList and ReadDownloadList do the
        // same lookup from a slot pointer.
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4));
        return (CloudStoragePicker.DownloadList)((GCHandle)handlePtr).Target;
    }

    internal static void SetDownloadList(WzWXF.CloudDownloadList* s, CloudStoragePicker.DownloadList list)
    {
        // Replaces the target of the handle already in the slot, so a handle from
        // AllocDownloadListHandle has to be in place.
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4));
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = list;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AddUploadItem(WzWXF.CloudUploadList* s, char* srcfilename, char* dstfilename, char* item_id, char* folder_id, char* path)
    {
        try
        {
            // new string on a null char* yields an empty string, so a null argument reaches Add as
            // an empty string rather than null; true means Add returned without throwing.
            AccessUploadList((UploadListHandle*)((nint)s + 4)).Add(new string(srcfilename), new string(dstfilename), new string(item_id), new string(folder_id), new string(path));
            return true;
        }
        catch (Exception ex)
        {
            RecordError(*(WzWXF.CloudProvider**)((nint)s + 8), ex);
        }
        return false;
    }

    internal static CloudStoragePicker.UploadList GetUploadList(WzWXF.CloudUploadList* s)
    {
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4));
        return (CloudStoragePicker.UploadList)((GCHandle)handlePtr).Target;
    }

    internal static void SetSharedList(WzWXF.CloudSharedList* s, CloudStoragePicker.SharedList list)
    {
        // Replaces the target of the existing shared-list handle; AllocSharedListHandle has to
        // have filled the slot first.
        nint handlePtr = new IntPtr(*(void**)((nint)s + 4));
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = list;
    }

    internal static DownloadListHandle* AllocDownloadListHandle(DownloadListHandle* s, CloudStoragePicker.DownloadList t)
    {
        // Unlike the message, callback and picker slots, this handle is created already pointing
        // at the list, which keeps the list alive until DeleteDownloadListObject,
        // DestroyDownloadListObject or FreeDownloadListHandle frees it.
        IntPtr value = (nint)GCHandle.Alloc(t);
        *(void**)s = value.ToPointer();
        return s;
    }

    [DebuggerStepThrough]
    internal static DownloadListHandle* SetDownloadListTarget(DownloadListHandle* s, CloudStoragePicker.DownloadList value)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return s;
    }

    internal static CloudStoragePicker.DownloadList ReadDownloadList(DownloadListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.DownloadList)((GCHandle)handlePtr).Target;
    }

    internal static CloudStoragePicker.DownloadList AccessDownloadList(DownloadListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.DownloadList)((GCHandle)handlePtr).Target;
    }

    internal static UploadListHandle* AllocUploadListHandle(UploadListHandle* s, CloudStoragePicker.UploadList t)
    {
        // Same as AllocDownloadListHandle for an upload list, released by the upload Delete,
        // Destroy or Free methods.
        IntPtr value = (nint)GCHandle.Alloc(t);
        *(void**)s = value.ToPointer();
        return s;
    }

    internal static CloudStoragePicker.UploadList ReadUploadList(UploadListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.UploadList)((GCHandle)handlePtr).Target;
    }

    internal static CloudStoragePicker.UploadList AccessUploadList(UploadListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.UploadList)((GCHandle)handlePtr).Target;
    }

    internal static SharedListHandle* AllocSharedListHandle(SharedListHandle* s, CloudStoragePicker.SharedList t)
    {
        // Same as AllocDownloadListHandle for a shared list, released by the shared-list Delete,
        // Destroy or Free methods.
        IntPtr value = (nint)GCHandle.Alloc(t);
        *(void**)s = value.ToPointer();
        return s;
    }

    [DebuggerStepThrough]
    internal static SharedListHandle* SetSharedListTarget(SharedListHandle* s, CloudStoragePicker.SharedList value)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        GCHandle handle = (GCHandle)handlePtr;
        handle.Target = value;
        return s;
    }

    internal static CloudStoragePicker.SharedList ReadSharedList(SharedListHandle* s)
    {
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.SharedList)((GCHandle)handlePtr).Target;
    }

    internal static CloudStoragePicker.SharedList AccessSharedList(SharedListHandle* s)
    {
        // ReadSharedList and AccessSharedList perform the same cast of the handle target.
        nint handlePtr = new IntPtr(*(void**)s);
        return (CloudStoragePicker.SharedList)((GCHandle)handlePtr).Target;
    }
}
