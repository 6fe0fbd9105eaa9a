/* Stand-in for the Windows kernel32 call GetPrivateProfileString, the one INIFile.cs (CamadaMetadados) imports.
   Built by the build into libkernel32.so beside the assemblies, where Mono finds DllImport("kernel32").
   Copies the value of key in [section] of the INI file (names ignoring case, blanks around them and the value
   dropped, CRLF lines read), or def when missing, cut to size-1 bytes; returns the bytes copied.
   Backslashes in the path are taken as separators. */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *apara(char *s)
{
    char *f;
    while (isspace((unsigned char)*s))
        s++;
    f = s + strlen(s);
    while (f > s && isspace((unsigned char)f[-1]))
        *--f = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size,
                            const char *filePath)
{
    char caminho[4096], linha[4096], *l, *igual, *p, *v;
    const char *valor = def ? def : "";
    int naSecao = 0, n;
    FILE *f;

    if (size <= 0)
        return 0;
    snprintf(caminho, sizeof caminho, "%s", filePath ? filePath : "");
    for (p = caminho; *p; p++)
        if (*p == '\\')
            *p = '/';
    f = fopen(caminho, "r");
    while (f && fgets(linha, sizeof linha, f))
    {
        l = apara(strncmp(linha, "\xEF\xBB\xBF", 3) == 0 ? linha + 3 : linha);
        if (*l == '[')
        {
            p = strchr(l, ']');
            if (p)
                *p = '\0';
            naSecao = strcasecmp(apara(l + 1), section) == 0;
        }
        else if (naSecao && (igual = strchr(l, '=')) != NULL)
        {
            *igual = '\0';
            if (strcasecmp(apara(l), key) == 0)
            {
                v = apara(igual + 1);
                n = strlen(v);
                if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0])
                {
                    v[n - 1] = '\0';
                    v++;
                }
                valor = v;
                break;
            }
        }
    }
    n = strlen(valor);
    if (n > size - 1)
        n = size - 1;
    memmove(retVal, valor, n);
    retVal[n] = '\0';
    if (f)
        fclose(f);
    return n;
}
