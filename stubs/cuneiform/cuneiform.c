/* Stand-in for the Cuneiform OCR engine (puma.dll): the PUMA_* entry points that EngineWrapper
 * (Welsavex.Ocr.OcrEngine) calls. Recognition is handed to Debian's tesseract (tesseract-ocr), run as a
 * process on the page; its hOCR result is turned into the outputs the engine writes: text, RTF,
 * HTML and hOCR in the Cuneiform form (one ocr_line span a line holding the line's text, then an
 * ocr_cinfo span whose x_bboxes give one box per character, spaces excepted; a character's box is
 * its share of tesseract's word box). PUMA_WordExists looks the word up in the word list of
 * tesseract's model for the language. The Pictures, Tables and DotMatrix options are taken but
 * change nothing: tesseract has no such switches. Text is written as UTF-8, the code EngineWrapper
 * asks for. */
#include <ctype.h>
#include <glob.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

/* PumaExportEntriesEnum values of the options and OutputFormatEnum values. */
enum { OPT_LANGUAGE = 9, OPT_ONECOLUMN = 11, OPT_DOTMATRIX = 13, OPT_PICTURES = 22, OPT_TABLES = 23 };
enum { FMT_TEXT = 0x2, FMT_RTF = 0x8, FMT_TABLETEXT = 0x100, FMT_HTML = 0x2000, FMT_HOCR = 0x4000 };
enum { ERR_NONE = 0, ERR_NO_PAGE = 1, ERR_TESSERACT = 2, ERR_OPTION = 3, ERR_FORMAT = 4, ERR_FILE = 5 };

/* Tesseract languages by the engine's language number (LanguageEnum). */
static const char *languages[] = { "eng", "deu", "fra", "rus", "swe", "spa", "ita", "rus+eng", "ukr",
    "srp", "hrv", "pol", "dan", "por", "nld", "eng", "uzb", "kaz", "kaz+eng", "ces", "ron", "hun",
    "bul", "slv", "lav", "lit", "est", "tur" };
#define LANG_DIGITS 15

typedef struct { char *text; int box[4]; int paragraph; } line_t;
typedef struct { char *text; int box[4]; int line; } word_t;

static int language, one_column;
static unsigned int last_error;
static char page_file[64], hocr_file[80], image_name[1024];
static int page_width, page_height, page_open;
static line_t *lines; static int line_count;
static word_t *words; static int word_count;
static char **dictionary, *dictionary_text; static int dictionary_size, dictionary_language = -1;

static const char *tess_language(void)
{
    return language >= 0 && language < (int)(sizeof(languages) / sizeof(languages[0])) ? languages[language] : "eng";
}

