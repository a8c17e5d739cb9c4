/*
 * Stand-in for the app's native tracker library "zenlator_native_sdk" (the marker tracker and the QR code
 * tracker that 002_Zenlator/src/Zenlator/MobileSDK/NativeSDK/ZenlatorNativeSDK.cs imports by DllImport).
 * Built by gcc into libzenlator_native_sdk.so with the program (Zenlator.csproj).
 *
 * - QR codes are decoded by zbar, frame by frame.
 * - Markers are matched by a small picture signature: the frame's 16x16 gray thumbnail (area averages) is
 *   compared, under the four quarter turns, with the signatures the project's OTF file lists.
 * A frame or marker whose signature is flat (standard deviation <= 8) never matches.
 * Both trackers report through the same state machine: detected(id, pose, 0) when a code/marker other than
 * the current one is seen (after lost(current) if there was one), pose(pose) on every later frame it stays
 * seen, lost(current) once when nothing is seen. Callbacks run on the caller's thread inside ProcessFrame.
 *
 * The pose is fixed: the code/marker stands 0.5 m in front of the camera, facing it. It is the camera's pose
 * in the marker's space, 16 doubles row-major, in the layout the C# side reads with FromArray(fixOpencv).
 *
 * OTF file (text): first line "ZENOTF 2", then one line per marker: "<targetOid> <512 hex digits>", the 256
 * signature bytes row-major, top row first. Empty lines are ignored.
 */
#define _POSIX_C_SOURCE 200809L
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <zbar.h>

#define EXPORT __attribute__((visibility("default")))

#define SIG 16                 /* signature side: SIG x SIG cells */
#define SIG_CELLS (SIG * SIG)
/* Mean absolute difference (gray levels) under which a marker is seen. The same picture seen again differs by
 * under 1 (rescaled, JPEG), by about 10 when 5% of it is cropped away; unrelated pictures stayed above 24 in
 * trials (the closer ones were near flat markers, which are excluded below). */
#define MATCH_THRESHOLD 16.0
/* A flatter signature (a blank view, a plain wall) has nothing to track: such a frame never matches, and
 * such a marker is never matched. */
#define MIN_STDDEV 8.0

typedef void (*detected_cb)(const char *id, const double *pose, int relocalized);
typedef void (*pose_cb)(const double *pose);
typedef void (*lost_cb)(const char *id);
typedef void (*debug_cb)(const char *message);

/* S*M*S with S = diag(1,-1,1,1), M = TRS((0,0.5,0), Euler(90,0,0), 1) in the engine's convention:
 * M rows: [1,0,0,0], [0,0,-1,0.5], [0,1,0,0], [0,0,0,1]. */
static const double FIXED_POSE[16] = {
    1.0, 0.0, 0.0, 0.0,
    0.0, 0.0, 1.0, -0.5,
    0.0, -1.0, 0.0, 0.0,
    0.0, 0.0, 0.0, 1.0,
};

static debug_cb g_debug;

static void debug_line(const char *tracker, const char *what, const char *detail)
{
    char line[1024];
    debug_cb cb = g_debug;
    if (!cb) return;
    snprintf(line, sizeof line, "%s %s: %s", tracker, what, detail ? detail : "");
    cb(line);
}

/* ---- the detected / pose / lost state machine shared by both trackers ---- */

typedef struct {
    const char *name;
    int initialized;
    int started;
    unsigned int width, height;
    int flip_h, flip_v;
    double focal;
    detected_cb on_detected;
    pose_cb on_pose;
    lost_cb on_lost;
    char *current;             /* id currently tracked, or NULL */
} tracker_state;

static void state_clear(tracker_state *t)
{
    free(t->current);
    t->current = NULL;
}

/* Start: keeps the callbacks and runs while the tracker is ready. Stop: runs no more. */
static int state_start(tracker_state *t, detected_cb onDetected, pose_cb onPose, lost_cb onLost, int ready)
{
    t->on_detected = onDetected;
    t->on_pose = onPose;
    t->on_lost = onLost;
    state_clear(t);
    t->started = ready;
    return t->started;
}

static void state_stop(tracker_state *t)
{
    t->started = 0;
    state_clear(t);
}

/* Reports what this frame saw (seen == NULL: nothing). Callbacks may re-enter Stop/Destroy/Start, so the
 * state is updated before each callback and rechecked after it, and ids passed out are private copies. */
