/*
 * Declares one method that returns the current time in UTC.
 */
using System;

namespace Unity.Licensing.Platform;

public interface ISystemDateTimeProvider
{
    public DateTime UtcNow();
}
