/*
 * Stand-in for one networked 4-channel DAQ card. It connects to the card server of
 * stubs/VK70xNMC_DAQ2.c (host and port on the command line, 127.0.0.1 and Form1's port
 * by default), retrying until the server listens, and obeys its commands in the wire
 * format written there: after START it sends a sine wave on each channel at the sample
 * rate and bit width of the last INIT, until STOP. It ends when the server hangs up.
 */
#include <arpa/inet.h>
#include <math.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

int main(int argc, char **argv)
{
    const char *host = argc > 1 ? argv[1] : "127.0.0.1";
    int port = argc > 2 ? atoi(argv[2]) : 8234;
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(port) };
    if (inet_pton(AF_INET, host, &addr.sin_addr) != 1)
    {
        fprintf(stderr, "daqcard: bad host %s\n", host);
        return 1;
    }
    int fd;
    for (;;)
    {
        fd = socket(AF_INET, SOCK_STREAM, 0);
        if (connect(fd, (struct sockaddr *)&addr, sizeof addr) == 0)
            break;
        close(fd);
        usleep(200000);
    }

    int sr = 1000, bitmode = 24, sampling = 0;
    long long sent = 0;
    double started = 0;
    char line[256];
    size_t linelen = 0;
    for (;;)
    {
        struct pollfd pfd = { .fd = fd, .events = POLLIN };
        if (poll(&pfd, 1, sampling ? 5 : -1) > 0)
        {
            char c;
            if (recv(fd, &c, 1, 0) <= 0)
                return 0;
            if (c != '\n')
            {
                if (linelen < sizeof line - 1)
                    line[linelen++] = c;
                continue;
            }
            line[linelen] = 0;
            linelen = 0;
            if (sscanf(line, "INIT %d %d", &sr, &bitmode) == 2)
                continue;
            if (strcmp(line, "START") == 0)
            {
                sampling = 1;
                sent = 0;
                started = now();
            }
            else if (strcmp(line, "STOP") == 0)
                sampling = 0;
        }
        if (!sampling)
            continue;
        /* Sends every sample that is due by now at the sample rate. */
        double amplitude = (double)((1LL << (bitmode - 1)) - 1) / 2;
        long long due = (long long)((now() - started) * sr);
        for (; sent < due; sent++)
        {
            unsigned char frame[16];
            for (int ch = 0; ch < 4; ch++)
            {
                unsigned int code = (unsigned int)(int)lround(amplitude * sin(2 * M_PI * (ch + 1) * sent / sr));
                for (int b = 0; b < 4; b++)
                    frame[4 * ch + b] = (unsigned char)(code >> (8 * b));
            }
            if (send(fd, frame, sizeof frame, MSG_NOSIGNAL) != sizeof frame)
                return 0;
        }
    }
}