static int run(char *const argv[], const char *out)
{
    int status;
    pid_t pid = fork();
    if (pid == 0) {
        freopen("/dev/null", "w", stderr);
        if (!freopen(out ? out : "/dev/null", "w", stdout)) _exit(127);
        execvp(argv[0], argv);
        _exit(127);
    }
    if (pid < 0 || waitpid(pid, &status, 0) < 0) return -1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

static void clear_page(void)
{
    int i;
    for (i = 0; i < line_count; i++) free(lines[i].text);
    for (i = 0; i < word_count; i++) free(words[i].text);
    free(lines); free(words);
    lines = NULL; words = NULL; line_count = word_count = 0;
}

int PUMA_Init(unsigned short height_code, void *storage)
{
    last_error = ERR_NONE;
    return 1;
}

int PUMA_Done(void)
{
    clear_page();
    return 1;
}

unsigned int PUMA_GetReturnCode(void)
{
    return last_error;
}

int PUMA_SetImportData(unsigned int type, void *data)
{
    int value = *(int *)data;
    switch (type) {
    case OPT_LANGUAGE: language = value; break;
    case OPT_ONECOLUMN: one_column = value; break;
    case OPT_DOTMATRIX: case OPT_PICTURES: case OPT_TABLES: break;
    default: last_error = ERR_OPTION; return 0;
    }
    return 1;
}

/* Opens a page from its DIB (BITMAPINFOHEADER, colour table, bits), written out as a BMP file. */
int PUMA_XOpen(void *dib, const char *name)
{
    const uint8_t *h = dib;
    uint32_t size, compression, colours, stride, image, offset, file_size;
    int32_t width, height;
    uint16_t bits;
    FILE *f;
    int fd;
    memcpy(&size, h, 4); memcpy(&width, h + 4, 4); memcpy(&height, h + 8, 4);
    memcpy(&bits, h + 14, 2); memcpy(&compression, h + 16, 4); memcpy(&image, h + 20, 4);
    memcpy(&colours, h + 32, 4);
    if (!colours && bits <= 8) colours = 1u << bits;
    if (compression == 3 && size == 40) colours = 3;
    stride = ((uint32_t)width * bits + 31) / 32 * 4;
    if (!image) image = stride * (uint32_t)abs(height);
    offset = 14 + size + colours * 4;
    file_size = offset + image;
    strcpy(page_file, "/tmp/pumaXXXXXX.bmp");
    fd = mkstemps(page_file, 4);
    if (fd < 0 || !(f = fdopen(fd, "wb"))) { last_error = ERR_FILE; return 0; }
    fwrite("BM", 1, 2, f); fwrite(&file_size, 4, 1, f); fwrite("\0\0\0\0", 1, 4, f); fwrite(&offset, 4, 1, f);
    fwrite(h, 1, file_size - 14, f);
    fclose(f);
    snprintf(image_name, sizeof(image_name), "%s", name ? name : page_file);
    page_width = width; page_height = abs(height);
    page_open = 1;
    clear_page();
    return 1;
}

int PUMA_XClose(void)
{
    if (page_open) { unlink(page_file); unlink(hocr_file); }
    page_open = 0;
    clear_page();
    return 1;
}

/* Runs tesseract on the page, which writes its hOCR beside the page file. */
int PUMA_XPageAnalysis(void)
{
    char base[64], psm[4];
    char *argv[16];
    int n = 0;
    if (!page_open) { last_error = ERR_NO_PAGE; return 0; }
    snprintf(base, sizeof(base), "%.*s", (int)strlen(page_file) - 4, page_file);
    snprintf(hocr_file, sizeof(hocr_file), "%s.hocr", base);
    snprintf(psm, sizeof(psm), "%d", one_column ? 4 : 3);
    argv[n++] = "tesseract"; argv[n++] = page_file; argv[n++] = base;
    argv[n++] = "-l"; argv[n++] = (char *)tess_language(); argv[n++] = "--psm"; argv[n++] = psm;
    if (language == LANG_DIGITS) { argv[n++] = "-c"; argv[n++] = "tessedit_char_whitelist=0123456789.,-"; }
    argv[n++] = "hocr"; argv[n] = NULL;
    if (run(argv, NULL) != 0) { last_error = ERR_TESSERACT; return 0; }
    return 1;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *s;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    s = malloc(n + 1);
    n = (long)fread(s, 1, n, f);
    s[n] = 0;
    fclose(f);
    return s;
}

static void read_bbox(const char *title, int box[4])
{
    const char *b = strstr(title, "bbox ");
    box[0] = box[1] = box[2] = box[3] = 0;
    if (b) sscanf(b + 5, "%d %d %d %d", &box[0], &box[1], &box[2], &box[3]);
}

/* The element's text with tags dropped and the entities tesseract writes turned back. */
static char *element_text(const char *start)
{
    const char *end = strstr(start, "</span>");
    char *out = malloc(end - start + 1), *o = out;
    const char *p = start;
    static const char *entities[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" },
        { "&quot;", "\"" }, { "&#39;", "'" }, { "&apos;", "'" } };
    while (p < end) {
        size_t i;
        if (*p == '<') { while (p < end && *p != '>') p++; p++; continue; }
        for (i = 0; i < sizeof(entities) / sizeof(entities[0]); i++) {
            size_t l = strlen(entities[i][0]);
            if (!strncmp(p, entities[i][0], l)) { *o++ = entities[i][1][0]; p += l; break; }
        }
        if (i == sizeof(entities) / sizeof(entities[0])) *o++ = *p++;
    }
    *o = 0;
    return out;
}

/* Reads tesseract's hOCR into the page's lines (ocr_line, ocr_header, ocr_caption,
 * ocr_textfloat) and words (ocrx_word). */
int PUMA_XFinalRecognition(void)
{
    char *hocr, *p;
    int new_paragraph = 1;
    if (!page_open) { last_error = ERR_NO_PAGE; return 0; }
    if (!(hocr = read_file(hocr_file))) { last_error = ERR_TESSERACT; return 0; }
    clear_page();
    for (p = strstr(hocr, "class='"); p; p = strstr(p + 1, "class='")) {
        const char *cls = p + 7, *title = strstr(p, "title=");
        if (!strncmp(cls, "ocr_par'", 8)) new_paragraph = 1;
        else if (!strncmp(cls, "ocr_line'", 9) || !strncmp(cls, "ocr_header'", 11) ||
                 !strncmp(cls, "ocr_caption'", 12) || !strncmp(cls, "ocr_textfloat'", 14)) {
            lines = realloc(lines, (line_count + 1) * sizeof(line_t));
            read_bbox(title, lines[line_count].box);
            lines[line_count].text = NULL;
            lines[line_count].paragraph = new_paragraph;
            new_paragraph = 0;
            line_count++;
        } else if (!strncmp(cls, "ocrx_word'", 10) && line_count > 0) {
            char *text = element_text(strchr(p, '>') + 1);
            if (!*text) { free(text); continue; }
            words = realloc(words, (word_count + 1) * sizeof(word_t));
            read_bbox(title, words[word_count].box);
            words[word_count].text = text;
            words[word_count].line = line_count - 1;
            word_count++;
        }
    }
    free(hocr);
    return 1;
}

static int utf8_length(const char *s)
{
    int n = 0;
    for (; *s; s++) if ((*s & 0xC0) != 0x80) n++;
    return n;
}

static void put_escaped(FILE *f, const char *s)
{
    for (; *s; s++) {
        if (*s == '&') fputs("&amp;", f);
        else if (*s == '<') fputs("&lt;", f);
        else if (*s == '>') fputs("&gt;", f);
        else if (*s == '"') fputs("&quot;", f);
        else fputc(*s, f);
    }
}

static void put_rtf(FILE *f, const char *s)
{
    const unsigned char *u = (const unsigned char *)s;
    while (*u) {
        unsigned int c = *u++;
        if (c >= 0xC0) {
            int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
            c &= 0x3F >> more;
            while (more-- && (*u & 0xC0) == 0x80) c = (c << 6) | (*u++ & 0x3F);
        }
        if (c == '\\' || c == '{' || c == '}') fprintf(f, "\\%c", c);
        else if (c < 128) fputc(c, f);
        else fprintf(f, "\\u%d?", c < 0x8000 ? (int)c : (int)c - 0x10000);
    }
}

/* Writes each line's words, one space between words: text, RTF paragraphs or HTML lines. */
static void put_lines(FILE *f, int format)
{
    int l, w = 0;
    for (l = 0; l < line_count; l++) {
        int first = 1;
        if (lines[l].paragraph && l > 0)
            fputs(format == FMT_RTF ? "\\par\n" : format == FMT_HTML ? "</p>\n<p>" : "\n", f);
        for (; w < word_count && words[w].line == l; w++) {
            if (!first) fputc(' ', f);
            if (format == FMT_RTF) put_rtf(f, words[w].text);
            else if (format == FMT_HTML) put_escaped(f, words[w].text);
            else fputs(words[w].text, f);
            first = 0;
        }
        fputs(format == FMT_RTF ? "\\par\n" : format == FMT_HTML ? "<br />\n" : "\n", f);
    }
}

/* hOCR in the Cuneiform form: line text followed by its per-character boxes. */
static void put_hocr(FILE *f)
{
    int l, w = 0;
    fputs("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" "
          "\"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\n"
          "<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"en\" lang=\"en\">\n<head>\n<title></title>\n"
          "<meta http-equiv=\"Content-Type\" content=\"text/html;charset=utf-8\" />\n"
          "<meta name='ocr-system' content='cuneiform' />\n</head>\n<body>", f);
    fprintf(f, "<div class='ocr_page' title='image \"");
    put_escaped(f, image_name);
    fprintf(f, "\"; bbox 0 0 %d %d'>\n", page_width, page_height);
    for (l = 0; l < line_count; l++) {
        int start = w, first = 1;
        if (lines[l].paragraph) fputs(l > 0 ? "</p>\n<p>" : "<p>", f);
        fprintf(f, "<span class='ocr_line' id='line_%d' title=\"bbox %d %d %d %d\">", l + 1,
                lines[l].box[0], lines[l].box[1], lines[l].box[2], lines[l].box[3]);
        for (; w < word_count && words[w].line == l; w++) {
            if (!first) fputc(' ', f);
            put_escaped(f, words[w].text);
            first = 0;
        }
        fputs("<span class='ocr_cinfo' title=\"x_bboxes", f);
        for (w = start; w < word_count && words[w].line == l; w++) {
            int n = utf8_length(words[w].text), i, *b = words[w].box;
            for (i = 0; i < n; i++)
                fprintf(f, " %d %d %d %d", b[0] + (b[2] - b[0]) * i / n, b[1], b[0] + (b[2] - b[0]) * (i + 1) / n, b[3]);
        }
        fputs("\"></span></span>\n", f);
    }
    if (line_count > 0) fputs("</p>\n", f);
    fputs("</div></body></html>\n", f);
}

int PUMA_XSave(const char *path, int format, int code)
{
    FILE *f;
    if (!page_open) { last_error = ERR_NO_PAGE; return 0; }
    if (format != FMT_TEXT && format != FMT_TABLETEXT && format != FMT_RTF && format != FMT_HTML && format != FMT_HOCR) {
        last_error = ERR_FORMAT;
        return 0;
    }
    if (!(f = fopen(path, "wb"))) { last_error = ERR_FILE; return 0; }
    if (format == FMT_HOCR) put_hocr(f);
    else if (format == FMT_RTF) {
        fputs("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0\\fs24\n", f);
        put_lines(f, format);
        fputs("}\n", f);
    } else if (format == FMT_HTML) {
        fputs("<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html;charset=utf-8\" />\n"
              "</head>\n<body>\n<p>", f);
        put_lines(f, format);
        fputs("</p>\n</body>\n</html>\n", f);
    } else put_lines(f, format);
    fclose(f);
    return 1;
}

static int compare(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* Loads the word list of tesseract's model for the language (its first one for a pair). */
static void load_dictionary(void)
{
    char pattern[64], dir[] = "/tmp/pumadictXXXXXX", dawg[64], unicharset[64], list[64], code[8];
    char *argv[6], *text, *p;
    glob_t g;
    int n = 0;
    snprintf(code, sizeof(code), "%.3s", tess_language());
    snprintf(pattern, sizeof(pattern), "/usr/share/tesseract-ocr/*/tessdata/%s.traineddata", code);
    dictionary_language = language;
    if (glob(pattern, 0, NULL, &g) != 0 || !mkdtemp(dir)) return;
    snprintf(dawg, sizeof(dawg), "%s/w.lstm-word-dawg", dir);
    snprintf(unicharset, sizeof(unicharset), "%s/w.lstm-unicharset", dir);
    snprintf(list, sizeof(list), "%s/words", dir);
    argv[0] = "combine_tessdata"; argv[1] = "-e"; argv[2] = g.gl_pathv[0]; argv[3] = dawg; argv[4] = unicharset; argv[5] = NULL;
    run(argv, NULL);
    argv[0] = "dawg2wordlist"; argv[1] = unicharset; argv[2] = dawg; argv[3] = list; argv[4] = NULL;
    run(argv, NULL);
    globfree(&g);
    text = read_file(list);
    unlink(dawg); unlink(unicharset); unlink(list); rmdir(dir);
    if (!(dictionary_text = text)) return;
    for (p = strtok(text, "\n"); p; p = strtok(NULL, "\n")) {
        dictionary = realloc(dictionary, (n + 1) * sizeof(char *));
        dictionary[n++] = p;
    }
    qsort(dictionary, n, sizeof(char *), compare);
    dictionary_size = n;
}

int PUMA_WordExists(const char *word)
{
    char lower[256];
    size_t i;
    if (dictionary_language != language) {
        free(dictionary_text); free(dictionary);
        dictionary_text = NULL; dictionary = NULL; dictionary_size = 0;
        load_dictionary();
    }
    if (!word || !*word || strlen(word) >= sizeof(lower) || !dictionary_size) return 0;
    if (bsearch(&word, dictionary, dictionary_size, sizeof(char *), compare)) return 1;
    for (i = 0; word[i]; i++) lower[i] = (char)tolower((unsigned char)word[i]);
    lower[i] = 0;
    word = lower;
    return bsearch(&word, dictionary, dictionary_size, sizeof(char *), compare) != NULL;
}
