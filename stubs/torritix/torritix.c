/* Stand-in for the OEM pre-install hook library torritix.dll, built by gcc during the build.
   ValidateMachine validates this machine when iProData.ini has a line "Machine=<host name>". */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

static void ToUtf8(const uint16_t *text, char *out, size_t outSize)
{
    size_t length = 0;
    while (text[length])
    {
        length++;
    }

    char *in = (char *)text;
    size_t inLeft = length * 2;
    size_t outLeft = outSize - 1;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = 0;
}

uint32_t ValidateMachine(const uint16_t *iProDataPath, const uint16_t *logFilePath, int32_t *isMachineValidated)
{
    char path[4096], line[512], host[256], machine[300];
    ToUtf8(iProDataPath, path, sizeof path);
    FILE *iProData = fopen(path, "r");
    if (!iProData)
    {
        return 2;
    }

    gethostname(host, sizeof host);
    snprintf(machine, sizeof machine, "Machine=%s", host);
    *isMachineValidated = 0;
    while (fgets(line, sizeof line, iProData))
    {
        line[strcspn(line, "\r\n")] = 0;
        if (strcmp(line, machine) == 0)
        {
            *isMachineValidated = 1;
        }
    }
    fclose(iProData);

    ToUtf8(logFilePath, path, sizeof path);
    FILE *log = fopen(path, "a");
    if (log)
    {
        fprintf(log, "ValidateMachine: %s is %s\n", host, *isMachineValidated ? "validated" : "not validated");
        fclose(log);
    }
    return 0;
}
