/* Stand-in for ole32.dll (COM activation), built as libole32.so.
   CoCreateInstance hands every activation to the managed factory that the DirectShow
   stand-in registers with SetFactory. WrapObject gives a managed object (its Mono CCW) a COM
   identity of its own: it answers QueryInterface for IUnknown and for the interface it is
   handed out as with itself, and forwards every other interface to the wrapped CCW. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct {
    int32_t (*QueryInterface)(void *self, const GUID *iid, void **out);
    uint32_t (*AddRef)(void *self);
    uint32_t (*Release)(void *self);
} UnknownVtbl;
typedef struct { const UnknownVtbl *vtbl; int32_t refs; void *inner; GUID iid; } Wrapper;

#define VTBL(p) (*(const UnknownVtbl **)(p))
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

static uint32_t WrapperAddRef(void *self)
{
    return __atomic_add_fetch(&((Wrapper *)self)->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t WrapperRelease(void *self)
{
    Wrapper *w = self;
    int32_t n = __atomic_sub_fetch(&w->refs, 1, __ATOMIC_SEQ_CST);
    if (n == 0) {
        VTBL(w->inner)->Release(w->inner);
        free(w);
    }
    return n;
}

static int32_t WrapperQueryInterface(void *self, const GUID *iid, void **out)
{
    Wrapper *w = self;
    if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, &w->iid, sizeof(GUID))) {
        WrapperAddRef(w);
        *out = w;
        return 0;
    }
    return VTBL(w->inner)->QueryInterface(w->inner, iid, out);
}

static const UnknownVtbl wrapperVtbl = { WrapperQueryInterface, WrapperAddRef, WrapperRelease };

/* Takes over one reference of inner; the wrapper starts with one reference. */
void *WrapObject(void *inner, const GUID *iid)
{
    Wrapper *w = malloc(sizeof *w);
    w->vtbl = &wrapperVtbl;
    w->refs = 1;
    w->inner = inner;
    w->iid = *iid;
    return w;
}

typedef int32_t (*Factory)(const GUID *clsid, void **unknown);
static Factory factory;

void SetFactory(Factory f)
{
    factory = f;
}

int32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    void *unknown = NULL;
    int32_t hr;
    *out = NULL;
    if (!factory)
        return REGDB_E_CLASSNOTREG;
    hr = factory(clsid, &unknown);
    if (hr < 0)
        return hr;
    hr = VTBL(unknown)->QueryInterface(unknown, iid, out);
    VTBL(unknown)->Release(unknown);
    return hr;
}
