// Stand-in for Valheim's string extension GetStableHashCode (global namespace): the process-
// independent hash of a name, the same one ZNetScene uses for prefab names.
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        return ZRpcArgs.StableHash(str ?? "");
    }
}
