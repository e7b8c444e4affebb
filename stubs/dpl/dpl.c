/*
 * Stand-in for DPL.dll, the native PDF engine that Lorvara.PDF wraps: the entry points the tray
 * program's PDF path calls. Each instance keeps a document of pages with the sizes given, in the
 * units and from the origin set, and draws JPEG images as they are; an image of any other
 * format becomes a plain frame of its place. SaveToFile writes the document as a PDF.
 */
#include "../winapi/common.h"
#include <math.h>

typedef struct { int image; double x, y, w, h; } DRAW;
typedef struct { double w, h; DRAW *draws; int ndraws; } PAGE;
typedef struct { unsigned char *data; size_t len; int jpeg, width, height, components; } IMAGE;
typedef struct { unsigned char *data; size_t len, cap; } BUFFER;
typedef struct {
    int used, units, origin, page, image;
    PAGE *pages;
    int npages;
    IMAGE *images;
    int nimages;
    char *info[9];
} DOC;

#define MAXDOCS 64
static DOC docs[MAXDOCS + 1];

static DOC *doc(int id)
{
    return id > 0 && id <= MAXDOCS && docs[id].used ? &docs[id] : NULL;
}

static double to_points(const DOC *d, double v)
{
    return d->units == 1 ? v * 72.0 / 25.4 : d->units == 2 ? v * 72.0 : v;
}

static void add_page(DOC *d)
{
    d->pages = realloc(d->pages, (d->npages + 1) * sizeof(PAGE));
    d->pages[d->npages] = (PAGE){ 612, 792, NULL, 0 };
    d->npages++;
}

EXPORT int DPLCreateLibrary(void)
{
    for (int id = 1; id <= MAXDOCS; id++)
        if (!docs[id].used) {
            memset(&docs[id], 0, sizeof docs[id]);
            docs[id].used = 1;
            docs[id].page = 1;
            add_page(&docs[id]);
            return id;
        }
    return 0;
}

EXPORT int DPLReleaseLibrary(int id)
{
    DOC *d = doc(id);
    if (!d)
        return 0;
    for (int i = 0; i < d->npages; i++)
        free(d->pages[i].draws);
    for (int i = 0; i < d->nimages; i++)
        free(d->images[i].data);
    for (int i = 0; i < 9; i++)
        free(d->info[i]);
    free(d->pages);
    free(d->images);
    memset(d, 0, sizeof *d);
    return 1;
}

EXPORT void *DPLCreateBuffer(int id, int length)
{
    if (!doc(id) || length < 0)
        return NULL;
    BUFFER *b = calloc(1, sizeof *b);
    b->cap = length > 0 ? (size_t)length : 1;
    b->data = malloc(b->cap);
    return b;
}

EXPORT int DPLAddToBuffer(int id, BUFFER *b, const void *source, int length)
{
    if (!doc(id) || !b || length < 0)
        return 0;
    if (b->len + length > b->cap) {
        b->cap = b->len + length;
        b->data = realloc(b->data, b->cap);
    }
    if (length)
        memcpy(b->data + b->len, source, length);
    b->len += length;
    return length;
}

EXPORT int DPLReleaseBuffer(int id, BUFFER *b)
{
    (void)id;
    if (!b)
        return 0;
    free(b->data);
    free(b);
    return 1;
}

EXPORT int DPLSetInformation(int id, int key, const WCHAR *value)
{
    DOC *d = doc(id);
    if (!d || key < 0 || key > 8)
        return 0;
    char text[4096];
    w2u(value, text, sizeof text);
    free(d->info[key]);
    d->info[key] = strdup(text);
    return 1;
}

EXPORT int DPLSetOrigin(int id, int origin)
{
    DOC *d = doc(id);
    if (!d || origin < 0 || origin > 3)
        return 0;
    d->origin = origin;
    return 1;
}