static void state_report(tracker_state *t, const char *seen)
{
    if (seen && t->current && strcmp(seen, t->current) == 0) {
        pose_cb cb = t->on_pose;
        if (cb) cb(FIXED_POSE);
        return;
    }
    if (t->current) {
        char *old = t->current;
        lost_cb cb = t->on_lost;
        t->current = NULL;
        debug_line(t->name, "lost", old);
        if (cb) cb(old);
        free(old);
        if (!t->started) return;
    }
    if (seen) {
        char *id = strdup(seen);
        detected_cb cb = t->on_detected;
        if (!id) return;
        t->current = strdup(seen);
        debug_line(t->name, "detected", id);
        if (cb) cb(id, FIXED_POSE, 0);
        free(id);
    }
}

/* ---- frames ---- */

static unsigned char *g_gray;
static size_t g_gray_size;

/* The frame as the tracker sees it: gray, rows top first, after the flips given at Initialize.
 * Returns NULL for a frame it cannot read. */
static const unsigned char *frame_to_gray(const tracker_state *t, const unsigned char *frame,
                                          unsigned int width, unsigned int height, unsigned short channels)
{
    size_t n = (size_t)width * height;
    if (!frame || width == 0 || height == 0) return NULL;
    if (channels != 1 && channels != 3 && channels != 4) return NULL;
    if (n > g_gray_size) {
        unsigned char *p = realloc(g_gray, n);
        if (!p) return NULL;
        g_gray = p;
        g_gray_size = n;
    }
    for (unsigned int y = 0; y < height; y++) {
        unsigned int sy = t->flip_v ? height - 1 - y : y;
        const unsigned char *row = frame + (size_t)sy * width * channels;
        unsigned char *out = g_gray + (size_t)y * width;
        for (unsigned int x = 0; x < width; x++) {
            unsigned int sx = t->flip_h ? width - 1 - x : x;
            const unsigned char *px = row + (size_t)sx * channels;
            if (channels == 1)
                out[x] = px[0];
            else
                out[x] = (unsigned char)(0.299 * px[0] + 0.587 * px[1] + 0.114 * px[2] + 0.5);
        }
    }
    return g_gray;
}

/* ---- QR code tracker ---- */

static tracker_state g_qr = { .name = "QRCodeTracker" };
static zbar_image_scanner_t *g_scanner;

EXPORT void QRCodeTracker_Initialize(unsigned int targetWidth, unsigned int targetHeight, int flipFramesH,
                                     int flipFramesV, double focalDistance)
{
    state_clear(&g_qr);
    g_qr.started = 0;
    g_qr.width = targetWidth;
    g_qr.height = targetHeight;
    g_qr.flip_h = flipFramesH != 0;
    g_qr.flip_v = flipFramesV != 0;
    g_qr.focal = focalDistance;
    if (!g_scanner) {
        g_scanner = zbar_image_scanner_create();
        if (!g_scanner) return;
        zbar_image_scanner_set_config(g_scanner, 0, ZBAR_CFG_ENABLE, 0);
        zbar_image_scanner_set_config(g_scanner, ZBAR_QRCODE, ZBAR_CFG_ENABLE, 1);
    }
    g_qr.initialized = 1;
}

EXPORT void QRCodeTracker_Destroy(void)
{
    state_clear(&g_qr);
    g_qr.started = 0;
    g_qr.initialized = 0;
    if (g_scanner) {
        zbar_image_scanner_destroy(g_scanner);
        g_scanner = NULL;
    }
}

EXPORT int QRCodeTracker_Start(unsigned int mode, detected_cb onDetected, pose_cb onPose, lost_cb onLost)
{
    (void)mode;
    return state_start(&g_qr, onDetected, onPose, onLost, g_qr.initialized && g_scanner);
}

EXPORT void QRCodeTracker_Stop(void)
{
    state_stop(&g_qr);
}

