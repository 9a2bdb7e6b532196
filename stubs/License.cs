// Stand-in for the product's licence service, which can't be had here. It always answers
// unlicensed, so the trial caption shows; no key, setting, argument or date changes that.
namespace WordClock {
  internal static class License {
    public static bool IsLicensed { get { return false; } }
  }
}
