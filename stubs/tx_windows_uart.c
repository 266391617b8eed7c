/*
 * Stand-in for the scanner's native library (tx_windows_uart.dll) and for the scanner behind it,
 * so that src/demo runs on this machine. It is not the real library and speaks no real protocol.
 * It exports the 39 functions that src/demo/Program.cs imports, cdecl, with the same signatures.
 *
 * The port named in TS_UART_T is a path on this machine (a pty made by socat, a serial device or
 * a FIFO). Every line that arrives on it (ended by \n or \r) is one code the scanner read; it is
 * handed to the decode callback while decoding is on. Settings live in memory only.
 *
 * Build: gcc -shared -fPIC -pthread -o lib/libtx_windows_uart.so stubs/tx_windows_uart.c
 */
#include <asm/termbits.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stddef.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/ioctl.h>
#include <time.h>
#include <unistd.h>

#define DECODE_BUF_LEN (1024 * 8) /* the managed callback's marshaller reads this many bytes */

typedef int (*decode_data_cb)(uint8_t ucCodeType, uint8_t *pBuf, int uiBufLen);
typedef void (*comm_state_cb)(uint8_t ucState);

/* Laid out as AssemblyInfo.TS_UART_T: 32 bytes of name, then five 4-byte enums, packed. */
typedef struct __attribute__((packed))
{
    char ucCom[32];
    int eBaudrate;
    int eDataBits;
    int eStopBits;
    int eParityBits;
    int eFlowCtl;
} TS_UART_T;

enum { TS_BAUD_MAX = 14, TS_DATA_BITS_MAX = 4, TS_STOP_BITS_MAX = 3, TS_PARITY_BITS_MAX = 5, TS_FW_MAX = 3 };
static const unsigned s_baudRates[TS_BAUD_MAX] = {
    300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200, 128000, 192000, 256000 };

typedef struct
{
    int trigger, light, focus, enPrefix, enSuffix;
    uint8_t prefix[255], suffix[255];
    int prefixLen, suffixLen;
    int onceScanTime, volume, heartbeatType, heartbeatGap, heartbeatWaitAck, setcode, scanOn;
} settings_t;

static const settings_t s_defaults = {
    .onceScanTime = 3000, .volume = 50, .heartbeatGap = 5000, .heartbeatWaitAck = 1000, .scanOn = 1 };

enum { DECODE_OFF, DECODE_ONCE, DECODE_NO_TIME };

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static decode_data_cb s_decodeCb;
static comm_state_cb s_commCb;
static settings_t s_cur, s_saved;
static int s_fd = -1;
static char s_portName[33];
static pthread_t s_reader;
static volatile int s_readerRun;
static int s_decodeMode = DECODE_OFF;
static long long s_decodeDeadlineMs; /* 0: the once decode has no time limit */

/* The decode callback runs on a thread of its own that ends at once, not on the reader: Mono keeps
 * a native thread that entered managed code attached until it ends, and waits for it at quit. */
typedef struct { decode_data_cb cb; uint8_t *pBuf; int iLen; } decode_call_t;

static void *decode_call_main(void *arg)
{
    decode_call_t *pCall = arg;
    pCall->cb(0, pCall->pBuf, pCall->iLen);
    return NULL;
}

static void report_state(uint8_t ucState)
{
    if (s_commCb)
        s_commCb(ucState);
}

static int copy_text(uint8_t *pBuf, int iLen, const char *text)
{
    int n = (int)strlen(text);
    if (n > iLen)
        n = iLen;
    memcpy(pBuf, text, n);
    return n;
}

static long long now_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000LL + now.tv_nsec / 1000000;
}

