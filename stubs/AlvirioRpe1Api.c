/*
 * Stand-in for the vendor's native printer driver AlvirioRpe1Api.dll and the printer behind it,
 * for running and testing here; it is not the real driver. It plays one printer, kept in memory
 * for the life of the process, and does no real I/O: timeouts and options are not used.
 * The raw status word starts at each open as ALVIRIO_STATUS (for example 0x90), else 0.
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TYPE_ID 0x20
#define FONT 0x01
#define EXROM 0x00
#define SPECIAL 0x00
#define MODEL_NAME "STAND-IN RPE1"
#define FIRMWARE_VERSION "1.00"

/* The numbers of NorreTec.ErrorCode. */
#define SUCCESS 0
#define ERR_TYPE -10
#define ERR_NO_PRINTER -30
#define ERR_HANDLE -60
#define ERR_PARAM -90
#define ERR_NOT_SUPPORT -100
#define ERR_OFFLINE -110
#define ERR_WITHOUT_CB -130
#define ERR_BUFFER_OVER_FLOW -140
#define ERR_NOT_FOUND -220
#define ERR_LOCKED -1000
#define ERR_UNLOCKED -1010

#define TYPE_PRINTER 2
#define ASB_DRAWER_KICK 0x00008000u
#define ASB_NO_RESPONSE 0x80000000u
#define ROLL_FEED_LINES 0x14
#define ROLL_HEAD_CHARGE 0x15
#define PAPER_CUT 0x32
#define OPERATION_TIME 0x46
#define PROPERTY_MAX 256

typedef int (*StatusCallback)(uint32_t status);

static int session = 0;
static int lastSession = 0;
static int locked = 0;
static uint32_t statusWord = 0;
static StatusCallback callback = NULL;
static const uint16_t counterIndexes[] = { ROLL_FEED_LINES, ROLL_HEAD_CHARGE, PAPER_CUT, OPERATION_TIME };
/* One counter for each index n and one for n + 0x80. */
static int counters[8];
static unsigned char properties[256][PROPERTY_MAX];
static uint32_t propertySizes[256];

static int checkSession(int sessionId)
{
    return (session != 0 && sessionId == session) ? SUCCESS : ERR_HANDLE;
}

/* The printer takes output only while it answers. */
static int checkOutput(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret == SUCCESS && (statusWord & ASB_NO_RESPONSE))
        return ERR_OFFLINE;
    return ret;
}

static void setStatus(uint32_t status)
{
    int changed = status != statusWord;
    statusWord = status;
    if (changed && callback != NULL)
        callback(statusWord);
}

static int counterSlot(uint16_t index)
{
    for (int i = 0; i < 4; i++)
    {
        if (index == counterIndexes[i])
            return i;
        if (index == counterIndexes[i] + 0x80)
            return i + 4;
    }
    return -1;
}

static void addCounter(uint16_t index, int amount)
{
    counters[counterSlot(index)] += amount;
    counters[counterSlot(index + 0x80)] += amount;
}

/* The printer answers a command with the same bytes. */
static void loopback(const unsigned char *reply, uint32_t replyLength, uint32_t *readLength, unsigned char *data, int readFlag)
{
    uint32_t count = 0;
    if (readFlag && data != NULL)
    {
        count = replyLength < *readLength ? replyLength : *readLength;
        memcpy(data, reply, count);
    }
    *readLength = count;
}

static size_t length16(const uint16_t *text)
{
    size_t n = 0;
    while (text != NULL && text[n] != 0)
        n++;
    return n;
}

int RpOpenMonPrinterW(int type, const uint16_t *printerName)
{
    if (type != TYPE_PRINTER)
        return ERR_TYPE;
    if (length16(printerName) == 0)
        return ERR_NO_PRINTER;
    const char *initial = getenv("ALVIRIO_STATUS");
    statusWord = initial != NULL ? (uint32_t)strtoul(initial, NULL, 0) : 0;
    session = ++lastSession;
    return session;
}

int RpCloseMonPrinter(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret == SUCCESS)
    {
        session = 0;
        callback = NULL;
        locked = 0;
    }
    return ret;
}

int RpLockPrinter(int sessionId, uint32_t timeout)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    if (locked)
        return ERR_LOCKED;
    locked = 1;
    return SUCCESS;
}

int RpUnlockPrinter(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    if (!locked)
        return ERR_UNLOCKED;
    locked = 0;
    return SUCCESS;
}

int RpDirectIOEx(int sessionId, uint32_t writeLength, const unsigned char *cmd, uint32_t *readLength, unsigned char *data, uint32_t timeout, int readFlag, unsigned char option)
{
    int ret = checkOutput(sessionId);
    if (ret != SUCCESS)
        return ret;
    loopback(cmd, writeLength, readLength, data, readFlag);
    return SUCCESS;
}

int RpResetPrinter(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret == SUCCESS)
        setStatus(0);
    return ret;
}

int RpGetStatus(int sessionId, uint32_t *status)
{
    int ret = checkSession(sessionId);
    if (ret == SUCCESS)
        *status = statusWord;
    return ret;
}

