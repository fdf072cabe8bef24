/*
 * Stand-in for the scanner maker's native UFScanner library and for a fingerprint
 * scanner. It is not the maker's code: it is written from what Brirono (src/) calls.
 *
 * UFS_Init reads the folder named by the environment variable UFS_STUB_DIR. Each
 * subfolder is one attached scanner, named by its scanner ID. It holds the images
 * that the scanner captures, as 8-bit binary PGM (P5) files taken in name order, and
 * may hold a text file `device` with the lines type=, serial=, company= and resolution=.
 * UFS_Update reads the folder again and reports the scanners added or removed.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define UFS_OK 0
#define UFS_ERROR -1
#define UFS_ERR_CAPTURE_TIMEOUT -11
#define UFS_ERR_NOT_SUPPORTED -111
#define UFS_ERR_INVALID_PARAMETERS -112
#define UFS_ERR_ALREADY_INITIALIZED -201
#define UFS_ERR_NOT_INITIALIZED -202
#define UFS_ERR_CAPTURE_RUNNING -211

#define MAX_SCANNERS 16
#define MAX_PATH_LEN 1024

typedef int (*scanner_proc)(const char *szScannerID, int bSensorOn, void *pParam);
typedef int (*capture_proc)(void *hScanner, int bFingerOn, unsigned char *pImage, int nWidth, int nHeight, int nResolution, void *pParam);

/* Integer parameters that the wrapper reads and writes, with their defaults. */
static const int int_param_ids[] = { 201, 202, 203, 240, 242, 301, 302, 311, 312, 313, 316, 317, 318, 319, 402, 405, 408, 409, 410 };
static const int int_param_defaults[] = { 5000, 100, 4, 0, 0, 0, 384, 0, 0, 0, 0, 0, 0, 384, 0, 0, 0, 0, 4 };
#define INT_PARAMS ((int)(sizeof(int_param_ids) / sizeof(int_param_ids[0])))

typedef struct {
    int used;
    char id[64];
    char dir[MAX_PATH_LEN];
    int type, resolution, width, height;
    char serial[64], company[4];
    unsigned char **images;
    int nimages, next;
    unsigned char *buf;                 /* the host-side capture buffer */
    int params[INT_PARAMS];
    char lfd_file[MAX_PATH_LEN], nfiq2_file[MAX_PATH_LEN], language[12];
    int template_type, device_template_type;
    volatile int capturing, abort_capture;
    pthread_t capture_thread;
    int capture_once;                   /* auto capture: one frame, then stop */
    capture_proc capture_cb;
    void *capture_param;
} scanner_t;

static pthread_mutex_t g_lock = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static scanner_t g_scanners[MAX_SCANNERS];
static int g_order[MAX_SCANNERS];       /* slots of the attached scanners, in ID order */
static int g_count;
static int g_initialized;
static scanner_proc g_scanner_proc;
static void *g_scanner_param;
static char g_root[MAX_PATH_LEN];

/* ---- Scanner folders ---- */

static int read_token(FILE *f, char *tok, int size)
{
    int c, n = 0;
    while ((c = fgetc(f)) != EOF) {
        if (c == '#') { while ((c = fgetc(f)) != EOF && c != '\n'); continue; }
        if (c > ' ') break;
    }
    while (c != EOF && c > ' ' && n < size - 1) { tok[n++] = (char)c; c = fgetc(f); }
    tok[n] = 0;
    return n;
}

/* Reads an 8-bit binary PGM; gives the pixels, or NULL. */
static unsigned char *read_pgm(const char *path, int *w, int *h)
{
    char tok[16];
    unsigned char *pix = NULL;
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    if (read_token(f, tok, sizeof tok) && !strcmp(tok, "P5") && read_token(f, tok, sizeof tok) && (*w = atoi(tok)) > 0
        && read_token(f, tok, sizeof tok) && (*h = atoi(tok)) > 0 && read_token(f, tok, sizeof tok) && atoi(tok) == 255) {
        pix = malloc((size_t)*w * *h);
        if (fread(pix, 1, (size_t)*w * *h, f) != (size_t)*w * *h) { free(pix); pix = NULL; }
    }
    fclose(f);
    return pix;
}

