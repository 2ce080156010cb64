/* Stands in for the Android host's native side: the entry points MainActivity imports from "android"
 * (the NDK's libandroid) and from the Android build of raylib. AndroidHost.csproj builds it with gcc
 * into libandroid_standin.so, and HostExample.cs resolves MainActivity's "android" and "raylib"
 * imports to it; the desktop raylib that Raylib-cs loads opens the window itself. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Printed at once, so the lines interleave with the managed ones. */
#define LOG(...) (printf("[raylib stand-in] " __VA_ARGS__), fflush(stdout))

typedef struct { void *surface; int refs; } ANativeWindow;
typedef struct { void *javaObject; } AAssetManager;

/* --- libandroid --- */
ANativeWindow *ANativeWindow_fromSurface(void *env, void *surface)
{
    (void)env;
    if (!surface) return NULL;
    ANativeWindow *w = calloc(1, sizeof *w);
    if (w) { w->surface = surface; w->refs = 1; }
    return w;
}

void ANativeWindow_release(ANativeWindow *w)
{
    if (w && --w->refs == 0) free(w);
}

static AAssetManager s_assetManager;

AAssetManager *AAssetManager_fromJava(void *env, void *assetManager)
{
    (void)env;
    if (!assetManager) return NULL;
    s_assetManager.javaObject = assetManager;
    return &s_assetManager;
}

/* --- raylib's Android additions: they keep what they are given, as raylib's Android build does --- */
static AAssetManager *s_assets;
static char s_dataPath[4096];
static ANativeWindow *s_window;
static int s_width, s_height;
static float s_axes[4][8];
static int s_buttons[4][32];

void Android_InitAssetManager(AAssetManager *manager, const char *dataPath)
{
    s_assets = manager;
    snprintf(s_dataPath, sizeof s_dataPath, "%s", dataPath ? dataPath : "");
    LOG("asset manager %s, data path %s\n", s_assets ? "set" : "null", s_dataPath);
}

void Android_SetNativeWindow(ANativeWindow *window, int width, int height)
{
    s_window = window;
    s_width = width;
    s_height = height;
    LOG("native window %s %dx%d\n", s_window ? "set" : "cleared", s_width, s_height);
}

void Android_InjectTouchEvent(int action, int id, float x, float y)
{
    static const char *names[] = { "down", "up", "move" };
    LOG("touch %s id=%d at (%.0f, %.0f)\n", action >= 0 && action < 3 ? names[action] : "?", id, x, y);
}

void Android_InjectGamepadAxis(int gamepad, int axis, float value)
{
    if (gamepad >= 0 && gamepad < 4 && axis >= 0 && axis < 8) s_axes[gamepad][axis] = value;
}

void Android_InjectGamepadButton(int gamepad, int button, int isDown)
{
    if (gamepad >= 0 && gamepad < 4 && button >= 0 && button < 32) s_buttons[gamepad][button] = isDown;
    LOG("gamepad %d button %d %s\n", gamepad, button, isDown ? "down" : "up");
}
