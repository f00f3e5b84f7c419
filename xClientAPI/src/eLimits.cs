/*
 * Lower and upper bounds for names, passwords, logins, approve codes and link size; APPROVE_CODE
 * allows only 6.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eLimits : int {
    SERVICE_NAME_MIN = 1,
    SERVICE_NAME_MAX = 100,
    PASSWORD_MIN = 1,
    PASSWORD_MAX = 512,
    USER_LOGIN_MIN = 5,
    USER_LOGIN_MAX = 256,
    APPROVE_CODE_MIN = 6,
    APPROVE_CODE_MAX = 6,
    LINK_SIZE_MAX = 1024,
  }
}
