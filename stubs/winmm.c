/*
 * Stand-in for the Windows MCI and path API that clsMCI (src/ViewMBook_Src/MCI.cs) calls:
 * winmm.dll's mciSendString and mciGetErrorString, kernel32.dll's GetShortPathName.
 * Built into libwinmm.so and libkernel32.so, found by Mono through LD_LIBRARY_PATH.
 * There is no sound device here: "play" writes one line "MCI play <path>" to stderr.
 * As on Windows, "play", "stop" and "close" of an alias that is not open answer MCIERR_INVALID_DEVICE_NAME.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_FILE_NOT_FOUND 275
#define MAX_DEVICES 16

/* the open devices: alias and file */
static struct
{
	int open;
	char alias[256];
	char path[1024];
} devices[MAX_DEVICES];

static int find_device(const char *alias)
{
	int i;
	for (i = 0; i < MAX_DEVICES; i++)
		if (devices[i].open && strcmp(devices[i].alias, alias) == 0) return i;
	return -1;
}

/* "open \"<path>\" alias <name>" */
static int open_device(const char *args)
{
	const char *end;
	char path[1024];
	size_t length;
	int i;
	if (*args != '"' || (end = strchr(args + 1, '"')) == NULL || strncmp(end, "\" alias ", 8) != 0)
		return MCIERR_UNRECOGNIZED_COMMAND;
	length = (size_t)(end - args - 1);
	if (length >= sizeof(path)) return MCIERR_FILE_NOT_FOUND;
	memcpy(path, args + 1, length);
	path[length] = '\0';
	if (access(path, F_OK) != 0) return MCIERR_FILE_NOT_FOUND;
	if ((i = find_device(end + 8)) < 0)
		for (i = 0; i < MAX_DEVICES && devices[i].open; i++);
	if (i == MAX_DEVICES) return MCIERR_UNRECOGNIZED_COMMAND;
	devices[i].open = 1;
	snprintf(devices[i].alias, sizeof(devices[i].alias), "%s", end + 8);
	snprintf(devices[i].path, sizeof(devices[i].path), "%s", path);
	return 0;
}

int mciSendString(const char *command, char *ret, int retLength, void *hwnd)
{
	int i;
	(void)hwnd;
	if (ret != NULL && retLength > 0) ret[0] = '\0';
	if (strncmp(command, "open ", 5) == 0) return open_device(command + 5);
	if (strncmp(command, "play ", 5) == 0)
	{
		if ((i = find_device(command + 5)) < 0) return MCIERR_INVALID_DEVICE_NAME;
		fprintf(stderr, "MCI play %s\n", devices[i].path);
		return 0;
	}
	if (strncmp(command, "stop ", 5) == 0) return find_device(command + 5) < 0 ? MCIERR_INVALID_DEVICE_NAME : 0;
	if (strncmp(command, "close ", 6) == 0)
	{
		if ((i = find_device(command + 6)) < 0) return MCIERR_INVALID_DEVICE_NAME;
		devices[i].open = 0;
		return 0;
	}
	return MCIERR_UNRECOGNIZED_COMMAND;
}

int mciGetErrorString(int error, char *text, int length)
{
	const char *message;
	switch (error)
	{
	case MCIERR_UNRECOGNIZED_COMMAND: message = "The specified command was not recognized."; break;
	case MCIERR_INVALID_DEVICE_NAME: message = "The specified device is not open or is not recognized by MCI."; break;
	case MCIERR_FILE_NOT_FOUND: message = "The specified file cannot be found."; break;
	default: message = NULL; break;
	}
	if (text != NULL && length > 0) snprintf(text, (size_t)length, "%s", message != NULL ? message : "");
	return message != NULL;
}

int GetShortPathName(const char *longPath, char *shortPath, unsigned length)
{
	size_t needed = strlen(longPath);
	if (access(longPath, F_OK) != 0) return 0;
	if (needed + 1 > length) return (int)(needed + 1);
	memcpy(shortPath, longPath, needed + 1);
	return (int)needed;
}
