/*
 * Stand-in for MUR200.dll, the native library of the MUR200 card reader, which is a
 * device and not to be had here. It keeps the state of the reader, its two SAM slots
 * (mother card in slot 1, sub card in slot 2) and the user card on the reader, so that
 * Form1's own code can run. Opening the reader powers the SAM slots afresh: the mother
 * card is to be made again. The user card is a text file named by MUR200_CARD, read
 * afresh on every call: line 1 the 4-byte UID, line 2 the 16-byte key the card was made
 * under (empty: none), line 3 its 255 data bytes, all in hex. Every call logs one line
 * to standard error. Built with gcc as libMUR200.so beside each program.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define KEY_LEN 16
#define DATA_LEN 255
#define FAILED 1

typedef struct
{
    unsigned char uid[4];
    int keyed;
    unsigned char key[KEY_LEN];
    unsigned char data[DATA_LEN];
} card_t;

static int opened, configLoaded, motherMade, subKeyed;
static unsigned char subKey[KEY_LEN];

static void to_hex(const unsigned char *src, int n, char *out)
{
    int i;
    for (i = 0; i < n; i++)
    {
        sprintf(out + 2 * i, "%02X", src[i]);
    }
    out[2 * n] = '\0';
}

/* Reads exactly n bytes of hex from the line; 0 on success. */
static int from_hex(const char *line, unsigned char *out, int n)
{
    int i;
    unsigned int b;
    if ((int)strlen(line) != 2 * n)
    {
        return FAILED;
    }
    for (i = 0; i < n; i++)
    {
        if (sscanf(line + 2 * i, "%2x", &b) != 1)
        {
            return FAILED;
        }
        out[i] = (unsigned char)b;
    }
    return 0;
}

/* The card on the reader; 0 when there is one. */
static int load_card(card_t *card)
{
    char lines[3][2 * DATA_LEN + 4];
    const char *path = getenv("MUR200_CARD");
    FILE *f;
    int i;
    if (path == NULL || (f = fopen(path, "r")) == NULL)
    {
        return FAILED;
    }
    for (i = 0; i < 3; i++)
    {
        if (fgets(lines[i], sizeof lines[i], f) == NULL)
        {
            lines[i][0] = '\0';
        }
        lines[i][strcspn(lines[i], "\r\n")] = '\0';
    }
    fclose(f);
    card->keyed = lines[1][0] != '\0';
    if (from_hex(lines[0], card->uid, 4) != 0
        || (card->keyed && from_hex(lines[1], card->key, KEY_LEN) != 0)
        || from_hex(lines[2], card->data, DATA_LEN) != 0)
    {
        return FAILED;
    }
    return 0;
}

static int save_card(const card_t *card)
{
    char hex[2 * DATA_LEN + 1];
    FILE *f = fopen(getenv("MUR200_CARD"), "w");
    if (f == NULL)
    {
        return FAILED;
    }
    to_hex(card->uid, 4, hex);
    fprintf(f, "%s\n", hex);
    to_hex(card->key, card->keyed ? KEY_LEN : 0, hex);
    fprintf(f, "%s\n", hex);
    to_hex(card->data, DATA_LEN, hex);
    fprintf(f, "%s\n", hex);
    return fclose(f) == 0 ? 0 : FAILED;
}

int MUR200Init(void)
{
    fprintf(stderr, "MUR200Init -> 1\n");
    return 1;
}

int MUR200Open(int index)
{
    opened = 1;
    motherMade = 0;
    subKeyed = 0;
    fprintf(stderr, "MUR200Open index=%d -> 0\n", index);
    return 0;
}

int PcdConfig(unsigned char type)
{
    fprintf(stderr, "PcdConfig type=%u -> 0\n", type);
    return 0;
}

unsigned int Load_XML_ConfigFile(const unsigned char *fileName)
{
    char name[260];
    FILE *f;
    int i;
    for (i = 0; i < (int)sizeof name - 1 && fileName[i] != 0; i++)
    {
        name[i] = (char)fileName[i];
    }
    name[i] = '\0';
    f = fopen(name, "r");
    configLoaded = f != NULL;
    if (f != NULL)
    {
        fclose(f);
    }
    fprintf(stderr, "Load_XML_ConfigFile name=%s -> %d\n", name, configLoaded);
    return (unsigned int)configLoaded;
}

