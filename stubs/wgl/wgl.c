/*
 * Stand-in for the Windows WGL, GDI, kernel32 and user32 entry points the canvas calls, for running
 * it under Mono on X11. Not part of the product: on Windows the real system DLLs are used.
 *
 * Under Mono a WinForms control's Handle is its X11 window, so a "device context" here is that
 * window id, a "pixel format" is a 1-based index into the GLX framebuffer configs that match the
 * window's visual, and a "rendering context" is a GLX context. gl* calls go straight to libGL
 * (Mesa; software rendering under Xvfb). The display is our own connection to $DISPLAY.
 * Mono finds this library through the dllmap files shipped beside the assemblies.
 */
#include <X11/Xlib.h>
#include <GL/glx.h>
#include <dlfcn.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    unsigned short nSize, nVersion;
    unsigned int dwFlags;
    unsigned char iPixelType, cColorBits, cRedBits, cRedShift, cGreenBits, cGreenShift, cBlueBits, cBlueShift,
        cAlphaBits, cAlphaShift, cAccumBits, cAccumRedBits, cAccumGreenBits, cAccumBlueBits, cAccumAlphaBits,
        cDepthBits, cStencilBits, cAuxBuffers;
    signed char iLayerType;
    unsigned char bReserved;
    unsigned int dwLayerMask, dwVisibleMask, dwDamageMask;
} PIXELFORMATDESCRIPTOR;

enum { PFD_DOUBLEBUFFER = 1, PFD_DRAW_TO_WINDOW = 4, PFD_SUPPORT_OPENGL = 0x20, PFD_TYPE_COLORINDEX = 1 };

static Display *display;
/* Pixel format chosen per window by SetPixelFormat. */
static struct { Window window; GLXFBConfig config; } formats[64];
static int formatCount;

static Display *GetDisplay(void)
{
    if (!display)
    {
        XInitThreads();
        display = XOpenDisplay(NULL);
    }
    return display;
}

/* The GLX configs usable on this window: window-capable RGBA configs with the window's visual. */
static GLXFBConfig *WindowConfigs(Window window, int *count)
{
    Display *dpy = GetDisplay();
    XWindowAttributes attributes;
    int all = 0, n = 0, i, value;
    GLXFBConfig *configs;
    *count = 0;
    if (!dpy || !XGetWindowAttributes(dpy, window, &attributes))
        return NULL;
    configs = glXGetFBConfigs(dpy, DefaultScreen(dpy), &all);
    for (i = 0; i < all; i++)
    {
        XVisualInfo *visual = glXGetVisualFromFBConfig(dpy, configs[i]);
        int usable = visual && visual->visualid == XVisualIDFromVisual(attributes.visual);
        glXGetFBConfigAttrib(dpy, configs[i], GLX_DRAWABLE_TYPE, &value);
        usable = usable && (value & GLX_WINDOW_BIT);
        glXGetFBConfigAttrib(dpy, configs[i], GLX_RENDER_TYPE, &value);
        usable = usable && (value & GLX_RGBA_BIT);
        if (visual)
            XFree(visual);
        if (usable)
            configs[n++] = configs[i];
    }
    *count = n;
    return configs;
}

static void Describe(GLXFBConfig config, PIXELFORMATDESCRIPTOR *pfd)
{
    Display *dpy = GetDisplay();
    int value;
    unsigned short size = pfd->nSize;
    memset(pfd, 0, sizeof *pfd);
    pfd->nSize = size ? size : sizeof *pfd;
    pfd->nVersion = 1;
    glXGetFBConfigAttrib(dpy, config, GLX_DOUBLEBUFFER, &value);
    pfd->dwFlags = PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | (value ? PFD_DOUBLEBUFFER : 0);
#define ATTRIB(name, field) glXGetFBConfigAttrib(dpy, config, name, &value); pfd->field = (unsigned char)value
    ATTRIB(GLX_BUFFER_SIZE, cColorBits);
    ATTRIB(GLX_RED_SIZE, cRedBits);
    ATTRIB(GLX_GREEN_SIZE, cGreenBits);
    ATTRIB(GLX_BLUE_SIZE, cBlueBits);
    ATTRIB(GLX_ALPHA_SIZE, cAlphaBits);
    ATTRIB(GLX_DEPTH_SIZE, cDepthBits);
    ATTRIB(GLX_STENCIL_SIZE, cStencilBits);
    ATTRIB(GLX_AUX_BUFFERS, cAuxBuffers);
#undef ATTRIB
}

int DescribePixelFormat(void *hdc, int format, unsigned int bytes, PIXELFORMATDESCRIPTOR *pfd)
{
    int count;
    GLXFBConfig *configs = WindowConfigs((Window)hdc, &count);
    if (pfd && format >= 1 && format <= count && bytes >= sizeof *pfd)
        Describe(configs[format - 1], pfd);
    if (configs)
        XFree(configs);
    return format >= 1 && format <= count ? count : 0;
}

