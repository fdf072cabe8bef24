/*
 * Stand-in for the scanner maker's native UFScanner library and for a fingerprint
 * scanner. It is not the maker's code: it is written from what Brirono (src/) calls.
 *
 * UFS_Init reads the folder named by the environment variable UFS_STUB_DIR. Each
 * subfolder is one attached scanner, named by its scanner ID. It holds the images
 * that the scanner captures, as 8-bit binary PGM (P5) files taken in name order (the
 * capture buffer has the largest image's size, a live frame its own image's size), and
 * may hold a text file `device` with the lines type=, serial=, company= and resolution=.
 * UFS_Update reads the folder again and reports the scanners added or removed.
 *
 * The fingerprint extractor and matcher, the quality and liveness measures, the WSQ
 * container, the UI calls (no window) and the device side are plain stand-ins of its
 * own for the maker's algorithms. AES is OpenSSL's libcrypto, deflate is zlib, and
 * drawing goes through libgdiplus.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <math.h>
#include <openssl/evp.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <zlib.h>

#define UFS_OK 0
#define UFS_ERROR -1
#define UFS_ERR_CAPTURE_TIMEOUT -11
#define UFS_ERR_NOT_SUPPORTED -111
#define UFS_ERR_INVALID_PARAMETERS -112
#define UFS_ERR_UNKNOWN_TEMPLATE_FORMAT -120
#define UFS_ERR_ALREADY_INITIALIZED -201
#define UFS_ERR_NOT_INITIALIZED -202
#define UFS_ERR_CAPTURE_RUNNING -211
#define UFS_ERR_NOT_GOOD_IMAGE -301
#define UFS_ERR_NO_MATCH_FOUND -501
#define UFS_ERR_NO_DATA -511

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
    int *image_w, *image_h;             /* each image's own size; width and height above are the largest */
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
    int lfd_score;                      /* liveness score of the last capture */
    int enc_mode, enc_key_len;          /* template encryption; key length 0: none */
    unsigned char enc_key[32], enc_iv[16];
    unsigned char *device_buf;          /* the device's own image buffer, template and template store */
    unsigned char device_template[2048], stored_template[2048];
    int device_template_len, stored_template_len, device_lfd_score;
    int secure_mode;
    unsigned char secure_key[32];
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
    s->image_w = calloc(n > 0 ? n : 1, sizeof *s->image_w);
    s->image_h = calloc(n > 0 ? n : 1, sizeof *s->image_h);
    for (i = 0; i < n; i++) {
        char path[2 * MAX_PATH_LEN];
        unsigned char *pix;
        snprintf(path, sizeof path, "%s/%s", s->dir, names[i]->d_name);
        if ((pix = read_pgm(path, &w, &h))) {
            s->width = s->nimages && s->width > w ? s->width : w;
            s->height = s->nimages && s->height > h ? s->height : h;
            s->image_w[s->nimages] = w;
            s->image_h[s->nimages] = h;
            s->images[s->nimages++] = pix;
        }
        free(names[i]);
    }
    if (n >= 0) free(names);
    s->buf = malloc((size_t)s->width * s->height);
    memset(s->buf, 255, (size_t)s->width * s->height);
    s->device_buf = malloc((size_t)s->width * s->height);
    memset(s->device_buf, 255, (size_t)s->width * s->height);
    memcpy(s->params, int_param_defaults, sizeof s->params);
    strcpy(s->language, "English");
    s->template_type = 2001;
}