int SetIO(unsigned char control, unsigned char onTime, unsigned char offTime, unsigned char count)
{
    fprintf(stderr, "SetIO control=0x%02X on=%u off=%u count=%u -> 0\n", control, onTime, offTime, count);
    return 0;
}

unsigned int MakeMotherCard(const unsigned char *key)
{
    unsigned int rc = opened && configLoaded ? 0 : FAILED;
    motherMade = motherMade || rc == 0;
    fprintf(stderr, "MakeMotherCard -> %u\n", rc);
    return rc;
}

unsigned int InitSam(unsigned char sourceSam, unsigned char targetSam)
{
    unsigned int rc = motherMade ? 0 : FAILED;
    if (rc == 0)
    {
        subKeyed = 0;
    }
    fprintf(stderr, "InitSam source=%u target=%u -> %u\n", sourceSam, targetSam, rc);
    return rc;
}

unsigned int MakeSam(unsigned char sourceSam, unsigned char targetSam, const unsigned char *key,
                     const unsigned char *factor, int keyLen, int offset, int len)
{
    char hex[2 * KEY_LEN + 1];
    unsigned int rc = motherMade ? 0 : FAILED;
    if (rc == 0)
    {
        memcpy(subKey, key, KEY_LEN);
        subKeyed = 1;
    }
    to_hex(key, KEY_LEN, hex);
    fprintf(stderr, "MakeSam source=%u target=%u key=%s -> %u\n", sourceSam, targetSam, hex, rc);
    return rc;
}

unsigned int ReadUserCard(unsigned char sourceSam, unsigned char targetSam, unsigned char *data)
{
    card_t card;
    unsigned int rc = FAILED;
    if (load_card(&card) == 0 && subKeyed && card.keyed && memcmp(card.key, subKey, KEY_LEN) == 0)
    {
        memcpy(data, card.data, DATA_LEN);
        rc = 0;
    }
    fprintf(stderr, "ReadUserCard -> %u\n", rc);
    return rc;
}

unsigned int InitUserCard(unsigned char sourceSam, unsigned char targetSam, const unsigned char *key)
{
    card_t card;
    unsigned int rc = FAILED;
    if (load_card(&card) == 0)
    {
        card.keyed = 0;
        memset(card.data, 0, DATA_LEN);
        rc = save_card(&card);
    }
    fprintf(stderr, "InitUserCard -> %u\n", rc);
    return rc;
}

unsigned int MakeUserCard(unsigned char sourceSam, unsigned char targetSam, const unsigned char *data)
{
    card_t card;
    unsigned int rc = FAILED;
    if (subKeyed && load_card(&card) == 0)
    {
        memcpy(card.data, data, DATA_LEN);
        memcpy(card.key, subKey, KEY_LEN);
        card.keyed = 1;
        rc = save_card(&card);
    }
    fprintf(stderr, "MakeUserCard -> %u\n", rc);
    return rc;
}

unsigned char PiccReset(int offTime, int onTime)
{
    fprintf(stderr, "PiccReset -> 0\n");
    return 0;
}

unsigned char PiccRequest(unsigned char req, unsigned char *atq)
{
    card_t card;
    unsigned char rc = load_card(&card) == 0 ? 0 : FAILED;
    if (rc == 0)
    {
        atq[0] = 0x04;
        atq[1] = 0x00;
    }
    fprintf(stderr, "PiccRequest req=0x%02X -> %u\n", req, rc);
    return rc;
}

unsigned char PiccAnticoll(unsigned char bitCount, unsigned char selectCode, unsigned char bits, unsigned char *uid)
{
    char hex[9] = "";
    card_t card;
    unsigned char rc = load_card(&card) == 0 ? 0 : FAILED;
    if (rc == 0)
    {
        memcpy(uid, card.uid, 4);
        to_hex(uid, 4, hex);
    }
    fprintf(stderr, "PiccAnticoll uid=%s -> %u\n", hex, rc);
    return rc;
}

unsigned char PiccSelect(unsigned char selectCode, const unsigned char *uid, unsigned char *sak)
{
    *sak = 0x20;
    fprintf(stderr, "PiccSelect -> 0\n");
    return 0;
}

unsigned char PiccHaltA(void)
{
    fprintf(stderr, "PiccHaltA -> 0\n");
    return 0;
}
