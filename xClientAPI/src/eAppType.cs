/*
 * Client application kinds: INVALID is -1 and the platforms count up from zero; AsDeliveryInfo
 * parses them by name.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eAppType : int {
    INVALID = -1,
    OUTLOOK_ADDIN = 0,
    DESKTOP_WINDOWS = 1,
    DESKTOP_MACOSX = 2,
    MOBILE_IOS = 3,
    MOBILE_ANDROID = 4,
  }
}
