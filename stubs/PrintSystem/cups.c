/*
 * Plain stand-in for the print system's printer list, in the shape Mono's System.Drawing.Printing asks for it: Mono
 * lists printers through CUPS (libcups.so.2), and real CUPS queue names cannot hold the spaces the Windows printer
 * names have. Built by PrintSystem.csproj into libcups.so.2 and put first on LD_LIBRARY_PATH by the start commands.
 *
 * The installed printers are the lines of the file <print system>/printers ($PRINT_SYSTEM_DIR, else ~/.printsystem),
 * which the printui stand-in (PrintSystem.exe) adds to and removes from. There are no PPDs or options; a printed
 * document is queued as a job file (see cupsPrintFile).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
    char *name;
    char *value;
} cups_option_t;

typedef struct
{
    char *name;
    char *instance;
    int is_default;
    int num_options;
    cups_option_t *options;
} cups_dest_t;

static void print_system_file(const char *name, char *path, size_t size)
{
    const char *dir = getenv("PRINT_SYSTEM_DIR");
    if (dir != NULL && *dir != '\0')
        snprintf(path, size, "%s/%s", dir, name);
    else
        snprintf(path, size, "%s/.printsystem/%s", getenv("HOME") ? getenv("HOME") : "/tmp", name);
}

/* With the spooler stopped (<print system>/spooler says so) no printer is listed, as on Windows. */
static int spooler_stopped(void)
{
    char path[4096], text[32] = "";
    print_system_file("spooler", path, sizeof path);
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return 0;
    if (fgets(text, sizeof text, f) == NULL)
        text[0] = '\0';
    fclose(f);
    return strncmp(text, "stopped", 7) == 0;
}

int cupsGetDests(cups_dest_t **dests)
{
    char path[4096], line[1024];
    int count = 0;
    *dests = NULL;
    if (spooler_stopped())
        return 0;
    print_system_file("printers", path, sizeof path);
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return 0;
    while (fgets(line, sizeof line, f) != NULL)
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0')
            continue;
        *dests = realloc(*dests, (count + 1) * sizeof(cups_dest_t));
        memset(&(*dests)[count], 0, sizeof(cups_dest_t));
        (*dests)[count].name = strdup(line);
        (*dests)[count].is_default = count == 0;
        count++;
    }
    fclose(f);
    return count;
}

void cupsFreeDests(int num_dests, cups_dest_t *dests)
{
    for (int i = 0; i < num_dests; i++)
        free(dests[i].name);
    free(dests);
}

const char *cupsGetDefault(void)
{
    static char name[1024];
    cups_dest_t *dests;
    int count = cupsGetDests(&dests);
    if (count == 0)
        return NULL;
    snprintf(name, sizeof name, "%s", dests[0].name);
    cupsFreeDests(count, dests);
    return name;
}

const char *cupsGetPPD(const char *printer) { return NULL; }
void *ppdOpenFile(const char *filename) { return NULL; }
void *ppdFindOption(void *ppd, const char *keyword) { return NULL; }
void ppdClose(void *ppd) { }
int cupsParseOptions(const char *arg, int num_options, cups_option_t **options) { return num_options; }
void cupsFreeOptions(int num_options, cups_option_t *options) { }
/* A temporary file for the document being printed (Mono writes its PostScript there). */
int cupsTempFd(char *filename, int len)
{
    const char *dir = getenv("TMPDIR");
    snprintf(filename, len, "%s/cups-XXXXXX", dir != NULL && *dir != '\0' ? dir : "/tmp");
    return mkstemp(filename);
}

/* Queues the printed file as a job of the printer: the numbered files <id>.ps (the document as printed) and <id>.txt
 * (its title) in <print system>/jobs/<printer>/. No printer prints it; the job stays there. Returns the job id. */
int cupsPrintFile(const char *printer, const char *filename, const char *title, int num_options, cups_option_t *options)
{
    char dir[4096], path[4200];
    int id = 0;
    FILE *in, *out;
    print_system_file("jobs", dir, sizeof dir);
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/last-id", dir);
    if ((in = fopen(path, "r")) != NULL)
    {
        if (fscanf(in, "%d", &id) != 1)
            id = 0;
        fclose(in);
    }
    if ((out = fopen(path, "w")) == NULL)
        return 0;
    fprintf(out, "%d\n", ++id);
    fclose(out);

    print_system_file("jobs/", dir, sizeof dir);
    strncat(dir, printer, sizeof dir - strlen(dir) - 1);
    mkdir(dir, 0777);
    snprintf(path, sizeof path, "%s/%05d.txt", dir, id);
    if ((out = fopen(path, "w")) == NULL)
        return 0;
    fprintf(out, "%s\n", title != NULL ? title : "");
    fclose(out);
    snprintf(path, sizeof path, "%s/%05d.ps", dir, id);
    if ((in = fopen(filename, "rb")) == NULL || (out = fopen(path, "wb")) == NULL)
    {
        if (in != NULL)
            fclose(in);
        return 0;
    }
    char buffer[65536];
    size_t n;
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    fclose(out);
    return id;
}
