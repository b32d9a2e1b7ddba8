/* Stand-in for the card reader and its library. The card on the reader is the file named by
   ECARD_FILE: a MIFARE Classic 1K image of 16 sectors of 4 blocks of 16 bytes, block 3 of each
   sector its trailer (key A 6 bytes, access bits 4, key B 6). No file means no card.
   Each function answers 0 when done, else 1 reader not open, 2 no card, 3 authentication
   refused, 4 block or sector out of range. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { DONE, NOT_OPEN, NO_CARD, REFUSED, OUT_OF_RANGE };
static int port_open;
static unsigned char card[1024];

int Dev_OpenComport(int port)
{
    port_open = port == 1;
    return port_open ? DONE : NOT_OPEN;
}

void Dev_CloseComport(void) { port_open = 0; }

/* reads the card image; checks that blocks first..first+count-1 are on it */
static int load(int first, int count)
{
    const char *path = getenv("ECARD_FILE");
    FILE *f;
    if (!port_open) return NOT_OPEN;
    if (!path || !(f = fopen(path, "rb"))) return NO_CARD;
    size_t n = fread(card, 1, sizeof card, f);
    fclose(f);
    if (n != sizeof card) return NO_CARD;
    return first < 0 || first + count > 64 ? OUT_OF_RANGE : DONE;
}

/* key type 0x60 checks key A of the block's sector trailer, 0x61 key B */
static int authenticate(int block, unsigned char key_type, const unsigned char *key)
{
    const unsigned char *trailer = card + (block / 4 * 4 + 3) * 16;
    if (key_type == 0x60 && memcmp(trailer, key, 6) == 0) return DONE;
    if (key_type == 0x61 && memcmp(trailer + 10, key, 6) == 0) return DONE;
    return REFUSED;
}

/* the work-card reads, with the reader's own key: no key is checked */
int Dev_ReadSectorDataEx(int sector, unsigned char *data)
{
    int ret = load(sector * 4, 4);
    if (ret == DONE) memcpy(data, card + sector * 64, 64);
    return ret;
}

int Dev_ReadBlockDataEx(int block, unsigned char *data)
{
    int ret = load(block, 1);
    if (ret == DONE) memcpy(data, card + block * 16, 16);
    return ret;
}

int Dev_ReadBlockDataPW(int block, unsigned char key_type, const unsigned char *key, unsigned char *data)
{
    int ret = load(block, 1);
    if (ret == DONE) ret = authenticate(block, key_type, key);
    if (ret == DONE) memcpy(data, card + block * 16, 16);
    return ret;
}

int Dev_WriteBlockDataPW(int block, unsigned char key_type, const unsigned char *key, const unsigned char *data)
{
    int ret = load(block, 1);
    if (ret == DONE) ret = authenticate(block, key_type, key);
    if (ret != DONE) return ret;
    FILE *f = fopen(getenv("ECARD_FILE"), "r+b");
    if (!f) return NO_CARD;
    fseek(f, block * 16, SEEK_SET);
    fwrite(data, 1, 16, f);
    fclose(f);
    return DONE;
}
