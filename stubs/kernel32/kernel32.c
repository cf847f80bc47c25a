/*
 * Stand-in for the Windows kernel32 volume calls that Installer.exe declares.
 * Not Windows: it works on a machine folder ($STANDIN_MACHINE) laid out as WMI sees it,
 * <Class>/<instance>/<Property>, and keeps each volume's drive letter, label and folder
 * mount point in its Win32_Volume instance. Built into libkernel32.so and loaded with
 * LD_PRELOAD (see stubs/run). Strings are UTF-8, the ...W call UTF-16. A volume is named
 * by its DeviceID; "X:\" names the volume whose DriveLetter is X:.
 */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_MORE_FILES 18
#define ERROR_DIR_NOT_EMPTY 145
#define ERROR_MORE_DATA 234
#define MAX_VOLUMES 64
#define MAX_FINDS 16

static unsigned int last_error;
static int find_position[MAX_FINDS];
static int find_open[MAX_FINDS];

unsigned int GetLastError(void)
{
    return last_error;
}

static int fail(unsigned int error)
{
    last_error = error;
    return 0;
}

static void prop_path(char *path, const char *instance, const char *property)
{
    const char *machine = getenv("STANDIN_MACHINE");
    snprintf(path, 4096, "%s/Win32_Volume/%s/%s", machine ? machine : "machine", instance, property);
}

/* A volume property's text, or 0 when the volume has no such file */
static int read_prop(const char *instance, const char *property, char *value, size_t size)
{
    char path[4096];
    FILE *file;
    size_t length;

    prop_path(path, instance, property);
    if (!(file = fopen(path, "r")))
        return 0;
    length = fread(value, 1, size - 1, file);
    fclose(file);
    while (length > 0 && (value[length - 1] == '\n' || value[length - 1] == '\r'))
        length--;
    value[length] = 0;
    return 1;
}

/* Writes a volume property; a null value removes it */
static int write_prop(const char *instance, const char *property, const char *value)
{
    char path[4096];
    FILE *file;

    prop_path(path, instance, property);
    if (!value)
        return unlink(path) == 0;
    if (!(file = fopen(path, "w")))
        return 0;
    fputs(value, file);
    return fclose(file) == 0;
}

static int numeric_order(const void *a, const void *b)
{
    return atoi((const char *)a) - atoi((const char *)b);
}

/* The Win32_Volume instance names, in numeric order */
static int list_volumes(char names[MAX_VOLUMES][32])
{
    char path[4096];
    DIR *dir;
    struct dirent *entry;
    int count = 0;

    prop_path(path, "", "");
    if (!(dir = opendir(path)))
        return 0;
    while ((entry = readdir(dir)) && count < MAX_VOLUMES)
    {
        if (entry->d_name[0] != '.')
            snprintf(names[count++], 32, "%.31s", entry->d_name);
    }
    closedir(dir);
    qsort(names, count, 32, numeric_order);
    return count;
}

static int is_drive_root(const char *root)
{
    return isalpha((unsigned char)root[0]) && root[1] == ':' && (!root[2] || (root[2] == '\\' && !root[3]));
}

/* Finds the volume a root path names: "X:\" by its drive letter, else by DeviceID or folder mount point */
static int find_volume(const char *root, char *instance)
{
    char names[MAX_VOLUMES][32], value[4096];
    int count = list_volumes(names), i;

    for (i = 0; i < count; i++)
    {
        if (is_drive_root(root))
        {
            if (read_prop(names[i], "DriveLetter", value, sizeof(value)) && toupper((unsigned char)value[0]) == toupper((unsigned char)root[0]))
                break;
        }
        else if ((read_prop(names[i], "DeviceID", value, sizeof(value)) && strcmp(value, root) == 0) ||
                 (read_prop(names[i], "MountPoint", value, sizeof(value)) && strcmp(value, root) == 0))
            break;
    }
    if (i == count)
        return fail(ERROR_FILE_NOT_FOUND);
    strcpy(instance, names[i]);
    return 1;
}

/* Copies a volume's DeviceID into the caller's buffer and moves the find on */
static int next_volume(int slot, char *name, unsigned int length)
{
    char names[MAX_VOLUMES][32], value[4096] = "";
    int count = list_volumes(names);

    if (find_position[slot] >= count)
        return fail(ERROR_NO_MORE_FILES);
    read_prop(names[find_position[slot]++], "DeviceID", value, sizeof(value));
    if (strlen(value) >= length)
        return fail(ERROR_MORE_DATA);
    strcpy(name, value);
    return 1;
}