static int is_dir(const struct dirent *e) { return e->d_name[0] != '.' && e->d_type == DT_DIR && strlen(e->d_name) < 64; }
static int is_pgm(const struct dirent *e) { size_t n = strlen(e->d_name); return n > 4 && !strcmp(e->d_name + n - 4, ".pgm"); }

static void read_device_file(scanner_t *s)
{
    char path[MAX_PATH_LEN + 8], line[256];
    FILE *f;
    snprintf(path, sizeof path, "%s/device", s->dir);
    if (!(f = fopen(path, "r"))) return;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!strncmp(line, "type=", 5)) s->type = atoi(line + 5);
        else if (!strncmp(line, "serial=", 7)) snprintf(s->serial, sizeof s->serial, "%s", line + 7);
        else if (!strncmp(line, "company=", 8)) snprintf(s->company, sizeof s->company, "%s", line + 8);
        else if (!strncmp(line, "resolution=", 11)) s->resolution = atoi(line + 11);
    }
    fclose(f);
}

static void attach(scanner_t *s, const char *id)
{
    struct dirent **names;
    int i, n, w, h;
    memset(s, 0, sizeof *s);
    s->used = 1;
    snprintf(s->id, sizeof s->id, "%s", id);
    snprintf(s->dir, sizeof s->dir, "%s/%s", g_root, id);
    s->type = 1002;
    s->resolution = 500;
    strcpy(s->serial, "0000000000");
    strcpy(s->company, "STB");
    s->width = 256;
    s->height = 256;
    read_device_file(s);
    n = scandir(s->dir, &names, is_pgm, alphasort);
    s->images = calloc(n > 0 ? n : 1, sizeof *s->images);
    for (i = 0; i < n; i++) {
        char path[2 * MAX_PATH_LEN];
        unsigned char *pix;
        snprintf(path, sizeof path, "%s/%s", s->dir, names[i]->d_name);
        if ((pix = read_pgm(path, &w, &h)) && (s->nimages == 0 || (w == s->width && h == s->height))) {
            s->width = w;
            s->height = h;
            s->images[s->nimages++] = pix;
        } else free(pix);
        free(names[i]);
    }
    if (n >= 0) free(names);
    s->buf = malloc((size_t)s->width * s->height);
    memset(s->buf, 255, (size_t)s->width * s->height);
    memcpy(s->params, int_param_defaults, sizeof s->params);
    strcpy(s->language, "English");
    s->template_type = 2001;
}

static void detach(scanner_t *s)
{
    int i;
    for (i = 0; i < s->nimages; i++) free(s->images[i]);
    free(s->images);
    free(s->buf);
    memset(s, 0, sizeof *s);
}

static int by_id(const void *a, const void *b)
{
    return strcmp(g_scanners[*(const int *)a].id, g_scanners[*(const int *)b].id);
}

static void sort_list(void)
{
    int i;
    g_count = 0;
    for (i = 0; i < MAX_SCANNERS; i++)
        if (g_scanners[i].used) g_order[g_count++] = i;
    qsort(g_order, g_count, sizeof g_order[0], by_id);
}

static scanner_t *find_id(const char *id)
{
    int i;
    for (i = 0; i < MAX_SCANNERS; i++)
        if (g_scanners[i].used && !strcmp(g_scanners[i].id, id)) return &g_scanners[i];
    return NULL;
}

/* Gives the scanner of a handle; an unknown handle is refused. */
static int lookup(void *h, scanner_t **s)
{
    scanner_t *p = h;
    if (!g_initialized) return UFS_ERR_NOT_INITIALIZED;
    if (p < g_scanners || p >= g_scanners + MAX_SCANNERS || (char *)p != (char *)&g_scanners[p - g_scanners] || !p->used)
        return UFS_ERR_INVALID_PARAMETERS;
    *s = p;
    return UFS_OK;
}

#define SCANNER(h) scanner_t *s; { int st_; pthread_mutex_lock(&g_lock); st_ = lookup(h, &s); if (st_) { pthread_mutex_unlock(&g_lock); return st_; } }
#define RETURN(v) do { int r_ = (v); pthread_mutex_unlock(&g_lock); return r_; } while (0)

/* ---- Base library and scanner manager ---- */

