/* Stand-in for the Windows CE shell calls of coredll.dll (SHGetFileInfo, DestroyIcon): a desktop
 * has no shell icons, so every lookup hands back a blank icon made with libgdiplus, which Mono's
 * Icon.FromHandle takes. Built by ZenroNex.Visual into libcoredll.so. */
#include <stdint.h>
#include <string.h>

#define SHGFI_ICON 0x100
#define SHGFI_SMALLICON 0x1
#define PixelFormat32bppARGB 0x26200A
#define GdiplusNotInitialized 18

typedef struct {
	void *hIcon;
	int32_t iIcon;
	uint32_t dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

typedef struct {
	uint32_t GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
extern int GdipDisposeImage(void *image);

void *SHGetFileInfo(const char *path, uint32_t attrs, SHFILEINFO *psfi, uint32_t cb, uint32_t flags)
{
	void *bitmap = 0;
	int status;
	int size = (flags & SHGFI_SMALLICON) ? 16 : 32;

	if (psfi == 0 || cb < sizeof(SHFILEINFO))
		return 0;
	memset(psfi, 0, sizeof(SHFILEINFO));
	psfi->dwAttributes = attrs;
	if (flags & SHGFI_ICON) {
		status = GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, 0, &bitmap);
		if (status == GdiplusNotInitialized) {
			/* Called before the program drew anything: start GDI+ as System.Drawing would. */
			GdiplusStartupInput input = { 1, 0, 0, 0 };
			uintptr_t token;
			GdiplusStartup(&token, &input, 0);
			status = GdipCreateBitmapFromScan0(size, size, 0, PixelFormat32bppARGB, 0, &bitmap);
		}
		if (status != 0)
			return 0;
		GdipCreateHICONFromBitmap(bitmap, &psfi->hIcon);
		GdipDisposeImage(bitmap);
		if (psfi->hIcon == 0)
			return 0;
	}
	return (void *)1;
}

int DestroyIcon(void *h)
{
	return GdipDisposeImage(h) == 0;
}
