/*
 * Program sources start at 1, so the default value 0 names no member.
 */
namespace PlusDomain;

public enum ProgramSource
{
    PlusClient = 1,
    WebService = 2,
    PlusM = 3,
}
