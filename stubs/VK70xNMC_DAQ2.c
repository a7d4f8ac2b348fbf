/*
 * Stand-in for the maker's native card library VK70xNMC_DAQ2.dll, built into
 * libVK70xNMC_DAQ2.so. It holds only the functions that Form1 calls: a TCP server
 * that the cards (here stubs/daqcard.c) connect to, their commands, and their samples.
 *
 * Wire format: the library sends text lines "INIT <sr> <bitmode>", "START" and "STOP";
 * a card sends samples, each four 32-bit little-endian signed ADC codes, one a channel.
 */
#include <netinet/in.h>
#include <pthread.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define MAX_CARDS 64
#define QUEUE_SAMPLES 16384 /* samples held for a card until GetFourChannel reads them */
#define FRAME_BYTES 16

typedef struct
{
    int fd;
    double refvol; /* set by Initialize; Form1's settings until then */
    int bitmode;
    unsigned char frame[FRAME_BYTES];
    int framelen;
    double (*queue)[4];
    int head, count;
} Card;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Card cards[MAX_CARDS]; /* in the order of connection: the index is the mci */
static int cardnum;
static long long rxbytes;

static void add_card(int fd)
{
    pthread_mutex_lock(&lock);
    if (cardnum < MAX_CARDS)
    {
        Card *card = &cards[cardnum++];
        memset(card, 0, sizeof *card);
        card->fd = fd;
        card->refvol = 4.0;
        card->bitmode = 24;
        card->queue = malloc(sizeof *card->queue * QUEUE_SAMPLES);
        fd = -1;
    }
    pthread_mutex_unlock(&lock);
    if (fd >= 0)
        close(fd);
}

static void drop_card(int fd)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < cardnum; i++)
        if (cards[i].fd == fd)
        {
            free(cards[i].queue);
            memmove(&cards[i], &cards[i + 1], sizeof cards[0] * (cardnum - i - 1));
            cardnum--;
            break;
        }
    pthread_mutex_unlock(&lock);
    close(fd);
}

static void receive(int fd, const unsigned char *data, int len)
{
    pthread_mutex_lock(&lock);
    rxbytes += len;
    for (int i = 0; i < cardnum; i++)
    {
        Card *card = &cards[i];
        if (card->fd != fd)
            continue;
        double scale = card->refvol / (double)(1LL << (card->bitmode - 1));
        for (int b = 0; b < len; b++)
        {
            card->frame[card->framelen++] = data[b];
            if (card->framelen < FRAME_BYTES)
                continue;
            card->framelen = 0;
            if (card->count == QUEUE_SAMPLES)
                continue;
            double *sample = card->queue[(card->head + card->count++) % QUEUE_SAMPLES];
            for (int ch = 0; ch < 4; ch++)
            {
                const unsigned char *p = card->frame + 4 * ch;
                int32_t code = (int32_t)((uint32_t)p[0] | (uint32_t)p[1] << 8 | (uint32_t)p[2] << 16 | (uint32_t)p[3] << 24);
                sample[ch] = code * scale;
            }
        }
    }
    pthread_mutex_unlock(&lock);
}

/* Accepts cards, takes in what they send and drops those that hang up. */
static void *serve(void *arg)
{
    int listenfd = (int)(long)arg;
    struct pollfd fds[MAX_CARDS + 1];
    unsigned char buffer[4096];
    for (;;)
    {
        int n = 0;
        fds[n++] = (struct pollfd){ .fd = listenfd, .events = POLLIN };
        pthread_mutex_lock(&lock);
        for (int i = 0; i < cardnum; i++)
            fds[n++] = (struct pollfd){ .fd = cards[i].fd, .events = POLLIN };
        pthread_mutex_unlock(&lock);
        if (poll(fds, n, -1) < 0)
            continue;
        for (int i = 1; i < n; i++)
        {
            if (!fds[i].revents)
                continue;
            ssize_t got = recv(fds[i].fd, buffer, sizeof buffer, 0);
            if (got > 0)
                receive(fds[i].fd, buffer, (int)got);
            else
                drop_card(fds[i].fd);
        }
        if (fds[0].revents & POLLIN)
        {
            int fd = accept(listenfd, NULL, NULL);
            if (fd >= 0)
                add_card(fd);
        }
    }
    return NULL;
}

int Server_TCPOpen(int portnumber)
{
    int fd = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(portnumber), .sin_addr.s_addr = htonl(INADDR_ANY) };
    pthread_t thread;
    if (fd < 0)
        return -1;
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(fd, MAX_CARDS) < 0
        || pthread_create(&thread, NULL, serve, (void *)(long)fd) != 0)
    {
        close(fd);
        return -1;
    }
    pthread_detach(thread);
    return 0;
}

int Server_Get_ConnectedClientNumbers(int *cnum)
{
    pthread_mutex_lock(&lock);
    *cnum = cardnum;
    pthread_mutex_unlock(&lock);
    return 0;
}

int Server_Get_RxTotoalBytes(int *totalbytesnum, int clrflag)
{
    pthread_mutex_lock(&lock);
    *totalbytesnum = (int)rxbytes;
    if (clrflag)
        rxbytes = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Sends a command line to card mci; the caller holds the lock. */
static int send_command(int mci, const char *text)
{
    if (mci < 0 || mci >= cardnum)
        return -1;
    size_t len = strlen(text);
    return send(cards[mci].fd, text, len, MSG_NOSIGNAL) == (ssize_t)len ? 0 : -1;
}

int VK70xNMC_Initialize(int mci, double refvol, int bitmode, int sr, int volrg15, int volrg26, int volrg37, int volrg48)
{
    char text[64];
    snprintf(text, sizeof text, "INIT %d %d\n", sr, bitmode);
    pthread_mutex_lock(&lock);
    int ret = send_command(mci, text);
    if (ret == 0)
    {
        cards[mci].refvol = refvol;
        cards[mci].bitmode = bitmode;
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

int VK70xNMC_StartSampling(int mci)
{
    pthread_mutex_lock(&lock);
    int ret = send_command(mci, "START\n");
    pthread_mutex_unlock(&lock);
    return ret;
}

int VK70xNMC_StopSampling(int mci)
{
    pthread_mutex_lock(&lock);
    int ret = send_command(mci, "STOP\n");
    pthread_mutex_unlock(&lock);
    return ret;
}

/* Hands out up to rsamplenum samples of card mci, four values a sample, and returns how many. */
int VK70xNMC_GetFourChannel(int mci, double *adcbuffer, int rsamplenum)
{
    pthread_mutex_lock(&lock);
    if (mci < 0 || mci >= cardnum)
    {
        pthread_mutex_unlock(&lock);
        return -1;
    }
    Card *card = &cards[mci];
    int n = rsamplenum < card->count ? rsamplenum : card->count;
    for (int i = 0; i < n; i++)
    {
        memcpy(adcbuffer + 4 * i, card->queue[card->head], sizeof card->queue[0]);
        card->head = (card->head + 1) % QUEUE_SAMPLES;
    }
    card->count -= n;
    pthread_mutex_unlock(&lock);
    return n;
}
