/* Stand-in for FusionLib.dll, the DEXIS (Fusion) intraoral sensor library. The library checks the
   licence key its caller hands to fuse_Initialize; no key is made for it here, so this stand-in
   refuses every key with the library's invalid-licence error, and no sensor can be reached. */
#define FUSE_ERROR_INVALID_LICENSE -2

int fuse_Initialize(const char *correctionDir, void *hWndCaller, unsigned int message, const char *licensee, const char *licenseKey)
{
    (void)correctionDir; (void)hWndCaller; (void)message; (void)licensee; (void)licenseKey;
    return FUSE_ERROR_INVALID_LICENSE;
}