/* Best match: double buffering as asked, then the closest colour and depth sizes not below the request. */
int ChoosePixelFormat(void *hdc, const PIXELFORMATDESCRIPTOR *want)
{
    int count, i, best = 0, bestScore = -1;
    GLXFBConfig *configs = WindowConfigs((Window)hdc, &count);
    for (i = 0; i < count; i++)
    {
        PIXELFORMATDESCRIPTOR pfd = { 0 };
        int score;
        Describe(configs[i], &pfd);
        score = ((pfd.dwFlags ^ want->dwFlags) & PFD_DOUBLEBUFFER) ? 0 : 4000;
        score += pfd.cDepthBits >= want->cDepthBits ? 2000 - pfd.cDepthBits : 0;
        score += pfd.cColorBits >= want->cColorBits ? 1000 - pfd.cColorBits : 500;
        if (want->iPixelType == PFD_TYPE_COLORINDEX || score <= bestScore)
            continue;
        bestScore = score;
        best = i + 1;
    }
    if (configs)
        XFree(configs);
    return best;
}

int SetPixelFormat(void *hdc, int format, const PIXELFORMATDESCRIPTOR *pfd)
{
    int count, i, ok;
    GLXFBConfig *configs = WindowConfigs((Window)hdc, &count);
    ok = format >= 1 && format <= count;
    for (i = 0; ok && i < formatCount && formats[i].window != (Window)hdc; i++)
        ;
    ok = ok && i < 64;
    if (ok)
    {
        formats[i].window = (Window)hdc;
        formats[i].config = configs[format - 1];
        if (i == formatCount)
            formatCount++;
    }
    if (configs)
        XFree(configs);
    return ok;
}

/* Mesa's software GLX reads GL_FRONT as black after a swap, while the canvas reads the shown frame
   from GL_FRONT (Save2Picture, layer snapshot): the frame is copied to the front buffer first. */
int SwapBuffers(void *hdc)
{
    static PFNGLBLITFRAMEBUFFERPROC blit;
    GLint viewport[4], read, draw;
    if (!blit)
        blit = (PFNGLBLITFRAMEBUFFERPROC)glXGetProcAddressARB((const GLubyte *)"glBlitFramebuffer");
    glGetIntegerv(GL_VIEWPORT, viewport);
    glGetIntegerv(GL_READ_BUFFER, &read);
    glGetIntegerv(GL_DRAW_BUFFER, &draw);
    glReadBuffer(GL_BACK);
    glDrawBuffer(GL_FRONT);
    blit(0, 0, viewport[2], viewport[3], 0, 0, viewport[2], viewport[3], GL_COLOR_BUFFER_BIT, GL_NEAREST);
    glReadBuffer(read);
    glDrawBuffer(draw);
    glXSwapBuffers(GetDisplay(), (Window)hdc);
    return 1;
}

void *wglCreateContext(void *hdc)
{
    int i;
    for (i = 0; i < formatCount; i++)
        if (formats[i].window == (Window)hdc)
            return glXCreateNewContext(GetDisplay(), formats[i].config, GLX_RGBA_TYPE, NULL, True);
    return NULL;
}

int wglMakeCurrent(void *hdc, void *hglrc)
{
    if (!hglrc)
        return glXMakeContextCurrent(GetDisplay(), None, None, NULL);
    return glXMakeContextCurrent(GetDisplay(), (Window)hdc, (Window)hdc, (GLXContext)hglrc);
}

void *wglGetCurrentContext(void)
{
    return glXGetCurrentContext();
}

/* Bitmap glyphs from the X core font "fixed" into display lists listBase + (first .. first+count-1). */
int wglUseFontBitmapsA(void *hdc, unsigned int first, unsigned int count, unsigned int listBase)
{
    XFontStruct *font = XLoadQueryFont(GetDisplay(), "fixed");
    if (!font)
        return 0;
    glXUseXFont(font->fid, (int)first, (int)count, (int)listBase);
    XFreeFont(GetDisplay(), font);
    return 1;
}

/* GetDC: the device context of a window is the window itself. */
void *GetDC(void *hwnd)
{
    return hwnd;
}

/* "opengl32.dll" means the system libGL; any other name is handed to dlopen as is. */
void *LoadLibrary(const char *name)
{
    return dlopen(strcasecmp(name, "opengl32.dll") ? name : "libGL.so.1", RTLD_NOW);
}

int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

/*
 * Under Mono no Win32 message queue stands behind a window, so the messages the code sends (the
 * text box's simulated left-button clicks that select its text) are not delivered. Returns 0.
 */
long SendMessage(void *hwnd, unsigned int msg, long wParam, long lParam)
{
    return 0;
}
