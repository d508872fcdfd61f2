// None (0) is the unset value: unguided weapons keep it and it matches any target, and an unset
// Destroyable.overrideAspect adds neither air nor ground. The lowercased name follows "air_to_" in
// a localization key.
public enum GuidanceAspect
{
    None,
    Air,
    Ground,
    Both,
    Any
}