static void detach(scanner_t *s)
{
    int i;
    for (i = 0; i < s->nimages; i++) free(s->images[i]);
    free(s->images);
    free(s->image_w);
    free(s->image_h);
    free(s->buf);
    free(s->device_buf);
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

static int lfd_score(const unsigned char *img, int w, int h);

/* Takes the scanner's next image into a buffer, with its liveness score; none left: no finger on the sensor.
   A smaller image fills the buffer's top left corner, on white. */
static int next_image(scanner_t *s, unsigned char *buf, int *score)
{
    int y, w, h;
    if (s->next >= s->nimages) return UFS_ERR_CAPTURE_TIMEOUT;
    w = s->image_w[s->next];
    h = s->image_h[s->next];
    memset(buf, 255, (size_t)s->width * s->height);
    for (y = 0; y < h; y++) memcpy(buf + (size_t)y * s->width, s->images[s->next] + (size_t)y * w, w);
    *score = lfd_score(s->images[s->next++], w, h);
    return UFS_OK;
}

/* Takes the scanner's next image into the capture buffer. */
static int take_image(scanner_t *s)
{
    return next_image(s, s->buf, &s->lfd_score);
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
        w = s->image_w[s->next - 1];    /* a frame has its image's own size */
        h = s->image_h[s->next - 1];
        frame = malloc((size_t)w * h);
        memcpy(frame, s->images[s->next - 1], (size_t)w * h);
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

/* ---- Feature points and templates (a plain stand-in for the maker's algorithm) ---- */

#define BLOCK 16
#define RIDGE_CONTRAST 20.0
#define MIN_POINTS 8
#define TEMPLATE_HEADER 8

/* Grey-level spread of a block, and its ridge direction quantised to 8 steps from the gradients. */
static double block_contrast(const unsigned char *img, int w, int bx, int by, int *dir)
{
    double sum = 0, sq = 0, gxx = 0, gxy = 0, angle;
    int x, y, n = BLOCK * BLOCK;
    for (y = by * BLOCK; y < by * BLOCK + BLOCK; y++)
        for (x = bx * BLOCK; x < bx * BLOCK + BLOCK; x++) {
            double v = img[y * w + x], gx, gy;
            sum += v;
            sq += v * v;
            if (x == bx * BLOCK || y == by * BLOCK) continue;
            gx = v - img[y * w + x - 1];
            gy = v - img[(y - 1) * w + x];
            gxx += gx * gx - gy * gy;
            gxy += 2 * gx * gy;
        }
    angle = 0.5 * atan2(gxy, gxx) + M_PI / 2;       /* 0 .. pi */
    *dir = (int)(angle / (M_PI / 8)) % 8;
    return sqrt(fmax(0, sq / n - (sum / n) * (sum / n)));
}

static int by_strength(const void *a, const void *b)
{
    return ((const point_t *)b)->strength - ((const point_t *)a)->strength;
}

/* Each block with ridge contrast is one feature point; the strongest first. */
static int find_points(const unsigned char *img, int w, int h, point_t *pts, int max)
{
    int bx, by, dir, n = 0;
    for (by = 0; by < h / BLOCK; by++)
        for (bx = 0; bx < w / BLOCK; bx++) {
            double c = block_contrast(img, w, bx, by, &dir);
            if (c >= RIDGE_CONTRAST && n < max) {
                point_t p = { bx * BLOCK + BLOCK / 2, by * BLOCK + BLOCK / 2, dir, (int)c };
                pts[n++] = p;
            }
        }
    qsort(pts, n, sizeof *pts, by_strength);
    return n;
}

/* The image's quality, 0 to 100: the share of its blocks that have ridge contrast. */
static int image_quality(const unsigned char *img, int w, int h)
{
    point_t pts[4096];
    int blocks = (w / BLOCK) * (h / BLOCK);
    return blocks > 0 ? 100 * find_points(img, w, h, pts, 4096) / blocks : 0;
}

/* Template: "UFST", type (2 bytes), point count (2 bytes), then 4 bytes a point: block column, block row, direction, strength. */
static int extract(const unsigned char *img, int w, int h, int type, int bound, unsigned char *tpl, int *size, int *quality)
{
    point_t pts[4096];
    int i, n = find_points(img, w, h, pts, 4096);
    if (n < MIN_POINTS) return UFS_ERR_NOT_GOOD_IMAGE;
    if (bound < TEMPLATE_HEADER + 4 * MIN_POINTS) return UFS_ERR_INVALID_PARAMETERS;
    if (n > (bound - TEMPLATE_HEADER) / 4) n = (bound - TEMPLATE_HEADER) / 4;
    memcpy(tpl, "UFST", 4);
    tpl[4] = type & 255;
    tpl[5] = type >> 8;
    tpl[6] = n & 255;
    tpl[7] = n >> 8;
    for (i = 0; i < n; i++) {
        unsigned char *p = tpl + TEMPLATE_HEADER + 4 * i;
        p[0] = pts[i].x / BLOCK;
        p[1] = pts[i].y / BLOCK;
        p[2] = pts[i].dir;
        p[3] = pts[i].strength > 255 ? 255 : pts[i].strength;
    }
    *size = TEMPLATE_HEADER + 4 * n;
    if (quality) *quality = image_quality(img, w, h);
    return UFS_OK;
}

/* The point count of a template, or -1 when the bytes are not one. */
static int template_points(const unsigned char *tpl, int size)
{
    int n;
    if (!tpl || size < TEMPLATE_HEADER || memcmp(tpl, "UFST", 4)) return -1;
    n = tpl[6] | tpl[7] << 8;
    return size == TEMPLATE_HEADER + 4 * n ? n : -1;
}

static int template_type(const unsigned char *tpl)
{
    return tpl[4] | tpl[5] << 8;
}

/* Match score, 0 to 100: the share of points that both templates hold (same block, same direction). */
static int match_score(const unsigned char *a, int asize, const unsigned char *b, int bsize)
{
    int i, j, m = 0, na = template_points(a, asize), nb = template_points(b, bsize);
    if (na <= 0 || nb <= 0) return 0;
    for (i = 0; i < na; i++)
        for (j = 0; j < nb; j++)
            if (!memcmp(a + TEMPLATE_HEADER + 4 * i, b + TEMPLATE_HEADER + 4 * j, 3)) { m++; break; }
    return 100 * m / (na > nb ? na : nb);
}

int UFS_Extract(void *hScanner, unsigned char *Template, int *TemplateSize, int *nEnrollQuality)
{
    SCANNER(hScanner);
    RETURN(extract(s->buf, s->width, s->height, s->template_type, *int_param(s, 302), Template, TemplateSize, nEnrollQuality));
}

int UFS_ExtractEx(void *hScanner, int nBufferSize, unsigned char *Template, int *TemplateSize, int *nEnrollQuality)
{
    SCANNER(hScanner);
    RETURN(extract(s->buf, s->width, s->height, s->template_type, nBufferSize, Template, TemplateSize, nEnrollQuality));
}

int UFS_GetFeatureNumber(void *hScanner, const unsigned char *Template, int TemplateSize, int *nFeatureNumber)
{
    int n;
    SCANNER(hScanner);
    if ((n = template_points(Template, TemplateSize)) < 0) RETURN(UFS_ERR_UNKNOWN_TEMPLATE_FORMAT);
    *nFeatureNumber = n;
    RETURN(UFS_OK);
}

/* Copies out the templates that agree best with the others. */
static int select_templates(int bound, unsigned char **in, const int *in_size, int nin, unsigned char **out, int *out_size, int nout)
{
    int i, j, k, agree[64], taken[64] = { 0 };
    if (nin < 1 || nin > 64 || nout < 1 || nout > nin) return UFS_ERR_INVALID_PARAMETERS;
    for (i = 0; i < nin; i++) {
        if (template_points(in[i], in_size[i]) < 0) return UFS_ERR_UNKNOWN_TEMPLATE_FORMAT;
        if (in_size[i] > bound) return UFS_ERR_INVALID_PARAMETERS;
    }
    for (i = 0; i < nin; i++)
        for (agree[i] = 0, j = 0; j < nin; j++)
            if (j != i) agree[i] += match_score(in[i], in_size[i], in[j], in_size[j]);
    for (k = 0; k < nout; k++) {
        int best = -1;
        for (i = 0; i < nin; i++)
            if (!taken[i] && (best < 0 || agree[i] > agree[best])) best = i;
        taken[best] = 1;
        memcpy(out[k], in[best], in_size[best]);
        out_size[k] = in_size[best];
    }
    return UFS_OK;
}

int UFS_SelectTemplate(void *hScanner, unsigned char **ppTemplateInput, int *pnTemplateInputSize, int nTemplateInputNum, unsigned char **ppTemplateOutput, int *pnTemplateOutputSize, int nTemplateOutputNum)
{
    SCANNER(hScanner);
    RETURN(select_templates(1 << 30, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum));
}

int UFS_SelectTemplateEx(void *hScanner, int nBufferSize, unsigned char **ppTemplateInput, int *pnTemplateInputSize, int nTemplateInputNum, unsigned char **ppTemplateOutput, int *pnTemplateOutputSize, int nTemplateOutputNum)
{
    SCANNER(hScanner);
    RETURN(select_templates(nBufferSize, ppTemplateInput, pnTemplateInputSize, nTemplateInputNum, ppTemplateOutput, pnTemplateOutputSize, nTemplateOutputNum));
}

/* ---- Template encryption (AES from OpenSSL's libcrypto) ---- */

static const unsigned char default_key[16] = { 'U', 'F', 'S', '-', 's', 't', 'a', 'n', 'd', '-', 'i', 'n', '-', 'k', 'e', 'y' };

/* One AES pass; gives the output length, or -1. */
static int aes(const EVP_CIPHER *cipher, const unsigned char *key, const unsigned char *iv, int padding, int encrypt, const unsigned char *in, int n, unsigned char *out)
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len = -1, last;
    if (ctx && EVP_CipherInit_ex(ctx, cipher, NULL, key, iv, encrypt) && EVP_CIPHER_CTX_set_padding(ctx, padding)
        && EVP_CipherUpdate(ctx, out, &len, in, n) && EVP_CipherFinal_ex(ctx, out + len, &last))
        len += last;
    else
        len = -1;
    EVP_CIPHER_CTX_free(ctx);
    return len;
}

/* PCBC on single-block AES calls, with PKCS#7 padding. */
static int pcbc(const unsigned char *key, int key_len, const unsigned char *iv, int encrypt, const unsigned char *in, int n, unsigned char *out)
{
    const EVP_CIPHER *ecb = key_len == 32 ? EVP_aes_256_ecb() : EVP_aes_128_ecb();
    unsigned char v[16], block[16];
    int i, k, len = encrypt ? (n / 16 + 1) * 16 : n;
    if (len % 16 || len == 0) return -1;
    memcpy(v, iv, 16);
    for (k = 0; k < len; k += 16) {
        if (encrypt) {
            for (i = 0; i < 16; i++) block[i] = (k + i < n ? in[k + i] : len - n) ^ v[i];
            if (aes(ecb, key, NULL, 0, 1, block, 16, out + k) != 16) return -1;
            for (i = 0; i < 16; i++) v[i] = (block[i] ^ v[i]) ^ out[k + i];
        } else {
            if (aes(ecb, key, NULL, 0, 0, in + k, 16, block) != 16) return -1;
            for (i = 0; i < 16; i++) { out[k + i] = block[i] ^ v[i]; v[i] = out[k + i] ^ in[k + i]; }
        }
    }
    if (!encrypt) {
        int pad = out[len - 1];
        if (pad < 1 || pad > 16) return -1;
        len -= pad;
    }
    return len;
}

static int crypt_template(scanner_t *s, int encrypt, const unsigned char *in, int n, unsigned char *out, int *out_size)
{
    int big = s->enc_key_len == 32, len;
    const EVP_CIPHER *cipher;
    unsigned char *tmp;
    if (!in || !out || !out_size || n <= 0) return UFS_ERR_INVALID_PARAMETERS;
    switch (s->enc_mode) {
    case 2: cipher = big ? EVP_aes_256_cbc() : EVP_aes_128_cbc(); break;
    case 4: cipher = big ? EVP_aes_256_ctr() : EVP_aes_128_ctr(); break;
    case 5: cipher = big ? EVP_aes_256_ofb() : EVP_aes_128_ofb(); break;
    case 6: cipher = big ? EVP_aes_256_cfb128() : EVP_aes_128_cfb128(); break;
    default: cipher = big ? EVP_aes_256_ecb() : EVP_aes_128_ecb(); break;
    }
    tmp = malloc(n + 32);
    if (s->enc_key_len == 0) memcpy(tmp, in, len = n);
    else if (s->enc_mode == 3) len = pcbc(s->enc_key, s->enc_key_len, s->enc_iv, encrypt, in, n, tmp);
    else len = aes(cipher, s->enc_key, s->enc_iv, 1, encrypt, in, n, tmp);
    if (len < 0 || len > *out_size) {
        free(tmp);
        return UFS_ERR_INVALID_PARAMETERS;
    }
    memcpy(out, tmp, len);
    *out_size = len;
    free(tmp);
    return UFS_OK;
}

int UFS_SetEncryptionKey(void *hScanner, const unsigned char *pKey)
{
    SCANNER(hScanner);
    s->enc_mode = 0;
    s->enc_key_len = pKey ? 32 : 0;
    if (pKey) memcpy(s->enc_key, pKey, 32);
    memset(s->enc_iv, 0, 16);
    RETURN(UFS_OK);
}

int UFS_SetEncryptionKeyEx(void *hScanner, int nAESBlockMode, const unsigned char *pKey, const unsigned char *pInitialVector)
{
    SCANNER(hScanner);
    if (nAESBlockMode < 0 || nAESBlockMode > 6) RETURN(UFS_ERR_INVALID_PARAMETERS);
    s->enc_mode = nAESBlockMode;
    s->enc_key_len = pKey ? 32 : 16;
    memcpy(s->enc_key, pKey ? pKey : default_key, s->enc_key_len);
    if (pInitialVector) memcpy(s->enc_iv, pInitialVector, 16);
    else memset(s->enc_iv, 0, 16);
    RETURN(UFS_OK);
}

int UFS_EncryptTemplate(void *hScanner, const unsigned char *pTemplateInput, int nTemplateInputSize, unsigned char *pTemplateOutput, int *pnTemplateOutputSize)
{
    SCANNER(hScanner);
    RETURN(crypt_template(s, 1, pTemplateInput, nTemplateInputSize, pTemplateOutput, pnTemplateOutputSize));
}

int UFS_DecryptTemplate(void *hScanner, const unsigned char *pTemplateInput, int nTemplateInputSize, unsigned char *pTemplateOutput, int *pnTemplateOutputSize)
{
    SCANNER(hScanner);
    RETURN(crypt_template(s, 0, pTemplateInput, nTemplateInputSize, pTemplateOutput, pnTemplateOutputSize));
}

/* ---- Finger image records: ISO/IEC 19794-4 and ANSI/INCITS 381, uncompressed ---- */

static unsigned char *put_be(unsigned char *p, unsigned long v, int bytes)
{
    while (bytes--) *p++ = (unsigned char)(v >> (8 * bytes));
    return p;
}

/* General header, then one finger image header, then the 8-bit pixels. ANSI adds the CBEFF product identifier. */
static int write_record(unsigned char *out, const unsigned char *pix, int w, int h, int resolution, int finger, int version, int ansi)
{
    int header = ansi ? 36 : 32, size = header + 14 + w * h;
    unsigned char *p = out;
    memcpy(p, "FIR", 4);
    memcpy(p + 4, version ? "020" : "010", 4);
    p = put_be(p + 8, size, 6);
    if (ansi) p = put_be(p, 0, 4);              /* CBEFF product identifier */
    p = put_be(p, 0, 2);                        /* capture device */
    p = put_be(p, 31, 2);                       /* image acquisition level */
    *p++ = 1;                                   /* fingers */
    *p++ = 1;                                   /* scale units: pixels per inch */
    p = put_be(p, resolution, 2);
    p = put_be(p, resolution, 2);
    p = put_be(p, resolution, 2);
    p = put_be(p, resolution, 2);
    *p++ = 8;                                   /* pixel depth */
    *p++ = 0;                                   /* compression: none */
    p = put_be(p, 0, 2);
    p = put_be(p, 14 + w * h, 4);               /* finger image header and data */
    *p++ = finger;
    *p++ = 1;                                   /* views */
    *p++ = 1;                                   /* view number */
    *p++ = image_quality(pix, w, h);
    *p++ = 0;                                   /* impression: live-scan plain */
    p = put_be(p, w, 2);
    p = put_be(p, h, 2);
    *p++ = 0;
    memcpy(p, pix, (size_t)w * h);
    return size;
}

static int save_record(const char *name, scanner_t *s, int ansi)
{
    unsigned char *rec = malloc(36 + 14 + (size_t)s->width * s->height);
    int st = save_file(name, rec, write_record(rec, s->buf, s->width, s->height, s->resolution, 0, 0, ansi));
    free(rec);
    return st;
}

int UFS_SaveCaptureImageBufferTo19794_4(void *hScanner, const char *szFileName)
{
    SCANNER(hScanner);
    RETURN(save_record(szFileName, s, 0));
}

int UFS_SaveCaptureImageBufferTo38104(void *hScanner, const char *szFileName)
{
    SCANNER(hScanner);
    RETURN(save_record(szFileName, s, 1));
}

int UFS_GetCaptureImageBufferTo19794_4ImageBuffer(void *hScanner, unsigned char *ImageData, int *nImageDataLength)
{
    SCANNER(hScanner);
    *nImageDataLength = write_record(ImageData, s->buf, s->width, s->height, s->resolution, 0, 0, 0);
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBufferTo19794_4ImageBufferEx(void *hScanner, const unsigned char *inputImage, int inputImageLength, int inputImageWidth, int inputImageHeight,
    int fingerPosition, int compressionMode, int version, unsigned char *ImageData, int *nImageDataLength)
{
    SCANNER(hScanner);
    if (compressionMode != 0) RETURN(UFS_ERR_NOT_SUPPORTED);
    if (!inputImage || inputImageWidth <= 0 || inputImageHeight <= 0 || inputImageLength < inputImageWidth * inputImageHeight || fingerPosition < 0 || fingerPosition > 255)
        RETURN(UFS_ERR_INVALID_PARAMETERS);
    *nImageDataLength = write_record(ImageData, inputImage, inputImageWidth, inputImageHeight, s->resolution, fingerPosition, version, 0);
    RETURN(UFS_OK);
}

/* ---- WSQ-like container: FF A0, frame header, quantised and deflated pixels, FF A1 ---- */

#define WSQ_HEADER 13

static int wsq_step(float ratio)
{
    int step = (int)(2.0f / ratio + 0.5f);
    return step < 1 ? 1 : step > 64 ? 64 : step;
}

/* Resamples the image to nw x nh (nearest pixel). */
static unsigned char *resample(const unsigned char *pix, int w, int h, int nw, int nh)
{
    unsigned char *out = malloc((size_t)nw * nh);
    int x, y;
    for (y = 0; y < nh; y++)
        for (x = 0; x < nw; x++) out[y * nw + x] = pix[(size_t)(y * h / nh) * w + x * w / nw];
    return out;
}

static int wsq_bound(int w, int h)
{
    return WSQ_HEADER + 2 + (int)compressBound((uLong)w * h);
}

/* Gives the container's size, or -1. */
static int write_wsq(unsigned char *out, const unsigned char *pix, int w, int h, float ratio)
{
    int i, step = wsq_step(ratio);
    uLongf len = compressBound((uLong)w * h);
    unsigned char *q = malloc((size_t)w * h), *p = out;
    for (i = 0; i < w * h; i++) q[i] = pix[i] / step;
    i = compress2(out + WSQ_HEADER, &len, q, (uLong)w * h, 9);
    free(q);
    if (i != Z_OK) return -1;
    *p++ = 0xFF; *p++ = 0xA0;
    *p++ = 0xFF; *p++ = 0xA2;
    p = put_be(p, w, 2);
    p = put_be(p, h, 2);
    *p++ = step;
    put_be(p, len, 4);
    out[WSQ_HEADER + len] = 0xFF;
    out[WSQ_HEADER + len + 1] = 0xA1;
    return WSQ_HEADER + (int)len + 2;
}

static int get_wsq(scanner_t *s, const unsigned char *pix, float ratio, int nw, int nh, unsigned char *out, int *out_len, const char *name)
{
    unsigned char *img = (nw == s->width && nh == s->height) ? (unsigned char *)pix : resample(pix, s->width, s->height, nw, nh);
    unsigned char *tmp = out ? out : malloc(wsq_bound(nw, nh));
    int len = write_wsq(tmp, img, nw, nh, ratio), st = len < 0 ? UFS_ERROR : UFS_OK;
    if (st == UFS_OK && out_len) *out_len = len;
    if (st == UFS_OK && name) st = save_file(name, tmp, len);
    if (img != pix) free(img);
    if (tmp != out) free(tmp);
    return st;
}

#define WSQ_ARGS(ratio, w, h) if (ratio <= 0 || w <= 0 || h <= 0) RETURN(UFS_ERR_INVALID_PARAMETERS)

int UFS_GetCaptureImageBufferToWSQImageBuffer(void *hScanner, float ratio, unsigned char *wsqData, int *wsqDataLen)
{
    SCANNER(hScanner);
    WSQ_ARGS(ratio, 1, 1);
    RETURN(get_wsq(s, s->buf, ratio, s->width, s->height, wsqData, wsqDataLen, NULL));
}

int UFS_GetCaptureImageBufferToWSQImageBufferVar(void *hScanner, float ratio, unsigned char *ImageData, int *wsqDataLen, int nImageWidth, int nImageHeight)
{
    SCANNER(hScanner);
    WSQ_ARGS(ratio, nImageWidth, nImageHeight);
    RETURN(get_wsq(s, s->buf, ratio, nImageWidth, nImageHeight, ImageData, wsqDataLen, NULL));
}

int UFS_SaveCaptureImageBufferToWSQ(void *hScanner, float ratio, const char *szFileName)
{
    SCANNER(hScanner);
    WSQ_ARGS(ratio, 1, 1);
    RETURN(get_wsq(s, s->buf, ratio, s->width, s->height, NULL, NULL, szFileName));
}

int UFS_SaveCaptureImageBufferToWSQVar(void *hScanner, float ratio, const char *szFileName, int nWidth, int nHeight)
{
    SCANNER(hScanner);
    WSQ_ARGS(ratio, nWidth, nHeight);
    RETURN(get_wsq(s, s->buf, ratio, nWidth, nHeight, NULL, NULL, szFileName));
}

/* Reverses write_wsq into an 8-bit grey BMP; gives its size, or -1 when the bytes are not such a container. */
static int wsq_to_bmp(const unsigned char *wsq, int len, unsigned char **bmp)
{
    int w, h, step, i;
    uLongf data, n;
    unsigned char *pix;
    if (!wsq || len < WSQ_HEADER + 2 || memcmp(wsq, "\xFF\xA0\xFF\xA2", 4) || wsq[len - 2] != 0xFF || wsq[len - 1] != 0xA1) return -1;
    w = wsq[4] << 8 | wsq[5];
    h = wsq[6] << 8 | wsq[7];
    step = wsq[8];
    data = (uLongf)wsq[9] << 24 | wsq[10] << 16 | wsq[11] << 8 | wsq[12];
    if (w == 0 || h == 0 || step == 0 || data != (uLongf)len - WSQ_HEADER - 2) return -1;
    n = (uLongf)w * h;
    pix = malloc(n);
    if (uncompress(pix, &n, wsq + WSQ_HEADER, data) != Z_OK || n != (uLongf)w * h) {
        free(pix);
        return -1;
    }
    for (i = 0; i < w * h; i++) pix[i] = pix[i] * step + step / 2 > 255 ? 255 : pix[i] * step + step / 2;
    *bmp = malloc(bmp_size(w, h));
    i = write_bmp(*bmp, pix, w, h);
    free(pix);
    return i;
}

int UFS_DecompressWSQBMP(void *hScanner, const char *wsqFile, const char *bmpFile)
{
    FILE *f;
    unsigned char *wsq, *bmp;
    long len;
    int size, st = UFS_ERR_INVALID_PARAMETERS;
    SCANNER(hScanner);
    if (!wsqFile || !(f = fopen(wsqFile, "rb"))) RETURN(UFS_ERR_INVALID_PARAMETERS);
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    wsq = malloc(len > 0 ? len : 1);
    if (fread(wsq, 1, len, f) == (size_t)len && (size = wsq_to_bmp(wsq, (int)len, &bmp)) >= 0) {
        st = save_file(bmpFile, bmp, size);
        free(bmp);
    }
    fclose(f);
    free(wsq);
    RETURN(st);
}

int UFS_DecompressWSQBMPMem(void *hScanner, const unsigned char *wsqBuffer, int wsqBufferLen, unsigned char *bmpBuffer, int *bmpBufferLen)
{
    unsigned char *bmp;
    int size;
    SCANNER(hScanner);
    if (!bmpBuffer || (size = wsq_to_bmp(wsqBuffer, wsqBufferLen, &bmp)) < 0) RETURN(UFS_ERR_INVALID_PARAMETERS);
    memcpy(bmpBuffer, bmp, size);
    *bmpBufferLen = size;
    free(bmp);
    RETURN(UFS_OK);
}

/* ---- Quality and liveness (a plain stand-in for the maker's liveness detection) ---- */

/* 0 to 100 from the ridge contrast of the blocks that are not flat: a flat, low-contrast copy scores low. */
static int lfd_score(const unsigned char *img, int w, int h)
{
    double sum = 0, c;
    int bx, by, dir, n = 0;
    for (by = 0; by < h / BLOCK; by++)
        for (bx = 0; bx < w / BLOCK; bx++)
            if ((c = block_contrast(img, w, bx, by, &dir)) > 1) {
                sum += c;
                n++;
            }
    return n == 0 ? 0 : sum / n >= 50 ? 100 : (int)(2 * sum / n);
}

int UFS_GetFPQuality(void *hScanner, const unsigned char *pFPImage, int nWidth, int nHeight, int *pnFPQuality)
{
    SCANNER(hScanner);
    if (!pFPImage || nWidth <= 0 || nHeight <= 0) RETURN(UFS_ERR_INVALID_PARAMETERS);
    *pnFPQuality = image_quality(pFPImage, nWidth, nHeight);
    RETURN(UFS_OK);
}

int UFS_GetLFDScore(void *hScanner, const unsigned char *pRAWImg, int nWidth, int nHeight, int *nScore)
{
    SCANNER(hScanner);
    if (!pRAWImg || nWidth <= 0 || nHeight <= 0) RETURN(UFS_ERR_INVALID_PARAMETERS);
    *nScore = lfd_score(pRAWImg, nWidth, nHeight);
    RETURN(UFS_OK);
}

/* The score that a live finger reaches at a fake-finger detection level. */
static int lfd_threshold(int level)
{
    return level >= 7 ? 90 : 20 + 10 * level;
}

int UFS_GetLFDResult(void *hScanner, int *bIsFakeFinger)
{
    int level;
    SCANNER(hScanner);
    level = *int_param(s, 312);
    *bIsFakeFinger = level > 0 && s->lfd_score < lfd_threshold(level);
    RETURN(UFS_OK);
}

/* ---- Error strings ---- */

static const struct { int status; const char *text; } errors[] = {
    { 0, "Success" }, { -1, "General error" }, { -10, "Device does not respond" }, { -11, "Capture timed out" },
    { -12, "USB timed out" }, { -101, "No license" }, { -102, "License does not match" }, { -103, "License expired" },
    { -111, "Not supported" }, { -112, "Invalid parameters" }, { -120, "Unknown template format" },
    { -121, "Invalid encryption" }, { -122, "Invalid mode" }, { -123, "Sensor is dirty" },
    { -201, "Already initialized" }, { -202, "Not initialized" }, { -203, "Too many devices" },
    { -204, "Cannot load the scanner library" }, { -211, "Capture is running" }, { -212, "Capture failed" },
    { -221, "Fake finger detected" }, { -231, "Finger is on the sensor" }, { -241, "Timed out" },
    { -301, "Image quality is not good enough" }, { -302, "Extraction failed" }, { -351, "Core not detected" },
    { -352, "Move the finger right" }, { -353, "Move the finger right and down" }, { -354, "Move the finger down" },
    { -355, "Move the finger left and down" }, { -356, "Move the finger left" }, { -357, "Move the finger left and up" },
    { -358, "Move the finger up" }, { -359, "Move the finger right and up" }, { -401, "Finger is too far right" },
    { -402, "Finger is too far left" }, { -403, "Finger is too far up" }, { -404, "Finger is too far down" },
    { -405, "Only the finger tip is on the sensor" }, { -500, "ID not found" }, { -501, "No match found" },
    { -502, "Not identical" }, { -510, "Cannot enroll" }, { -511, "No data" }, { -520, "Not authorized" },
    { -530, "Device buffer is not ready" }, { -540, "Device is busy" }, { -600, "Secure mode is not supported" },
};

int UFS_GetErrorString(int res, char *szErrorString)
{
    size_t i;
    if (!szErrorString) return UFS_ERR_INVALID_PARAMETERS;
    for (i = 0; i < sizeof errors / sizeof errors[0]; i++)
        if (errors[i].status == res) {
            snprintf(szErrorString, 128, "%s", errors[i].text);
            return UFS_OK;
        }
    strcpy(szErrorString, "Unknown error");
    return UFS_ERR_INVALID_PARAMETERS;
}

/* ---- The SDK's own UI calls: no window here; each call works on the scanner's next images at once ---- */

#define MAX_ENROLL 20
#define UI_TEMPLATE_SIZE 2048

typedef struct { int level, quality, fingers, per_finger; } options_t;

/* Options as UFScanner.PackOptions packs them; 0 in a field: the scanner's own setting. */
static options_t read_options(scanner_t *s, int nOptions)
{
    options_t o;
    o.level = (nOptions & 0xF) ? (nOptions & 0xF) - 1 : *int_param(s, 410);
    o.quality = (nOptions >> 4) & 0xFF;
    o.fingers = (nOptions >> 12) & 0xF ? (nOptions >> 12) & 0xF : 1;
    o.per_finger = (nOptions >> 16) & 0xF ? (nOptions >> 16) & 0xF : 1;
    return o;
}

/* The score that two templates of one finger reach at a security level. */
static int match_threshold(int level)
{
    return level <= 0 ? 10 : level >= 7 ? 80 : 10 + 10 * level;
}

static void save_ui_image(scanner_t *s, const char *dir, const char *name)
{
    char path[MAX_PATH_LEN + 64];
    if (!dir) return;
    snprintf(path, sizeof path, "%s/%s.bmp", dir, name);
    save_bmp(path, s->buf, s->width, s->height);
}

int UFS_EnrollUI(void *hScanner, int nTimeout, int nOptions, unsigned char *pUF_FIR_Buf, int *pUF_FIR_Buf_Len, unsigned char *pISO_FIR_Buf, int *pISO_FIR_Buf_Len,
    const char *pImages_Path, unsigned char *pImages_buf, int *pImages_Buf_Len)
{
    int k = 0, total, uf = 0, iso = 0, images = 0, st = UFS_OK;
    options_t o;
    SCANNER(hScanner);
    if (!pUF_FIR_Buf || !pUF_FIR_Buf_Len || !pISO_FIR_Buf || !pISO_FIR_Buf_Len) RETURN(UFS_ERR_INVALID_PARAMETERS);
    o = read_options(s, nOptions);
    total = o.fingers * o.per_finger > MAX_ENROLL ? MAX_ENROLL : o.fingers * o.per_finger;
    memset(pUF_FIR_Buf_Len, 0, MAX_ENROLL * sizeof(int));
    memset(pISO_FIR_Buf_Len, 0, MAX_ENROLL * sizeof(int));
    if (pImages_Buf_Len) memset(pImages_Buf_Len, 0, MAX_ENROLL * sizeof(int));
    while (k < total) {
        char name[32];
        if ((st = take_image(s)) != UFS_OK) break;
        if (image_quality(s->buf, s->width, s->height) < o.quality
            || extract(s->buf, s->width, s->height, 2001, UI_TEMPLATE_SIZE, pUF_FIR_Buf + uf, &pUF_FIR_Buf_Len[k], NULL) != UFS_OK)
            continue;
        extract(s->buf, s->width, s->height, 2002, UI_TEMPLATE_SIZE, pISO_FIR_Buf + iso, &pISO_FIR_Buf_Len[k], NULL);
        uf += pUF_FIR_Buf_Len[k];
        iso += pISO_FIR_Buf_Len[k];
        snprintf(name, sizeof name, "finger%d_%d", k / o.per_finger + 1, k % o.per_finger + 1);
        save_ui_image(s, pImages_Path, name);
        if (pImages_buf && pImages_Buf_Len) {
            pImages_Buf_Len[k] = s->width * s->height;
            memcpy(pImages_buf + images, s->buf, pImages_Buf_Len[k]);
            images += pImages_Buf_Len[k];
        }
        k++;
    }
    RETURN(st);
}

int UFS_VerifyUI(void *hScanner, int nTimeout, int nOptions, int nFPTemplateType, const unsigned char *pFIR_Buf, const int *pFIR_Buf_Len, const char *pImage_Name, int *nFingerIndex)
{
    unsigned char captured[UI_TEMPLATE_SIZE];
    int i, size, offset = 0, best = -1, best_score = -1, st;
    options_t o;
    SCANNER(hScanner);
    *nFingerIndex = -1;
    if (!pFIR_Buf || !pFIR_Buf_Len) RETURN(UFS_ERR_INVALID_PARAMETERS);
    o = read_options(s, nOptions);
    if ((st = take_image(s)) != UFS_OK) RETURN(st);
    save_ui_image(s, pImage_Name, "verify");
    if ((st = extract(s->buf, s->width, s->height, nFPTemplateType, UI_TEMPLATE_SIZE, captured, &size, NULL)) != UFS_OK) RETURN(st);
    for (i = 0; i < MAX_ENROLL; offset += pFIR_Buf_Len[i] > 0 ? pFIR_Buf_Len[i] : 0, i++) {
        const unsigned char *t = pFIR_Buf + offset;
        int score;
        if (pFIR_Buf_Len[i] <= 0 || template_points(t, pFIR_Buf_Len[i]) < 0 || template_type(t) != nFPTemplateType) continue;
        score = match_score(captured, size, t, pFIR_Buf_Len[i]);
        if (score >= match_threshold(o.level) && score > best_score) {
            best = i;
            best_score = score;
        }
    }
    *nFingerIndex = best;
    RETURN(best < 0 ? UFS_ERR_NO_MATCH_FOUND : UFS_OK);
}

int UFS_CaptureSingleUI(void *hScanner, int nTimeout, int nOptions, unsigned char *pImage_buf, int *nImage_width, int *nImage_height, const char *pImages_Path, int *nFingerQ)
{
    int st;
    SCANNER(hScanner);
    if (!pImage_buf) RETURN(UFS_ERR_INVALID_PARAMETERS);
    if ((st = take_image(s)) != UFS_OK) RETURN(st);
    memcpy(pImage_buf, s->buf, (size_t)s->width * s->height);
    *nImage_width = s->width;
    *nImage_height = s->height;
    *nFingerQ = image_quality(s->buf, s->width, s->height);
    RETURN(pImages_Path ? save_bmp(pImages_Path, s->buf, s->width, s->height) : UFS_OK);
}

int UFS_CaptureSingleUIEx(void *hScanner, int nTimeout, int nOptions, unsigned char *pCapture_buf, int *pnCaptured_Buf_Len, int *nFingerQ)
{
    int st;
    SCANNER(hScanner);
    if (!pCapture_buf || !pnCaptured_Buf_Len) RETURN(UFS_ERR_INVALID_PARAMETERS);
    if ((st = take_image(s)) != UFS_OK) RETURN(st);
    pnCaptured_Buf_Len[0] = write_bmp(pCapture_buf, s->buf, s->width, s->height);
    *nFingerQ = image_quality(s->buf, s->width, s->height);
    RETURN(UFS_OK);
}

/* ---- On-device processing and secure data mode ---- */

int UFS_CaptureSingleImageOnDevice(void *hScanner)
{
    SCANNER(hScanner);
    RETURN(next_image(s, s->device_buf, &s->device_lfd_score));
}

int UFS_SendImageToDevice(void *hScanner, const unsigned char *imageBuffer, int width, int height, int imageFormat, int imageSize)
{
    SCANNER(hScanner);
    if (imageFormat != 0) RETURN(UFS_ERR_NOT_SUPPORTED);
    if (!imageBuffer || width != s->width || height != s->height || imageSize < width * height) RETURN(UFS_ERR_INVALID_PARAMETERS);
    memcpy(s->device_buf, imageBuffer, (size_t)width * height);
    s->device_lfd_score = lfd_score(s->device_buf, width, height);
    RETURN(UFS_OK);
}

static int extract_on_device(scanner_t *s, unsigned char *tpl, int *size, int *quality)
{
    return extract(s->device_buf, s->width, s->height, s->device_template_type ? 2002 : 2001, *int_param(s, 319), tpl, size, quality);
}

int UFS_ExtractOnDevice(void *hScanner, unsigned char *pTemplate, int *pnTemplateSize, int *pnEnrollQuality)
{
    SCANNER(hScanner);
    RETURN(extract_on_device(s, pTemplate, pnTemplateSize, pnEnrollQuality));
}

int UFS_ExtractBySendedDataOnDevice(void *hScanner)
{
    SCANNER(hScanner);
    RETURN(extract_on_device(s, s->device_template, &s->device_template_len, NULL));
}

int UFS_SendTemplateToDevice(void *hScanner, const unsigned char *templateBuffer, int templateBufferSize, int templateType)
{
    SCANNER(hScanner);
    if (template_points(templateBuffer, templateBufferSize) < 0 || templateBufferSize > (int)sizeof s->stored_template)
        RETURN(UFS_ERR_UNKNOWN_TEMPLATE_FORMAT);
    memcpy(s->stored_template, templateBuffer, templateBufferSize);
    s->stored_template_len = templateBufferSize;
    RETURN(UFS_OK);
}

int UFS_VerifyWithCaptureOnDevice(void *hScanner, int *bVerifySucceed)
{
    unsigned char captured[2048];
    int size, st;
    SCANNER(hScanner);
    *bVerifySucceed = 0;
    if (s->stored_template_len == 0) RETURN(UFS_ERR_NO_DATA);
    if ((st = next_image(s, s->device_buf, &s->device_lfd_score)) != UFS_OK) RETURN(st);
    if (extract(s->device_buf, s->width, s->height, 2001, sizeof captured, captured, &size, NULL) == UFS_OK)
        *bVerifySucceed = match_score(captured, size, s->stored_template, s->stored_template_len) >= match_threshold(*int_param(s, 410));
    RETURN(UFS_OK);
}

int UFS_GetLFDLastScoreFromDevice(void *hScanner, int *pnScore)
{
    SCANNER(hScanner);
    *pnScore = s->device_lfd_score;
    RETURN(UFS_OK);
}

/* Secure data: AES-256 in CTR mode with the secure key, so that an image keeps its length. */
static int crypt_image(scanner_t *s, int encrypt, const unsigned char *in, int n, unsigned char *out, int *out_size)
{
    static const unsigned char iv[16];
    int len;
    if (!in || !out || n <= 0) return UFS_ERR_INVALID_PARAMETERS;
    if ((len = aes(EVP_aes_256_ctr(), s->secure_key, iv, 0, encrypt, in, n, out)) < 0) return UFS_ERROR;
    if (out_size) *out_size = len;
    return UFS_OK;
}

int UFS_SetSecureDataMode(void *hScanner, const unsigned char *pKey, int mode)
{
    SCANNER(hScanner);
    if (mode < 0 || mode > 3 || (mode != 0 && !pKey)) RETURN(UFS_ERR_INVALID_PARAMETERS);
    if (pKey) memcpy(s->secure_key, pKey, 32);
    s->secure_mode = mode;
    RETURN(UFS_OK);
}

int UFS_GetSecureDataMode(void *hScanner, int *mode)
{
    SCANNER(hScanner);
    *mode = s->secure_mode;
    RETURN(UFS_OK);
}

int UFS_EncryptImage(void *hScanner, const unsigned char *imageInput, int imageInputSize, unsigned char *imageOutput, int *imageOutputSize)
{
    SCANNER(hScanner);
    RETURN(crypt_image(s, 1, imageInput, imageInputSize, imageOutput, imageOutputSize));
}

int UFS_DecryptImage(void *hScanner, const unsigned char *imageInput, int imageInputSize, unsigned char *imageOutput, int *imageOutputSize)
{
    SCANNER(hScanner);
    RETURN(crypt_image(s, 0, imageInput, imageInputSize, imageOutput, imageOutputSize));
}

int UFS_GetCaptureImageBufferFromDevice(void *hScanner, unsigned char *pImageData)
{
    int n;
    SCANNER(hScanner);
    n = s->width * s->height;
    if (s->secure_mode != 0) RETURN(crypt_image(s, 1, s->device_buf, n, pImageData, NULL));
    memcpy(pImageData, s->device_buf, n);
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBufferToBMPImageBufferFromDevice(void *hScanner, unsigned char *pImageData, int *pImageDataLength)
{
    SCANNER(hScanner);
    *pImageDataLength = write_bmp(pImageData, s->device_buf, s->width, s->height);
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBufferTo19794_4ImageBufferFromDevice(void *hScanner, unsigned char *pImageData, int *pImageDataLength)
{
    SCANNER(hScanner);
    *pImageDataLength = write_record(pImageData, s->device_buf, s->width, s->height, s->resolution, 0, 0, 0);
    RETURN(UFS_OK);
}

int UFS_GetCaptureImageBufferToWSQImageBufferFromDevice(void *hScanner, float ratio, unsigned char *wsqData, int *wsqDataLen)
{
    SCANNER(hScanner);
    WSQ_ARGS(ratio, 1, 1);
    RETURN(get_wsq(s, s->device_buf, ratio, s->width, s->height, wsqData, wsqDataLen, NULL));
}
