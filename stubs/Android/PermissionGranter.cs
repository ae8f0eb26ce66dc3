// Stand-in for the Android permission plug-in: only called on Android, which this player is
// not; a request is granted at once.
using System;

namespace Android
{
    public static class PermissionGranter
    {
        public enum AndroidPermission { WRITE_EXTERNAL_STORAGE, READ_EXTERNAL_STORAGE }

        public static Action<bool> PermissionRequestCallback;

        public static void GrantPermission(AndroidPermission permission) => PermissionRequestCallback?.Invoke(true);
    }
}
