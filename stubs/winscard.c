/*
 * Stand-in for the PC/SC library winscard.dll: a virtual set of readers and cards, since these
 * machines have no smart-card reader (a device). It follows the Windows API as
 * WinScard.NativeMethods declares it: 32-bit DWORD/LONG, pointer-sized handles, ANSI reader
 * names, the Windows SCARD_READERSTATEA and SCARD_IO_REQUEST layouts and the SCARD_E_* codes.
 *
 * Readers come from the environment variable SCARD_STUB_READERS, "name:card;name:empty"
 * (default "Virtual Reader 0:card;Virtual Reader 1:empty").
 *
 * The card answers each APDU from the APDU itself: the command's data followed by 90 00. Data
 * longer than CHUNK bytes is not sent at once: the card answers 9F xx (xx bytes waiting) and hands
 * the data out on the follow-up command DF 1F 02 01 Le, at most CHUNK bytes a reply, with 9F xx
 * while more is waiting and 90 00 with the last part.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <unistd.h>

typedef int32_t LONG;
typedef uint32_t DWORD;
typedef uintptr_t HANDLE_T;

#define SCARD_S_SUCCESS 0
#define SCARD_E_INVALID_HANDLE ((LONG)0x80100003)
#define SCARD_E_INVALID_PARAMETER ((LONG)0x80100004)
#define SCARD_E_INSUFFICIENT_BUFFER ((LONG)0x80100008)
#define SCARD_E_UNKNOWN_READER ((LONG)0x80100009)
#define SCARD_E_TIMEOUT ((LONG)0x8010000A)
#define SCARD_E_NO_SMARTCARD ((LONG)0x8010000C)
#define SCARD_E_PROTO_MISMATCH ((LONG)0x8010000F)
#define SCARD_E_NO_READERS_AVAILABLE ((LONG)0x8010002E)

#define SCARD_STATE_UNAWARE 0x0000
#define SCARD_STATE_CHANGED 0x0002
#define SCARD_STATE_EMPTY 0x0010
#define SCARD_STATE_PRESENT 0x0020
#define SCARD_STATE_INUSE 0x0100

#define SCARD_PROTOCOL_T0 1
#define SCARD_PROTOCOL_T1 2
#define SCARD_SPECIFIC 6

#define MAX_READERS 8
#define MAX_CARDS 32
#define CHUNK 32
#define CONTEXT_BASE 0x1000
#define CARD_BASE 0x2000

typedef struct {
    const char *szReader;
    void *pvUserData;
    DWORD dwCurrentState;
    DWORD dwEventState;
    DWORD cbAtr;
    unsigned char rgbAtr[36];
} SCARD_READERSTATEA;

typedef struct {
    DWORD dwProtocol;
    DWORD cbPciLength;
} SCARD_IO_REQUEST;

static const unsigned char ATR[] = { 0x3B, 0x80, 0x80, 0x01, 0x01 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int loaded;
static int reader_count;
static char reader_names[MAX_READERS][128];
static int reader_has_card[MAX_READERS];
static int contexts[64];
static struct {
    int used;
    int reader;
    DWORD protocol;
    unsigned char pending[256];
    int pending_length;
    int pending_offset;
} cards[MAX_CARDS];

static void load_readers(void)
{
    if (loaded)
        return;
    loaded = 1;
    const char *setting = getenv("SCARD_STUB_READERS");
    char buffer[1024];
    strncpy(buffer, setting ? setting : "Virtual Reader 0:card;Virtual Reader 1:empty", sizeof buffer - 1);
    buffer[sizeof buffer - 1] = 0;
    for (char *item = strtok(buffer, ";"); item && reader_count < MAX_READERS; item = strtok(NULL, ";")) {
        char *colon = strrchr(item, ':');
        int has_card = 1;
        if (colon) {
            has_card = strcmp(colon + 1, "empty") != 0;
            *colon = 0;
        }
        if (!*item)
            continue;
        strncpy(reader_names[reader_count], item, sizeof reader_names[0] - 1);
        reader_has_card[reader_count++] = has_card;
    }
}

static int find_reader(const char *name)
{
    for (int i = 0; name && i < reader_count; i++)
        if (strcmp(reader_names[i], name) == 0)
            return i;
    return -1;
}

static int valid_context(HANDLE_T context)
{
    return context >= CONTEXT_BASE && context < CONTEXT_BASE + 64 && contexts[context - CONTEXT_BASE];
}

static int card_slot(HANDLE_T card)
{
    if (card < CARD_BASE || card >= CARD_BASE + MAX_CARDS || !cards[card - CARD_BASE].used)
        return -1;
    return (int)(card - CARD_BASE);
}

LONG SCardEstablishContext(DWORD scope, void *reserved1, void *reserved2, HANDLE_T *context)
{
    (void)reserved1; (void)reserved2;
    if (scope > 2 || !context)
        return SCARD_E_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    load_readers();
    for (int i = 0; i < 64; i++) {
        if (!contexts[i]) {
            contexts[i] = 1;
            *context = CONTEXT_BASE + i;
            pthread_mutex_unlock(&lock);
            return SCARD_S_SUCCESS;
        }
    }
    pthread_mutex_unlock(&lock);
    return SCARD_E_INVALID_HANDLE;
}

LONG SCardReleaseContext(HANDLE_T context)
{
    pthread_mutex_lock(&lock);
    LONG result = valid_context(context) ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
    if (result == SCARD_S_SUCCESS)
        contexts[context - CONTEXT_BASE] = 0;
    pthread_mutex_unlock(&lock);
    return result;
}

LONG SCardListReaders(HANDLE_T context, const char *groups, char *readers, int32_t *length)
{
    (void)groups;
    pthread_mutex_lock(&lock);
    LONG result = SCARD_S_SUCCESS;
    int needed = 1;
    for (int i = 0; i < reader_count; i++)
        needed += (int)strlen(reader_names[i]) + 1;
    if (!valid_context(context) || !length)
        result = SCARD_E_INVALID_HANDLE;
    else if (reader_count == 0)
        result = SCARD_E_NO_READERS_AVAILABLE;
    else if (readers && *length < needed)
        result = SCARD_E_INSUFFICIENT_BUFFER;
    else if (readers) {
        char *next = readers;
        for (int i = 0; i < reader_count; i++) {
            strcpy(next, reader_names[i]);
            next += strlen(reader_names[i]) + 1;
        }
        *next = 0;
    }
    if (length && (result == SCARD_S_SUCCESS || result == SCARD_E_INSUFFICIENT_BUFFER))
        *length = needed;
    pthread_mutex_unlock(&lock);
    return result;
}

static DWORD reader_state(int reader)
{
    DWORD state = reader_has_card[reader] ? SCARD_STATE_PRESENT : SCARD_STATE_EMPTY;
    for (int i = 0; i < MAX_CARDS; i++)
        if (cards[i].used && cards[i].reader == reader)
            state |= SCARD_STATE_INUSE;
    return state;
}

LONG SCardGetStatusChange(HANDLE_T context, DWORD timeout, SCARD_READERSTATEA *states, DWORD count)
{
    pthread_mutex_lock(&lock);
    if (!valid_context(context)) {
        pthread_mutex_unlock(&lock);
        return SCARD_E_INVALID_HANDLE;
    }
    int changed = 0;
    for (DWORD i = 0; i < count; i++) {
        int reader = find_reader(states[i].szReader);
        if (reader < 0) {
            pthread_mutex_unlock(&lock);
            return SCARD_E_UNKNOWN_READER;
        }
        DWORD state = reader_state(reader);
        DWORD known = states[i].dwCurrentState & ~SCARD_STATE_CHANGED;
        if (known == SCARD_STATE_UNAWARE || known != state) {
            state |= SCARD_STATE_CHANGED;
            changed = 1;
        }
        states[i].dwEventState = state;
        states[i].cbAtr = reader_has_card[reader] ? sizeof ATR : 0;
        memcpy(states[i].rgbAtr, ATR, states[i].cbAtr);
    }
    pthread_mutex_unlock(&lock);
    if (changed)
        return SCARD_S_SUCCESS;
    /* Nothing changes in a virtual reader, so the wait always runs out. */
    usleep((useconds_t)(timeout == 0xFFFFFFFFu ? 1000u : timeout) * 1000u);
    return SCARD_E_TIMEOUT;
}

