/*
 * Stand-in for the Windows library user32.dll: the functions of de.dordato.util.Win32.ApiCalls
 * (src/util/Win32/ApiCalls.cs) that the program reaches. Mono maps the DllImport name user32.dll
 * to this library (libUser32.so) through the <dllmap> in Matrix.dll.config.
 *
 * SendMessage and PostMessage deliver a window message to a window of this program through Mono's
 * WinForms: the internal System.Windows.Forms.XplatUI.SendMessage (synchronous: the window
 * procedure runs before the call returns) and XplatUI.PostMessage (queued for the window's
 * thread), reached through Mono's embedding API (mono_* functions found with dlsym). They are
 * called from managed code, so the calling thread and its AppDomain are already Mono's.
 * (PmEdit sends Return to a field on a double-click; MF posts the right button down and up of a
 * touch hold.)
 *
 * SetWindowsHookEx and UnhookWindowsHookEx (ApiCalls.DisableAltKey/EnableAltKey): X11 has no
 * low-level keyboard hook through which a program swallows the desktop's Alt+Tab, Alt+Esc,
 * Alt+F4 and Ctrl+Esc. This library gives a hook handle so the code runs on, but installs no hook:
 * the hook procedure is never called and the keys are not swallowed. The kernel32 function
 * GetModuleHandle, whose handle DisableAltKey hands to SetWindowsHookEx, is answered here too
 * (mapped function by function in Matrix.dll.config): the handle of the program itself.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

typedef void *(*fn_image_loaded)(const char *);
typedef void *(*fn_class_from_name)(void *, const char *, const char *);
typedef void *(*fn_get_method)(void *, const char *, int);
typedef void *(*fn_runtime_invoke)(void *, void *, void **, void **);
typedef void *(*fn_object_unbox)(void *);

/* Calls XplatUI.<name>(IntPtr hWnd, Msg msg, IntPtr wParam, IntPtr lParam); gives its boxed
   result, or NULL when WinForms is not loaded or the call threw. */
static void *xplatUI(const char *name, intptr_t hWnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    fn_image_loaded imageLoaded = (fn_image_loaded)dlsym(RTLD_DEFAULT, "mono_image_loaded");
    fn_class_from_name classFromName = (fn_class_from_name)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    fn_get_method getMethod = (fn_get_method)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    fn_runtime_invoke invoke = (fn_runtime_invoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    void *args[4] = { &hWnd, &msg, &wParam, &lParam };
    void *image, *klass, *method, *result, *exc = NULL;
    if (!imageLoaded || !classFromName || !getMethod || !invoke) return NULL;
    if (!(image = imageLoaded("System.Windows.Forms"))) return NULL;
    if (!(klass = classFromName(image, "System.Windows.Forms", "XplatUI"))) return NULL;
    if (!(method = getMethod(klass, name, 4))) return NULL;
    result = invoke(method, NULL, args, &exc);
    return exc ? NULL : result;
}

EXPORT intptr_t SendMessage(intptr_t hWnd, int nMsg, intptr_t wParam, intptr_t lParam)
{
    fn_object_unbox unbox = (fn_object_unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *result = xplatUI("SendMessage", hWnd, nMsg, wParam, lParam);
    return result && unbox ? *(intptr_t *)unbox(result) : 0;
}

EXPORT int PostMessage(intptr_t hWnd, int nMsg, intptr_t wParam, intptr_t lParam)
{
    fn_object_unbox unbox = (fn_object_unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    void *result = xplatUI("PostMessage", hWnd, nMsg, wParam, lParam);
    return result && unbox ? *(uint8_t *)unbox(result) : 0;
}

/* The handles given out; none is a hook (see the top). */
static intptr_t hooks = 0;

EXPORT intptr_t SetWindowsHookEx(int idHook, void *lpfn, intptr_t hMod, unsigned dwThreadId)
{
    (void)hMod; (void)dwThreadId;
    return lpfn ? __sync_add_and_fetch(&hooks, 1) : 0;
}

EXPORT int UnhookWindowsHookEx(intptr_t hhk)
{
    return hhk > 0 && hhk <= hooks;
}

EXPORT void *GetModuleHandle(const char *lpModuleName)
{
    (void)lpModuleName;
    return dlopen(NULL, RTLD_LAZY);
}
