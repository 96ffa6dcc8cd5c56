/*
 * Names for record type codes, cast from FileTypeInt by FileType.
 */
namespace MkFileChanger.Domain
{
    public enum MkFileType
    {
        Audio = 0x10,
        Graphics = 0x12,
        Driver = 0x09
    }
}
