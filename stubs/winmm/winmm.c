/* Stand-in for the Windows system library winmm.dll (not the real one): only the three calls that
   Concept.Utils' Timer makes. Built into libwinmm.so beside each program and test that runs it,
   where Mono finds it for "winmm.dll". */
#include <stdint.h>
#include <time.h>

/* Milliseconds of a monotonic clock, wrapping like the Windows counter. */
uint32_t timeGetTime(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((uint64_t)now.tv_sec * 1000u + (uint64_t)now.tv_nsec / 1000000u);
}

/* The clock already has millisecond resolution: the period calls succeed (TIMERR_NOERROR). */
uint32_t timeBeginPeriod(uint32_t period)
{
    (void)period;
    return 0;
}

uint32_t timeEndPeriod(uint32_t period)
{
    (void)period;
    return 0;
}
