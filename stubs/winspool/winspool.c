/* Stand-in for the Windows spooler (winspool.drv), which this machine lacks: the entry
 * points that RawPrinterHelper declares, handing the bytes to CUPS as one raw job on the
 * named queue. Built as libwinspool.Drv.so, the name Mono loads for "winspool.Drv". */
#include <cups/cups.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *pDocName, *pOutputFile, *pDataType; } DOCINFOA;
typedef struct { char *nombre; int trabajo; } Impresora;

int OpenPrinterA(const char *nombre, Impresora **h, void *defaults)
{
    cups_dest_t *destino = cupsGetNamedDest(CUPS_HTTP_DEFAULT, nombre, NULL);
    if (destino == NULL)
        return 0;
    cupsFreeDests(1, destino);
    *h = calloc(1, sizeof(Impresora));
    (*h)->nombre = strdup(nombre);
    return 1;
}

int StartDocPrinterA(Impresora *h, int level, DOCINFOA *di)
{
    h->trabajo = cupsCreateJob(CUPS_HTTP_DEFAULT, h->nombre, di->pDocName, 0, NULL);
    return h->trabajo > 0 && cupsStartDocument(CUPS_HTTP_DEFAULT, h->nombre, h->trabajo, di->pDocName,
                                               CUPS_FORMAT_RAW, 1) == HTTP_STATUS_CONTINUE;
}

int StartPagePrinter(Impresora *h) { return 1; }
int EndPagePrinter(Impresora *h) { return 1; }

int WritePrinter(Impresora *h, const char *bytes, int cuenta, int *escritos)
{
    *escritos = cupsWriteRequestData(CUPS_HTTP_DEFAULT, bytes, cuenta) == HTTP_STATUS_CONTINUE ? cuenta : 0;
    return *escritos == cuenta;
}

int EndDocPrinter(Impresora *h)
{
    return cupsFinishDocument(CUPS_HTTP_DEFAULT, h->nombre) == IPP_STATUS_OK;
}

int ClosePrinter(Impresora *h)
{
    free(h->nombre);
    free(h);
    return 1;
}
