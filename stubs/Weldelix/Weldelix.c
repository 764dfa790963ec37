/*
 * Stand-in for the Weldelix application: a process whose executable is named Weldelix. The
 * monitor keeps running while such a process runs; this one only waits until it is stopped.
 */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