/* One line read from the port is one code: delivered with prefix and suffix, or dropped. */
static void deliver_code(const uint8_t *pLine, int iLen)
{
    uint8_t buf[DECODE_BUF_LEN];
    int n = 0;
    decode_call_t call;
    pthread_t thread;

    pthread_mutex_lock(&s_lock);
    if (s_decodeMode == DECODE_ONCE && s_decodeDeadlineMs && now_ms() >= s_decodeDeadlineMs)
        s_decodeMode = DECODE_OFF;
    if (s_decodeMode == DECODE_OFF)
    {
        pthread_mutex_unlock(&s_lock);
        return;
    }
    if (s_decodeMode == DECODE_ONCE)
        s_decodeMode = DECODE_OFF;
    if (s_cur.enPrefix)
    {
        memcpy(buf, s_cur.prefix, s_cur.prefixLen);
        n = s_cur.prefixLen;
    }
    if (iLen > DECODE_BUF_LEN - n)
        iLen = DECODE_BUF_LEN - n;
    memcpy(buf + n, pLine, iLen);
    n += iLen;
    if (s_cur.enSuffix && s_cur.suffixLen <= DECODE_BUF_LEN - n)
    {
        memcpy(buf + n, s_cur.suffix, s_cur.suffixLen);
        n += s_cur.suffixLen;
    }
    call = (decode_call_t){ .cb = s_decodeCb, .pBuf = buf, .iLen = n };
    pthread_mutex_unlock(&s_lock);
    if (call.cb && pthread_create(&thread, NULL, decode_call_main, &call) == 0)
        pthread_join(thread, NULL);
}

static void *reader_main(void *arg)
{
    uint8_t line[DECODE_BUF_LEN], chunk[256];
    int lineLen = 0;
    struct pollfd pfd = { .fd = s_fd, .events = POLLIN };
    (void)arg;

    while (s_readerRun)
    {
        int r = poll(&pfd, 1, 100);
        if (r < 0 && errno == EINTR)
            continue;
        if (r == 0)
            continue;
        ssize_t n = r < 0 ? -1 : read(s_fd, chunk, sizeof chunk);
        if (n < 0 && (errno == EINTR || errno == EAGAIN))
            continue;
        if (n <= 0)
        {
            report_state(0); /* the other end hung up; this thread ends right after, so Mono lets it go */
            break;
        }
        for (ssize_t i = 0; i < n; i++)
        {
            if (chunk[i] == '\n' || chunk[i] == '\r')
            {
                if (lineLen > 0)
                    deliver_code(line, lineLen);
                lineLen = 0;
            }
            else if (lineLen < (int)sizeof line)
                line[lineLen++] = chunk[i];
        }
    }
    return NULL;
}

/* Raw mode with the port settings from the struct; termios2 with BOTHER takes any rate. */
static int apply_termios(int fd, const TS_UART_T *pUart)
{
    static const tcflag_t sizes[TS_DATA_BITS_MAX] = { CS5, CS6, CS7, CS8 };
    struct termios2 tio;

    if (ioctl(fd, TCGETS2, &tio) < 0)
        return -1;
    tio.c_iflag = 0;
    tio.c_oflag = 0;
    tio.c_lflag = 0;
    tio.c_cflag = CREAD | CLOCAL | BOTHER | sizes[pUart->eDataBits];
    if (pUart->eStopBits != 0)
        tio.c_cflag |= CSTOPB; /* Linux has no 1.5 stop bits: both 1.5 and 2 use two */
    if (pUart->eParityBits == 1)
        tio.c_cflag |= PARENB | PARODD;
    else if (pUart->eParityBits == 2)
        tio.c_cflag |= PARENB;
    else if (pUart->eParityBits == 3)
        tio.c_cflag |= PARENB | CMSPAR | PARODD;
    else if (pUart->eParityBits == 4)
        tio.c_cflag |= PARENB | CMSPAR;
    if (pUart->eFlowCtl == 1)
        tio.c_cflag |= CRTSCTS;
    else if (pUart->eFlowCtl == 2)
        tio.c_iflag |= IXON | IXOFF;
    tio.c_ispeed = tio.c_ospeed = s_baudRates[pUart->eBaudrate];
    tio.c_cc[VMIN] = 1;
    tio.c_cc[VTIME] = 0;
    return ioctl(fd, TCSETS2, &tio);
}

int tx_scanner_get_version(uint8_t *pVer, uint8_t ucVerLen)
{
    return copy_text(pVer, ucVerLen, "stand-in uart 1.0.0");
}

int tx_scanner_decode_data_fun_register(decode_data_cb fDataFun)
{
    s_decodeCb = fDataFun;
    return 0;
}

int tx_scanner_comm_state_fun_register(comm_state_cb fStateFun)
{
    s_commCb = fStateFun;
    return 0;
}

