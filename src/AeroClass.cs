// Only LoadoutChassis.aeroClass uses this, and nothing reads it yet or names a class.
public enum AeroClass
{
}