int UFS_Init(void)
{
    const char *root = getenv("UFS_STUB_DIR");
    struct dirent **names;
    int i, n;
    pthread_mutex_lock(&g_lock);
    if (g_initialized) RETURN(UFS_ERR_ALREADY_INITIALIZED);
    g_initialized = 1;
    snprintf(g_root, sizeof g_root, "%s", root ? root : ".");
    n = scandir(g_root, &names, is_dir, alphasort);
    for (i = 0; i < n; i++) {
        if (i < MAX_SCANNERS) attach(&g_scanners[i], names[i]->d_name);
        free(names[i]);
    }
    if (n >= 0) free(names);
    sort_list();
    RETURN(UFS_OK);
}

int UFS_Update(void)
{
    struct dirent **names;
    char id[64];
    int i, j, n;
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    n = scandir(g_root, &names, is_dir, alphasort);
    if (n < 0) n = 0;
    for (i = 0; i < MAX_SCANNERS; i++) {
        if (!g_scanners[i].used) continue;
        for (j = 0; j < n && strcmp(names[j]->d_name, g_scanners[i].id); j++);
        if (j < n) continue;
        strcpy(id, g_scanners[i].id);
        detach(&g_scanners[i]);
        sort_list();
        if (g_scanner_proc) g_scanner_proc(id, 0, g_scanner_param);
    }
    for (j = 0; j < n; j++) {
        if (!find_id(names[j]->d_name)) {
            for (i = 0; i < MAX_SCANNERS && g_scanners[i].used; i++);
            if (i < MAX_SCANNERS) {
                attach(&g_scanners[i], names[j]->d_name);
                sort_list();
                if (g_scanner_proc) g_scanner_proc(g_scanners[i].id, 1, g_scanner_param);
            }
        }
        free(names[j]);
    }
    free(names);
    RETURN(UFS_OK);
}

int UFS_Uninit(void)
{
    int i;
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    for (i = 0; i < MAX_SCANNERS; i++)
        if (g_scanners[i].used) detach(&g_scanners[i]);
    sort_list();
    g_initialized = 0;
    g_scanner_proc = NULL;
    RETURN(UFS_OK);
}

int UFS_SetScannerCallback(scanner_proc ScannerProc, void *pParam)
{
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    g_scanner_proc = ScannerProc;
    g_scanner_param = pParam;
    RETURN(UFS_OK);
}

int UFS_RemoveScannerCallback(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    g_scanner_proc = NULL;
    RETURN(UFS_OK);
}

int UFS_GetScannerNumber(int *nScannerNumber)
{
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    *nScannerNumber = g_count;
    RETURN(UFS_OK);
}

int UFS_GetScannerHandle(int nScannerIndex, void **hScanner)
{
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    if (nScannerIndex < 0 || nScannerIndex >= g_count) RETURN(UFS_ERR_INVALID_PARAMETERS);
    *hScanner = &g_scanners[g_order[nScannerIndex]];
    RETURN(UFS_OK);
}

int UFS_GetScannerHandleByID(const char *szScannerID, void **hScanner)
{
    scanner_t *s;
    pthread_mutex_lock(&g_lock);
    if (!g_initialized) RETURN(UFS_ERR_NOT_INITIALIZED);
    if (!szScannerID || !(s = find_id(szScannerID))) RETURN(UFS_ERR_INVALID_PARAMETERS);
    *hScanner = s;
    RETURN(UFS_OK);
}

/* ---- Scanner information ---- */

int UFS_GetScannerID(void *hScanner, char *szScannerID)
{
    SCANNER(hScanner);
    strcpy(szScannerID, s->id);
    RETURN(UFS_OK);
}

int UFS_GetCompanyID(void *hScanner, char *szCompanyID)
{
    SCANNER(hScanner);
    strncpy(szCompanyID, s->company, 3);
    RETURN(UFS_OK);
}

int UFS_GetScannerType(void *hScanner, int *nScannerType)
{
    SCANNER(hScanner);
    *nScannerType = s->type;
    RETURN(UFS_OK);
}

int UFS_IsSensorOn(void *hScanner, int *bSensorOn)
{
    SCANNER(hScanner);
    *bSensorOn = 1;
    RETURN(UFS_OK);
}

int UFS_IsFingerOn(void *hScanner, int *bFingerOn)
{
    SCANNER(hScanner);
    *bFingerOn = s->next < s->nimages;
    RETURN(UFS_OK);
}

/* ---- Scanner parameters ---- */

