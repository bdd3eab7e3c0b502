/*
 * Abstracts reading the current UTC time behind an interface, letting implementations supply the
 * clock.
 */
using System;

namespace Unity.Licensing.Platform
{
    public interface ISystemDateTimeProvider
    {
        DateTime UtcNow();
    }
}