EXPORT int DPLSetMeasurementUnits(int id, int units)
{
    DOC *d = doc(id);
    if (!d || units < 0 || units > 2)
        return 0;
    d->units = units;
    return 1;
}

EXPORT int DPLNewPage(int id)
{
    DOC *d = doc(id);
    if (!d)
        return 0;
    add_page(d);
    return d->npages;
}

EXPORT int DPLSelectPage(int id, int page)
{
    DOC *d = doc(id);
    if (!d || page < 1 || page > d->npages)
        return 0;
    d->page = page;
    return 1;
}

EXPORT int DPLSetPageDimensions(int id, double width, double height)
{
    DOC *d = doc(id);
    if (!d || width <= 0 || height <= 0)
        return 0;
    d->pages[d->page - 1].w = to_points(d, width);
    d->pages[d->page - 1].h = to_points(d, height);
    return 1;
}

/* Width, height and colour components from a JPEG's start-of-frame marker. */
static int jpeg_info(const unsigned char *p, size_t len, IMAGE *img)
{
    if (len < 4 || p[0] != 0xFF || p[1] != 0xD8)
        return 0;
    for (size_t i = 2; i + 9 < len;) {
        if (p[i] != 0xFF)
            return 0;
        unsigned char m = p[i + 1];
        size_t seg = ((size_t)p[i + 2] << 8) | p[i + 3];
        if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) {
            img->height = (p[i + 5] << 8) | p[i + 6];
            img->width = (p[i + 7] << 8) | p[i + 8];
            img->components = p[i + 9];
            return 1;
        }
        i += 2 + seg;
    }
    return 0;
}

EXPORT int DPLAddImageFromString(int id, BUFFER *b, int options)
{
    (void)options;
    DOC *d = doc(id);
    if (!d || !b || !b->len)
        return 0;
    IMAGE img = {0};
    img.data = malloc(b->len);
    memcpy(img.data, b->data, b->len);
    img.len = b->len;
    img.jpeg = jpeg_info(b->data, b->len, &img);
    d->images = realloc(d->images, (d->nimages + 1) * sizeof(IMAGE));
    d->images[d->nimages++] = img;
    return d->nimages;
}

EXPORT int DPLSelectImage(int id, int image)
{
    DOC *d = doc(id);
    if (!d || image < 1 || image > d->nimages)
        return 0;
    d->image = image;
    return 1;
}

EXPORT int DPLDrawImage(int id, double left, double top, double width, double height)
{
    DOC *d = doc(id);
    if (!d || !d->image)
        return 0;
    PAGE *p = &d->pages[d->page - 1];
    double x = to_points(d, left), y = to_points(d, top), w = to_points(d, width), h = to_points(d, height);
    /* (x, y) is the image's top left corner as the origin counts; PDF counts from bottom left. */
    double px = d->origin >= 2 ? p->w - x - w : x;
    double py = d->origin == 1 || d->origin == 2 ? p->h - y - h : y - h;
    p->draws = realloc(p->draws, (p->ndraws + 1) * sizeof(DRAW));
    p->draws[p->ndraws++] = (DRAW){ d->image, px, py, w, h };
    return 1;
}

/* A PDF text string: plain for printable ASCII, else UTF-16BE in hex. */
static void pdf_string(FILE *f, const char *s)
{
    int plain = 1;
    for (const char *c = s; *c; c++)
        plain &= *c >= 0x20 && *c < 0x7F && *c != '(' && *c != ')' && *c != '\\';
    if (plain) {
        fprintf(f, "(%s)", s);
        return;
    }
    WCHAR *w = u2w(s);
    fprintf(f, "<FEFF");
    for (WCHAR *c = w; *c; c++)
        fprintf(f, "%04X", *c);
    fprintf(f, ">");
    free(w);
}

