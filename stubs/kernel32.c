/* Stand-in for Windows' kernel32: the locale functions that the Win32 helpers call,
   answering from LANG (zh_CN... is Chinese, PRC; anything else is English, United States).
   Strings are UTF-16, as CharSet.Unicode marshals them. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

static int chinese(void)
{
    const char *lang = getenv("LANG");
    return lang && strncmp(lang, "zh_CN", 5) == 0;
}

/* copies src with its end, at most cch units, and answers the units copied */
static int copy(const char16_t *src, char16_t *dst, int cch)
{
    int n = 0;
    if (cch <= 0) return 0;
    while (n < cch - 1 && src[n]) { dst[n] = src[n]; n++; }
    dst[n] = 0;
    return n + 1;
}

static int locale_name(char16_t *name, int cch) { return copy(chinese() ? u"zh-CN" : u"en-US", name, cch); }
int GetUserDefaultLocaleName(char16_t *name, int cch) { return locale_name(name, cch); }
int GetSystemDefaultLocaleName(char16_t *name, int cch) { return locale_name(name, cch); }

static uint16_t langid(void) { return chinese() ? 0x0804 : 0x0409; }
uint16_t GetUserDefaultUILanguage(void) { return langid(); }
uint16_t GetSystemDefaultLangID(void) { return langid(); }
uint16_t GetUserDefaultLangID(void) { return langid(); }
uint16_t GetThreadUILanguage(void) { return langid(); }

/* LCTYPE 1 to 4: language id, language name, abbreviated name, native name */
int GetLocaleInfo(uint32_t locale, uint32_t lctype, char16_t *data, int cch)
{
    static const char16_t *zh[] = { u"0804", u"Chinese (Simplified, PRC)", u"CHS", u"中文(简体)" };
    static const char16_t *en[] = { u"0409", u"English (United States)", u"ENU", u"English" };
    (void)locale;
    if (lctype < 1 || lctype > 4) return 0;
    return copy((chinese() ? zh : en)[lctype - 1], data, cch);
}
