/* Stand-in for powrprof.dll: four power schemes, each with a processor power policy, kept in
 * memory. The active scheme is the last one set, or power_scheme from ZALNENO_HARDWARE. */
#include <stdint.h>
#include "hardware_state.h"

#define SCHEME_COUNT 4
#define POLICY_SIZE 156 /* PROCESSOR_POWER_POLICY as ProcessorPowerManager lays it out, packed */
#define AC_LEVEL 8      /* Flags, then AC info: Reserved, Level */
#define DC_LEVEL 84     /* Flags, AC info (76 bytes), then DC info: Reserved, Level */

static uint8_t policies[SCHEME_COUNT][POLICY_SIZE];
static uint32_t active_scheme;
static int initialized;

static void initialize(void)
{
	/* AC and DC throttle levels: 0 none, 1 constant, 2 degrade, 3 adaptive */
	static const uint8_t levels[SCHEME_COUNT][2] = { { 0, 3 }, { 3, 3 }, { 0, 1 }, { 2, 2 } };
	int i;
	if (initialized)
		return;
	initialized = 1;
	for (i = 0; i < SCHEME_COUNT; i++) {
		policies[i][AC_LEVEL] = levels[i][0];
		policies[i][DC_LEVEL] = levels[i][1];
	}
}

int GetActivePwrScheme(uint32_t *scheme)
{
	initialize();
	*scheme = (uint32_t)hardware_value("power_scheme", active_scheme);
	return *scheme < SCHEME_COUNT;
}

int ReadProcessorPwrScheme(uint32_t scheme, uint8_t *policy)
{
	initialize();
	if (scheme >= SCHEME_COUNT)
		return 0;
	memcpy(policy, policies[scheme], POLICY_SIZE);
	return 1;
}

int WriteProcessorPwrScheme(uint32_t scheme, const uint8_t *policy)
{
	initialize();
	if (scheme >= SCHEME_COUNT)
		return 0;
	memcpy(policies[scheme], policy, POLICY_SIZE);
	return 1;
}

int SetActivePwrScheme(uint32_t scheme, void *global_policy, void *power_policy)
{
	(void)global_policy;
	(void)power_policy;
	if (scheme >= SCHEME_COUNT)
		return 0;
	active_scheme = scheme;
	return 1;
}

int CanUserWritePwrScheme(void) { return 1; }
