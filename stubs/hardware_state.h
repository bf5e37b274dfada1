/* Stand-in helper shared by the native stand-ins in stubs/: what a person changes on real
 * hardware (temperatures, AC line, idle time, power scheme, drive temperature and SMART status)
 * is read from the key=value file named by ZALNENO_HARDWARE, again on each read. */
#ifndef HARDWARE_STATE_H
#define HARDWARE_STATE_H
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static long hardware_value(const char *key, long fallback)
{
	const char *path = getenv("ZALNENO_HARDWARE");
	char line[256];
	long value = fallback;
	size_t length = strlen(key);
	FILE *file;
	if (path == NULL || (file = fopen(path, "r")) == NULL)
		return fallback;
	while (fgets(line, sizeof line, file) != NULL) {
		if (strncmp(line, key, length) == 0 && line[length] == '=')
			value = strtol(line + length + 1, NULL, 0);
	}
	fclose(file);
	return value;
}
#endif
