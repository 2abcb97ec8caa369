/*
 * Grants admin only on a ready, connected server with a non-empty authenticated transport id that
 * the supplied check accepts; a null check denies.
 */
namespace SelnoVan.ValheimNamekeeper;

internal static class MapAdminAccess {
  internal static bool Authorize(bool server, bool ready, bool connected, string authenticatedTransportId,
      System.Func<string, bool> nativeAdminCheck)
    => server && ready && connected && !string.IsNullOrEmpty(authenticatedTransportId) &&
       nativeAdminCheck != null && nativeAdminCheck(authenticatedTransportId);
}
