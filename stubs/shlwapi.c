/*
 * Stand-in for shlwapi.dll's IsOS (ordinal 437) on a machine that is not Windows. It answers as
 * a Windows workstation does: not a server (OS_ANYSERVER and the other server ids are FALSE).
 */
#include <stdint.h>

#define OS_WINDOWS 0
#define OS_NT 1
#define OS_ANYSERVER 29

int32_t IsOS(uint32_t os)
{
    return os == OS_WINDOWS || os == OS_NT;
}
