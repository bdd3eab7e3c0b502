/*
 * Defines lowercase string constants naming cloud environments, plus a separate china extension
 * value.
 */
namespace Unity.Licensing.Platform;

public static class CloudEnvironmentExtension
{
   public const string China = "china";
}

public static class CloudEnvironmentName
{
   public const string Production = "production";
   public const string Staging = "staging";
   public const string Dev = "dev";
}
