/* Stand-in for inpout32.dll, the Windows library that reads and writes I/O ports (used by
   019's ParallelPortIO). There is no port hardware here: each port address keeps the last
   value written to it in memory, and a read returns that value (0 before any write). */
#include <stdint.h>

static uint16_t registers[65536];

uint16_t Inp32(uint16_t portAddress)
{
    return registers[portAddress];
}

void Out32(uint16_t portAddress, uint16_t value)
{
    registers[portAddress] = value;
}
