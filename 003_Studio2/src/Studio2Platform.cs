/*
 * Exposes the platform as the fixed STUDIO value through a lazily created, read-only property.
 */
using System;
using GarmeDor.models;

public static class Studio2Platform
{
    private const RmpUserPlatform STUDIO_PLATFORM = RmpUserPlatform.STUDIO;

    private static readonly Lazy<RmpUserPlatform> s_lazyPlatform =
        new(() => STUDIO_PLATFORM);

    public static RmpUserPlatform Platform => s_lazyPlatform.Value;
}
