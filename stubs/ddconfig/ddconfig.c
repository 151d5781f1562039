/* Stand-in for ddconfig.dll, the Duerr Dental configuration library that tells where VistaEasy
   and its job folder are. Code 16 (VistaEasy) answers the folder holding this library, where the
   VistaScanConfig.exe stand-in sits beside the agent; code 8 (jobs) answers <temp>/VistaScanJobs,
   created if missing. Other codes fail with 1. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define DUERR_CODE_JOB_PATH 8
#define DUERR_CODE_VISTAEASY 16
#define PATH_CAPACITY 1024

int DDCGetDir(int selectcode, char *path, void *methodhint)
{
    char buffer[PATH_CAPACITY];
    (void)methodhint;

    if (selectcode == DUERR_CODE_VISTAEASY) {
        Dl_info info;
        if (!dladdr((void *)DDCGetDir, &info) || info.dli_fname == NULL)
            return 1;
        strncpy(buffer, info.dli_fname, PATH_CAPACITY - 1);
        buffer[PATH_CAPACITY - 1] = '\0';
        snprintf(path, PATH_CAPACITY, "%s", dirname(buffer));
        return 0;
    }

    if (selectcode == DUERR_CODE_JOB_PATH) {
        const char *temp = getenv("TMPDIR");
        snprintf(path, PATH_CAPACITY, "%s/VistaScanJobs", temp != NULL && *temp ? temp : "/tmp");
        mkdir(path, 0777);
        return 0;
    }

    return 1;
}