int tx_scanner_init(void)
{
    pthread_mutex_lock(&s_lock);
    s_cur = s_saved = s_defaults;
    s_decodeMode = DECODE_OFF;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

int tx_scanner_uart_open(TS_UART_T tUart)
{
    int fd;

    if ((unsigned)tUart.eBaudrate >= TS_BAUD_MAX || (unsigned)tUart.eDataBits >= TS_DATA_BITS_MAX
        || (unsigned)tUart.eStopBits >= TS_STOP_BITS_MAX || (unsigned)tUart.eParityBits >= TS_PARITY_BITS_MAX
        || (unsigned)tUart.eFlowCtl >= TS_FW_MAX)
        return -1;
    memcpy(s_portName, tUart.ucCom, sizeof tUart.ucCom);
    s_portName[sizeof tUart.ucCom] = '\0';
    fd = open(s_portName, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return -1;
    if (isatty(fd) && apply_termios(fd, &tUart) < 0)
    {
        close(fd);
        return -1;
    }
    s_fd = fd;
    report_state(1);
    s_readerRun = 1;
    pthread_create(&s_reader, NULL, reader_main, NULL);
    return 0;
}

int tx_scanner_uart_close(void)
{
    if (s_fd < 0)
        return -1;
    s_readerRun = 0;
    pthread_join(s_reader, NULL);
    close(s_fd);
    s_fd = -1;
    pthread_mutex_lock(&s_lock);
    s_decodeMode = DECODE_OFF;
    pthread_mutex_unlock(&s_lock);
    report_state(0);
    return 0;
}

int tx_scanner_deinit(void)
{
    if (s_fd >= 0)
        tx_scanner_uart_close();
    return 0;
}

int tx_scanner_get_version_info(uint8_t *pVerInfo, int iVerInfoLen)
{
    if (s_fd < 0)
        return -1;
    return copy_text(pVerInfo, iVerInfoLen, "stand-in scanner firmware V1.0.0");
}

int tx_scanner_get_all_product_info(uint8_t *pProInfo, int iProInfoLen)
{
    char text[96];
    if (s_fd < 0)
        return -1;
    snprintf(text, sizeof text, "model:stand-in scanner,port:%s", s_portName);
    return copy_text(pProInfo, iProInfoLen, text);
}

static int start_decode(int iMode)
{
    int ret = -1;
    pthread_mutex_lock(&s_lock);
    if (s_fd >= 0 && s_cur.scanOn)
    {
        s_decodeMode = iMode;
        s_decodeDeadlineMs = iMode == DECODE_ONCE && s_cur.onceScanTime > 0 ? now_ms() + s_cur.onceScanTime : 0;
        ret = 0;
    }
    pthread_mutex_unlock(&s_lock);
    return ret;
}

int tx_scanner_decode_start(void) { return start_decode(DECODE_ONCE); }

int tx_scanner_no_time_decode_start(void) { return start_decode(DECODE_NO_TIME); }

int tx_scanner_decode_stop(void)
{
    if (s_fd < 0)
        return -1;
    pthread_mutex_lock(&s_lock);
    s_decodeMode = DECODE_OFF;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

int tx_scanner_scan_sw(uint8_t ucEnable)
{
    if (s_fd < 0 || ucEnable > 1)
        return -1;
    pthread_mutex_lock(&s_lock);
    s_cur.scanOn = ucEnable;
    if (!ucEnable)
        s_decodeMode = DECODE_OFF;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

int tx_scanner_reset(void)
{
    if (s_fd < 0)
        return -1;
    pthread_mutex_lock(&s_lock);
    s_decodeMode = DECODE_OFF;
    s_cur = s_saved;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

/* Sets one int setting in range [iMin, iMax]: the current value, and with save flag 1 the saved one. */
static int set_value(size_t offset, int iValue, int iMin, int iMax, uint8_t isSave)
{
    if (s_fd < 0 || iValue < iMin || iValue > iMax || isSave > 1)
        return -1;
    pthread_mutex_lock(&s_lock);
    *(int *)((char *)&s_cur + offset) = iValue;
    if (isSave)
        *(int *)((char *)&s_saved + offset) = iValue;
    pthread_mutex_unlock(&s_lock);
    return 0;
}

static int get_value(size_t offset)
{
    int value;
    if (s_fd < 0)
        return -1;
    pthread_mutex_lock(&s_lock);
    value = *(int *)((char *)&s_cur + offset);
    pthread_mutex_unlock(&s_lock);
    return value;
}

#define SETTING(field, min, max, setName, getName, type)                          \
    int setName(type value, uint8_t isSave)                                       \
    { return set_value(offsetof(settings_t, field), (int)value, min, max, isSave); } \
    int getName(void) { return get_value(offsetof(settings_t, field)); }

SETTING(trigger, 0, 3, tx_scanner_set_trigger_mode, tx_scanner_get_trigger_mode, int)
SETTING(light, 0, 2, tx_scanner_set_light_state, tx_scanner_get_light_state, int)
SETTING(focus, 0, 2, tx_scanner_set_focus_state, tx_scanner_get_focus_state, int)
SETTING(enPrefix, 0, 1, tx_scanner_set_en_prefix, tx_scanner_get_en_prefix, uint8_t)
SETTING(enSuffix, 0, 1, tx_scanner_set_en_suffix, tx_scanner_get_en_suffix, uint8_t)
SETTING(onceScanTime, 0, 65535, tx_scanner_set_once_scan_time, tx_scanner_get_once_scan_time, int)
SETTING(volume, 0, 100, tx_scanner_set_beep_volume, tx_scanner_get_beep_volume, uint8_t)
SETTING(heartbeatType, 0, 2, tx_scanner_set_heartbeat_type, tx_scanner_get_heartbeat_type, int)
SETTING(heartbeatGap, 0, INT32_MAX, tx_scanner_set_heartbeat_gap_time, tx_scanner_get_heartbeat_gap_time, int)
SETTING(heartbeatWaitAck, 0, INT32_MAX, tx_scanner_set_heartbeat_wait_ack_time,
    tx_scanner_get_heartbeat_wait_ack_time, int)

int tx_scanner_cmd_setcode_sw(uint8_t ucEnable, uint8_t isSave)
{
    return set_value(offsetof(settings_t, setcode), ucEnable, 0, 1, isSave);
}

/* Prefix and suffix bytes: set copies ucDataLen bytes in, get copies up to ucDataLen bytes out. */
static int set_bytes(uint8_t *pCur, int *pCurLen, uint8_t *pSaved, int *pSavedLen,
    const uint8_t *pData, uint8_t ucDataLen, uint8_t isSave)
{
    if (s_fd < 0 || isSave > 1)
        return -1;
    pthread_mutex_lock(&s_lock);
    memcpy(pCur, pData, ucDataLen);
    *pCurLen = ucDataLen;
    if (isSave)
    {
        memcpy(pSaved, pData, ucDataLen);
        *pSavedLen = ucDataLen;
    }
    pthread_mutex_unlock(&s_lock);
    return 0;
}

static int get_bytes(const uint8_t *pCur, const int *pCurLen, uint8_t *pData, uint8_t ucDataLen)
{
    int n;
    if (s_fd < 0)
        return -1;
    pthread_mutex_lock(&s_lock);
    n = *pCurLen < ucDataLen ? *pCurLen : ucDataLen;
    memcpy(pData, pCur, n);
    pthread_mutex_unlock(&s_lock);
    return n;
}

int tx_scanner_set_prefix(const uint8_t *pData, uint8_t ucDataLen, uint8_t isSave)
{
    return set_bytes(s_cur.prefix, &s_cur.prefixLen, s_saved.prefix, &s_saved.prefixLen, pData, ucDataLen, isSave);
}

int tx_scanner_get_prefix(uint8_t *pData, uint8_t ucDataLen)
{
    return get_bytes(s_cur.prefix, &s_cur.prefixLen, pData, ucDataLen);
}

int tx_scanner_set_suffix(const uint8_t *pData, uint8_t ucDataLen, uint8_t isSave)
{
    return set_bytes(s_cur.suffix, &s_cur.suffixLen, s_saved.suffix, &s_saved.suffixLen, pData, ucDataLen, isSave);
}

int tx_scanner_get_suffix(uint8_t *pData, uint8_t ucDataLen)
{
    return get_bytes(s_cur.suffix, &s_cur.suffixLen, pData, ucDataLen);
}
