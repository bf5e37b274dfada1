/* Stand-in for the user32, kernel32 and advapi32 functions that ZalneNo.exe calls. Window calls
 * succeed without effect; the last input time, AC line status and the drive's temperature and
 * SMART status come from ZALNENO_HARDWARE (idle_seconds, ac_line, drive_temp, power_on_hours,
 * smart_status, drive_refuses_acoustic). The shutdown request is written to stderr, refused until
 * the process enabled its shutdown privilege, and the machine is never shut down.
 * \\.\PhysicalDrive0 is a simulated ATA drive that answers IOCTL_ATA_PASS_THROUGH: IDENTIFY,
 * SMART, SET FEATURES and IDLE. */
#include <stdint.h>
#include <time.h>
#include "hardware_state.h"

int SetWindowPos(void *window, int after, int x, int y, int cx, int cy, int flags) { return 1; }
int ShowWindow(void *window, int command) { return 1; }
int DestroyIcon(void *icon) { return 1; }
int PostMessage(void *window, void *message, int wparam, int lparam) { return 1; }
int Beep(int frequency, int duration) { return 1; }
int SetProcessWorkingSetSize(void *process, int minimum, int maximum) { return 1; }
void *FindWindow(const char *class_name, const char *window_name) { return (void *)1; }

void *RegisterWindowMessage(const char *name)
{
	uintptr_t hash = 0xC000;
	while (*name)
		hash = (hash * 31 + (unsigned char)*name++) & 0x3FFF;
	return (void *)(0xC000 | hash);
}

/* LASTINPUTINFO: size, then the time of the last input on Mono's Environment.TickCount clock */
int GetLastInputInfo(uint32_t *info)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	info[1] = (uint32_t)(now.tv_sec * 1000 + now.tv_nsec / 1000000 - hardware_value("idle_seconds", 0) * 1000);
	return 1;
}

/* SYSTEM_POWER_STATUS */
int GetSystemPowerStatus(uint8_t *status)
{
	int on_mains = (int)hardware_value("ac_line", 1);
	memset(status, 0, 12);
	status[0] = (uint8_t)on_mains;
	status[1] = on_mains ? 8 : 1; /* charging / high */
	status[2] = 80;
	return 1;
}

/* The process token (advapi32): as on Windows NT, ExitWindowsEx shuts down only once the
 * process has enabled its shutdown privilege */
#define CURRENT_PROCESS ((void *)-1)
#define TOKEN_HANDLE ((void *)0x70C)
#define SHUTDOWN_PRIVILEGE 19
static int shutdown_privilege_enabled;

void *GetCurrentProcess(void) { return CURRENT_PROCESS; }

int OpenProcessToken(void *process, uint32_t access, void **token)
{
	if (process != CURRENT_PROCESS)
		return 0;
	*token = TOKEN_HANDLE;
	return 1;
}

int LookupPrivilegeValue(const char *system_name, const char *name, int64_t *luid)
{
	if (system_name != NULL || strcmp(name, "SeShutdownPrivilege") != 0)
		return 0;
	*luid = SHUTDOWN_PRIVILEGE;
	return 1;
}

/* TOKEN_PRIVILEGES: a count, then a LUID (two 32-bit words) and the attributes for each */
int AdjustTokenPrivileges(void *token, int disable_all, const uint32_t *state, uint32_t length, void *previous, uint32_t *return_length)
{
	uint32_t i;
	if (token != TOKEN_HANDLE)
		return 0;
	if (disable_all)
		shutdown_privilege_enabled = 0;
	else
		for (i = 0; i < state[0]; i++)
			if (state[1 + i * 3] == SHUTDOWN_PRIVILEGE && state[2 + i * 3] == 0)
				shutdown_privilege_enabled = (state[3 + i * 3] & 2) != 0; /* SE_PRIVILEGE_ENABLED */
	return 1;
}

int ExitWindowsEx(uint32_t flags, uint32_t reason)
{
	if (!shutdown_privilege_enabled) {
		fprintf(stderr, "ExitWindowsEx: refused, the shutdown privilege is not enabled (flags 0x%x)\n", flags);
		return 0;
	}
	fprintf(stderr, "ExitWindowsEx: shutdown requested (flags 0x%x, reason 0x%x)\n", flags, reason);
	return 1;
}

/* The simulated drive */
#define DRIVE_HANDLE ((void *)0x4D0)
static uint8_t smart_enabled = 1, apm_level = 0x80, acoustic_level = 0xFE, standby_timer;
static const uint8_t acoustic_default = 0x80;

void *CreateFile(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template_file)
{
	static const char drive[] = "\\\\.\\PhysicalDrive0";
	size_t i;
	for (i = 0; drive[i] != 0; i++)
		if (name[i] != (uint16_t)drive[i])
			return (void *)-1;
	return name[i] == 0 ? DRIVE_HANDLE : (void *)-1;
}

int CloseHandle(void *handle) { return handle == DRIVE_HANDLE; }

static void put_word(uint8_t *data, int word, uint16_t value)
{
	data[word * 2] = (uint8_t)value;
	data[word * 2 + 1] = (uint8_t)(value >> 8);
}

