/* Stand-in for Crack.dll (the port I/O, PCI, physical memory and MSR driver) and Cpuinf32.dll
 * (CPUID and clock): one simulated Pentium M (Dothan) notebook with an Intel SMBus controller,
 * a temperature sensor at SMBus address 0x4C and an ATI Mobility Radeon with its video BIOS.
 * CPU and board temperature come from ZALNENO_HARDWARE (cpu_temp, board_temp); sensor_silent=1
 * makes the sensor stop answering. */
#include <stdint.h>
#include "hardware_state.h"

#define SMBUS_BASE 0x1100
#define ATI_REGISTERS 0xD0100000u
#define BIOS_BASE 0xC0000u
#define CLOCK_INFO 0x200

/* MSR 0x198: the current and the limit VID/multiplier pairs */
static uint8_t current_vid = 40, current_multiplier = 20;
static const uint8_t max_vid = 40, max_multiplier = 20, min_vid = 18, min_multiplier = 6;

static uint8_t smbus_ports[8];
static uint8_t sensor_registers[256];
static uint8_t pll_index;
static uint32_t pll_registers[64];
static uint8_t bios[0x400];
static uint32_t bridge_register60 = 0x00080000;
static int initialized;

static void put_word(uint8_t *at, uint16_t value)
{
	at[0] = (uint8_t)value;
	at[1] = (uint8_t)(value >> 8);
}

static void initialize(void)
{
	if (initialized)
		return;
	initialized = 1;
	put_word(bios, 0xAA55);
	memcpy(bios + 0x31, "761295520", 9);
	put_word(bios + 0x48, 0x100);              /* table */
	put_word(bios + 0x100 + 0x30, CLOCK_INFO); /* clock information */
	put_word(bios + CLOCK_INFO + 8, 33750);    /* default engine clock, 10 kHz units */
	put_word(bios + CLOCK_INFO + 10, 22500);   /* default memory clock */
	put_word(bios + CLOCK_INFO + 14, 2700);    /* reference clock 27 MHz */
	put_word(bios + CLOCK_INFO + 16, 40000);   /* PLL limit */
	/* reference divider 12, engine feedback 150, memory feedback 50: the BIOS defaults */
	pll_registers[10] = 12 | (150 << 8) | (50 << 16);
	pll_registers[13] = 1; /* memory post divider 1 */
	pll_registers[18] = 2; /* engine post divider 2 */
	sensor_registers[0xFE] = 0x4D;
}

int CrackLoad(void) { initialize(); return 0; }

unsigned short wincpuidext(void) { return 0x06D6; } /* family 6, model 13, stepping 6 */

typedef struct { uint32_t eax, ebx, ecx, edx; } cpu_speed;

cpu_speed cpuspeed(short clocks)
{
	cpu_speed speed = { 0, 0, 0, current_multiplier * 100u };
	(void)clocks;
	return speed;
}

short CrackGetMSR(short index, uint32_t *values, short length)
{
	if ((unsigned short)index != 0x198 || length < 2)
		return 1;
	values[0] = current_vid | (uint32_t)current_multiplier << 8;
	values[1] = max_vid | (uint32_t)max_multiplier << 8 | (uint32_t)min_vid << 16 | (uint32_t)min_multiplier << 24;
	return 0;
}

short CrackSetMSR(short index, uint32_t *values)
{
	if ((unsigned short)index != 0x199)
		return 1;
	current_vid = (uint8_t)values[0];
	current_multiplier = (uint8_t)(values[0] >> 8);
	return 0;
}

/* PCI configuration space, register = dword index */
uint32_t CrackReadPCI(uint32_t bus, uint32_t device, uint32_t function, uint32_t reg)
{
	initialize();
	if (bus == 0 && device == 31 && function == 0)
		return reg == 0 ? 0x24CC8086 : reg == 60 ? bridge_register60 : 0;
	if (bus == 0 && device == 31 && function == 3)
		return reg == 0 ? 0x24C38086 : reg == 8 ? SMBUS_BASE | 1 : 0;
	if (bus == 1 && device == 0 && function == 0)
		return reg == 0 ? 0x4E501002 : reg == 6 ? ATI_REGISTERS : 0;
	return 0xFFFFFFFF;
}

uint32_t CrackWritePCI(uint32_t bus, uint32_t device, uint32_t function, uint32_t reg, uint32_t value)
{
	if (bus == 0 && device == 31 && function == 0 && reg == 60)
		bridge_register60 = value;
	return value;
}

/* SMBus host controller: a byte-data transfer starts with control 0x48 */
static void smbus_transfer(void)
{
	uint8_t address = smbus_ports[4] >> 1, reg = smbus_ports[3];
	if (address != 0x4C || hardware_value("sensor_silent", 0)) {
		smbus_ports[0] = 0x04; /* device error: no acknowledge */
		return;
	}
	if (smbus_ports[4] & 1) {
		if (reg == 0)
			sensor_registers[0] = (uint8_t)hardware_value("board_temp", 40);
		else if (reg == 1)
			sensor_registers[1] = (uint8_t)hardware_value("cpu_temp", 50);
		smbus_ports[5] = sensor_registers[reg];
	} else {
		sensor_registers[reg] = smbus_ports[5];
	}
	smbus_ports[0] = 0x02; /* done */
}

uint8_t CrackReadIoByte(uint16_t port)
{
	if (port >= SMBUS_BASE && port < SMBUS_BASE + 8)
		return smbus_ports[port - SMBUS_BASE];
	return 0xFF;
}

void CrackWriteIoByte(uint16_t port, uint8_t value)
{
	if (port < SMBUS_BASE || port >= SMBUS_BASE + 8)
		return;
	if (port == SMBUS_BASE) {
		smbus_ports[0] &= (uint8_t)~value; /* write one to clear */
		return;
	}
	smbus_ports[port - SMBUS_BASE] = value;
	if (port == SMBUS_BASE + 2 && value == 0x48)
		smbus_transfer();
}

void CrackWriteIoWord(uint16_t port, uint16_t value)
{
	CrackWriteIoByte(port, (uint8_t)value);
}

/* Physical memory: the video BIOS and the graphics PLL registers (index at +8, data at +12) */
uint8_t CrackReadPhysicalMemoryByte(uint32_t address)
{
	initialize();
	if (address >= BIOS_BASE && address < BIOS_BASE + sizeof bios)
		return bios[address - BIOS_BASE];
	return 0xFF;
}

uint16_t CrackReadPhysicalMemoryWord(uint32_t address)
{
	return CrackReadPhysicalMemoryByte(address) | CrackReadPhysicalMemoryByte(address + 1) << 8;
}

uint32_t CrackReadPhysicalMemoryDword(uint32_t address)
{
	if (address == ATI_REGISTERS + 12)
		return pll_registers[pll_index & 0x3F];
	return (uint32_t)CrackReadPhysicalMemoryWord(address) | (uint32_t)CrackReadPhysicalMemoryWord(address + 2) << 16;
}

void CrackWritePhysicalMemoryByte(uint32_t address, uint8_t value)
{
	if (address == ATI_REGISTERS + 8)
		pll_index = value;
}

void CrackWritePhysicalMemoryDword(uint32_t address, uint32_t value)
{
	if (address == ATI_REGISTERS + 12 && (pll_index & 0x80))
		pll_registers[pll_index & 0x3F] = value;
}
