using System;
using System.Runtime.Versioning;

namespace Unity.Licensing.Platform
{
    public interface ISystemDateTimeProvider
    {
        DateTime UtcNow();
    }
}
