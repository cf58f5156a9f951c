// Stand-in for the licence library behind LicenseInterop.LicenseManager (the vendor's licence check).
// AiConfigProvider.GetApiKey constructs it when no API key is stored, so that a valid licence could
// place one. This stand-in holds no licence: it always refuses, stores no key and grants nothing.
using System.Diagnostics;

namespace LicenseInterop
{
    public class LicenseManager
    {
        public LicenseManager()
        {
            Trace.WriteLine("LicenseInterop: no licence available; the request is refused and no API key is stored.");
        }
    }
}
