/*
 * Stands in for Windows Installer (msi.dll), which these machines do not have: only the three
 * functions that 001_Downloader/src/setupstub/MSI.cs calls, with ANSI strings and the Windows
 * return codes. The installed products are the lines of the text file named by the environment
 * variable MSI_PRODUCTS: code, Publisher, HelpTelephone, InstalledProductName, InstallSource and
 * LocalPackage, tab-separated. Built into libmsi.dll.so, which .NET finds for DllImport("msi.dll")
 * through LD_LIBRARY_PATH.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INSTALL_FAILURE 1603
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INSTALL_SOURCE_ABSENT 1612
#define INSTALLSTATE_ABSENT 2
#define PRODUCT_CODE_LENGTH 38
#define FIELDS 6
#define LINE_LENGTH 4096

static const char *kProperties[FIELDS] = { "", "Publisher", "HelpTelephone", "InstalledProductName", "InstallSource", "LocalPackage" };

/* Splits a products line into its fields in place; missing fields are empty. */
static void split(char *line, char *fields[FIELDS])
{
    int n = 1;
    line[strcspn(line, "\r\n")] = '\0';
    fields[0] = line;
    for (char *p = line; *p && n < FIELDS; p++)
        if (*p == '\t')
        {
            *p = '\0';
            fields[n++] = p + 1;
        }
    while (n < FIELDS)
        fields[n++] = line + strlen(line);
}

/* Finds the product with the given code, or with code NULL the index-th product. */
static int find(const char *code, int index, char *line, char *fields[FIELDS])
{
    const char *path = getenv("MSI_PRODUCTS");
    FILE *file = path ? fopen(path, "r") : NULL;
    int found = 0;
    if (file == NULL)
        return 0;
    while (!found && fgets(line, LINE_LENGTH, file))
    {
        split(line, fields);
        if (fields[0][0] != '\0')
            found = code ? strcmp(fields[0], code) == 0 : index-- == 0;
    }
    fclose(file);
    return found;
}

/* Rewrites the products file without the product's line. */
static int removeProduct(const char *code)
{
    const char *path = getenv("MSI_PRODUCTS");
    char temp[LINE_LENGTH], line[LINE_LENGTH], copy[LINE_LENGTH];
    char *fields[FIELDS];
    FILE *in, *out;
    snprintf(temp, sizeof temp, "%s.tmp", path);
    in = fopen(path, "r");
    out = in ? fopen(temp, "w") : NULL;
    if (out == NULL)
    {
        if (in)
            fclose(in);
        return ERROR_INSTALL_FAILURE;
    }
    while (fgets(line, LINE_LENGTH, in))
    {
        strcpy(copy, line);
        split(copy, fields);
        if (strcmp(fields[0], code) != 0)
            fputs(line, out);
    }
    fclose(in);
    fclose(out);
    return rename(temp, path) == 0 ? ERROR_SUCCESS : ERROR_INSTALL_FAILURE;
}

int MsiEnumProducts(int iProductIndex, char *lpProductBuf)
{
    char line[LINE_LENGTH];
    char *fields[FIELDS];
    if (iProductIndex < 0 || lpProductBuf == NULL)
        return ERROR_INVALID_PARAMETER;
    if (!find(NULL, iProductIndex, line, fields))
        return ERROR_NO_MORE_ITEMS;
    snprintf(lpProductBuf, PRODUCT_CODE_LENGTH + 1, "%s", fields[0]);
    return ERROR_SUCCESS;
}

/* *len is the buffer's size in characters on entry and the value's length on return. */
int MsiGetProductInfo(const char *product, const char *property, char *valueBuf, int *len)
{
    char line[LINE_LENGTH];
    char *fields[FIELDS];
    int i = 1;
    if (product == NULL || property == NULL)
        return ERROR_INVALID_PARAMETER;
    if (!find(product, 0, line, fields))
        return ERROR_UNKNOWN_PRODUCT;
    while (i < FIELDS && strcmp(kProperties[i], property) != 0)
        i++;
    if (i == FIELDS)
        return ERROR_UNKNOWN_PROPERTY;
    int length = (int)strlen(fields[i]);
    int fits = valueBuf == NULL || length < *len;
    if (valueBuf != NULL && *len > 0)
        snprintf(valueBuf, *len, "%s", fields[i]);
    *len = length;
    return fits ? ERROR_SUCCESS : ERROR_MORE_DATA;
}

/* Only removal (INSTALLSTATE_ABSENT) is offered; like Windows Installer, it needs the product's
   cached LocalPackage. */
int MsiConfigureProduct(const char *productid, int level, int state)
{
    char line[LINE_LENGTH];
    char *fields[FIELDS];
    (void)level;
    if (productid == NULL || state != INSTALLSTATE_ABSENT)
        return ERROR_INVALID_PARAMETER;
    if (!find(productid, 0, line, fields))
        return ERROR_UNKNOWN_PRODUCT;
    if (access(fields[5], F_OK) != 0)
        return ERROR_INSTALL_SOURCE_ABSENT;
    return removeProduct(productid);
}
