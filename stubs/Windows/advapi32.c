/* Stand-in for the Windows service manager calls of advapi32 on Linux, built as libadvapi32.so
   into the app folder. Services are records in the folder named by GALVALOR_SERVICES_DIR:
   NAME.service holds the display name and the exe path, one a line. Starting a service runs its
   exe under mono-service with the lock file NAME.lock, which holds the pid; the service is RUNNING
   while that pid lives, and stopping it sends SIGTERM. */
#include <fcntl.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define SERVICE_WIN32_OWN_PROCESS 0x10
#define SERVICE_CONTROL_STOP 1

typedef struct { unsigned type, state, accepted, exitcode, specificexitcode, checkpoint, waithint; } service_status;
typedef struct { char name[256]; } service;

static char manager;

/* The record's file name is the service name with its spaces made underscores, since the
   mono-service script splits its arguments at spaces. */
static void record(char *path, const char *name, const char *ext)
{
    char *c = path + snprintf(path, PATH_MAX, "%s/", getenv("GALVALOR_SERVICES_DIR"));
    snprintf(c, PATH_MAX - (c - path), "%s.%s", name, ext);
    for (; *c; c++) if (*c == ' ') *c = '_';
}

/* Reads the display name (line 0) or the exe path (line 1) of a service record. */
static int read_record(const char *name, int line, char *out, size_t size)
{
    char path[PATH_MAX];
    FILE *f;
    int ok = 1;
    record(path, name, "service");
    if (!(f = fopen(path, "r"))) return 0;
    for (int i = 0; i <= line && ok; i++) ok = fgets(out, (int)size, f) != NULL;
    fclose(f);
    if (ok) out[strcspn(out, "\n")] = '\0';
    return ok;
}

/* The pid in the lock file, or 0 when it is gone or has ended. */
static pid_t running_pid(const service *s)
{
    char path[PATH_MAX];
    char state = 0;
    long pid = 0;
    FILE *f;
    record(path, s->name, "lock");
    if (!(f = fopen(path, "r"))) return 0;
    if (fscanf(f, "%ld", &pid) != 1) pid = 0;
    fclose(f);
    if (pid <= 0) return 0;
    snprintf(path, sizeof path, "/proc/%ld/stat", pid);
    if (!(f = fopen(path, "r"))) return 0;
    if (fscanf(f, "%*d (%*[^)]) %c", &state) != 1) state = 0;
    fclose(f);
    return state && state != 'Z' ? (pid_t)pid : 0;
}

/* Waits up to ten seconds for the service to reach the running state, or to leave it. */
static int wait_until(const service *s, int running)
{
    for (int i = 0; i < 100; i++)
    {
        if ((running_pid(s) != 0) == running) return 1;
        usleep(100000);
    }
    return 0;
}

static service *open_handle(const char *name)
{
    service *s = calloc(1, sizeof *s);
    strncpy(s->name, name, sizeof s->name - 1);
    return s;
}

void *OpenSCManager(const char *machine, const char *database, unsigned access)
{
    (void)machine; (void)database; (void)access;
    return getenv("GALVALOR_SERVICES_DIR") ? &manager : NULL;
}

void *OpenService(void *scm, const char *name, unsigned access)
{
    char display[256];
    (void)scm; (void)access;
    return read_record(name, 0, display, sizeof display) ? open_handle(name) : NULL;
}

void *CreateService(void *scm, const char *name, const char *display, unsigned rights, unsigned type,
                    unsigned start, unsigned error, const char *exe, const char *group, void *tag,
                    const char *dependencies, const char *user, const char *password)
{
    char path[PATH_MAX];
    FILE *f;
    (void)scm; (void)rights; (void)type; (void)start; (void)error; (void)group; (void)tag;
    (void)dependencies; (void)user; (void)password;
    record(path, name, "service");
    if (access(path, F_OK) == 0 || !(f = fopen(path, "w"))) return NULL;
    fprintf(f, "%s\n%s\n", display, exe);
    fclose(f);
    return open_handle(name);
}

int StartService(service *s, unsigned argc, const char **argv)
{
    char exe[PATH_MAX], dir[PATH_MAX], lock[PATH_MAX], lockarg[PATH_MAX + 3], dirarg[PATH_MAX + 3];
    pid_t pid;
    (void)argc; (void)argv;
    if (running_pid(s) || !read_record(s->name, 1, exe, sizeof exe)) return 0;
    strcpy(dir, exe);
    *strrchr(dir, '/') = '\0';
    record(lock, s->name, "lock");
    unlink(lock);
    snprintf(lockarg, sizeof lockarg, "-l:%s", lock);
    snprintf(dirarg, sizeof dirarg, "-d:%s", dir);
    if ((pid = fork()) == 0)
    {
        /* The daemon keeps none of the caller's files open, so it holds no pipe of the caller. */
        int null = open("/dev/null", O_RDWR);
        for (int fd = 0; fd < 3; fd++) dup2(null, fd);
        for (int fd = 3; fd < 1024; fd++) close(fd);
        execlp("mono-service", "mono-service", lockarg, dirarg, exe, (char *)NULL);
        _exit(127);
    }
    if (pid < 0) return 0;
    waitpid(pid, NULL, 0);
    return wait_until(s, 1);
}

int QueryServiceStatus(service *s, service_status *status)
{
    memset(status, 0, sizeof *status);
    status->type = SERVICE_WIN32_OWN_PROCESS;
    status->state = running_pid(s) ? SERVICE_RUNNING : SERVICE_STOPPED;
    return 1;
}

int ControlService(service *s, unsigned control, service_status *status)
{
    pid_t pid = running_pid(s);
    if (control != SERVICE_CONTROL_STOP || !pid) return 0;
    kill(pid, SIGTERM);
    wait_until(s, 0);
    return QueryServiceStatus(s, status);
}

int DeleteService(service *s)
{
    char path[PATH_MAX];
    record(path, s->name, "service");
    return unlink(path) == 0;
}

int GetServiceDisplayName(void *scm, const char *name, char *display, unsigned *size)
{
    (void)scm;
    return read_record(name, 0, display, *size);
}

int CloseServiceHandle(void *handle)
{
    if (handle != &manager) free(handle);
    return 1;
}
