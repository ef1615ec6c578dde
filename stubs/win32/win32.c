/*
 * Stand-in: the Windows system calls that the add-in and the plugin make (ole32, oleaut32, msi,
 * user32, kernel32, gdi32), for Mono to load in their place. There is no Windows desktop here:
 * window calls succeed without effect, the message filter is accepted, no installed product is
 * found, and a picture is a small COM object that keeps its bitmap handle.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef int32_t HRESULT;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)

/* ole32 */
HRESULT CoRegisterMessageFilter(void *newFilter, void **oldFilter)
{
    if (oldFilter) *oldFilter = NULL;
    return S_OK;
}

/* oleaut32: a picture object answering IUnknown, IDispatch and IPictureDisp's Handle, hPal, Type */
typedef struct Picture Picture;
typedef struct {
    HRESULT (*QueryInterface)(Picture *, const GUID *, void **);
    uint32_t (*AddRef)(Picture *);
    uint32_t (*Release)(Picture *);
    HRESULT (*GetTypeInfoCount)(Picture *, uint32_t *);
    HRESULT (*GetTypeInfo)(Picture *, uint32_t, uint32_t, void **);
    HRESULT (*GetIDsOfNames)(Picture *, const GUID *, void *, uint32_t, uint32_t, int32_t *);
    HRESULT (*Invoke)(Picture *, int32_t, const GUID *, uint32_t, uint16_t, void *, void *, void *, uint32_t *);
    HRESULT (*get_Handle)(Picture *, int32_t *);
    HRESULT (*get_hPal)(Picture *, int32_t *);
    HRESULT (*get_Type)(Picture *, int16_t *);
} PictureVtbl;
struct Picture { const PictureVtbl *vtbl; int32_t refs; intptr_t bitmap; intptr_t palette; int16_t type; };

static uint32_t pictureAddRef(Picture *p) { return (uint32_t)__sync_add_and_fetch(&p->refs, 1); }
static uint32_t pictureRelease(Picture *p)
{
    int32_t refs = __sync_sub_and_fetch(&p->refs, 1);
    if (refs == 0) free(p);
    return (uint32_t)refs;
}
static HRESULT pictureQueryInterface(Picture *p, const GUID *iid, void **out)
{
    *out = p;
    pictureAddRef(p);
    return S_OK;
}
static HRESULT pictureGetTypeInfoCount(Picture *p, uint32_t *count) { *count = 0; return S_OK; }
static HRESULT pictureGetTypeInfo(Picture *p, uint32_t i, uint32_t lcid, void **info) { return E_NOTIMPL; }
static HRESULT pictureGetIDsOfNames(Picture *p, const GUID *iid, void *names, uint32_t n, uint32_t lcid, int32_t *ids) { return E_NOTIMPL; }
static HRESULT pictureInvoke(Picture *p, int32_t id, const GUID *iid, uint32_t lcid, uint16_t flags, void *params, void *result, void *excep, uint32_t *arg) { return E_NOTIMPL; }
static HRESULT pictureHandle(Picture *p, int32_t *handle) { *handle = (int32_t)p->bitmap; return S_OK; }
static HRESULT picturePalette(Picture *p, int32_t *palette) { *palette = (int32_t)p->palette; return S_OK; }
static HRESULT pictureType(Picture *p, int16_t *type) { *type = p->type; return S_OK; }

static const PictureVtbl pictureVtbl = {
    pictureQueryInterface, pictureAddRef, pictureRelease, pictureGetTypeInfoCount, pictureGetTypeInfo,
    pictureGetIDsOfNames, pictureInvoke, pictureHandle, picturePalette, pictureType
};

typedef struct { int32_t size; int32_t type; intptr_t bitmap; intptr_t palette; } PICTDESC;

HRESULT OleCreatePictureIndirect(PICTDESC *desc, const GUID *iid, int32_t own, void **out)
{
    Picture *p = calloc(1, sizeof(Picture));
    p->vtbl = &pictureVtbl;
    p->refs = 1;
    p->bitmap = desc->bitmap;
    p->palette = desc->palette;
    p->type = (int16_t)desc->type;
    *out = p;
    return S_OK;
}

/* msi: no installed product */
uint32_t MsiEnumProductsW(uint32_t index, uint16_t *product) { return 259; /* ERROR_NO_MORE_ITEMS */ }
uint32_t MsiGetProductInfoW(const uint16_t *product, const uint16_t *property, uint16_t *value, uint32_t *len) { return 1605; /* ERROR_UNKNOWN_PRODUCT */ }

/* user32, kernel32, gdi32: one desktop, no windows to move */
void *GetForegroundWindow(void) { return NULL; }
uint32_t GetWindowThreadProcessId(void *window, uint32_t *process) { return 0; }
uint32_t GetCurrentThreadId(void) { return (uint32_t)(uintptr_t)pthread_self(); }
int32_t AttachThreadInput(uint32_t attach, uint32_t to, int32_t on) { return 1; }
int32_t BringWindowToTop(void *window) { return 1; }
int32_t ShowWindow(void *window, int32_t show) { return 1; }
int64_t SetParent(void *child, void *parent) { return 0; }
void *GetDC(void *window) { return (void *)1; }
int32_t ReleaseDC(void *window, void *dc) { return 1; }
int32_t GetDeviceCaps(void *dc, int32_t index) { return 96; }
