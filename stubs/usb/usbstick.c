/*
 * Stand-in for a USB memory stick. Mono never reports DriveType.Removable on Linux: it maps the
 * statfs f_type of a mount to a drive type through a fixed table inside the runtime, and that
 * table has no removable entry. Preloaded into mono (LD_PRELOAD), this library
 *   - at load, changes the table's msdos entry (f_type 0x4d44) from fixed to removable, and
 *   - wraps statfs() so that the mount points listed in ATOM_USB_STICKS (colon-separated)
 *     report f_type 0x4d44.
 * usb.sh bind-mounts a folder at each of those mount points inside a private mount namespace,
 * so the program's unchanged DriveInfo code lists them as removable, ready drives.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <link.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/statfs.h>
#include <unistd.h>

#define MSDOS_MAGIC 0x4d44
#define DRIVE_REMOVABLE 2
#define DRIVE_FIXED 3

struct drive_type_entry { uint32_t drive_type; uint32_t fstypeid; const char *fstype; };

static int patch_table(struct dl_phdr_info *info, size_t size, void *data)
{
    long page = sysconf(_SC_PAGESIZE);
    (void)size; (void)data;
    for (int i = 0; i < info->dlpi_phnum; i++) {
        const ElfW(Phdr) *ph = &info->dlpi_phdr[i];
        if (ph->p_type != PT_LOAD || !(ph->p_flags & PF_W))
            continue;
        uintptr_t start = (info->dlpi_addr + ph->p_vaddr + 7) & ~(uintptr_t)7;
        uintptr_t end = info->dlpi_addr + ph->p_vaddr + ph->p_memsz - sizeof(struct drive_type_entry);
        for (uintptr_t p = start; p <= end; p += 8) {
            struct drive_type_entry *e = (struct drive_type_entry *)p;
            if (e->fstypeid == MSDOS_MAGIC && e->drive_type == DRIVE_FIXED &&
                e->fstype != NULL && (uintptr_t)e->fstype > 4096 && strcmp(e->fstype, "msdos") == 0) {
                uintptr_t base = p & ~(uintptr_t)(page - 1);
                mprotect((void *)base, page * 2, PROT_READ | PROT_WRITE);
                e->drive_type = DRIVE_REMOVABLE;
                return 1;
            }
        }
    }
    return 0;
}

__attribute__((constructor)) static void usbstick_init(void)
{
    dl_iterate_phdr(patch_table, NULL);
}

static int is_stick(const char *path)
{
    const char *list = getenv("ATOM_USB_STICKS");
    size_t len = strlen(path);
    while (len > 1 && path[len - 1] == '/')
        len--;
    while (list != NULL && *list != '\0') {
        const char *colon = strchr(list, ':');
        size_t n = colon ? (size_t)(colon - list) : strlen(list);
        if (n == len && strncmp(list, path, n) == 0)
            return 1;
        list = colon ? colon + 1 : NULL;
    }
    return 0;
}

int statfs(const char *path, struct statfs *buf)
{
    int (*real)(const char *, struct statfs *) = dlsym(RTLD_NEXT, "statfs");
    int rc = real(path, buf);
    if (rc == 0 && is_stick(path))
        buf->f_type = MSDOS_MAGIC;
    return rc;
}

int statfs64(const char *path, struct statfs64 *buf)
{
    int (*real)(const char *, struct statfs64 *) = dlsym(RTLD_NEXT, "statfs64");
    int rc = real(path, buf);
    if (rc == 0 && is_stick(path))
        buf->f_type = MSDOS_MAGIC;
    return rc;
}