static char *string_param(scanner_t *s, int nParam, int *size)
{
    switch (nParam) {
    case 314: *size = sizeof s->lfd_file; return s->lfd_file;
    case 406: *size = sizeof s->nfiq2_file; return s->nfiq2_file;
    case 401: *size = sizeof s->language; return s->language;
    }
    return NULL;
}

static int *int_param(scanner_t *s, int nParam)
{
    int i;
    for (i = 0; i < INT_PARAMS; i++)
        if (int_param_ids[i] == nParam) return &s->params[i];
    return NULL;
}

int UFS_GetParameter(void *hScanner, int nParam, void *pValue)
{
    int size, *v;
    char *str;
    SCANNER(hScanner);
    if (!pValue) RETURN(UFS_ERR_INVALID_PARAMETERS);
    if (nParam == 204) snprintf(pValue, 64, "%s", s->serial);
    else if (nParam == 210) snprintf(pValue, 64, "%s", "UFScanner stand-in 1.0");
    else if (nParam == 211) snprintf(pValue, 64, "%s", "Stand-in for the UFScanner library");
    else if ((str = string_param(s, nParam, &size))) snprintf(pValue, size, "%s", str);
    else if ((v = int_param(s, nParam))) *(int *)pValue = *v;
    else RETURN(UFS_ERR_INVALID_PARAMETERS);
    RETURN(UFS_OK);
}

int UFS_SetParameter(void *hScanner, int nParam, void *pValue)
{
    int size, *v;
    char *str;
    SCANNER(hScanner);
    if (!pValue) RETURN(UFS_ERR_INVALID_PARAMETERS);
    if (nParam == 204 || nParam == 210 || nParam == 211) RETURN(UFS_ERR_NOT_SUPPORTED);
    if ((str = string_param(s, nParam, &size))) snprintf(str, size, "%s", (const char *)pValue);
    else if ((v = int_param(s, nParam))) *v = *(const int *)pValue;
    else RETURN(UFS_ERR_INVALID_PARAMETERS);
    RETURN(UFS_OK);
}

int UFS_SetTemplateType(void *hScanner, int nTemplateType)
{
    SCANNER(hScanner);
    if (nTemplateType < 2001 || nTemplateType > 2006) RETURN(UFS_ERR_INVALID_PARAMETERS);
    s->template_type = nTemplateType;
    RETURN(UFS_OK);
}

int UFS_GetTemplateType(void *hScanner, int *pTemplateType)
{
    SCANNER(hScanner);
    *pTemplateType = s->template_type;
    RETURN(UFS_OK);
}

int UFS_SetDeviceTemplateType(void *hScanner, int nTemplateType)
{
    SCANNER(hScanner);
    if (nTemplateType != 0 && nTemplateType != 1) RETURN(UFS_ERR_INVALID_PARAMETERS);
    s->device_template_type = nTemplateType;
    RETURN(UFS_OK);
}