LONG SCardConnect(HANDLE_T context, const char *reader_name, DWORD share_mode, DWORD protocols, HANDLE_T *card, DWORD *active_protocol)
{
    pthread_mutex_lock(&lock);
    int reader = find_reader(reader_name);
    LONG result = SCARD_S_SUCCESS;
    if (!valid_context(context) || !card || !active_protocol || share_mode < 1 || share_mode > 3)
        result = SCARD_E_INVALID_PARAMETER;
    else if (reader < 0)
        result = SCARD_E_UNKNOWN_READER;
    else if (!reader_has_card[reader])
        result = SCARD_E_NO_SMARTCARD;
    else if (!(protocols & (SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1)))
        result = SCARD_E_PROTO_MISMATCH;
    else {
        result = SCARD_E_INVALID_HANDLE;
        for (int i = 0; i < MAX_CARDS; i++) {
            if (!cards[i].used) {
                memset(&cards[i], 0, sizeof cards[i]);
                cards[i].used = 1;
                cards[i].reader = reader;
                cards[i].protocol = (protocols & SCARD_PROTOCOL_T1) ? SCARD_PROTOCOL_T1 : SCARD_PROTOCOL_T0;
                *card = CARD_BASE + i;
                *active_protocol = cards[i].protocol;
                result = SCARD_S_SUCCESS;
                break;
            }
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

LONG SCardDisconnect(HANDLE_T card, DWORD disposition)
{
    (void)disposition;
    pthread_mutex_lock(&lock);
    int slot = card_slot(card);
    if (slot >= 0)
        cards[slot].used = 0;
    pthread_mutex_unlock(&lock);
    return slot >= 0 ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

LONG SCardBeginTransaction(HANDLE_T card)
{
    pthread_mutex_lock(&lock);
    int slot = card_slot(card);
    pthread_mutex_unlock(&lock);
    return slot >= 0 ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

LONG SCardStatus(HANDLE_T card, char *reader_name, int32_t *reader_length, int32_t *state, int32_t *protocol, unsigned char *atr, int32_t *atr_length)
{
    pthread_mutex_lock(&lock);
    int slot = card_slot(card);
    LONG result = SCARD_S_SUCCESS;
    if (slot < 0)
        result = SCARD_E_INVALID_HANDLE;
    else {
        const char *name = reader_names[cards[slot].reader];
        int name_length = (int)strlen(name) + 2;
        if ((reader_name && *reader_length < name_length) || (atr && *atr_length < (int32_t)sizeof ATR))
            result = SCARD_E_INSUFFICIENT_BUFFER;
        else {
            if (reader_name) {
                strcpy(reader_name, name);
                reader_name[name_length - 1] = 0;
            }
            if (atr)
                memcpy(atr, ATR, sizeof ATR);
            *state = SCARD_SPECIFIC;
            *protocol = (int32_t)cards[slot].protocol;
        }
        *reader_length = name_length;
        *atr_length = sizeof ATR;
    }
    pthread_mutex_unlock(&lock);
    return result;
}

LONG SCardTransmit(HANDLE_T card, const SCARD_IO_REQUEST *send_pci, const unsigned char *send, int32_t send_length, void *receive_pci, unsigned char *receive, int32_t *receive_length)
{
    (void)receive_pci;
    unsigned char reply[258];
    int length = 0;
    pthread_mutex_lock(&lock);
    int slot = card_slot(card);
    if (slot < 0) {
        pthread_mutex_unlock(&lock);
        return SCARD_E_INVALID_HANDLE;
    }
    if (!send_pci || !send || !receive || !receive_length || send_length < 4) {
        pthread_mutex_unlock(&lock);
        return SCARD_E_INVALID_PARAMETER;
    }
    if (send_pci->dwProtocol != cards[slot].protocol) {
        pthread_mutex_unlock(&lock);
        return SCARD_E_PROTO_MISMATCH;
    }
    if (send[0] == 0xDF && send[1] == 0x1F) {
        /* Follow-up: the next part of the waiting data, at most Le (0 = 256) and CHUNK bytes. */
        int remaining = cards[slot].pending_length - cards[slot].pending_offset;
        int wanted = send_length > 4 && send[4] ? send[4] : 256;
        if (remaining <= 0) {
            reply[length++] = 0x69;
            reply[length++] = 0x85;
        } else {
            int part = remaining < wanted ? remaining : wanted;
            if (part > CHUNK)
                part = CHUNK;
            memcpy(reply, cards[slot].pending + cards[slot].pending_offset, (size_t)part);
            length = part;
            cards[slot].pending_offset += part;
            remaining -= part;
            reply[length++] = remaining > 0 ? 0x9F : 0x90;
            reply[length++] = remaining > 0 ? (unsigned char)remaining : 0x00;
        }
    } else {
        /* CLA INS P1 P2 [Lc data] [Le]: the data back, or 9F xx when it is longer than CHUNK. */
        int data_length = send_length > 5 ? send[4] : 0;
        if (5 + data_length > send_length) {
            reply[length++] = 0x67;
            reply[length++] = 0x00;
        } else if (data_length > CHUNK) {
            memcpy(cards[slot].pending, send + 5, (size_t)data_length);
            cards[slot].pending_length = data_length;
            cards[slot].pending_offset = 0;
            reply[length++] = 0x9F;
            reply[length++] = (unsigned char)data_length;
        } else {
            memcpy(reply, send + 5, (size_t)data_length);
            length = data_length;
            reply[length++] = 0x90;
            reply[length++] = 0x00;
        }
    }
    pthread_mutex_unlock(&lock);
    if (*receive_length < length) {
        *receive_length = length;
        return SCARD_E_INSUFFICIENT_BUFFER;
    }
    memcpy(receive, reply, (size_t)length);
    *receive_length = length;
    return SCARD_S_SUCCESS;
}
