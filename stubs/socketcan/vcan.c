// Stand-in for the kernel's SocketCAN raw sockets, for hosts that have none. Loaded with
// LD_PRELOAD (see run): socket(AF_CAN, SOCK_RAW, CAN_RAW) gives a Unix datagram socket instead,
// and bind() to a sockaddr_can binds it to the abstract address
// "socketcan/<interface name>/<pid>.<fd>", where cansend delivers 16-byte struct can_frame
// datagrams. Every other call goes to libc unchanged.
#define _GNU_SOURCE
#include <dlfcn.h>
#include <net/if.h>
#include <stddef.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>

#ifndef AF_CAN
#define AF_CAN 29
#endif
#define CAN_RAW 1
#define IFINDEX_OFFSET 4

int socket(int domain, int type, int protocol)
{
    static int (*real_socket)(int, int, int);
    if (!real_socket)
        real_socket = (int (*)(int, int, int))dlsym(RTLD_NEXT, "socket");

    int flags = type & (SOCK_NONBLOCK | SOCK_CLOEXEC);
    if (domain == AF_CAN && (type & ~flags) == SOCK_RAW && protocol == CAN_RAW)
        return real_socket(AF_UNIX, SOCK_DGRAM | flags, 0);
    return real_socket(domain, type, protocol);
}

int bind(int fd, const struct sockaddr *addr, socklen_t len)
{
    static int (*real_bind)(int, const struct sockaddr *, socklen_t);
    if (!real_bind)
        real_bind = (int (*)(int, const struct sockaddr *, socklen_t))dlsym(RTLD_NEXT, "bind");

    if (addr == NULL || len < IFINDEX_OFFSET + sizeof(int) || addr->sa_family != AF_CAN)
        return real_bind(fd, addr, len);

    int ifindex;
    char ifname[IF_NAMESIZE];
    memcpy(&ifindex, (const char *)addr + IFINDEX_OFFSET, sizeof ifindex);
    if (if_indextoname((unsigned)ifindex, ifname) == NULL)
        return -1;

    // An abstract address starts with a NUL byte and has no file behind it.
    struct sockaddr_un un = { .sun_family = AF_UNIX };
    int n = snprintf(un.sun_path + 1, sizeof un.sun_path - 1, "socketcan/%s/%d.%d", ifname, (int)getpid(), fd);
    return real_bind(fd, (struct sockaddr *)&un, (socklen_t)(offsetof(struct sockaddr_un, sun_path) + 1 + n));
}
