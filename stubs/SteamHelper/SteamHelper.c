/*
 * Stand-in for Steam's native helper library "SteamHelper.dll" (the NvSteam_* C interface that
 * QuataTro's SteamWrapper imports). Steam is an outside store service that is not rebuilt here: this
 * library answers as a store where nothing is bought. Ownership, DLCs, the user and the licence
 * key are only set through the NvSteamStub_* calls, which only a test makes.
 * Built as libSteamHelper.so, the name Mono probes for "SteamHelper.dll".
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_APPS 64

typedef struct
{
    uint32_t appId;
    int owned;
    int installed;
    char name[128];
} AppEntry;

static AppEntry gApps[MAX_APPS];
static int gAppCount = 0;
static int gDlcCount = 0;
static uint32_t gAppId = 0;
static int64_t gUserId = 0;
static char gUserName[128] = "";
static char gLicenseKey[64] = "";

static AppEntry *FindApp(uint32_t aAppId, int aCreate)
{
    for (int i = 0; i < gAppCount; ++i)
        if (gApps[i].appId == aAppId)
            return &gApps[i];
    if (!aCreate || gAppCount == MAX_APPS)
        return NULL;
    memset(&gApps[gAppCount], 0, sizeof(AppEntry));
    gApps[gAppCount].appId = aAppId;
    return &gApps[gAppCount++];
}

static int CopyText(const char *aText, uint8_t *aBuffer, int aLength)
{
    int lLength = (int)strlen(aText);
    if (lLength > aLength)
        lLength = aLength;
    memcpy(aBuffer, aText, lLength);
    return lLength;
}

/* The app id comes from the argument, else from the SteamAppId environment variable, as the
   store client hands it to a started game. */
int NvSteam_Initialize(uint32_t aAppId)
{
    const char *lEnv = getenv("SteamAppId");
    gAppId = aAppId != 0 ? aAppId : (lEnv != NULL ? (uint32_t)strtoul(lEnv, NULL, 10) : 0);
    return 1;
}

void NvSteam_Shutdown(void)
{
}

int64_t NvSteam_UserGetId(void)
{
    return gUserId;
}

int NvSteam_UserGetName(uint8_t *aNameBuffer, int aBufferLength)
{
    return CopyText(gUserName, aNameBuffer, aBufferLength);
}

int32_t NvSteam_UserHasLicense(uint32_t aAppId, int32_t aTimeOutMs)
{
    AppEntry *lApp = FindApp(aAppId, 0);
    return lApp != NULL && lApp->owned ? 1 : 0;
}

int32_t NvSteam_CopyLicenseKey(uint8_t *aKeyBuffer)
{
    if (NvSteam_UserHasLicense(gAppId, 0) != 1)
        return 0;
    return CopyText(gLicenseKey, aKeyBuffer, 64);
}

int NvSteam_UserHasDLC(uint32_t aAppId)
{
    return NvSteam_UserHasLicense(aAppId, 0) == 1;
}

int32_t NvSteam_GetDlcCount(void)
{
    return gDlcCount;
}

int NvSteam_GetDlcInfo(int32_t aIndex, uint32_t *aAppId, int *aInstalled, int *aOwned, uint8_t *aNameBuffer, int32_t *aBufferLength)
{
    int lSeen = 0;
    for (int i = 0; i < gAppCount; ++i)
    {
        if (gApps[i].name[0] == '\0')
            continue;
        if (lSeen++ != aIndex)
            continue;
        *aAppId = gApps[i].appId;
        *aInstalled = gApps[i].installed;
        *aOwned = gApps[i].owned;
        *aBufferLength = CopyText(gApps[i].name, aNameBuffer, *aBufferLength);
        return 1;
    }
    *aBufferLength = 0;
    return 0;
}

uint32_t NvSteam_GetAppId(void)
{
    return gAppId;
}

/* Test-only calls: what the store would know of the user's purchases. */
void NvSteamStub_SetOwned(uint32_t aAppId, int aOwned)
{
    AppEntry *lApp = FindApp(aAppId, 1);
    if (lApp != NULL)
        lApp->owned = aOwned;
}

void NvSteamStub_AddDlc(uint32_t aAppId, const char *aName, int aOwned)
{
    AppEntry *lApp = FindApp(aAppId, 1);
    if (lApp == NULL)
        return;
    if (lApp->name[0] == '\0')
        ++gDlcCount;
    strncpy(lApp->name, aName, sizeof(lApp->name) - 1);
    lApp->owned = aOwned;
    lApp->installed = aOwned;
}

void NvSteamStub_SetUser(int64_t aUserId, const char *aName, const char *aLicenseKey)
{
    gUserId = aUserId;
    strncpy(gUserName, aName, sizeof(gUserName) - 1);
    strncpy(gLicenseKey, aLicenseKey, sizeof(gLicenseKey) - 1);
}
