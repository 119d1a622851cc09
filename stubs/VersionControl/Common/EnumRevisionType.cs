// Working replacement for the version-control client: the kind of content an item holds.
namespace Codice.CM.Common
{
    public enum EnumRevisionType
    {
        Text,
        Binary,
        Directory
    }
}
