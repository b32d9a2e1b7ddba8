/* Stand-in for the ID card reader's driver (termb). The card on the reader is the file named by
   IDCARD_FILE: ten lines of GB2312 text, name, sex, nation, birthday, address, ID number,
   issuing department, valid from, valid to, then the reader's SAM ID. No file means no card. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { NAME, SEX, NATION, BIRTHDAY, ADDRESS, IDCODE, DEPARTMENT, START, END, SAMID, FIELDS };
static char card[FIELDS][128];
static int read_ok;

int CVR_InitComm(int port) { return port == 1001 ? 1 : 2; }

int CVR_CloseComm(void) { read_ok = 0; return 1; }

int CVR_Authenticate(void)
{
    const char *path = getenv("IDCARD_FILE");
    FILE *f = path ? fopen(path, "rb") : NULL;
    memset(card, 0, sizeof card);
    read_ok = f != NULL;
    if (!f) return 2;
    for (int i = 0; i < FIELDS && fgets(card[i], sizeof card[i], f); i++)
        card[i][strcspn(card[i], "\r\n")] = 0;
    fclose(f);
    return 1;
}

int CVR_Read_Content(int active) { (void)active; return read_ok ? 1 : 0; }

/* copies a field, at most *len bytes, and sets *len to the bytes copied */
static int get(int field, char *buf, int *len)
{
    int n = (int)strlen(card[field]);
    if (n > *len) n = *len;
    memcpy(buf, card[field], n);
    *len = n;
    return 1;
}

int GetPeopleName(char *buf, int *len) { return get(NAME, buf, len); }
int GetPeopleSex(char *buf, int *len) { return get(SEX, buf, len); }
int GetPeopleNation(char *buf, int *len) { return get(NATION, buf, len); }
int GetPeopleBirthday(char *buf, int *len) { return get(BIRTHDAY, buf, len); }
int GetPeopleAddress(char *buf, int *len) { return get(ADDRESS, buf, len); }
int GetPeopleIDCode(char *buf, int *len) { return get(IDCODE, buf, len); }
int GetDepartment(char *buf, int *len) { return get(DEPARTMENT, buf, len); }
int GetStartDate(char *buf, int *len) { return get(START, buf, len); }
int GetEndDate(char *buf, int *len) { return get(END, buf, len); }
/* the caller's buffer holds 32 bytes */
int CVR_GetSAMID(char *buf) { snprintf(buf, 32, "%s", card[SAMID]); return 1; }
