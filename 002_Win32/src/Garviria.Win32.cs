/*
 * Answers a web browser control's COM callbacks by reading and writing bytes at fixed offsets
 * inside a native control-site object, and adds helpers for BSTRs, VARIANTs, raw interface-pointer
 * slots, GCHandle slots, a wide-string copy and P/Invoke declarations. Each site callback does one
 * of three things: it returns a fixed HRESULT, it toggles an activation byte in the site, or it
 * resolves the GCHandle stored at HandlerOffset to a managed UI handler and turns that handler's
 * result into an HRESULT and an out-parameter. The site's memory is the shared state, so the
 * offset constants must match its layout. Every GCHandle slot must pass through InitRoot before
 * SetRoot or GetRoot, and through FreeRoot once at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

internal partial class Module1 {
    // HRESULT values
    private const int S_OK = 0;
    /// <summary>
    /// Returned by the UI-handler wrappers when the managed handler answers false or null, so the
    /// native caller gets a success code that differs from S_OK.
    /// </summary>
    private const int S_FALSE = 1;
    /// <summary>
    /// Returned by every callback in this class that has no behaviour, including all IStream
    /// members except InitStream's setup.
    /// </summary>
    private const int E_NOTIMPL = unchecked((int)0x80004001);
    private const int E_INVALIDARG = unchecked((int)0x80070057);
    /// <summary>
    /// Invoke returns this for every DISPID except the two ambient properties it answers.
    /// </summary>
    private const int DISP_E_MEMBERNOTFOUND = unchecked((int)0x80020003);
    /// <summary>
    /// Every security-manager member returns this, so the decision goes back to the default
    /// security manager.
    /// </summary>
    private const int INET_E_DEFAULT_ACTION = unchecked((int)0x800C0011);
    /// <summary>
    /// QueryStatus returns this for every command group it is asked about.
    /// </summary>
    private const int OLECMDERR_E_UNKNOWNGROUP = unchecked((int)0x80040104);
    /// <summary>
    /// StringCopyWorkerW returns this when the destination fills before the source terminator is
    /// reached; the destination then holds a truncated, terminated copy.
    /// </summary>
    private const int STRSAFE_E_INSUFFICIENT_BUFFER = unchecked((int)0x8007007A);
    /// <summary>
    /// Upper bound on the character count StringCbCopyW accepts; it equals int.MaxValue.
    /// </summary>
    private const uint STRSAFE_MAX_CCH = 2147483647u;

    // Ambient properties and variant types
    private const int DISPID_AMBIENT_USERMODE = -709;
    /// <summary>
    /// Answered by Invoke as a VT_I4 copied from the 4-byte field at DownloadControlOffset.
    /// </summary>
    private const int DISPID_AMBIENT_DLCONTROL = -5512;
    /// <summary>
    /// VARTYPE tags written into the first two bytes of a VARIANT by ConstructVariant and Invoke.
    /// </summary>
    private const ushort VT_I2 = 2;
    private const ushort VT_I4 = 3;
    private const ushort VT_BOOL = 11;
    private const ushort VT_I1 = 16;
    private const ushort VT_INT = 22;
    /// <summary>
    /// The VARIANT value union starts 8 bytes in, after the 2-byte vt tag and three 2-byte reserved
    /// words.
    /// </summary>
    private const int VariantValueOffset = 8;

    // Security manager
    private const uint URLZONE_TRUSTED = 2u;
    /// <summary>
    /// The policy value that grants an action; ProcessUrlAction grants none itself.
    /// </summary>
    private const uint URLPOLICY_ALLOW = 0u;

    // Native object layout
    private const int SiteBaseAdjustment = 12;
    /// <summary>
    /// Byte offsets into the native control-site object, measured from the pointer each site
    /// callback receives. This one locates the UIHandlerRoot slot that holds the GCHandle of the
    /// managed UI handler.
    /// </summary>
    private const int HandlerOffset = 20;
    /// <summary>
    /// Pointer-sized window handle that GetWindow hands back.
    /// </summary>
    private const int WindowOffset = 28;
    /// <summary>
    /// Pointer-sized IWebBrowser2 pointer read by GetWebBrowser.
    /// </summary>
    private const int WebBrowserOffset = 64;
    /// <summary>
    /// One-byte flag set by OnInPlaceActivate and cleared by OnInPlaceDeactivate.
    /// </summary>
    private const int InPlaceActiveOffset = 72;
    /// <summary>
    /// One-byte flag next to the in-place flag, set by OnUIActivate and cleared by OnUIDeactivate.
    /// </summary>
    private const int UIActiveOffset = 73;
    /// <summary>
    /// 4-byte int occupying bytes 76 to 79, returned for the download-control ambient property; the
    /// user-mode byte follows it at 80.
    /// </summary>
    private const int DownloadControlOffset = 76;
    /// <summary>
    /// One-byte flag that Invoke turns into a VARIANT_BOOL for the user-mode ambient property.
    /// </summary>
    private const int UserModeOffset = 80;
    /// <summary>
    /// The next three offsets are read only by GetStateFlag (one byte), GetStateValue (four bytes)
    /// and GetExtraFlag (one byte).
    /// </summary>
    private const int StateFlagOffset = 85;
    private const int StateValueOffset = 96;
    private const int ExtraFlagOffset = 100;
    /// <summary>
    /// Measured from a CEventSink pointer, not from the control site: the EventsRoot GCHandle slot
    /// used by SetEvents.
    /// </summary>
    private const int EventsOffset = 12;
    /// <summary>
    /// Measured from a CComObjectRoot pointer: the 4-byte reference count that InternalAddRef
    /// increments.
    /// </summary>
    private const int RefCountOffset = 4;
    /// <summary>
    /// Measured from an AggObject pointer: where GetContainedObject places the contained object.
    /// </summary>
    private const int ContainedObjectOffset = 8;
    /// <summary>
    /// Measured from a stream-wrapper pointer: the GCHandle slot for the managed byte buffer. The
    /// slot for the managed Stream follows at 16.
    /// </summary>
    private const int BufferRootOffset = 12;
    private const int StreamRootOffset = 16;
    /// <summary>
    /// Size in bytes of the managed buffer that InitStream allocates on every call.
    /// </summary>
    private const int StreamBufferSize = 4096;

    // Methods
    internal static int CheckHResult(int hr) {
        // ThrowExceptionForHR throws for failure HRESULTs and does nothing for success codes, so
        // the method returns only success values. S_OK and S_FALSE both come back unchanged.
        Marshal.ThrowExceptionForHR(hr);
        return hr;
    }

    /// <summary>
    /// Sets the first pointer-sized word to null, so a later DestroyBstr, FreeBstr or
    /// GetBstrAddress finds nothing to free.
    /// </summary>
    internal static unsafe Tx.CBstr* ConstructBstr(Tx.CBstr* pThis) {
        *(char**)pThis = null;
        return pThis;
    }

    /// <summary>
    /// Copy form: allocates a fresh copy of the string held by source, so each slot owns a separate
    /// string and each can be freed on its own.
    /// </summary>
    [SpecialName]
    internal static unsafe Tx.CBstr* ConstructBstr(Tx.CBstr* pThis, Tx.CBstr* source) {
        *(char**)pThis = SysAllocString(*(char**)source);
        return pThis;
    }

    /// <summary>
    /// bCopy decides ownership. True allocates a copy and the caller keeps its own string; false
    /// adopts the given pointer, so a later DestroyBstr frees the caller's string.
    /// </summary>
    internal static unsafe Tx.CBstr* ConstructBstr(Tx.CBstr* pThis, char* bstr, [MarshalAs(UnmanagedType.U1)] bool bCopy) {
        if (bCopy) {
            *(char**)pThis = SysAllocString(bstr);
        } else {
            *(char**)pThis = bstr;
        }
        return pThis;
    }

    /// <summary>
    /// Marshal.StringToBSTR allocates a new BSTR from the managed string, and this slot owns it
    /// until DestroyBstr, FreeBstr or DetachBstr.
    /// </summary>
    internal static unsafe Tx.CBstr* ConstructBstr(Tx.CBstr* pThis, string str) {
        *(char**)pThis = (char*)Marshal.StringToBSTR(str).ToPointer();
        return pThis;
    }

    /// <summary>
    /// Frees only a non-null string, so a default-constructed or detached slot is fine here. The
    /// pointer is left in the slot, so the slot must not be freed or read again afterwards.
    /// </summary>
    internal static unsafe void DestroyBstr(Tx.CBstr* pThis) {
        char* bstr = *(char**)pThis;
        if (bstr != null) {
            SysFreeString(bstr);
        }
    }

    /// <summary>
    /// Same body as DestroyBstr: it releases the string held in the slot when there is one.
    /// </summary>
    internal static unsafe void FreeBstr(Tx.CBstr* pThis) {
        char* bstr = *(char**)pThis;
        if (bstr != null) {
            SysFreeString(bstr);
        }
    }

    /// <summary>
    /// Returns the raw pointer without handing over ownership; it stays valid only while the slot
    /// still owns the string.
    /// </summary>
    internal static unsafe char* GetBstr(Tx.CBstr* pThis) {
        return *(char**)pThis;
    }

    /// <summary>
    /// Frees the current string first, so a callee that writes a new BSTR through the returned
    /// address does not leak the old one. The freed pointer stays in the slot until the callee
    /// overwrites it, so the callee must write before the slot is read or destroyed again.
    /// </summary>
    internal static unsafe char** GetBstrAddress(Tx.CBstr* pThis) {
        char* bstr = *(char**)pThis;
        if (bstr != null) {
            SysFreeString(bstr);
        }
        return (char**)pThis;
    }

    /// <summary>
    /// VariantInit marks the VARIANT as empty. DestroyVariant can then run on it without freeing
    /// anything.
    /// </summary>
    internal static unsafe Tx.CVariant* ConstructVariant(Tx.CVariant* pThis) {
        VariantInit((tagVARIANT*)pThis);
        return pThis;
    }

    /// <summary>
    /// The VARIANT is first set to empty, then GetNativeVariantForObject writes the tag and value.
    /// A managed string, for example, becomes a BSTR owned by this VARIANT, which DestroyVariant
    /// releases.
    /// </summary>
    internal static unsafe Tx.CVariant* ConstructVariant(Tx.CVariant* pThis, object obj) {
        VariantInit((tagVARIANT*)pThis);
        Marshal.GetNativeVariantForObject(obj, new IntPtr(pThis));
        return pThis;
    }

    /// <summary>
    /// Writes the tag into the first two bytes and only as many value bytes as the chosen width
    /// needs, truncating nVal to fit. Example: nVal 300 with VT_I1 stores 44, and nVal 70000 with
    /// VT_I2 stores 4464. Any other vt, VT_BOOL included, falls to the default and is stored as a
    /// full VT_I4.
    /// </summary>
    internal static unsafe Tx.CVariant* ConstructVariant(Tx.CVariant* pThis, int nVal, ushort vt) {
        byte* value = (byte*)pThis + VariantValueOffset;
        switch (vt) {
        case VT_I2:
            *(ushort*)pThis = VT_I2;
            *(short*)value = (short)nVal;
            break;
        case VT_I1:
            *(ushort*)pThis = VT_I1;
            *(sbyte*)value = (sbyte)nVal;
            break;
        case VT_INT:
            *(ushort*)pThis = VT_INT;
            *(int*)value = nVal;
            break;
        default:
            *(ushort*)pThis = VT_I4;
            *(int*)value = nVal;
            break;
        }
        return pThis;
    }

    /// <summary>
    /// VariantClear releases whatever the VARIANT owns, such as a BSTR or an interface reference,
    /// and leaves it empty.
    /// </summary>
    internal static unsafe void DestroyVariant(Tx.CVariant* pThis) {
        VariantClear((tagVARIANT*)pThis);
    }

    /// <summary>
    /// Builds a managed object from the native VARIANT without changing or freeing the VARIANT
    /// itself; the caller still owns it.
    /// </summary>
    internal static unsafe object VariantToObject(Tx.CVariant* pThis) {
        return Marshal.GetObjectForNativeVariant(new IntPtr(pThis));
    }

    /// <summary>
    /// Atomically increments the 4-byte count at RefCountOffset and returns the new value, so
    /// concurrent AddRef calls cannot lose an increment.
    /// </summary>
    internal static unsafe uint InternalAddRef(Tx.CComObjectRoot* pThis) {
        return (uint)InterlockedIncrement((int*)((byte*)pThis + RefCountOffset));
    }

    /// <summary>
    /// Identity conversion: it returns the same pointer unchanged, with no AddRef and no
    /// QueryInterface.
    /// </summary>
    internal static unsafe IUnknown* AsInterface(IUnknown* pThis) {
        return pThis;
    }

    // IOleClientSite
    internal static unsafe int SaveObject(Garviria.Win32.CControlSite* pThis) {
        // Reports success without saving anything.
        return S_OK;
    }

    internal static unsafe int GetMoniker(Garviria.Win32.CControlSite* pThis, uint dwAssign, uint dwWhichMoniker, IMoniker** ppmk) {
        // The site offers no moniker and no container, so both requests return E_NOTIMPL.
        return E_NOTIMPL;
    }

    internal static unsafe int GetContainer(Garviria.Win32.CControlSite* pThis, IOleContainer** ppContainer) {
        return E_NOTIMPL;
    }

    internal static unsafe int ShowObject(Garviria.Win32.CControlSite* pThis) {
        // Reports success without changing any site state or window.
        return S_OK;
    }

    internal static unsafe int OnShowWindow(Garviria.Win32.CControlSite* pThis, int fShow) {
        return E_NOTIMPL;
    }

    internal static unsafe int RequestNewObjectLayout(Garviria.Win32.CControlSite* pThis) {
        return E_NOTIMPL;
    }

    // IOleWindow / IOleInPlaceSite
    internal static unsafe int GetWindow(Garviria.Win32.CControlSite* pThis, HWND__** phwnd) {
        *phwnd = *(HWND__**)((byte*)pThis + WindowOffset);
        // The handle returned is whatever the pointer-sized field at WindowOffset holds; if that
        // field is still null, the caller receives null together with S_OK.
        return S_OK;
    }

    internal static unsafe int ContextSensitiveHelp(Garviria.Win32.CControlSite* pThis, int fEnterMode) {
        return E_NOTIMPL;
    }

    internal static unsafe int CanInPlaceActivate(Garviria.Win32.CControlSite* pThis) {
        // The site always allows in-place activation; no state is checked.
        return S_OK;
    }

    /// <summary>
    /// Sets the byte at InPlaceActiveOffset to 1; OnInPlaceDeactivate writes 0 to the same byte, so
    /// the byte follows the last notification received.
    /// </summary>
    internal static unsafe int OnInPlaceActivate(Garviria.Win32.CControlSite* pThis) {
        *((byte*)pThis + InPlaceActiveOffset) = 1;
        return S_OK;
    }

    /// <summary>
    /// Sets the byte at UIActiveOffset; OnUIDeactivate clears it and ignores fUndoable.
    /// </summary>
    internal static unsafe int OnUIActivate(Garviria.Win32.CControlSite* pThis) {
        *((byte*)pThis + UIActiveOffset) = 1;
        return S_OK;
    }

    internal static unsafe int Scroll(Garviria.Win32.CControlSite* pThis, tagSIZE scrollExtant) {
        return E_NOTIMPL;
    }

    internal static unsafe int OnUIDeactivate(Garviria.Win32.CControlSite* pThis, int fUndoable) {
        *((byte*)pThis + UIActiveOffset) = 0;
        return S_OK;
    }

    internal static unsafe int OnInPlaceDeactivate(Garviria.Win32.CControlSite* pThis) {
        *((byte*)pThis + InPlaceActiveOffset) = 0;
        return S_OK;
    }

    internal static unsafe int DiscardUndoState(Garviria.Win32.CControlSite* pThis) {
        // Nothing is kept for undo, so there is nothing to discard and the call reports success.
        return S_OK;
    }

    internal static unsafe int DeactivateAndUndo(Garviria.Win32.CControlSite* pThis) {
        try {
            // The pointer is moved back by SiteBaseAdjustment (12 bytes) before InPlaceDeactivate
            // is called, so that method gets an address 12 bytes below the one this callback
            // received. Every other callback here uses its pointer unadjusted.
            InPlaceDeactivate((Garviria.Win32.CControlSite*)((byte*)pThis - SiteBaseAdjustment));
            return S_OK;
        } catch (Exception ex) {
            // The exception is converted to an HRESULT so that no managed exception escapes into
            // the native caller. The same pattern is used by every UI-handler wrapper below.
            return Marshal.GetHRForException(ex);
        }
    }

    // IOleControlSite
    internal static unsafe int OnControlInfoChanged(Garviria.Win32.CControlSite* pThis) {
        // The IOleControlSite members below return E_NOTIMPL, except OnFocus, which reports
        // success and ignores fGotFocus.
        return E_NOTIMPL;
    }

    internal static unsafe int LockInPlaceActive(Garviria.Win32.CControlSite* pThis, int fLock) {
        return E_NOTIMPL;
    }

    internal static unsafe int GetExtendedControl(Garviria.Win32.CControlSite* pThis, IDispatch** ppDisp) {
        return E_NOTIMPL;
    }

    internal static unsafe int TransformCoords(Garviria.Win32.CControlSite* pThis, _POINTL* pPtlHimetric, tagPOINTF* pPtfContainer, uint dwFlags) {
        return E_NOTIMPL;
    }

    /// <summary>
    /// Control-site accelerator hook: it always returns E_NOTIMPL and never reaches the managed
    /// handler. The UI-handler overload with a command-group parameter is the one that forwards.
    /// </summary>
    internal static unsafe int TranslateAccelerator(Garviria.Win32.CControlSite* pThis, tagMSG* pMsg, uint grfModifiers) {
        return E_NOTIMPL;
    }

    internal static unsafe int OnFocus(Garviria.Win32.CControlSite* pThis, int fGotFocus) {
        return S_OK;
    }

    internal static unsafe int ShowPropertyFrame(Garviria.Win32.CControlSite* pThis) {
        return E_NOTIMPL;
    }

    // IDispatch (ambient properties)
    internal static unsafe int GetTypeInfoCount(Garviria.Win32.CControlSite* pThis, uint* pctinfo) {
        // No type information is offered, so callers cannot look up names. Invoke works only with
        // the two DISPIDs it tests directly.
        return E_NOTIMPL;
    }

    internal static unsafe int GetTypeInfo(Garviria.Win32.CControlSite* pThis, uint iTInfo, uint lcid, ITypeInfo** ppTInfo) {
        return E_NOTIMPL;
    }

    internal static unsafe int GetIDsOfNames(Garviria.Win32.CControlSite* pThis, _GUID* riid, char** rgszNames, uint cNames, uint lcid, int* rgDispId) {
        return E_NOTIMPL;
    }

    internal static unsafe int Invoke(Garviria.Win32.CControlSite* pThis, int dispIdMember, _GUID* riid, uint lcid, ushort wFlags, tagDISPPARAMS* pDispParams, tagVARIANT* pVarResult, tagEXCEPINFO* pExcepInfo, uint* puArgErr) {
        // riid, lcid, wFlags and pDispParams are ignored. The result VARIANT is written directly,
        // tag first and then the value at offset 8, without being cleared first.
        byte* value = (byte*)pVarResult + VariantValueOffset;
        // Download control: the 4-byte int at DownloadControlOffset is copied as a VT_I4.
        if (dispIdMember == DISPID_AMBIENT_DLCONTROL) {
            *(ushort*)pVarResult = VT_I4;
            *(int*)value = *(int*)((byte*)pThis + DownloadControlOffset);
            return S_OK;
        }
        // User mode: VARIANT_BOOL uses -1 for true and 0 for false. Any non-zero byte, for example
        // 2, becomes -1; 0 becomes 0.
        if (dispIdMember == DISPID_AMBIENT_USERMODE) {
            *(ushort*)pVarResult = VT_BOOL;
            *(short*)value = (short)(*((byte*)pThis + UserModeOffset) != 0 ? -1 : 0);
            return S_OK;
        }
        // The result VARIANT is not written for any other DISPID.
        return DISP_E_MEMBERNOTFOUND;
    }

    // IDocHostUIHandler
    internal static unsafe int ShowContextMenu(Garviria.Win32.CControlSite* pThis, uint dwID, tagPOINT* ppt, IUnknown* pcmdtReserved, IDispatch* pdispReserved) {
        try {
            // GetRoot resolves the GCHandle at HandlerOffset to the managed handler; true becomes
            // S_OK and false becomes S_FALSE. If the handle's target is still null, the call
            // throws NullReferenceException, which the catch turns into a failure HRESULT.
            return GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._ShowContextMenu(dwID, ppt, pcmdtReserved, pdispReserved) ? S_OK : S_FALSE;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int GetHostInfo(Garviria.Win32.CControlSite* pThis, _DOCHOSTUIINFO* pInfo) {
        try {
            // The handler fills the native _DOCHOSTUIINFO in place; the wrapper returns S_OK
            // unless the handler throws.
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._GetHostInfo(pInfo);
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int ShowUI(Garviria.Win32.CControlSite* pThis, uint dwID, IOleInPlaceActiveObject* pActiveObject, IOleCommandTarget* pCommandTarget, IOleInPlaceFrame* pFrame, IOleInPlaceUIWindow* pDoc) {
        try {
            // The handler's bool is mapped the same way as in ShowContextMenu: true becomes S_OK
            // and false becomes S_FALSE.
            return GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._ShowUI(dwID, pActiveObject, pCommandTarget, pFrame, pDoc) ? S_OK : S_FALSE;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int HideUI(Garviria.Win32.CControlSite* pThis) {
        try {
            // HideUI, UpdateUI, EnableModeless, both window-activation calls and ResizeBorder
            // forward their arguments unchanged, return nothing from the handler, and report S_OK
            // unless it throws.
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._HideUI();
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int UpdateUI(Garviria.Win32.CControlSite* pThis) {
        try {
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._UpdateUI();
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int EnableModeless(Garviria.Win32.CControlSite* pThis, int fEnable) {
        try {
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._EnableModeless(fEnable);
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int OnDocWindowActivate(Garviria.Win32.CControlSite* pThis, int fActivate) {
        try {
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._OnDocWindowActivate(fActivate);
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int OnFrameWindowActivate(Garviria.Win32.CControlSite* pThis, int fActivate) {
        try {
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._OnFrameWindowActivate(fActivate);
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int ResizeBorder(Garviria.Win32.CControlSite* pThis, tagRECT* prcBorder, IOleInPlaceUIWindow* pUIWindow, int fRameWindow) {
        try {
            GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._ResizeBorder(prcBorder, pUIWindow, fRameWindow);
            return S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int TranslateAccelerator(Garviria.Win32.CControlSite* pThis, tagMSG* lpMsg, _GUID* pguidCmdGroup, uint nCmdID) {
        try {
            // The handler returns true when it handled the key, which becomes S_OK; false becomes
            // S_FALSE.
            return GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._TranslateAccelerator(lpMsg, pguidCmdGroup, nCmdID) ? S_OK : S_FALSE;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int GetOptionKeyPath(Garviria.Win32.CControlSite* pThis, char** pchKey, uint dw) {
        try {
            // dw is not passed on; only the handler's string matters.
            string keyPath = GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._GetOptionKeyPath();
            if (keyPath != null) {
                *pchKey = (char*)Marshal.StringToCoTaskMemAuto(keyPath).ToPointer();
                return S_OK;
            }
            *pchKey = null;
            return S_FALSE;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int GetDropTarget(Garviria.Win32.CControlSite* pThis, IDropTarget* pDropTarget, IDropTarget** ppDropTarget) {
        try {
            // The pointer from the handler is stored as is, with no AddRef here. A null pointer
            // gives S_FALSE, and any other value gives S_OK.
            IDropTarget* target = GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._GetDropTarget(pDropTarget);
            *ppDropTarget = target;
            return target == null ? S_FALSE : S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int GetExternal(Garviria.Win32.CControlSite* pThis, IDispatch** ppDispatch) {
        try {
            // Same mapping as GetDropTarget: a null IDispatch gives S_FALSE and a null
            // out-pointer, and a non-null one gives S_OK with no AddRef.
            IDispatch* external = GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._GetExternal();
            *ppDispatch = external;
            return external == null ? S_FALSE : S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int TranslateUrl(Garviria.Win32.CControlSite* pThis, uint dwTranslate, char* pchURLIn, char** ppchURLOut) {
        try {
            // dwTranslate is ignored, and the handler gets only the incoming URL. A null result
            // means "no translation", which becomes S_FALSE and a null out-pointer.
            string url = GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._TranslateUrl(pchURLIn);
            if (url != null) {
                *ppchURLOut = (char*)Marshal.StringToCoTaskMemAuto(url).ToPointer();
                return S_OK;
            }
            *ppchURLOut = null;
            return S_FALSE;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    internal static unsafe int FilterDataObject(Garviria.Win32.CControlSite* pThis, IDataObject* pDO, IDataObject** ppDORet) {
        try {
            // A null result gives S_FALSE; otherwise the filtered data object is returned with
            // S_OK and no AddRef.
            IDataObject* filtered = GetRoot((UIHandlerRoot*)((byte*)pThis + HandlerOffset))._FilterDataObject(pDO);
            *ppDORet = filtered;
            return filtered == null ? S_FALSE : S_OK;
        } catch (Exception ex) {
            return Marshal.GetHRForException(ex);
        }
    }

    // IInternetSecurityManager
    internal static unsafe int SetSecuritySite(Garviria.Win32.CControlSite* pThis, IInternetSecurityMgrSite* pSite) {
        // Every IInternetSecurityManager member returns INET_E_DEFAULT_ACTION and writes no
        // out-parameter, so the default manager decides.
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int GetSecuritySite(Garviria.Win32.CControlSite* pThis, IInternetSecurityMgrSite** ppSite) {
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int MapUrlToZone(Garviria.Win32.CControlSite* pThis, char* pwszUrl, uint* pdwZone, uint dwFlags) {
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int GetSecurityId(Garviria.Win32.CControlSite* pThis, char* pwszUrl, byte* pbSecurityId, uint* pcbSecurityId, uint dwReserved) {
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int ProcessUrlAction(Garviria.Win32.CControlSite* pThis, char* pwszUrl, uint dwAction, byte* pPolicy, uint cbPolicy, byte* pContext, uint cbContext, uint dwFlags, uint dwReserved) {
        // Every action, the ActiveX ones too, goes to the default manager and so to the zone's
        // policy; pPolicy is left untouched.
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int QueryCustomPolicy(Garviria.Win32.CControlSite* pThis, char* pwszUrl, _GUID* guidKey, byte** ppPolicy, uint* pcbPolicy, byte* pContext, uint cbContext, uint dwReserved) {
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int SetZoneMapping(Garviria.Win32.CControlSite* pThis, uint dwZone, char* lpszPattern, uint dwFlags) {
        return INET_E_DEFAULT_ACTION;
    }

    internal static unsafe int GetZoneMappings(Garviria.Win32.CControlSite* pThis, uint dwZone, IEnumString** ppenumString, uint dwFlags) {
        return INET_E_DEFAULT_ACTION;
    }

    // IOleCommandTarget
    internal static unsafe int QueryStatus(Garviria.Win32.CControlSite* pThis, _GUID* pguidCmdGroup, uint cCmds, _tagOLECMD* prgCmds, _tagOLECMDTEXT* pCmdText) {
        // Every command group, including a null group pointer, is reported as unknown, and prgCmds
        // and pCmdText are not written.
        return OLECMDERR_E_UNKNOWNGROUP;
    }

    /// <summary>
    /// Identity conversions like the IUnknown one: the pointer is returned unchanged, with no
    /// AddRef and no pointer adjustment.
    /// </summary>
    internal static unsafe IOleClientSite* AsInterface(IOleClientSite* pThis) {
        return pThis;
    }

    internal static unsafe IOleInPlaceSite* AsInterface(IOleInPlaceSite* pThis) {
        return pThis;
    }

    internal static unsafe IOleControlSite* AsInterface(IOleControlSite* pThis) {
        return pThis;
    }

    internal static unsafe IDispatch* AsInterface(IDispatch* pThis) {
        return pThis;
    }

    internal static unsafe IDocHostUIHandler* AsInterface(IDocHostUIHandler* pThis) {
        return pThis;
    }

    internal static unsafe IServiceProvider* AsInterface(IServiceProvider* pThis) {
        return pThis;
    }

    internal static unsafe IInternetSecurityManager* AsInterface(IInternetSecurityManager* pThis) {
        return pThis;
    }

    internal static unsafe IOleCommandTarget* AsInterface(IOleCommandTarget* pThis) {
        return pThis;
    }

    internal static unsafe IOleWindow* AsInterface(IOleWindow* pThis) {
        return pThis;
    }

    /// <summary>
    /// True when the byte at StateFlagOffset is non-zero. MarshalAs U1 makes the bool one byte wide
    /// for native callers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetStateFlag(Garviria.Win32.CControlSite* pThis) {
        return *((byte*)pThis + StateFlagOffset) != 0;
    }

    internal static unsafe IWebBrowser2* GetWebBrowser(Garviria.Win32.CControlSite* pThis) {
        // Returns the stored pointer without AddRef and without a null check.
        return *(IWebBrowser2**)((byte*)pThis + WebBrowserOffset);
    }

    /// <summary>
    /// Every pointer-slot type keeps a raw interface pointer in its first pointer-sized word.
    /// InitPtr sets it to null; GetPtr and Deref read it back without AddRef or null checks.
    /// </summary>
    internal static unsafe Tx.DispatchPtr* InitPtr(Tx.DispatchPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IDispatch* GetPtr(Tx.DispatchPtr* pThis) {
        return *(IDispatch**)pThis;
    }

    [DebuggerStepThrough]
    internal static unsafe UIHandlerRoot* InitRoot(UIHandlerRoot* pThis) {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(null);
        return pThis;
    }

    internal static unsafe UIHandlerRoot* InitRoot(UIHandlerRoot* pThis, Garviria.Win32._IDocHostUIHandler target) {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(target);
        return pThis;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(UIHandlerRoot* pThis) {
        // Frees the handle allocated by InitRoot. It must run once per InitRoot, or the handle and
        // its target stay alive.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe UIHandlerRoot* SetRoot(UIHandlerRoot* pThis, Garviria.Win32._IDocHostUIHandler target) {
        // Changes the target of the existing handle instead of allocating a new one, so InitRoot
        // must already have run on this slot.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Target = target;
        return pThis;
    }

    internal static unsafe UIHandlerRoot* SetRoot(UIHandlerRoot* pThis, UIHandlerRoot* source) {
        // Copies the handler from source's handle into pThis's handle. The two slots keep separate handles
        // to the same handler, and each must be freed on its own.
        Garviria.Win32._IDocHostUIHandler handler = GetRoot(source);
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Target = handler;
        return pThis;
    }

    internal static unsafe Garviria.Win32._IDocHostUIHandler GetRoot(UIHandlerRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        // A null target returns null; a target that is not an _IDocHostUIHandler throws
        // InvalidCastException.
        return (Garviria.Win32._IDocHostUIHandler)handle.Target;
    }

    internal static unsafe Tx.OleObjectPtr* InitPtr(Tx.OleObjectPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IOleObject* GetPtr(Tx.OleObjectPtr* pThis) {
        // GetPtr and Deref have identical bodies and both return the raw IOleObject pointer.
        return *(IOleObject**)pThis;
    }

    internal static unsafe IOleObject* Deref(Tx.OleObjectPtr* pThis) {
        return *(IOleObject**)pThis;
    }

    internal static unsafe Tx.InPlaceObjectPtr* InitPtr(Tx.InPlaceObjectPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IOleInPlaceObject* GetPtr(Tx.InPlaceObjectPtr* pThis) {
        return *(IOleInPlaceObject**)pThis;
    }

    internal static unsafe Tx.InPlaceActiveObjectPtr* InitPtr(Tx.InPlaceActiveObjectPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IOleInPlaceActiveObject* GetPtr(Tx.InPlaceActiveObjectPtr* pThis) {
        return *(IOleInPlaceActiveObject**)pThis;
    }

    internal static unsafe Tx.OleControlPtr* InitPtr(Tx.OleControlPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe Tx.WebBrowser2Ptr* InitPtr(Tx.WebBrowser2Ptr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IWebBrowser2* GetPtr(Tx.WebBrowser2Ptr* pThis) {
        return *(IWebBrowser2**)pThis;
    }

    internal static unsafe IWebBrowser2* Deref(Tx.WebBrowser2Ptr* pThis) {
        return *(IWebBrowser2**)pThis;
    }

    internal static unsafe Tx.AggObjectPtr* InitPtr(Tx.AggObjectPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe Tx.AggObject* GetPtr(Tx.AggObjectPtr* pThis) {
        return *(Tx.AggObject**)pThis;
    }

    internal static unsafe Tx.AggObject* Deref(Tx.AggObjectPtr* pThis) {
        return *(Tx.AggObject**)pThis;
    }

    internal static unsafe Tx.AggObject.CContainedObject* GetContainedObject(Tx.AggObject* pThis) {
        // Pointer arithmetic only: the result is an address 8 bytes inside the same AggObject
        // allocation, not a value read from it, and it is valid only while that object lives.
        return (Tx.AggObject.CContainedObject*)((byte*)pThis + ContainedObjectOffset);
    }

    internal static unsafe Tx.ConnectionPointContainerPtr* InitPtr(Tx.ConnectionPointContainerPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IConnectionPointContainer* GetPtr(Tx.ConnectionPointContainerPtr* pThis) {
        return *(IConnectionPointContainer**)pThis;
    }

    internal static unsafe Tx.ConnectionPointPtr* InitPtr(Tx.ConnectionPointPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IConnectionPoint* GetPtr(Tx.ConnectionPointPtr* pThis) {
        return *(IConnectionPoint**)pThis;
    }

    internal static unsafe Garviria.Win32._IDocHostUIHandler DerefRoot(UIHandlerRoot* pThis) {
        // Same body as GetRoot for this slot type.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        return (Garviria.Win32._IDocHostUIHandler)handle.Target;
    }

    internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2) {
        // Compares all 16 bytes of the two GUIDs in order and stops at the first difference. It
        // returns 1 or 0 as an int. Two GUIDs that differ only in the last byte run all 16
        // iterations and return 0.
        byte* left = (byte*)rguid1;
        byte* right = (byte*)rguid2;
        for (int i = 0; i < 16; i++) {
            if (left[i] != right[i]) {
                return 0;
            }
        }
        return 1;
    }

    internal static unsafe int GuidEquals(_GUID* guidOne, _GUID* guidOther) {
        // Delegates to IsEqualGUID, so it returns the same 1 or 0.
        return IsEqualGUID(guidOne, guidOther);
    }

    internal static unsafe string DumpBytes(byte* p, int bytes) {
        StringBuilder builder = new StringBuilder();
        // The prefix always shows the full count, even when fewer bytes are printed after it.
        builder.Append(string.Format("({0}) ", bytes.ToString()));
        // At most 32 bytes are printed. With bytes 100 the result is "(100) " followed by 32 hex
        // pairs. A negative count such as -5 gives "(-5) " and reads nothing.
        int count = bytes < 32 ? bytes : 32;
        for (int i = 0; i < count; i++) {
            // ToString("X") gives "A" for 10, so PadLeft makes every byte two characters. For
            // example, bytes 0A FF 01 with a count of 3 give "(3) 0A FF 01 ", ending in a space.
            builder.Append(p[i].ToString("X").PadLeft(2, '0'));
            builder.Append(' ');
        }
        return builder.ToString();
    }

    // CEventSink
    internal static unsafe int GetTypeInfoCount(Garviria.Win32.CEventSink* pThis, uint* pctinfo) {
        // The event sink answers no type-information or name queries.
        return E_NOTIMPL;
    }

    internal static unsafe int GetTypeInfo(Garviria.Win32.CEventSink* pThis, uint iTInfo, uint lcid, ITypeInfo** ppTInfo) {
        return E_NOTIMPL;
    }

    internal static unsafe int GetIDsOfNames(Garviria.Win32.CEventSink* pThis, _GUID* riid, char** rgszNames, uint cNames, uint lcid, int* rgDispId) {
        return E_NOTIMPL;
    }

    internal static unsafe DWebBrowserEvents2* AsInterface(DWebBrowserEvents2* pThis) {
        return pThis;
    }

    internal static unsafe void SetEvents(Garviria.Win32.CEventSink* pThis, Garviria.Win32._DWebBrowserEvents2 events) {
        // The EventsRoot slot lies 12 bytes into the CEventSink. SetRoot only replaces the target,
        // so InitRoot must already have run on that slot.
        SetRoot((EventsRoot*)((byte*)pThis + EventsOffset), events);
    }

    [DebuggerStepThrough]
    internal static unsafe EventsRoot* InitRoot(EventsRoot* pThis) {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(null);
        return pThis;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(EventsRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe EventsRoot* SetRoot(EventsRoot* pThis, Garviria.Win32._DWebBrowserEvents2 target) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Target = target;
        return pThis;
    }

    internal static unsafe Garviria.Win32._DWebBrowserEvents2 GetRoot(EventsRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        // A null target returns null; any other type throws InvalidCastException.
        return (Garviria.Win32._DWebBrowserEvents2)handle.Target;
    }

    internal static unsafe Tx.FilterPtr* InitPtr(Tx.FilterPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IFilter* GetPtr(Tx.FilterPtr* pThis) {
        // Raw IFilter pointer, read without AddRef; GetPtr and Deref behave the same.
        return *(IFilter**)pThis;
    }

    internal static unsafe IFilter* Deref(Tx.FilterPtr* pThis) {
        return *(IFilter**)pThis;
    }

    internal static unsafe int StringCbCopyW(char* pszDest, uint cbDest, char* pszSrc) {
        // The byte count is halved to a character count, rounding down: 10 bytes allow 5 UTF-16
        // characters, and an odd 11 bytes also allows 5, leaving the last byte unused.
        uint cchDest = cbDest >> 1;
        int hr;
        if (cchDest > STRSAFE_MAX_CCH) {
            hr = E_INVALIDARG;
        } else {
            // On this path dest is written as StringCopyWorkerW describes, and its HRESULT is
            // returned unchanged.
            hr = StringCopyWorkerW(pszDest, cchDest, pszSrc);
        }
        return hr;
    }

    internal static unsafe int StringCopyWorkerW(char* pszDest, uint cchDest, char* pszSrc) {
        int hr = S_OK;
        // A zero-length destination gets E_INVALIDARG and nothing is written, not even a
        // terminator.
        if (cchDest == 0u) {
            hr = E_INVALIDARG;
        } else {
            // Copies until the source terminator or until the room runs out, whichever comes
            // first. The terminator itself is not copied in the loop.
            while (cchDest != 0u && *pszSrc != '\0') {
                *pszDest++ = *pszSrc++;
                cchDest--;
            }
            // The buffer is full with no room left for the terminator, so the last copied
            // character is overwritten. Example: cchDest 4 and source "hello" copy h, e, l, l,
            // then step back and give "hel" with the insufficient-buffer code. Source "abc" with
            // cchDest 4 leaves one slot free and ends as "abc" with S_OK.
            if (cchDest == 0u) {
                pszDest--;
                hr = STRSAFE_E_INSUFFICIENT_BUFFER;
            }
            *pszDest = '\0';
        }
        return hr;
    }

    /// <summary>
    /// Thin pass-through to FormatMessageW with the same arguments and the same return value.
    /// </summary>
    internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments) {
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    internal static unsafe char* DetachBstr(Tx.CBstr* pThis) {
        // Hands ownership to the caller and nulls the slot, so a later DestroyBstr on this slot
        // frees nothing. The caller must free the returned BSTR.
        char* bstr = *(char**)pThis;
        *(char**)pThis = null;
        return bstr;
    }

    // CComStreamOnManagedStream
    internal static unsafe int Write(Tx.CComStreamOnManagedStream* pThis, void* pv, uint cb, uint* pcbWritten) {
        // Every IStream member in this group returns E_NOTIMPL without touching its
        // out-parameters, so the wrapper cannot be written to, seeked, resized, copied, committed,
        // locked, queried with Stat or cloned.
        return E_NOTIMPL;
    }

    internal static unsafe int Seek(Tx.CComStreamOnManagedStream* pThis, _LARGE_INTEGER dlibMove, uint dwOrigin, _ULARGE_INTEGER* plibNewPosition) {
        return E_NOTIMPL;
    }

    internal static unsafe int SetSize(Tx.CComStreamOnManagedStream* pThis, _ULARGE_INTEGER libNewSize) {
        return E_NOTIMPL;
    }

    internal static unsafe int CopyTo(Tx.CComStreamOnManagedStream* pThis, IStream* pstm, _ULARGE_INTEGER cb, _ULARGE_INTEGER* pcbRead, _ULARGE_INTEGER* pcbWritten) {
        return E_NOTIMPL;
    }

    internal static unsafe int Commit(Tx.CComStreamOnManagedStream* pThis, uint grfCommitFlags) {
        return E_NOTIMPL;
    }

    internal static unsafe int Revert(Tx.CComStreamOnManagedStream* pThis) {
        return E_NOTIMPL;
    }

    internal static unsafe int LockRegion(Tx.CComStreamOnManagedStream* pThis, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType) {
        return E_NOTIMPL;
    }

    internal static unsafe int UnlockRegion(Tx.CComStreamOnManagedStream* pThis, _ULARGE_INTEGER libOffset, _ULARGE_INTEGER cb, uint dwLockType) {
        return E_NOTIMPL;
    }

    internal static unsafe int Stat(Tx.CComStreamOnManagedStream* pThis, tagSTATSTG* pstatstg, uint grfStatFlag) {
        return E_NOTIMPL;
    }

    internal static unsafe int Clone(Tx.CComStreamOnManagedStream* pThis, IStream** ppstm) {
        return E_NOTIMPL;
    }

    internal static unsafe void InitStream(Tx.CComStreamOnManagedStream* pThis, Stream stream) {
        // Each call allocates a new 4096-byte buffer. SetRoot replaces the targets in the existing
        // handles, so InitRoot must already have run on both slots, at offsets 12 and 16.
        byte[] buffer = new byte[StreamBufferSize];
        SetRoot((BufferRoot*)((byte*)pThis + BufferRootOffset), buffer);
        // The Stream is kept alive only by this handle until FreeRoot or another InitStream
        // replaces it.
        SetRoot((StreamRoot*)((byte*)pThis + StreamRootOffset), stream);
    }

    internal static unsafe IStream* AsInterface(IStream* pThis) {
        return pThis;
    }

    internal static unsafe ISequentialStream* AsInterface(ISequentialStream* pThis) {
        return pThis;
    }

    internal static unsafe uint GetStateValue(Garviria.Win32.CControlSite* pThis) {
        // Reads the 4-byte value at StateValueOffset directly; nothing here writes it.
        return *(uint*)((byte*)pThis + StateValueOffset);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetExtraFlag(Garviria.Win32.CControlSite* pThis) {
        // True when the byte at ExtraFlagOffset is non-zero, returned as a one-byte bool.
        return *((byte*)pThis + ExtraFlagOffset) != 0;
    }

    [DebuggerStepThrough]
    internal static unsafe BufferRoot* InitRoot(BufferRoot* pThis) {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(null);
        return pThis;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(BufferRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe BufferRoot* SetRoot(BufferRoot* pThis, byte[] target) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Target = target;
        return pThis;
    }

    internal static unsafe byte[] GetRoot(BufferRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        // Throws InvalidCastException if the handle holds something other than a byte array; a
        // null target returns null.
        return (byte[])handle.Target;
    }

    internal static unsafe byte[] DerefRoot(BufferRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        return (byte[])handle.Target;
    }

    [DebuggerStepThrough]
    internal static unsafe StreamRoot* InitRoot(StreamRoot* pThis) {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(null);
        return pThis;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeRoot(StreamRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }

    [DebuggerStepThrough]
    internal static unsafe StreamRoot* SetRoot(StreamRoot* pThis, Stream target) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Target = target;
        return pThis;
    }

    internal static unsafe Stream GetRoot(StreamRoot* pThis) {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        // Same cast rule for the Stream slot: a null target returns null, and any other type
        // throws.
        return (Stream)handle.Target;
    }

    internal static unsafe IDispatch* Deref(Tx.DispatchPtr* pThis) {
        return *(IDispatch**)pThis;
    }

    internal static unsafe IOleControl* GetPtr(Tx.OleControlPtr* pThis) {
        return *(IOleControl**)pThis;
    }

    internal static unsafe Tx.CComStreamOnManagedStream* GetPtr(Tx.StreamObjectPtr* pThis) {
        // Returns the stored wrapper pointer itself; Deref has the same body.
        return *(Tx.CComStreamOnManagedStream**)pThis;
    }

    internal static unsafe Tx.CComStreamOnManagedStream* Deref(Tx.StreamObjectPtr* pThis) {
        return *(Tx.CComStreamOnManagedStream**)pThis;
    }

    internal static unsafe Tx.PersistStreamInitPtr* InitPtr(Tx.PersistStreamInitPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IPersistStreamInit* GetPtr(Tx.PersistStreamInitPtr* pThis) {
        return *(IPersistStreamInit**)pThis;
    }

    internal static unsafe Tx.ViewObjectPtr* InitPtr(Tx.ViewObjectPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IViewObject* GetPtr(Tx.ViewObjectPtr* pThis) {
        return *(IViewObject**)pThis;
    }

    internal static unsafe Tx.ServiceProviderPtr* InitPtr(Tx.ServiceProviderPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IServiceProvider* GetPtr(Tx.ServiceProviderPtr* pThis) {
        return *(IServiceProvider**)pThis;
    }

    internal static unsafe Tx.WebBrowserPtr* InitPtr(Tx.WebBrowserPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IWebBrowser* GetPtr(Tx.WebBrowserPtr* pThis) {
        return *(IWebBrowser**)pThis;
    }

    internal static unsafe Tx.HtmlDocumentPtr* InitPtr(Tx.HtmlDocumentPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IHTMLDocument* GetPtr(Tx.HtmlDocumentPtr* pThis) {
        return *(IHTMLDocument**)pThis;
    }

    internal static unsafe Tx.DispatchExPtr* InitPtr(Tx.DispatchExPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IDispatchEx* GetPtr(Tx.DispatchExPtr* pThis) {
        return *(IDispatchEx**)pThis;
    }

    internal static unsafe Tx.CommandTargetPtr* InitPtr(Tx.CommandTargetPtr* pThis) {
        *(void**)pThis = null;
        return pThis;
    }

    internal static unsafe IOleCommandTarget* GetPtr(Tx.CommandTargetPtr* pThis) {
        return *(IOleCommandTarget**)pThis;
    }

    /// <summary>
    /// Native entry points follow. Each uses SetLastError so that Marshal.GetLastWin32Error reports
    /// the native error after a failing call. Their calling conventions must match the native
    /// exports, because a mismatch corrupts the stack on 32-bit processes.
    /// </summary>
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int IsChild(HWND__* parent, HWND__* child);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe HWND__* GetFocus();
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe void* @new(uint size);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int OleSetContainedObject(IUnknown* unknown, int contained);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CoCreateInstance(_GUID* clsid, IUnknown* outer, uint context, _GUID* iid, void** result);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int SetRect(tagRECT* rect, int left, int top, int right, int bottom);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int SetRectEmpty(tagRECT* rect);
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int OffsetRect(tagRECT* rect, int dx, int dy);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int GetClientRect(HWND__* hwnd, tagRECT* rect);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int memcmp(void* left, void* right, uint count);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* pointer);
    /// <summary>
    /// The atomic increment is what InternalAddRef relies on; both return the new value of the
    /// 32-bit addend.
    /// </summary>
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int InterlockedDecrement(int* addend);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int InterlockedIncrement(int* addend);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int VariantClear(tagVARIANT* variant);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void VariantInit(tagVARIANT* variant);
    /// <summary>
    /// SysFreeString and SysAllocString back every BSTR helper above, so strings from
    /// Marshal.StringToBSTR and SysAllocString are freed the same way.
    /// </summary>
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SysFreeString(char* bstr);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe char* SysAllocString(char* source);
    /// <summary>
    /// Fills a bits buffer from a bitmap. Device contexts taken with GetDC must be handed back with
    /// ReleaseDC, and bitmaps from CreateDIBitmap freed with DeleteObject.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int GetDIBits(HDC__* hdc, HBITMAP__* bitmap, uint startScan, uint scanLines, void* bits, tagBITMAPINFO* info, uint usage);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int ReleaseDC(HWND__* hwnd, HDC__* hdc);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int DeleteObject(void* handle);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe HBITMAP__* CreateDIBitmap(HDC__* hdc, tagBITMAPINFOHEADER* header, uint init, void* bits, tagBITMAPINFO* info, uint usage);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe HDC__* GetDC(HWND__* hwnd);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int LoadIFilter(char* path, IUnknown* outer, void** filter);
    /// <summary>
    /// These cache and request declarations carry no DllImport attribute and return uint results
    /// unchanged because of PreserveSig. Their parameter lists mirror the W-suffixed WinINet
    /// imports further down.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint CommitCacheEntry(char* url, char* localFile, _FILETIME expireTime, _FILETIME lastModifiedTime, uint entryType, char* header, uint headerSize, char* extension, char* originalUrl);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint CreateCacheEntry(char* url, uint expectedSize, char* extension, char* fileName, uint reserved);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint GetCacheEntryInfo(char* url, _INTERNET_CACHE_ENTRY_INFOW* info, uint* size);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint AddRequestHeaders(void* request, char* headers, uint length, uint modifiers);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint OpenRequest(void** request, void* connection, char* verb, char* objectName, char* version, char* referrer, char** acceptTypes, uint flags, uint context);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint QueryRequestInfo(void* request, uint infoLevel, void* buffer, uint* length, uint* index);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint SendRequest(void* request, char* headers, uint headersLength, void* optional, uint optionalLength);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint CloseInternet(void* handle);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint ConnectInternet(void** connection, void* session, char* serverName, ushort port, char* userName, char* password, uint service, uint flags, uint context);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint OpenInternet(void** session, char* agent, uint accessType, char* proxy, char* proxyBypass, uint flags);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint QueryInternetOption(void* handle, uint option, void* buffer, uint* length);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint ReadInternetFile(void* file, void* buffer, uint bytesToRead, uint* bytesRead);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint SetInternetOption(void* handle, uint option, void* buffer, uint length);
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetInternetCookie(char* url, char* cookieName, char* cookieData, uint* size);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern unsafe uint SetInternetCookie(char* url, char* cookieName, char* cookieData);
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CoTaskMemFree(void* pointer);
    /// <summary>
    /// The MIME string returned through mimeOut is allocated by the call and must be released with
    /// CoTaskMemFree.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int FindMimeFromData(IBindCtx* bindContext, char* url, void* buffer, uint size, char* proposedMime, uint flags, char** mimeOut, uint reserved);
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InternetGetConnectedState(uint* flags, uint reserved);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int ObtainUserAgentString(uint option, sbyte* userAgent, uint* size);
    /// <summary>
    /// Produces the _FILETIME values that the cache-commit functions take by value for expiry and
    /// last-modified times.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int SystemTimeToFileTime(_SYSTEMTIME* systemTime, _FILETIME* fileTime);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe HINSTANCE__* GetModuleHandleW(char* moduleName);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe uint FormatMessageW(uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** arguments);
    /// <summary>
    /// WinINet cookie, option, read and connection functions. Handles from InternetOpenW,
    /// InternetConnectW and HttpOpenRequestW are each closed with InternetCloseHandle.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int InternetSetCookieW(char* url, char* cookieName, char* cookieData);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int InternetGetCookieW(char* url, char* cookieName, char* cookieData, uint* size);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InternetSetOptionW(void* handle, uint option, void* buffer, uint length);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int InternetReadFile(void* file, void* buffer, uint bytesToRead, uint* bytesRead);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InternetQueryOptionW(void* handle, uint option, void* buffer, uint* length);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* InternetOpenW(char* agent, uint accessType, char* proxy, char* proxyBypass, uint flags);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe void* InternetConnectW(void* session, char* serverName, ushort port, char* userName, char* password, uint service, uint flags, uint context);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int InternetCloseHandle(void* handle);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int HttpSendRequestW(void* request, char* headers, uint headersLength, void* optional, uint optionalLength);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int HttpQueryInfoW(void* request, uint infoLevel, void* buffer, uint* length, uint* index);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* HttpOpenRequestW(void* connection, char* verb, char* objectName, char* version, char* referrer, char** acceptTypes, uint flags, uint context);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int HttpAddRequestHeadersW(void* request, char* headers, uint length, uint modifiers);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int GetUrlCacheEntryInfoW(char* url, _INTERNET_CACHE_ENTRY_INFOW* info, uint* size);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    public static extern unsafe int CreateUrlCacheEntryW(char* url, uint expectedSize, char* extension, char* fileName, uint reserved);
    /// <summary>
    /// Returns the calling thread's last Win32 error code as an unsigned value.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe int CommitUrlCacheEntryW(char* url, char* localFile, _FILETIME expireTime, _FILETIME lastModifiedTime, uint entryType, char* header, uint headerSize, char* extension, char* originalUrl);
    /// <summary>
    /// SafeArrayLock and SafeArrayUnlock must be paired, because each lock raises the array's lock
    /// count and the matching unlock lowers it.
    /// </summary>
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SafeArrayUnlock(tagSAFEARRAY* array);
    [DllImport("", EntryPoint="", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SafeArrayLock(tagSAFEARRAY* array);
}