EXPORT int DPLSaveToFile(int id, const WCHAR *fileName)
{
    DOC *d = doc(id);
    char path[PATH_MAX];
    w2u(fileName, path, sizeof path);
    FILE *f = d && *path ? fopen(path, "wb") : NULL;
    if (!f)
        return 0;
    /* Objects: 1 catalog, 2 pages, 3 info, then per page its page and contents, then images. */
    int nobj = 3 + d->npages * 2 + d->nimages;
    long *offs = calloc(nobj + 1, sizeof(long));
    int first_image = 4 + d->npages * 2;
    fprintf(f, "%%PDF-1.4\n%%\xE2\xE3\xCF\xD3\n");
    offs[1] = ftell(f);
    fprintf(f, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    offs[2] = ftell(f);
    fprintf(f, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", d->npages);
    for (int i = 0; i < d->npages; i++)
        fprintf(f, " %d 0 R", 4 + i * 2);
    fprintf(f, " ] >>\nendobj\n");
    offs[3] = ftell(f);
    static const char *keys[9] = { NULL, "Author", "Title", "Subject", "Keywords", "Creator", "Producer", "CreationDate", "ModDate" };
    fprintf(f, "3 0 obj\n<<");
    for (int k = 1; k < 9; k++)
        if (d->info[k]) {
            fprintf(f, " /%s ", keys[k]);
            pdf_string(f, d->info[k]);
        }
    fprintf(f, " >>\nendobj\n");
    for (int i = 0; i < d->npages; i++) {
        PAGE *p = &d->pages[i];
        char *content = NULL;
        size_t clen = 0;
        FILE *c = open_memstream(&content, &clen);
        for (int k = 0; k < p->ndraws; k++) {
            DRAW *dr = &p->draws[k];
            if (d->images[dr->image - 1].jpeg)
                fprintf(c, "q %.4f 0 0 %.4f %.4f %.4f cm /Im%d Do Q\n", dr->w, dr->h, dr->x, dr->y, dr->image);
            else
                fprintf(c, "q 1 w %.4f %.4f %.4f %.4f re S Q\n", dr->x, dr->y, dr->w, dr->h);
        }
        fclose(c);
        offs[4 + i * 2] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %.4f %.4f] /Contents %d 0 R /Resources << /XObject <<",
                4 + i * 2, p->w, p->h, 5 + i * 2);
        for (int k = 0; k < d->nimages; k++)
            if (d->images[k].jpeg)
                fprintf(f, " /Im%d %d 0 R", k + 1, first_image + k);
        fprintf(f, " >> >> >>\nendobj\n");
        offs[5 + i * 2] = ftell(f);
        fprintf(f, "%d 0 obj\n<< /Length %zu >>\nstream\n", 5 + i * 2, clen);
        fwrite(content, 1, clen, f);
        fprintf(f, "\nendstream\nendobj\n");
        free(content);
    }
    for (int k = 0; k < d->nimages; k++) {
        IMAGE *img = &d->images[k];
        offs[first_image + k] = ftell(f);
        if (img->jpeg) {
            fprintf(f, "%d 0 obj\n<< /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /%s /BitsPerComponent 8 /Filter /DCTDecode /Length %zu >>\nstream\n",
                    first_image + k, img->width, img->height, img->components == 1 ? "DeviceGray" : img->components == 4 ? "DeviceCMYK" : "DeviceRGB", img->len);
            fwrite(img->data, 1, img->len, f);
            fprintf(f, "\nendstream\nendobj\n");
        } else
            fprintf(f, "%d 0 obj\nnull\nendobj\n", first_image + k);
    }
    long xref = ftell(f);
    fprintf(f, "xref\n0 %d\n0000000000 65535 f \n", nobj + 1);
    for (int i = 1; i <= nobj; i++)
        fprintf(f, "%010ld 00000 n \n", offs[i]);
    fprintf(f, "trailer\n<< /Size %d /Root 1 0 R /Info 3 0 R >>\nstartxref\n%ld\n%%%%EOF\n", nobj + 1, xref);
    free(offs);
    return fclose(f) == 0 ? 1 : 0;
}
