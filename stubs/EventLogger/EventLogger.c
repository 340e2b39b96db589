/* Stand-in for the native EventLogger.dll (ETW event writer) that 022's EtwLogger P/Invokes.
   ETW is a Windows host: here MyEventWrite appends "provider level message" as one UTF-8 line
   to the file named by EVENTLOGGER_LOG (default EventLogger.log in the working folder). */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>

static void put_utf8(FILE *f, uint32_t c)
{
    if (c < 0x80) fputc((int)c, f);
    else if (c < 0x800) { fputc(0xC0 | (c >> 6), f); fputc(0x80 | (c & 0x3F), f); }
    else if (c < 0x10000) { fputc(0xE0 | (c >> 12), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
    else { fputc(0xF0 | (c >> 18), f); fputc(0x80 | ((c >> 12) & 0x3F), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
}

void MyEventWrite(int providerId, int level, const uint16_t *msg)
{
    const char *path = getenv("EVENTLOGGER_LOG");
    FILE *f = fopen(path && *path ? path : "EventLogger.log", "a");
    if (!f) return;
    fprintf(f, "%d %d ", providerId, level);
    for (; msg && *msg; msg++) {
        uint32_t c = *msg;
        if (c >= 0xD800 && c < 0xDC00 && msg[1] >= 0xDC00 && msg[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (msg[1] - 0xDC00);
            msg++;
        }
        put_utf8(f, c);
    }
    fputc('\n', f);
    fclose(f);
}