static void put_string(uint8_t *data, int first_word, int words, const char *text)
{
	int i, length = (int)strlen(text);
	for (i = 0; i < words * 2; i++)
		data[first_word * 2 + (i ^ 1)] = (uint8_t)(i < length ? text[i] : ' ');
}

static void identify(uint8_t *data)
{
	uint32_t sectors = 117210240; /* 60 GB */
	put_string(data, 10, 10, "SIM0123456789");
	put_string(data, 23, 4, "SIM1.00");
	put_string(data, 27, 20, "SIMULATED ATA DISK 60GB");
	put_word(data, 60, (uint16_t)sectors);
	put_word(data, 61, (uint16_t)(sectors >> 16));
	put_word(data, 82, 0x4009); /* SMART, power management */
	put_word(data, 83, 0x4208); /* APM, acoustic management */
	put_word(data, 85, 0x4008 | smart_enabled);
	put_word(data, 86, (apm_level ? 0x0008 : 0) | (acoustic_level ? 0x0200 : 0));
	put_word(data, 91, apm_level);
	put_word(data, 94, (uint16_t)(acoustic_default << 8 | acoustic_level));
	put_word(data, 129, standby_timer); /* vendor specific: the standby timer last set */
}

static void put_attribute(uint8_t *data, int slot, uint8_t id, uint8_t value, uint64_t raw)
{
	uint8_t *entry = data + 2 + slot * 12;
	int i;
	entry[0] = id;
	entry[1] = 0x03;
	entry[3] = value;
	entry[4] = value;
	for (i = 0; i < 6; i++)
		entry[5 + i] = (uint8_t)(raw >> (8 * i));
}

static void smart_data(uint8_t *data, int thresholds)
{
	static const uint8_t ids[] = { 1, 3, 4, 5, 9, 12, 194, 199 };
	static const uint8_t limits[] = { 50, 20, 0, 36, 0, 0, 0, 0 };
	int failing = hardware_value("smart_status", 0) != 0, i;
	for (i = 0; i < 8; i++) {
		if (thresholds) {
			data[2 + i * 12] = ids[i];
			data[2 + i * 12 + 1] = limits[i];
			continue;
		}
		switch (ids[i]) {
		case 5: put_attribute(data, i, 5, failing ? 30 : 100, failing ? 1500 : 0); break;
		case 9: put_attribute(data, i, 9, 95, (uint64_t)hardware_value("power_on_hours", 1234)); break;
		case 194: put_attribute(data, i, 194, 100, (uint64_t)hardware_value("drive_temp", 38)); break;
		default: put_attribute(data, i, ids[i], 100, 10 + i); break;
		}
	}
}

/* Runs one command; task holds features, count, LBA low, mid, high, device, command and gets the
 * returned registers. Returns the status register. */
static uint8_t ata_command(uint8_t *task, uint8_t *data)
{
	uint8_t features = task[0], count = task[1];
	switch (task[6]) {
	case 0xEC:
		identify(data);
		return 0x50;
	case 0xE3:
		standby_timer = count;
		return 0x50;
	case 0xEF:
		if (features == 0x05 && count != 0) { apm_level = count; return 0x50; }
		if (features == 0x85) { apm_level = 0; return 0x50; }
		if (features == 0x42 && count >= 0x80 && count <= 0xFE && !hardware_value("drive_refuses_acoustic", 0)) {
			acoustic_level = count;
			return 0x50;
		}
		if (features == 0xC2) { acoustic_level = 0; return 0x50; }
		task[0] = 0x04; /* aborted */
		return 0x51;
	case 0xB0:
		if (task[3] != 0x4F || task[4] != 0xC2)
			break;
		if (features == 0xD8) { smart_enabled = 1; return 0x50; }
		if (!smart_enabled)
			break;
		if (features == 0xD0 || features == 0xD1) { smart_data(data, features == 0xD1); return 0x50; }
		if (features == 0xDA) {
			if (hardware_value("smart_status", 0) != 0) { task[3] = 0xF4; task[4] = 0x2C; }
			return 0x50;
		}
		break;
	}
	task[0] = 0x04;
	return 0x51;
}

int DeviceIoControl(void *device, uint32_t code, uint8_t *in, int in_size, uint8_t *out, int out_size, int *returned, void *overlapped)
{
	/* ATA_PASS_THROUGH_EX: the data buffer offset is pointer-sized and aligned */
	const size_t offset_field = sizeof(void *) == 8 ? 24 : 20, header = offset_field + sizeof(void *) + 16;
	uint8_t *task;
	uint32_t length;
	if (device != DRIVE_HANDLE || code != 0x4D02C || in_size < (int)header || out_size < in_size)
		return 0;
	if (out != in)
		memcpy(out, in, (size_t)in_size);
	task = out + header - 8;
	memcpy(&length, out + 8, 4);
	if (length > 0 && header + length > (size_t)out_size)
		return 0;
	if (length > 0)
		memset(out + header, 0, length);
	task[6] = ata_command(task, out + header);
	*returned = out_size;
	return 1;
}