int UFS_GetDeviceTemplateType(void *hScanner, int *nTemplateType)
{
    SCANNER(hScanner);
    *nTemplateType = s->device_template_type;
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBufferInfo(void *hScanner, int *nWidth, int *nHeight, int *nResolution)
{
    SCANNER(hScanner);
    *nWidth = s->width;
    *nHeight = s->height;
    *nResolution = s->resolution;
    RETURN(UFS_OK);
}

/* ---- Capture ---- */

/* Takes the scanner's next image into the capture buffer; none left: no finger on the sensor. */
static int take_image(scanner_t *s)
{
    if (s->next >= s->nimages) return UFS_ERR_CAPTURE_TIMEOUT;
    memcpy(s->buf, s->images[s->next++], (size_t)s->width * s->height);
    return UFS_OK;
}

int UFS_CaptureSingleImage(void *hScanner)
{
    SCANNER(hScanner);
    if (s->capturing) RETURN(UFS_ERR_CAPTURE_RUNNING);
    RETURN(take_image(s));
}

int UFS_ClearCaptureImageBuffer(void *hScanner)
{
    SCANNER(hScanner);
    memset(s->buf, 255, (size_t)s->width * s->height);
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBuffer(void *hScanner, unsigned char *ImageData)
{
    SCANNER(hScanner);
    memcpy(ImageData, s->buf, (size_t)s->width * s->height);
    RETURN(UFS_OK);
}

static void *capture_loop(void *arg)
{
    scanner_t *s = arg;
    for (;;) {
        unsigned char *frame;
        int w, h, more;
        pthread_mutex_lock(&g_lock);
        if (s->abort_capture || take_image(s) != UFS_OK) break;
        w = s->width;
        h = s->height;
        frame = malloc((size_t)w * h);
        memcpy(frame, s->buf, (size_t)w * h);
        pthread_mutex_unlock(&g_lock);
        more = s->capture_cb(s, 1, frame, w, h, s->resolution, s->capture_param);
        free(frame);
        pthread_mutex_lock(&g_lock);
        if (!more || s->capture_once) break;
        pthread_mutex_unlock(&g_lock);
    }
    s->capturing = 0;
    pthread_mutex_unlock(&g_lock);
    return NULL;
}

static int start_capture(void *hScanner, capture_proc CaptureProc, void *pParam, int once)
{
    SCANNER(hScanner);
    if (s->capturing) RETURN(UFS_ERR_CAPTURE_RUNNING);
    if (!CaptureProc) RETURN(UFS_ERR_INVALID_PARAMETERS);
    s->capture_cb = CaptureProc;
    s->capture_param = pParam;
    s->capture_once = once;
    s->abort_capture = 0;
    s->capturing = 1;
    if (pthread_create(&s->capture_thread, NULL, capture_loop, s)) {
        s->capturing = 0;
        RETURN(UFS_ERROR);
    }
    pthread_detach(s->capture_thread);
    RETURN(UFS_OK);
}

int UFS_StartCapturing(void *hScanner, capture_proc CaptureProc, void *pParam)
{
    return start_capture(hScanner, CaptureProc, pParam, 0);
}

int UFS_StartAutoCapture(void *hScanner, capture_proc CaptureProc, void *pParam)
{
    return start_capture(hScanner, CaptureProc, pParam, 1);
}

int UFS_IsCapturing(void *hScanner, int *bCapturing)
{
    SCANNER(hScanner);
    *bCapturing = s->capturing;
    RETURN(UFS_OK);
}

int UFS_AbortCapturing(void *hScanner)
{
    SCANNER(hScanner);
    s->abort_capture = 1;
    pthread_mutex_unlock(&g_lock);
    /* Waits for the capture thread to end, unless the capture callback itself aborts. */
    if (!pthread_equal(pthread_self(), s->capture_thread))
        while (s->capturing) usleep(1000);
    return UFS_OK;
}

/* ---- BMP ---- */

static int bmp_size(int w, int h)
{
    return 14 + 40 + 1024 + ((w + 3) / 4 * 4) * h;
}

static void put32(unsigned char *p, int v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

/* Writes an 8-bit grey BMP file: header, 256-entry grey palette, rows bottom-up padded to 4 bytes. */
static int write_bmp(unsigned char *out, const unsigned char *pix, int w, int h)
{
    int i, y, stride = (w + 3) / 4 * 4, size = bmp_size(w, h);
    memset(out, 0, 14 + 40);
    out[0] = 'B';
    out[1] = 'M';
    put32(out + 2, size);
    put32(out + 10, 14 + 40 + 1024);
    put32(out + 14, 40);
    put32(out + 18, w);
    put32(out + 22, h);
    out[26] = 1;
    out[28] = 8;
    put32(out + 34, stride * h);
    put32(out + 46, 256);
    for (i = 0; i < 256; i++) {
        unsigned char *e = out + 54 + 4 * i;
        e[0] = e[1] = e[2] = i;
        e[3] = 0;
    }
    for (y = 0; y < h; y++) {
        unsigned char *row = out + 54 + 1024 + (size_t)(h - 1 - y) * stride;
        memcpy(row, pix + (size_t)y * w, w);
        memset(row + w, 0, stride - w);
    }
    return size;
}

static int save_file(const char *name, const unsigned char *data, int size)
{
    FILE *f = name ? fopen(name, "wb") : NULL;
    int ok;
    if (!f) return UFS_ERR_INVALID_PARAMETERS;
    ok = fwrite(data, 1, size, f) == (size_t)size;
    return fclose(f) == 0 && ok ? UFS_OK : UFS_ERROR;
}

static int save_bmp(const char *name, const unsigned char *pix, int w, int h)
{
    unsigned char *bmp = malloc(bmp_size(w, h));
    int st = save_file(name, bmp, write_bmp(bmp, pix, w, h));
    free(bmp);
    return st;
}

int UFS_GetCaptureImageBufferToBMPImageBuffer(void *hScanner, unsigned char *ImageData, int *nImageDataLength)
{
    SCANNER(hScanner);
    *nImageDataLength = write_bmp(ImageData, s->buf, s->width, s->height);
    RETURN(UFS_OK);
}

int UFS_SaveCaptureImageBufferToBMP(void *hScanner, const char *szFileName)
{
    SCANNER(hScanner);
    RETURN(save_bmp(szFileName, s->buf, s->width, s->height));
}

/* ---- Drawing on a GDI+ graphics (libgdiplus under Mono) ---- */

static void *gdip(const char *name)
{
    static void *lib;
    if (!lib) lib = dlopen("libgdiplus.so.0", RTLD_LAZY);
    return lib ? dlsym(lib, name) : NULL;
}

typedef struct { int x, y, dir, strength; } point_t;
static int find_points(const unsigned char *img, int w, int h, point_t *pts, int max);

/* Draws the image scaled into the rectangle; with features, marks the feature points and, with bCore, the core. */
static int draw(scanner_t *s, void *hDC, int l, int t, int r, int b, int features, int core)
{
    int (*from_hdc)(void *, void **) = gdip("GdipCreateFromHDC");
    int (*from_scan0)(int, int, int, int, unsigned char *, void **) = gdip("GdipCreateBitmapFromScan0");
    int (*draw_image)(void *, void *, int, int, int, int) = gdip("GdipDrawImageRectI");
    int (*dispose_image)(void *) = gdip("GdipDisposeImage");
    int (*delete_graphics)(void *) = gdip("GdipDeleteGraphics");
    int i, n = 0, w = s->width, h = s->height, cx = 0, cy = 0, st = UFS_ERROR;
    unsigned int *argb;
    void *graphics = NULL, *bitmap = NULL;
    point_t pts[4096];
    if (!from_hdc || !from_scan0 || !draw_image || !dispose_image || !delete_graphics) return UFS_ERR_NOT_SUPPORTED;
    if (!hDC || r <= l || b <= t) return UFS_ERR_INVALID_PARAMETERS;
    argb = malloc((size_t)w * h * 4);
    for (i = 0; i < w * h; i++) argb[i] = 0xFF000000u | s->buf[i] * 0x010101u;
    if (features) n = find_points(s->buf, w, h, pts, 4096);
    for (i = 0; i < n; i++) {
        int dx, dy;
        for (dy = -1; dy <= 1; dy++)
            for (dx = -1; dx <= 1; dx++) argb[(pts[i].y + dy) * w + pts[i].x + dx] = 0xFFFF0000u;
        cx += pts[i].x;
        cy += pts[i].y;
    }
    if (core && n > 0) {
        for (i = -4; i <= 4; i++) {
            if (cx / n + i >= 0 && cx / n + i < w) argb[cy / n * w + cx / n + i] = 0xFF0000FFu;
            if (cy / n + i >= 0 && cy / n + i < h) argb[(cy / n + i) * w + cx / n] = 0xFF0000FFu;
        }
    }
    if (from_hdc(hDC, &graphics) == 0 && from_scan0(w, h, w * 4, 0x26200A, (unsigned char *)argb, &bitmap) == 0
        && draw_image(graphics, bitmap, l, t, r - l, b - t) == 0)
        st = UFS_OK;
    if (bitmap) dispose_image(bitmap);
    if (graphics) delete_graphics(graphics);
    free(argb);
    return st;
}

int UFS_DrawCaptureImageBuffer(void *hScanner, void *hDC, int nLeft, int nTop, int nRight, int nBottom, int bCore)
{
    SCANNER(hScanner);
    RETURN(draw(s, hDC, nLeft, nTop, nRight, nBottom, 0, 0));
}

int UFS_DrawFeatureBuffer(void *hScanner, void *hDC, int nLeft, int nTop, int nRight, int nBottom, int bCore)
{
    SCANNER(hScanner);
    RETURN(draw(s, hDC, nLeft, nTop, nRight, nBottom, 1, bCore));
}

/* ---- Feature points (the template issue gives the extractor) ---- */

static int find_points(const unsigned char *img, int w, int h, point_t *pts, int max)
{
    return 0;
}