int RpSetStatusBackFunction(int sessionId, StatusCallback callbackStatus)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    if (callbackStatus == NULL)
        return ERR_PARAM;
    callback = callbackStatus;
    return SUCCESS;
}

int RpCancelStatusBack(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    if (callback == NULL)
        return ERR_WITHOUT_CB;
    callback = NULL;
    return SUCCESS;
}

int RpPowerOff(int sessionId)
{
    int ret = checkSession(sessionId);
    if (ret == SUCCESS)
        setStatus(statusWord | ASB_NO_RESPONSE);
    return ret;
}

int RpGetCounter(int sessionId, uint16_t index, int *data)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    int slot = counterSlot(index);
    if (slot < 0)
        return ERR_PARAM;
    *data = counters[slot];
    return SUCCESS;
}

int RpResetCounter(int sessionId, uint16_t index)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    int slot = counterSlot(index);
    if (slot < 0)
        return ERR_PARAM;
    counters[slot] = 0;
    return SUCCESS;
}

int RpGetType(int sessionId, unsigned char *typeId, unsigned char *font, unsigned char *exrom, unsigned char *special)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    *typeId = TYPE_ID;
    *font = FONT;
    *exrom = EXROM;
    *special = SPECIAL;
    return SUCCESS;
}

int RpGetPrnCapability(int sessionId, unsigned char id, unsigned char *readLength, unsigned char *data)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    const char *text = id == 1 ? MODEL_NAME : id == 2 ? FIRMWARE_VERSION : NULL;
    if (text == NULL)
        return ERR_NOT_SUPPORT;
    size_t count = strlen(text) < *readLength ? strlen(text) : *readLength;
    memcpy(data, text, count);
    *readLength = (unsigned char)count;
    return SUCCESS;
}

int RpOpenDrawer(int sessionId, unsigned char drawer, unsigned char pulse)
{
    int ret = checkOutput(sessionId);
    if (ret != SUCCESS)
        return ret;
    if ((drawer != 1 && drawer != 2) || pulse < 1 || pulse > 8)
        return ERR_PARAM;
    setStatus(statusWord | ASB_DRAWER_KICK);
    return SUCCESS;
}

int RpSendDataFileW(int sessionId, const uint16_t *fileName)
{
    int ret = checkOutput(sessionId);
    if (ret != SUCCESS)
        return ret;

    /* The UTF-16 file name becomes the UTF-8 path that fopen takes. */
    size_t inLeft = length16(fileName) * 2, outLeft = inLeft * 2 + 1;
    char *in = (char *)fileName, *path = calloc(outLeft, 1), *out = path;
    iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf8, &in, &inLeft, &out, &outLeft);
    iconv_close(utf8);
    FILE *file = fopen(path, "rb");
    free(path);
    if (file == NULL)
        return ERR_NOT_FOUND;

    /* The printer prints the file: a line feed for each '\n', a head charge for each byte, one cut. */
    int c;
    while ((c = fgetc(file)) != EOF)
    {
        if (c == '\n')
            addCounter(ROLL_FEED_LINES, 1);
        addCounter(ROLL_HEAD_CHARGE, 1);
    }
    addCounter(PAPER_CUT, 1);
    fclose(file);
    return SUCCESS;
}

int RpDirectSendReadW(int sessionId, const uint16_t *cmdName, const uint16_t *readType, uint32_t *readLength, unsigned char *data, uint32_t timeout, int readFlag)
{
    int ret = checkOutput(sessionId);
    if (ret != SUCCESS)
        return ret;
    size_t n = length16(cmdName);
    if (n == 0)
        return ERR_PARAM;
    unsigned char *reply = malloc(n);
    for (size_t i = 0; i < n; i++)
        reply[i] = (unsigned char)cmdName[i];
    loopback(reply, (uint32_t)n, readLength, data, readFlag);
    free(reply);
    return SUCCESS;
}

int RpGetProperty(int sessionId, void *devmode, unsigned char id, unsigned char *data, uint32_t *size)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    uint32_t stored = propertySizes[id];
    if (stored == 0)
        return ERR_NOT_FOUND;
    if (data == NULL)
    {
        *size = stored;
        return SUCCESS;
    }
    if (*size < stored)
    {
        *size = stored;
        return ERR_BUFFER_OVER_FLOW;
    }
    memcpy(data, properties[id], stored);
    *size = stored;
    return SUCCESS;
}

int RpSetProperty(int sessionId, void *devmode, unsigned char id, unsigned char *data, uint32_t *size)
{
    int ret = checkSession(sessionId);
    if (ret != SUCCESS)
        return ret;
    if (data == NULL || *size == 0)
        return ERR_PARAM;
    if (*size > PROPERTY_MAX)
        return ERR_BUFFER_OVER_FLOW;
    memcpy(properties[id], data, *size);
    propertySizes[id] = *size;
    return SUCCESS;
}

/* For tests only: the printer reports a new raw status word. */
void AlvirioStandInSetStatus(uint32_t status)
{
    setStatus(status);
}
