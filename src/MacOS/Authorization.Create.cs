/*
 * Gathers the optional parameters and environment into two key/value lists, one for the admin
 * right on the tool and one for prompt, icon, credentials and the shared flag. MakeItemSet turns
 * each list into a native AuthorizationItemSet in unmanaged memory, and Create passes both to
 * AuthorizationCreate. The native handle it gets back is wrapped in a new Authorization. dtor is
 * called on both sets in the finally block, so it also runs when a bad status throws.
 */
using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.MacOS;

public sealed partial class Authorization
{
    /// <summary>
    /// Create an authorization with the Security framework's AuthorizationCreate
    /// </summary>
    /// <param name="parameters">The tool to get the admin right for, and the prompt and icon to show</param>
    /// <param name="environment">The credentials to use, and whether to share them</param>
    /// <param name="flags">The authorization options</param>
    /// <exception cref="InvalidOperationException">AuthorizationCreate did not succeed</exception>
    public static unsafe Authorization Create(AuthorizationParameters? parameters, AuthorizationEnvironment? environment, AuthorizationFlags flags)
    {
        var rightItems = new List<(string, string?)>();
        var environmentItems = new List<(string, string?)>();
        if (parameters?.PathToSystemPrivilegeTool != null)
            rightItems.Add(("system.privilege.admin", parameters.PathToSystemPrivilegeTool));
        if (parameters?.Prompt != null)
            environmentItems.Add(("prompt", parameters.Prompt));
        if (parameters?.IconPath != null)
            environmentItems.Add(("icon", parameters.IconPath));
        if (environment?.Username != null)
            environmentItems.Add(("username", environment.Username));
        if (environment?.Password != null)
            environmentItems.Add(("password", environment.Password));
        // The "shared" entry carries only its key; its value is null.
        if (environment?.AddToSharedCredentialPool == true)
            environmentItems.Add(("shared", null));

        var rights = MakeItemSet(rightItems);
        var env = MakeItemSet(environmentItems);
        try
        {
            // A set with count 0 is passed as a null pointer, not as a pointer to an empty set, so
            // AuthorizationCreate gets no rights or no environment at all.
            var status = NativeMethods.AuthorizationCreate(
                rights.count > 0 ? &rights : null,
                env.count > 0 ? &env : null,
                flags,
                out var handle);
            if (status != AuthorizationStatus.Success)
                throw new InvalidOperationException("AuthorizationCreate failed with status " + status);

            return new Authorization(handle);
        }
        finally
        {
            rights.dtor();
            env.dtor();
        }
    }

    private static unsafe AuthorizationItemSet MakeItemSet(List<(string Key, string? Value)> items)
    {
        var set = new AuthorizationItemSet();
        // An empty list returns a default set with count 0 and no allocation.
        if (items.Count == 0)
            return set;

        // There is one unmanaged slot per item: three environment items give three times
        // sizeof(AuthorizationItem) bytes.
        set.items = (AuthorizationItem*)Marshal.AllocHGlobal(sizeof(AuthorizationItem) * items.Count);
        // set.count also serves as the loop index, so once the loop ends it equals items.Count and
        // counts only the slots that were written.
        for (; set.count < items.Count; set.count++)
        {
            set.items[set.count] = new AuthorizationItem();
            EncodeString(ref set.items[set.count], items[set.count].Key, items[set.count].Value);
        }

        return set;
    }
}