void *FindFirstVolume(char *name, unsigned int length)
{
    int slot;

    for (slot = 0; slot < MAX_FINDS && find_open[slot]; slot++)
        ;
    if (slot == MAX_FINDS)
        return (void *)(intptr_t)-1;
    find_position[slot] = 0;
    if (!next_volume(slot, name, length))
        return (void *)(intptr_t)-1;
    find_open[slot] = 1;
    return (void *)(intptr_t)(slot + 1);
}

int FindNextVolume(void *handle, char *name, unsigned int length)
{
    int slot = (int)(intptr_t)handle - 1;

    if (slot < 0 || slot >= MAX_FINDS || !find_open[slot])
        return fail(ERROR_INVALID_HANDLE);
    return next_volume(slot, name, length);
}

int FindVolumeClose(void *handle)
{
    int slot = (int)(intptr_t)handle - 1;

    if (slot < 0 || slot >= MAX_FINDS || !find_open[slot])
        return fail(ERROR_INVALID_HANDLE);
    find_open[slot] = 0;
    return 1;
}

/* Only the label and the file system name are kept: the other outputs are left as they are */
int GetVolumeInformation(const char *root, char *label, int label_size, void *serial, void *component_length,
                         void *flags, char *file_system, int file_system_size)
{
    char instance[32], value[4096];

    (void)serial, (void)component_length, (void)flags;
    if (!find_volume(root, instance))
        return 0;
    if (label)
    {
        if (!read_prop(instance, "Label", value, sizeof(value)))
            value[0] = 0;
        snprintf(label, label_size, "%s", value);
    }
    if (file_system)
    {
        if (!read_prop(instance, "FileSystem", value, sizeof(value)))
            value[0] = 0;
        snprintf(file_system, file_system_size, "%s", value);
    }
    return 1;
}

/* The volume's drive letter root and folder mount point, each null terminated, then one more null */
int GetVolumePathNamesForVolumeNameW(const uint16_t *volume, uint16_t *paths, unsigned int length, unsigned int *returned)
{
    char name[4096], instance[32], list[8192], value[4096];
    size_t used = 0, i;

    for (i = 0; volume[i] && i < sizeof(name) - 1; i++)
        name[i] = (char)volume[i];
    name[i] = 0;
    if (!find_volume(name, instance))
        return 0;
    if (read_prop(instance, "DriveLetter", value, sizeof(value)))
        used += snprintf(list + used, sizeof(list) - used, "%s\\", value) + 1;
    if (read_prop(instance, "MountPoint", value, sizeof(value)))
        used += snprintf(list + used, sizeof(list) - used, "%s", value) + 1;
    list[used++] = 0;
    *returned = (unsigned int)used;
    if (used > length)
        return fail(ERROR_MORE_DATA);
    for (i = 0; i < used; i++)
        paths[i] = (unsigned char)list[i];
    return 1;
}

unsigned int GetDriveType(const char *root)
{
    char instance[32], value[4096];

    if (!find_volume(root, instance) || !read_prop(instance, "DriveType", value, sizeof(value)))
        return 1;
    return (unsigned int)atoi(value);
}

int SetVolumeLabel(const char *root, const char *label)
{
    char instance[32];

    return find_volume(root, instance) && write_prop(instance, "Label", label);
}

int SetVolumeMountPoint(const char *mount_point, const char *volume)
{
    char instance[32], taken[32], letter[3] = "X:";

    if (!find_volume(volume, instance))
        return 0;
    if (find_volume(mount_point, taken))
        return fail(ERROR_DIR_NOT_EMPTY);
    if (!is_drive_root(mount_point))
        return write_prop(instance, "MountPoint", mount_point);
    letter[0] = (char)toupper((unsigned char)mount_point[0]);
    return write_prop(instance, "DriveLetter", letter);
}

int DeleteVolumeMountPoint(const char *mount_point)
{
    char instance[32];

    if (!find_volume(mount_point, instance))
        return 0;
    return write_prop(instance, is_drive_root(mount_point) ? "DriveLetter" : "MountPoint", NULL);
}

int GetLogicalDrives(void)
{
    char names[MAX_VOLUMES][32], value[4096];
    int count = list_volumes(names), drives = 0, i;

    for (i = 0; i < count; i++)
    {
        if (read_prop(names[i], "DriveLetter", value, sizeof(value)) && isalpha((unsigned char)value[0]))
            drives |= 1 << (toupper((unsigned char)value[0]) - 'A');
    }
    return drives;
}