EXPORT void QRCodeTracker_ProcessFrame(const unsigned char *frame, unsigned int width, unsigned int height,
                                       unsigned short channels, int gpu)
{
    (void)gpu;
    if (!g_qr.started || !g_scanner) return;
    const unsigned char *gray = frame_to_gray(&g_qr, frame, width, height, channels);
    if (!gray) return;

    zbar_image_t *image = zbar_image_create();
    if (!image) return;
    zbar_image_set_format(image, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(image, width, height);
    zbar_image_set_data(image, gray, (unsigned long)width * height, NULL);

    char *seen = NULL;
    if (zbar_scan_image(g_scanner, image) > 0) {
        /* The current code wins when it is still among those seen; otherwise the first one. */
        const zbar_symbol_t *sym = zbar_image_first_symbol(image);
        for (; sym; sym = zbar_symbol_next(sym)) {
            if (zbar_symbol_get_type(sym) != ZBAR_QRCODE) continue;
            const char *data = zbar_symbol_get_data(sym);
            unsigned int len = zbar_symbol_get_data_length(sym);
            if (!data) continue;
            if (g_qr.current && strlen(g_qr.current) == len && memcmp(g_qr.current, data, len) == 0) {
                free(seen);
                seen = strdup(g_qr.current);
                break;
            }
            if (!seen) {
                seen = malloc((size_t)len + 1);
                if (seen) {
                    memcpy(seen, data, len);
                    seen[len] = '\0';
                }
            }
        }
    }
    zbar_image_destroy(image);

    state_report(&g_qr, seen);
    free(seen);
}

/* ---- marker tracker ---- */

typedef struct {
    char *oid;
    unsigned char sig[SIG_CELLS];
    int flat;                  /* signature too flat to be told from a blank view */
} marker;

static tracker_state g_mk = { .name = "MarkerTracker" };
static marker *g_markers;
static size_t g_marker_count;
static int g_otf_loaded;

static void markers_free(marker *m, size_t count)
{
    for (size_t i = 0; i < count; i++) free(m[i].oid);
    free(m);
}

static void markers_forget(void)
{
    markers_free(g_markers, g_marker_count);
    g_markers = NULL;
    g_marker_count = 0;
    g_otf_loaded = 0;
}

EXPORT void MarkerTracker_Initialize(const char *vocabularyPath, unsigned int targetWidth,
                                     unsigned int targetHeight, int flipFramesH, int flipFramesV,
                                     double focalDistance)
{
    (void)vocabularyPath; /* a placeholder file: signatures need no vocabulary */
    state_clear(&g_mk);
    g_mk.started = 0;
    markers_forget();
    g_mk.width = targetWidth;
    g_mk.height = targetHeight;
    g_mk.flip_h = flipFramesH != 0;
    g_mk.flip_v = flipFramesV != 0;
    g_mk.focal = focalDistance;
    g_mk.initialized = 1;
}

EXPORT void MarkerTracker_Destroy(void)
{
    state_clear(&g_mk);
    g_mk.started = 0;
    g_mk.initialized = 0;
    markers_forget();
}

static double signature_stddev(const double sig[SIG_CELLS]);

static int hex_value(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

static void strip_line_end(char *s)
{
    size_t n = strlen(s);
    while (n > 0 && (s[n - 1] == '\n' || s[n - 1] == '\r')) s[--n] = '\0';
}

/* One marker line "<oid> <512 hex digits>"; returns 0 when malformed. */
static int parse_marker_line(char *line, marker *out)
{
    double values[SIG_CELLS];
    char *space = strchr(line, ' ');
    if (!space || space == line) return 0;
    *space = '\0';
    const char *hex = space + 1;
    while (*hex == ' ') hex++;
    size_t len = strlen(hex);
    while (len > 0 && (hex[len - 1] == ' ' || hex[len - 1] == '\t')) len--;
    if (len != 2 * SIG_CELLS) return 0;
    for (int i = 0; i < SIG_CELLS; i++) {
        int hi = hex_value(hex[2 * i]), lo = hex_value(hex[2 * i + 1]);
        if (hi < 0 || lo < 0) return 0;
        out->sig[i] = (unsigned char)(hi * 16 + lo);
        values[i] = out->sig[i];
    }
    out->flat = signature_stddev(values) <= MIN_STDDEV;
    out->oid = strdup(line);
    return out->oid != NULL;
}

/* Returns 1 when the file was read (even with no markers), 0 when it cannot be opened or its header is
 * wrong; on 0 the markers loaded before stay. */
EXPORT int MarkerTracker_LoadOTF(const char *otfPath)
{
    char msg[600];
    if (!otfPath) return 0;
    FILE *f = fopen(otfPath, "r");
    if (!f) {
        snprintf(msg, sizeof msg, "cannot open %s", otfPath);
        debug_line(g_mk.name, "LoadOTF", msg);
        return 0;
    }

    char *line = NULL;
    size_t cap = 0;
    if (getline(&line, &cap, f) < 0 || (strip_line_end(line), strcmp(line, "ZENOTF 2") != 0)) {
        free(line);
        fclose(f);
        snprintf(msg, sizeof msg, "wrong header in %s", otfPath);
        debug_line(g_mk.name, "LoadOTF", msg);
        return 0;
    }

    marker *list = NULL;
    size_t count = 0, skipped = 0;
    while (getline(&line, &cap, f) >= 0) {
        strip_line_end(line);
        if (line[0] == '\0') continue;
        marker m;
        if (!parse_marker_line(line, &m)) {
            skipped++;
            continue;
        }
        marker *grown = realloc(list, (count + 1) * sizeof *list);
        if (!grown) {
            free(m.oid);
            skipped++;
            continue;
        }
        list = grown;
        list[count++] = m;
    }
    free(line);
    fclose(f);

    markers_forget();
    g_markers = list;
    g_marker_count = count;
    g_otf_loaded = 1;
    snprintf(msg, sizeof msg, "%s (%zu markers, %zu bad lines)", otfPath, count, skipped);
    debug_line(g_mk.name, "LoadOTF", msg);
    return 1;
}

EXPORT int MarkerTracker_Start(unsigned int mode, detected_cb onDetected, pose_cb onPose, lost_cb onLost)
{
    (void)mode;
    return state_start(&g_mk, onDetected, onPose, onLost, g_mk.initialized && g_otf_loaded);
}

EXPORT void MarkerTracker_Stop(void)
{
    state_stop(&g_mk);
}

EXPORT int MarkerTracker_GetKeypoints(void **address, int *size)
{
    if (address) *address = NULL;
    if (size) *size = 0;
    return 0;
}

/* Cell (cx, cy) is the mean of the pixels with (x*SIG/width, y*SIG/height) == (cx, cy), rows top first.
 * Returns 0 when the frame is too small to fill every cell. */
static int frame_signature(const unsigned char *gray, unsigned int width, unsigned int height,
                           double sig[SIG_CELLS])
{
    double sum[SIG_CELLS] = { 0 };
    unsigned long count[SIG_CELLS] = { 0 };
    if (width < SIG || height < SIG) return 0;
    for (unsigned int y = 0; y < height; y++) {
        unsigned int cy = (unsigned int)((unsigned long long)y * SIG / height);
        const unsigned char *row = gray + (size_t)y * width;
        for (unsigned int x = 0; x < width; x++) {
            unsigned int c = cy * SIG + (unsigned int)((unsigned long long)x * SIG / width);
            sum[c] += row[x];
            count[c]++;
        }
    }
    for (int c = 0; c < SIG_CELLS; c++) sig[c] = sum[c] / (double)count[c];
    return 1;
}

static double signature_stddev(const double sig[SIG_CELLS])
{
    double mean = 0, var = 0;
    for (int c = 0; c < SIG_CELLS; c++) mean += sig[c];
    mean /= SIG_CELLS;
    for (int c = 0; c < SIG_CELLS; c++) var += (sig[c] - mean) * (sig[c] - mean);
    return sqrt(var / SIG_CELLS);
}

/* The signature turned by a quarter turns clockwise. */
static void rotate_signature(const double in[SIG_CELLS], int quarter, double out[SIG_CELLS])
{
    for (int y = 0; y < SIG; y++)
        for (int x = 0; x < SIG; x++) {
            int sx, sy;
            switch (quarter) {
            case 1: sx = y; sy = SIG - 1 - x; break;
            case 2: sx = SIG - 1 - x; sy = SIG - 1 - y; break;
            case 3: sx = SIG - 1 - y; sy = x; break;
            default: sx = x; sy = y; break;
            }
            out[y * SIG + x] = in[sy * SIG + sx];
        }
}

EXPORT void MarkerTracker_ProcessFrame(const unsigned char *frame, unsigned int width, unsigned int height,
                                       unsigned short channels, int gpu)
{
    (void)gpu;
    if (!g_mk.started) return;
    const unsigned char *gray = frame_to_gray(&g_mk, frame, width, height, channels);
    if (!gray) return;

    double sig[SIG_CELLS];
    if (!frame_signature(gray, width, height, sig)) return;

    char *seen = NULL;
    if (signature_stddev(sig) > MIN_STDDEV) {
        double turned[4][SIG_CELLS];
        double best = MATCH_THRESHOLD;
        size_t best_index = (size_t)-1;
        for (int q = 0; q < 4; q++) rotate_signature(sig, q, turned[q]);
        for (size_t i = 0; i < g_marker_count; i++) {
            if (g_markers[i].flat) continue;
            for (int q = 0; q < 4; q++) {
                double d = 0;
                for (int c = 0; c < SIG_CELLS; c++) d += fabs(turned[q][c] - g_markers[i].sig[c]);
                d /= SIG_CELLS;
                if (d < best) {
                    best = d;
                    best_index = i;
                }
            }
        }
        if (best_index != (size_t)-1) seen = strdup(g_markers[best_index].oid);
    }

    state_report(&g_mk, seen);
    free(seen);
}

/* ---- debug ---- */

EXPORT void SetDebugCallback(debug_cb callback)
{
    g_debug = callback;
}
